-- RalbeFen: esquema de la base de datos (SQLite). Cada tabla lleva el nombre de su entidad (IPoint.Entities),
-- una columna por propiedad simple y <Propiedad>ID por cada referencia a otra entidad.

CREATE TABLE GrupoComercial (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT NOT NULL
);

CREATE TABLE Empresa (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT NOT NULL,
    NroRegImpositivo TEXT,
    GrupoComercialID INTEGER REFERENCES GrupoComercial(ID),
    RazonSocial TEXT,
    MonedaID INTEGER REFERENCES Moneda(ID),
    IDPais INTEGER,
    TipoDocumentoRegImpositivoDefault INTEGER,
    IDTipoDocumentoIdentidadDefault INTEGER,
    TerminoPagoDefaultID INTEGER REFERENCES TerminoPago(ID)
);

CREATE TABLE Sucursal (
    ID INTEGER PRIMARY KEY,
    IDSucursal INTEGER NOT NULL,
    Nombre TEXT NOT NULL,
    EmpresaID INTEGER NOT NULL REFERENCES Empresa(ID),
    TipoSucursal INTEGER NOT NULL DEFAULT 0,
    DireccionID INTEGER REFERENCES Direccion(ID),
    DepositoVentasID INTEGER REFERENCES Deposito(ID),
    CodigoValidacionTC TEXT,
    MensajeImpresion TEXT,
    MensajePantalla TEXT
);

CREATE TABLE POS (
    ID INTEGER PRIMARY KEY,
    Numero INTEGER NOT NULL,
    Descripcion TEXT NOT NULL,
    SucursalID INTEGER NOT NULL REFERENCES Sucursal(ID),
    CajaAcumulaID INTEGER REFERENCES Caja(ID),
    NumeroFiscal INTEGER,
    CodigoValidacionTC TEXT,
    AdmiteFacturarEmpleados INTEGER NOT NULL DEFAULT 0,
    PuedeCerrarVta INTEGER NOT NULL DEFAULT 0,
    EsPosConSyncrinonizacion INTEGER NOT NULL DEFAULT 0,
    IntervaloSync INTEGER,
    ImagenFondoID INTEGER REFERENCES Imagen(ID),
    CajaTipoSupermercado INTEGER NOT NULL DEFAULT 0,
    EsFijo INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE Usuario (
    ID INTEGER PRIMARY KEY,
    IDUsuario INTEGER NOT NULL,
    NombreUsuario TEXT NOT NULL UNIQUE COLLATE NOCASE,
    Password TEXT NOT NULL,
    Borrado INTEGER NOT NULL DEFAULT 0,
    EmpleadoID INTEGER REFERENCES Cliente(ID),
    FotoID INTEGER REFERENCES Imagen(ID),
    TopeDescuentoLineaFactura REAL
);

CREATE TABLE PermisoFuncionUsuario (
    ID INTEGER PRIMARY KEY,
    UsuarioID INTEGER NOT NULL REFERENCES Usuario(ID),
    CodigoFuncion TEXT NOT NULL,
    SucursalID INTEGER REFERENCES Sucursal(ID)
);

-- Una tabla por entidad; una jerarquía de clases concretas (Cliente, ClienteRetail, ClienteFinalRetail, ClienteMayorista,
-- Empleado) comparte la tabla de su raíz, con la columna Clase que nombra la clase de cada fila.

CREATE TABLE ArqueoCaja (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CajaID INTEGER REFERENCES Caja(ID),
    TipoArqueo INTEGER,
    Fecha TEXT,
    Comentarios TEXT,
    TotalVentasML REAL,
    UsuarioID INTEGER REFERENCES Usuario(ID),
    Auditado INTEGER NOT NULL DEFAULT 0,
    FechaEntrega TEXT,
    ComentariosEntrega TEXT,
    UsuarioEntregaID INTEGER REFERENCES Usuario(ID)
);

CREATE TABLE ArqueoValorCaja (
    ID INTEGER PRIMARY KEY,
    ArqueoCajaID INTEGER NOT NULL REFERENCES ArqueoCaja(ID),
    TipoValorArqueo INTEGER NOT NULL DEFAULT 1,
    TipoMedioPagoID INTEGER REFERENCES TipoMedioPago(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    PlanPagosID INTEGER REFERENCES PlanPagos(ID),
    Nombre TEXT,
    MontoTeorico REAL NOT NULL DEFAULT 0,
    MontoReal REAL NOT NULL DEFAULT 0
);

CREATE TABLE Autorizacion (
    ID INTEGER PRIMARY KEY,
    Fecha TEXT,
    Entidad TEXT,
    IDEntidad INTEGER,
    IDPos INTEGER,
    IDUsuarioAutorizaSistema INTEGER,
    IDUsuarioAutorizaAccion INTEGER,
    TextoAutorizacion TEXT,
    TextoAutorizacionUsuario TEXT
);

CREATE TABLE Banco (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    Codigo TEXT,
    IDPais INTEGER
);

CREATE TABLE Caja (
    ID INTEGER PRIMARY KEY,
    NombreCaja TEXT,
    SucursalID INTEGER REFERENCES Sucursal(ID),
    CajaADondeRemesaID INTEGER REFERENCES Caja(ID),
    GenerarAsientoResumido INTEGER
);

CREATE TABLE CajaFondoFijo (
    ID INTEGER PRIMARY KEY,
    CajaID INTEGER REFERENCES Caja(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    Monto REAL
);

CREATE TABLE Calidad (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    SolicitarPrecioAlFacturar INTEGER,
    Habilitada INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE CanalVenta (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE CategoriaClienteRetail (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    CreditoMaximo REAL,
    Descuento REAL NOT NULL DEFAULT 0,
    ListaPreciosID INTEGER REFERENCES ListaPrecio(ID)
);

CREATE TABLE CategoriaProducto (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE ChequeEmitido (
    ID INTEGER PRIMARY KEY,
    BancoID INTEGER REFERENCES Banco(ID),
    Serie TEXT,
    Numero TEXT,
    Titular TEXT,
    Importe REAL,
    FechaEmision TEXT,
    Vencimiento TEXT,
    Estado INTEGER
);

CREATE TABLE Cliente (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Clase TEXT NOT NULL,
    Nombre TEXT,
    Email TEXT,
    NumeroRegistroImpositivo TEXT,
    CondicionIVA INTEGER,
    EstadoAvisos INTEGER,
    EmpresaCliente TEXT,
    DireccionID INTEGER REFERENCES Direccion(ID),
    Apellido TEXT,
    TipoDocIdentidadID INTEGER REFERENCES TipoDocumentoIdentidad(ID),
    DocumentoIdentidad TEXT,
    CategoriaClienteID INTEGER REFERENCES CategoriaClienteRetail(ID),
    FechaNacimiento TEXT,
    ListaPreciosID INTEGER REFERENCES ListaPrecio(ID),
    DatosEmpresaID INTEGER REFERENCES DatosEmpresa(ID),
    CreditoValor REAL,
    IDMonedaFacturacionDefault INTEGER,
    IDTipoDocDefault INTEGER,
    TerminoPagoDefaultID INTEGER REFERENCES TerminoPago(ID),
    TipoEmpleadoID INTEGER REFERENCES TipoEmpleado(ID),
    EmpleadoHabilitado INTEGER,
    CondicionesFacturacion TEXT,
    CreditoMonedaID INTEGER REFERENCES Moneda(ID),
    LimiteMesMonto REAL,
    LimiteMesUnidades REAL
);

CREATE TABLE ClientePropiedadExterna (
    ID INTEGER PRIMARY KEY,
    ClienteID INTEGER REFERENCES Cliente(ID),
    Sistema TEXT,
    Propiedad TEXT,
    Valor TEXT,
    Autorizado INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ConfiguracionMenuPOS (
    ID INTEGER PRIMARY KEY,
    POSID INTEGER REFERENCES POS(ID),
    TipoDocumentoID INTEGER REFERENCES TipoDocumento(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    PorDefecto INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Costo (
    ID INTEGER PRIMARY KEY,
    SKUEmpresaID INTEGER REFERENCES SKUEmpresa(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    CostoValor REAL,
    Fecha TEXT
);

CREATE TABLE DataImportFormat (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    DataImportType INTEGER,
    Separador TEXT,
    Columnas TEXT
);

CREATE TABLE DatosEmpresa (
    ID INTEGER PRIMARY KEY,
    RazonSocial TEXT
);

CREATE TABLE DatosEmpresaDireccion (
    ID INTEGER PRIMARY KEY,
    DatosEmpresaID INTEGER REFERENCES DatosEmpresa(ID),
    DireccionID INTEGER REFERENCES Direccion(ID),
    TipoDireccion INTEGER
);

CREATE TABLE Deposito (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    SucursalID INTEGER REFERENCES Sucursal(ID)
);

CREATE TABLE Inventario (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    Fecha TEXT NOT NULL,
    DepositoID INTEGER NOT NULL REFERENCES Deposito(ID),
    EsParcial INTEGER NOT NULL DEFAULT 0,
    Filtro TEXT,
    Finalizado INTEGER NOT NULL DEFAULT 0,
    UsuarioID INTEGER REFERENCES Usuario(ID)
);

CREATE TABLE InventarioLinea (
    ID INTEGER PRIMARY KEY,
    InventarioID INTEGER NOT NULL REFERENCES Inventario(ID),
    SKUEmpresaID INTEGER NOT NULL REFERENCES SKUEmpresa(ID),
    CantidadContada REAL NOT NULL DEFAULT 0,
    CantidadSistema REAL NOT NULL DEFAULT 0
);

CREATE TABLE MovimientoStock (
    ID INTEGER PRIMARY KEY,
    SKUEmpresaID INTEGER NOT NULL REFERENCES SKUEmpresa(ID),
    DepositoID INTEGER NOT NULL REFERENCES Deposito(ID),
    Fecha TEXT NOT NULL,
    Cantidad REAL NOT NULL DEFAULT 0,
    Concepto TEXT,
    UsuarioID INTEGER REFERENCES Usuario(ID)
);
CREATE INDEX IX_MovimientoStock_SKU ON MovimientoStock (SKUEmpresaID, DepositoID);

CREATE TABLE PrestamoMercaderia (
    ID INTEGER PRIMARY KEY,
    SucursalID INTEGER REFERENCES Sucursal(ID),
    ClienteID INTEGER REFERENCES Cliente(ID),
    SKUEmpresaID INTEGER NOT NULL REFERENCES SKUEmpresa(ID),
    DepositoID INTEGER REFERENCES Deposito(ID),
    DepositoUbicacionID INTEGER REFERENCES DepositoUbicacion(ID),
    UsuarioID INTEGER REFERENCES Usuario(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    Fecha TEXT NOT NULL,
    FechaDevolucion TEXT,
    EstadoPrestamo INTEGER NOT NULL DEFAULT 1,
    Cantidad INTEGER NOT NULL DEFAULT 1,
    Precio REAL NOT NULL DEFAULT 0,
    Observaciones TEXT
);

CREATE TABLE DepositoUbicacion (
    ID INTEGER PRIMARY KEY,
    DepositoID INTEGER REFERENCES Deposito(ID),
    Pasillo TEXT,
    Estanteria TEXT,
    Estante TEXT
);

CREATE TABLE Direccion (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ClienteID INTEGER REFERENCES Cliente(ID),
    Calle TEXT,
    Numero TEXT,
    Apartamento TEXT,
    Localidad TEXT,
    Ciudad TEXT,
    Estado TEXT,
    Pais TEXT
);

CREATE TABLE DocumentoDatosSecundarios (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    LugarEntrega TEXT
);

CREATE TABLE DocumentoFormulario (
    ID INTEGER PRIMARY KEY,
    DocumentoID INTEGER REFERENCES Factura(ID),
    FormularioNumeradorID INTEGER REFERENCES FormularioNumerador(ID),
    SeriePreImpresa TEXT,
    NumeroPreImpreso INTEGER
);

CREATE TABLE EntradaSalida (
    ID INTEGER PRIMARY KEY,
    UsuarioID INTEGER REFERENCES Usuario(ID),
    TipoEmpleadoID INTEGER REFERENCES TipoEmpleado(ID),
    SucursalID INTEGER REFERENCES Sucursal(ID),
    FechaHora TEXT,
    Entrada TEXT,
    Salida TEXT,
    EsRegistroFalta INTEGER,
    Comentarios TEXT
);

CREATE TABLE EnvioVenta (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EstimadoEntrega TEXT,
    DireccionEnvioID INTEGER REFERENCES Direccion(ID),
    DireccionFacturacionID INTEGER REFERENCES Direccion(ID),
    EstadoEnvioVenta INTEGER,
    Notas TEXT
);

CREATE TABLE EstructuraUnidadGestion (
    ID INTEGER PRIMARY KEY,
    UnidadGestionID INTEGER REFERENCES UnidadGestion(ID),
    CategoriaID INTEGER REFERENCES CategoriaProducto(ID),
    DefineSKU INTEGER,
    OrdenDespliegue INTEGER
);

CREATE TABLE Factura (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    TipoDocumentoID INTEGER REFERENCES TipoDocumento(ID),
    SerieInterna TEXT,
    NumeroInterno INTEGER,
    FechaDocumento TEXT,
    EmpresaID INTEGER REFERENCES Empresa(ID),
    SucursalID INTEGER REFERENCES Sucursal(ID),
    POSID INTEGER REFERENCES POS(ID),
    ClienteID INTEGER REFERENCES Cliente(ID),
    VendedorID INTEGER REFERENCES Usuario(ID),
    TipoEmpleadoVendedorID INTEGER REFERENCES TipoEmpleado(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    ListaPrecioID INTEGER REFERENCES ListaPrecio(ID),
    FidelizacionClienteID INTEGER REFERENCES FidelizacionCliente(ID),
    EnvioVentaID INTEGER REFERENCES EnvioVenta(ID),
    DatosSecundariosID INTEGER REFERENCES DocumentoDatosSecundarios(ID),
    FacturaAnulacionID INTEGER REFERENCES Factura(ID),
    SerieYNumeroFacturaAnulacion TEXT,
    ValeVendidoID INTEGER REFERENCES Vale(ID),
    ValeAutoGeneradoID INTEGER REFERENCES Vale(ID),
    FechaVencimiento TEXT,
    ValorCotizacion REAL,
    NumRegImpositivo TEXT,
    EmpresaCliente TEXT,
    Direccion TEXT,
    Observaciones TEXT,
    Mensaje TEXT,
    OrdenCompraCliente TEXT,
    Dato5 TEXT,
    Descuento REAL,
    DescuentoPromoReglas REAL,
    Redondeo REAL,
    TotalFinalIVAIncl REAL,
    TotalFinalSinIVA REAL,
    Monto REAL,
    MontoGravado REAL,
    ImportePendiente REAL,
    ComisionVendedor REAL,
    ComisionVendedorColor TEXT,
    Suspendida INTEGER,
    IngresoManual INTEGER,
    TeimpoOperativo INTEGER,
    ExpoModoVenta INTEGER,
    ExpoViaTransporte INTEGER,
    ExpoClausulaVenta TEXT,
    IDSucursalFactura INTEGER,
    FechaImpresion TEXT,
    PeriodoFacturacion TEXT,
    CanalVentaID INTEGER REFERENCES CanalVenta(ID),
    CFEEstado INTEGER,
    ComienzoFactura TEXT,
    MotivoNoRegistroCliente INTEGER
);

CREATE TABLE FacturaCompra (
    ID INTEGER PRIMARY KEY,
    ProveedorID INTEGER REFERENCES Proveedor(ID),
    TipoDocumentoID INTEGER REFERENCES TipoDocumento(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    SerieInterna TEXT,
    NumeroInterno INTEGER,
    FechaDocumento TEXT,
    FechaVencimiento TEXT,
    ValorCotizacion REAL,
    Monto REAL,
    Descuento REAL,
    DescuentoPromoReglas REAL,
    Observaciones TEXT,
    OrdenCompraCliente TEXT,
    SucursalID INTEGER REFERENCES Sucursal(ID),
    DepositoID INTEGER REFERENCES Deposito(ID),
    TerminoPagoID INTEGER REFERENCES TerminoPago(ID),
    TotalFinalIVAIncl REAL NOT NULL DEFAULT 0,
    Redondeo REAL NOT NULL DEFAULT 0,
    ImportePendiente REAL,
    NombreProveedor TEXT,
    NumRegImpositivo TEXT,
    Direccion TEXT,
    RatioCostoPlaza REAL
);

CREATE TABLE FacturaCompraVencimiento (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    FacturaCompraID INTEGER REFERENCES FacturaCompra(ID),
    Cuota INTEGER NOT NULL DEFAULT 0,
    FechaVencimiento TEXT NOT NULL,
    Monto REAL NOT NULL DEFAULT 0,
    FechaSaldado TEXT
);

CREATE TABLE FacturaCompraLinea (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    FacturaCompraID INTEGER REFERENCES FacturaCompra(ID),
    SKUEmpresaID INTEGER REFERENCES SKUEmpresa(ID),
    TextoLinea TEXT,
    TextoLote TEXT,
    Cantidad REAL,
    PrecioUnitario REAL,
    PrecioUnitarioLista REAL,
    Descuento1 REAL,
    Descuento2 REAL,
    Impuesto REAL
);

CREATE TABLE FacturaCompraMedioPago (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    FacturaCompraID INTEGER REFERENCES FacturaCompra(ID),
    TipoMedioPagoID INTEGER REFERENCES TipoMedioPago(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    Monto REAL,
    ValorCotizacion REAL,
    Descripcion TEXT,
    ChequeSerie TEXT,
    ChequeNumero TEXT,
    ChequeFecha TEXT,
    ChequeTitular TEXT,
    IDTarjetaCredito INTEGER,
    TarjetaCreditoNumero INTEGER,
    TarjetaCreditoTitular TEXT,
    Dato1 TEXT,
    Dato2 TEXT,
    Dato3 REAL,
    Dato4 TEXT,
    Dato5 TEXT,
    Dato6 TEXT,
    FechaCreacion TEXT,
    FechaModificacion TEXT,
    UsrCreacion TEXT,
    UsrModificacion TEXT
);

CREATE TABLE FacturaLinea (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    FacturaID INTEGER REFERENCES Factura(ID),
    "Index" INTEGER,
    SKUEmpresaID INTEGER REFERENCES SKUEmpresa(ID),
    CodigoSKU TEXT,
    CodigoEscaneado TEXT,
    TextoLinea TEXT,
    TextoLote TEXT,
    Comentario TEXT,
    Cantidad REAL,
    IDUnidadVenta INTEGER,
    UnidadVenta TEXT,
    PrecioUnitario REAL,
    PrecioUnitarioImpuestoInc REAL,
    PrecioUnitarioLista REAL,
    PrecioUnitarioListaImpuestoInc REAL,
    PrecioManual INTEGER,
    Descuento REAL,
    DescuentoAutorizado REAL,
    DescuentoPromoReglas REAL,
    Impuesto REAL,
    PrecioLinea REAL,
    PrecioLineaImpuestoInc REAL,
    FactorPuntos REAL,
    EsSaldo INTEGER,
    ManuallySplitted INTEGER,
    IDFacturaOrigenVenta INTEGER,
    MonedaSimbolo TEXT,
    ProductoPropiedades TEXT,
    CostoSKU REAL
);

CREATE TABLE FacturaMedioPago (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    FacturaID INTEGER REFERENCES Factura(ID),
    TipoMedioPagoID INTEGER REFERENCES TipoMedioPago(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    Monto REAL,
    ValorCotizacion REAL,
    IDCotizacion INTEGER,
    Descripcion TEXT,
    Detalle TEXT,
    FechaCreacion TEXT,
    FechaModificacion TEXT,
    UsrCreacion TEXT,
    UsrModificacion TEXT,
    Dato1 TEXT,
    Dato2 TEXT,
    Dato3 REAL,
    Dato4 TEXT,
    Dato5 TEXT,
    Dato6 TEXT,
    EfectivoComentarios TEXT,
    ExternoComentarios TEXT,
    ExternoNumero TEXT,
    ExternoVencimiento TEXT,
    ChequeBancoID INTEGER REFERENCES Banco(ID),
    ChequeSerie TEXT,
    ChequeNumero TEXT,
    ChequeFecha TEXT,
    ChequeTitular TEXT,
    ChequeCodigoAutorizacion TEXT,
    TarjetaCreditoBancoID INTEGER REFERENCES Banco(ID),
    TarjetaCreditoPlanPagosID INTEGER REFERENCES PlanPagos(ID),
    TarjetaCreditoPromocionFinancieraID INTEGER REFERENCES PromocionFinanciera(ID),
    TarjetaCreditoCodigo TEXT,
    TarjetaCreditoNumero INTEGER,
    TarjetaCreditoTitular TEXT,
    TarjetaCreditoVencimiento TEXT,
    TarjetaCreditoBIN TEXT,
    TarjetaCreditoTipoTarjeta INTEGER,
    TarjetaCreditoTipoCuenta TEXT,
    TarjetaCreditoEsDebito INTEGER,
    TarjetaCreditoEsDevolucion INTEGER,
    TarjetaCreditoLecturaManual INTEGER,
    TarjetaCreditoAutorizacion TEXT,
    TarjetaCreditoAutorizacionExterna INTEGER,
    TarjetaCreditoAutorizacionManual INTEGER,
    TarjetaCreditoCodComercio TEXT,
    TarjetaCreditoIDTerminal TEXT,
    TarjetaCreditoLote INTEGER,
    TarjetaCreditoNroTicket TEXT,
    TarjetaCreditoNroDGI TEXT,
    TarjetaCreditoDocIdentidad TEXT,
    TarjetaCreditoDocTransact TEXT,
    TarjetaCreditoDevIVATexto TEXT,
    TarjetaCreditoFechaCobro TEXT,
    TarjetaCreditoMontoArancel REAL,
    TarjetaCreditoMontoInteres REAL,
    TarjetaCreditoMontoAbsInteresBanco REAL,
    TarjetaCreditoMontoAbsInteresEmpresa REAL,
    MontoInteserClienteTemp REAL NOT NULL DEFAULT 0,
    TarjetaCreditoMontoDtoEstadoCta REAL,
    TarjetaCreditoMontoDtoFactura REAL,
    TarjetaCreditoMontoReintegroImp REAL,
    TarjetaCreditoTextoReintegroImp TEXT,
    ValeID INTEGER REFERENCES Vale(ID),
    TarjetaFidFidelizacionClienteID INTEGER REFERENCES FidelizacionCliente(ID)
);

CREATE TABLE FacturaTerminoPago (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    FacturaID INTEGER REFERENCES Factura(ID),
    TerminoPagoID INTEGER REFERENCES TerminoPago(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    Monto REAL,
    Descripcion TEXT
);

CREATE TABLE FacturaVencimiento (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    FacturaID INTEGER REFERENCES Factura(ID),
    Cuota INTEGER,
    FechaVencimiento TEXT,
    Monto REAL,
    FechaSaldado TEXT,
    FechaMoraFacturada TEXT
);

CREATE TABLE FallaMercaderia (
    ID INTEGER PRIMARY KEY,
    IDFallaSKU INTEGER,
    Nombre TEXT
);

CREATE TABLE FidelizacionCliente (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ClienteRetailID INTEGER REFERENCES Cliente(ID),
    TarjetaFidelizacionID INTEGER REFERENCES TarjetaFidelizacion(ID),
    Numero INTEGER,
    Puntos REAL,
    Vencimiento TEXT
);

CREATE TABLE FormularioNumerador (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    IDImpresora INTEGER,
    UltimaSerieImpresa TEXT,
    UltimoNumeroImpreso INTEGER
);

CREATE TABLE AnulacionFormulario (
    ID INTEGER PRIMARY KEY,
    Fecha TEXT NOT NULL,
    FormularioNumeradorID INTEGER REFERENCES FormularioNumerador(ID),
    SeriePreImpresa TEXT,
    NumeroPreImpreso INTEGER NOT NULL,
    MotivoReimpresionDocumentoID INTEGER REFERENCES MotivoReimpresionDocumento(ID),
    POSID INTEGER REFERENCES POS(ID),
    UsuarioID INTEGER REFERENCES Usuario(ID),
    Comentarios TEXT,
    DocumentoID INTEGER REFERENCES Factura(ID),
    PorReimpresion INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE GadgetUsuario (
    ID INTEGER PRIMARY KEY,
    UsuarioID INTEGER REFERENCES Usuario(ID),
    ImplGadget TEXT,
    Pagina INTEGER,
    PosicionX REAL,
    PosicionY REAL,
    Width REAL,
    Height REAL,
    Settings TEXT
);

CREATE TABLE Imagen (
    ID INTEGER PRIMARY KEY,
    ProductoID INTEGER REFERENCES Producto(ID),
    VarianteID INTEGER REFERENCES Variante(ID),
    Img BLOB,
    Thumbnail BLOB,
    URL TEXT
);

CREATE TABLE Impuesto (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    Tasa REAL
);

CREATE TABLE ListaPrecio (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE EmpleadoLimiteUG (
    ID INTEGER PRIMARY KEY,
    EmpleadoID INTEGER NOT NULL REFERENCES Cliente(ID),
    UnidadGestionID INTEGER NOT NULL REFERENCES UnidadGestion(ID),
    LimiteMesUnidades REAL NOT NULL DEFAULT 0
);

CREATE TABLE CuponDescuento (
    ID INTEGER PRIMARY KEY,
    ClienteID INTEGER REFERENCES Cliente(ID),
    Email TEXT,
    Codigo TEXT NOT NULL,
    Descuento REAL NOT NULL DEFAULT 0,
    FechaEmision TEXT NOT NULL,
    Vencimiento TEXT NOT NULL,
    Usado INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE PrecioSKU (
    ID INTEGER PRIMARY KEY,
    ListaPrecioID INTEGER NOT NULL REFERENCES ListaPrecio(ID),
    SKUEmpresaID INTEGER REFERENCES SKUEmpresa(ID),
    ProductoEmpresaID INTEGER REFERENCES ProductoEmpresa(ID),
    MonedaID INTEGER NOT NULL REFERENCES Moneda(ID),
    Precio REAL NOT NULL DEFAULT 0
);
CREATE INDEX IX_PrecioSKU_SKU ON PrecioSKU (SKUEmpresaID, ListaPrecioID);

CREATE TABLE ListaPrecioSucursal (
    ID INTEGER PRIMARY KEY,
    ListaPrecioID INTEGER REFERENCES ListaPrecio(ID),
    SucursalID INTEGER REFERENCES Sucursal(ID),
    Ordenbusqueda INTEGER
);

CREATE TABLE Moneda (
    ID INTEGER PRIMARY KEY,
    Codigo TEXT,
    Simbolo TEXT,
    Nombre TEXT
);

CREATE TABLE MonedaCotizacion (
    ID INTEGER PRIMARY KEY,
    MonedaID INTEGER REFERENCES Moneda(ID),
    Fecha TEXT NOT NULL,
    Compra REAL NOT NULL DEFAULT 0,
    Venta REAL NOT NULL DEFAULT 0
);

CREATE TABLE MotivoReimpresionDocumento (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE MovimientoCaja (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CajaID INTEGER REFERENCES Caja(ID),
    TipoMovimientoCajaID INTEGER REFERENCES TipoMovimientoCaja(ID),
    TipoMedioPagoID INTEGER REFERENCES TipoMedioPago(ID),
    PlanPagosID INTEGER REFERENCES PlanPagos(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    Monto REAL NOT NULL DEFAULT 0,
    Cotizacion REAL NOT NULL DEFAULT 0,
    FechaHora TEXT NOT NULL,
    Descripcion TEXT,
    NroComprobante TEXT,
    UsuarioID INTEGER REFERENCES Usuario(ID),
    BatchID TEXT,
    Manual INTEGER NOT NULL DEFAULT 0,
    Extornado INTEGER NOT NULL DEFAULT 0,
    FacturaMedioPagoID INTEGER REFERENCES FacturaMedioPago(ID),
    IDDocumento INTEGER,
    ArqueoCajaID INTEGER REFERENCES ArqueoCaja(ID)
);

CREATE TABLE MovimientoCajaCheque (
    ID INTEGER PRIMARY KEY,
    MovimientoCajaID INTEGER NOT NULL REFERENCES MovimientoCaja(ID),
    FacturaMedioPagoID INTEGER NOT NULL REFERENCES FacturaMedioPago(ID)
);

CREATE TABLE Orden (
    ID INTEGER PRIMARY KEY,
    ProveedorID INTEGER REFERENCES Proveedor(ID),
    NroOrdenProveedor TEXT,
    Fecha TEXT NOT NULL,
    Finalizado INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE OrdenLinea (
    ID INTEGER PRIMARY KEY,
    OrdenID INTEGER REFERENCES Orden(ID),
    SKUEmpresaID INTEGER REFERENCES SKUEmpresa(ID),
    Cantidad REAL NOT NULL DEFAULT 0,
    PrecioUnitario REAL NOT NULL DEFAULT 0
);

CREATE TABLE OrdenEntregaParcial (
    ID INTEGER PRIMARY KEY,
    OrdenID INTEGER REFERENCES Orden(ID),
    NroDocProveedor TEXT,
    Fecha TEXT NOT NULL,
    IDFacturaCompra INTEGER
);

CREATE TABLE OrdenWeb (
    ID INTEGER PRIMARY KEY,
    NumeroTracking TEXT,
    Estado INTEGER NOT NULL DEFAULT 0,
    TipoPickup INTEGER NOT NULL DEFAULT 0,
    IDSucursalRetiro INTEGER,
    SucursalRetiroNombre TEXT,
    PersonaPickup TEXT,
    MailCliente TEXT,
    Observaciones TEXT,
    IDFactura INTEGER
);

CREATE TABLE OrdenWebLinea (
    ID INTEGER PRIMARY KEY,
    OrdenWebID INTEGER REFERENCES OrdenWeb(ID),
    SKUEmpresaID INTEGER REFERENCES SKUEmpresa(ID),
    IDSucursalOrigen INTEGER,
    Cantidad REAL NOT NULL DEFAULT 0,
    Reservado INTEGER DEFAULT 0,
    Alertado INTEGER NOT NULL DEFAULT 0,
    IDRemito INTEGER
);

CREATE TABLE Parametro (
    ID INTEGER PRIMARY KEY,
    Codigo TEXT,
    Nombre TEXT
);

CREATE TABLE ParametroInst (
    ID INTEGER PRIMARY KEY,
    ParametroID INTEGER REFERENCES Parametro(ID),
    SucursalID INTEGER REFERENCES Sucursal(ID),
    POSID INTEGER REFERENCES POS(ID),
    ValorPrimitivo TEXT,
    ValorID INTEGER REFERENCES ParametroValor(ID)
);

CREATE TABLE ParametroValor (
    ID INTEGER PRIMARY KEY,
    ParametroID INTEGER REFERENCES Parametro(ID),
    Codigo TEXT,
    Valor TEXT
);

CREATE TABLE Pedido (
    ID INTEGER PRIMARY KEY,
    SucursalOrigenID INTEGER REFERENCES Sucursal(ID),
    SucursalDestinoID INTEGER REFERENCES Sucursal(ID),
    Fecha TEXT NOT NULL,
    EstadoPedido INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE PedidoLinea (
    ID INTEGER PRIMARY KEY,
    PedidoID INTEGER NOT NULL REFERENCES Pedido(ID),
    SKUEmpresaID INTEGER NOT NULL REFERENCES SKUEmpresa(ID),
    Cantidad REAL NOT NULL DEFAULT 0,
    CantidadServida REAL NOT NULL DEFAULT 0
);

CREATE TABLE PlanPagos (
    ID INTEGER PRIMARY KEY,
    TarjetaCreditoID INTEGER REFERENCES TarjetaCredito(ID),
    Cuotas INTEGER NOT NULL DEFAULT 0,
    Arancel REAL NOT NULL DEFAULT 0,
    Interes REAL NOT NULL DEFAULT 0,
    InteresPagaCliente REAL NOT NULL DEFAULT 0,
    PorcentajeInteresAbsorcionCliente REAL NOT NULL DEFAULT 0,
    PorcentajeInteresAbsorcionEmpresa REAL NOT NULL DEFAULT 0,
    ImporteDesde REAL,
    ImporteHasta REAL,
    MostrarComoPromo INTEGER NOT NULL DEFAULT 0,
    Nombre TEXT
);

CREATE TABLE Producto (
    ID INTEGER PRIMARY KEY,
    CodigoInterno TEXT,
    Descripcion TEXT,
    DescripcionCompleta TEXT,
    TipoProductoID INTEGER REFERENCES TipoProducto(ID),
    TemporadaID INTEGER REFERENCES Temporada(ID),
    UsaLote INTEGER NOT NULL DEFAULT 0,
    ContabilizaStockDefecto INTEGER NOT NULL DEFAULT 0,
    ImagenPrincipalID INTEGER REFERENCES Imagen(ID),
    ProductoSustitutoID INTEGER REFERENCES Producto(ID),
    Nombre TEXT,
    UnidadGestionID INTEGER REFERENCES UnidadGestion(ID),
    DatosTecnicos TEXT,
    URLVideo TEXT,
    UnidadMedidaID INTEGER REFERENCES UnidadMedida(ID),
    CambiarDescripcion INTEGER NOT NULL DEFAULT 0,
    CambiarPrecio INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE UnidadMedida (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    CantDecimales INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ProductoEmpresa (
    ID INTEGER PRIMARY KEY,
    ProductoID INTEGER REFERENCES Producto(ID),
    EmpresaID INTEGER REFERENCES Empresa(ID),
    ImpuestoID INTEGER REFERENCES Impuesto(ID),
    CostoID INTEGER REFERENCES Costo(ID),
    CostoNivelProducto INTEGER NOT NULL DEFAULT 0,
    HabilitadoVenta INTEGER NOT NULL DEFAULT 0,
    SaldoNivelProducto INTEGER NOT NULL DEFAULT 0,
    Activo INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE ProductoRelacionado (
    ID INTEGER PRIMARY KEY,
    ProductoOrigenID INTEGER REFERENCES Producto(ID),
    ProductoDestinoID INTEGER REFERENCES Producto(ID)
);

CREATE TABLE Promocion (
    ID INTEGER PRIMARY KEY,
    TipoPromocionComision INTEGER NOT NULL DEFAULT 0,
    Color TEXT,
    Nombre TEXT,
    Descuento REAL NOT NULL DEFAULT 0,
    CantidadMinima INTEGER NOT NULL DEFAULT 0,
    ProductoEmpresaID INTEGER REFERENCES ProductoEmpresa(ID),
    Accion TEXT
);

CREATE TABLE PromocionAplicada (
    ID INTEGER PRIMARY KEY,
    PromocionID INTEGER REFERENCES Promocion(ID),
    PromocionesGrupoID INTEGER REFERENCES PromocionesGrupo(ID),
    Descuento REAL NOT NULL DEFAULT 0,
    FacturaID INTEGER REFERENCES Factura(ID),
    FacturaLineaID INTEGER REFERENCES FacturaLinea(ID)
);

CREATE TABLE PromocionEnGrupo (
    ID INTEGER PRIMARY KEY,
    PromocionID INTEGER REFERENCES Promocion(ID),
    PromocionesGrupoID INTEGER REFERENCES PromocionesGrupo(ID),
    Habilitada INTEGER NOT NULL DEFAULT 0,
    DeshabilitarPlanPagosConDtoFactura INTEGER NOT NULL DEFAULT 0,
    DeshabilitarPlanPagosCuotasMayor INTEGER NOT NULL DEFAULT 0,
    PorcentajeComision REAL NOT NULL DEFAULT 0,
    ImporteMinimo REAL,
    TipoEmpleadoID INTEGER REFERENCES TipoEmpleado(ID)
);

CREATE TABLE PromocionesGrupo (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    SucursalID INTEGER REFERENCES Sucursal(ID)
);

CREATE TABLE PromocionFinanciera (
    ID INTEGER PRIMARY KEY,
    PlanPagosID INTEGER REFERENCES PlanPagos(ID),
    BancoID INTEGER REFERENCES Banco(ID),
    InteresPagaCliente REAL NOT NULL DEFAULT 0,
    DescuentoEnFactura REAL,
    DescuentoEstadoCuenta REAL,
    TopeReintegro REAL,
    ImporteDesde REAL,
    ImporteHasta REAL,
    PorcentajeInteresAbsorcionBanco REAL,
    PorcentajeInteresAbsorcionCliente REAL NOT NULL DEFAULT 0,
    PorcentajeInteresAbsorcionEmpresa REAL NOT NULL DEFAULT 0,
    Lunes INTEGER NOT NULL DEFAULT 0,
    Martes INTEGER NOT NULL DEFAULT 0,
    Miercoles INTEGER NOT NULL DEFAULT 0,
    Jueves INTEGER NOT NULL DEFAULT 0,
    Viernes INTEGER NOT NULL DEFAULT 0,
    Sabado INTEGER NOT NULL DEFAULT 0,
    Domingo INTEGER NOT NULL DEFAULT 0,
    SucursalID INTEGER REFERENCES Sucursal(ID),
    FechaDesde TEXT,
    FechaHasta TEXT,
    Nombre TEXT
);

CREATE TABLE PropiedadExternaFactura (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    FacturaID INTEGER REFERENCES Factura(ID),
    IDSistema TEXT,
    ImagenSistema TEXT,
    IDPropiedad TEXT,
    Propiedad TEXT,
    Resultado TEXT,
    Autorizado INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Proveedor (
    ID INTEGER PRIMARY KEY,
    Codigo TEXT,
    NumRegImpositivo TEXT,
    Notas TEXT,
    Email TEXT,
    DatosEmpresaID INTEGER REFERENCES DatosEmpresa(ID),
    Nombre TEXT
);

CREATE TABLE Recibo (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EmpresaID INTEGER REFERENCES Empresa(ID),
    SucursalID INTEGER REFERENCES Sucursal(ID),
    ClienteID INTEGER REFERENCES Cliente(ID),
    ProveedorID INTEGER REFERENCES Proveedor(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    UsuarioCobradorID INTEGER REFERENCES Usuario(ID),
    MontoTotal REAL NOT NULL DEFAULT 0,
    MontoPendienteAsignar REAL NOT NULL DEFAULT 0,
    Dato5 TEXT,
    Dato6 TEXT,
    TipoDocumentoID INTEGER REFERENCES TipoDocumento(ID),
    SerieInterna TEXT,
    NumeroInterno INTEGER,
    FechaDocumento TEXT NOT NULL,
    FechaImpresion TEXT
);

CREATE TABLE ReciboDocumentoPago (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ReciboID INTEGER REFERENCES Recibo(ID),
    IDDocumentoPago INTEGER NOT NULL DEFAULT 0,
    MontoPago REAL NOT NULL DEFAULT 0,
    ValorCotizacion REAL NOT NULL DEFAULT 0,
    PagaReciboACuenta INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ReciboMedioPago (
    ID INTEGER PRIMARY KEY,
    ReciboID INTEGER REFERENCES Recibo(ID),
    TipoMedioPagoID INTEGER REFERENCES TipoMedioPago(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    Monto REAL NOT NULL DEFAULT 0,
    ValorCotizacion REAL NOT NULL DEFAULT 0,
    IDCotizacion INTEGER,
    Descripcion TEXT,
    FechaCreacion TEXT NOT NULL,
    ChequeBancoID INTEGER REFERENCES Banco(ID),
    ChequeSerie TEXT,
    ChequeNumero TEXT,
    ChequeFecha TEXT,
    ChequeTitular TEXT,
    ExternoNumero TEXT,
    TarjetaCreditoBancoID INTEGER REFERENCES Banco(ID),
    TarjetaCreditoPlanPagosID INTEGER REFERENCES PlanPagos(ID),
    TarjetaCreditoPromocionFinancieraID INTEGER REFERENCES PromocionFinanciera(ID),
    TarjetaCreditoCodigo TEXT,
    TarjetaCreditoNumero INTEGER,
    TarjetaCreditoTitular TEXT,
    TarjetaCreditoVencimiento TEXT,
    TarjetaCreditoBIN TEXT,
    TarjetaCreditoTipoTarjeta INTEGER NOT NULL DEFAULT 0,
    TarjetaCreditoTipoCuenta TEXT,
    TarjetaCreditoEsDebito INTEGER NOT NULL DEFAULT 0,
    TarjetaCreditoEsDevolucion INTEGER NOT NULL DEFAULT 0,
    TarjetaCreditoLecturaManual INTEGER NOT NULL DEFAULT 0,
    TarjetaCreditoAutorizacion TEXT,
    TarjetaCreditoAutorizacionExterna INTEGER NOT NULL DEFAULT 0,
    TarjetaCreditoAutorizacionManual INTEGER NOT NULL DEFAULT 0,
    TarjetaCreditoCodComercio TEXT,
    TarjetaCreditoIDTerminal TEXT,
    TarjetaCreditoLote INTEGER,
    TarjetaCreditoNroTicket TEXT,
    TarjetaCreditoDocIdentidad TEXT,
    TarjetaCreditoDocTransact TEXT,
    TarjetaCreditoDevIVATexto TEXT,
    TarjetaCreditoMontoReintegroImp REAL,
    TarjetaCreditoTextoReintegroImp TEXT,
    ValeID INTEGER REFERENCES Vale(ID),
    TarjetaFidFidelizacionClienteID INTEGER REFERENCES FidelizacionCliente(ID)
);

CREATE TABLE ReciboVencimientoPago (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ReciboID INTEGER REFERENCES Recibo(ID),
    IDVencimiento INTEGER,
    IDVencimientoCompra INTEGER,
    IDFacturaTEMP INTEGER,
    MontoPago REAL NOT NULL DEFAULT 0,
    ImporteDescuento REAL NOT NULL DEFAULT 0,
    ValorCotizacion REAL NOT NULL DEFAULT 0
);

CREATE TABLE Remito (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EstadoRemito INTEGER NOT NULL DEFAULT 0,
    ClienteID INTEGER REFERENCES Cliente(ID),
    SucursalOrigenID INTEGER REFERENCES Sucursal(ID),
    SucursalDestinoID INTEGER REFERENCES Sucursal(ID),
    TipoDocumentoID INTEGER REFERENCES TipoDocumento(ID),
    SerieInterna TEXT,
    NumeroInterno INTEGER,
    FechaDocumento TEXT NOT NULL,
    DepositoOrigenID INTEGER REFERENCES Deposito(ID),
    FechaEnvio TEXT,
    FacturaID INTEGER REFERENCES Factura(ID),
    FechaImpresion TEXT
);

CREATE TABLE RemitoLinea (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    RemitoID INTEGER NOT NULL REFERENCES Remito(ID),
    SKUEmpresaID INTEGER NOT NULL REFERENCES SKUEmpresa(ID),
    Cantidad REAL NOT NULL DEFAULT 0
);

CREATE TABLE ReporteLayout (
    ID INTEGER PRIMARY KEY,
    TipoReporte INTEGER NOT NULL DEFAULT 0,
    Archivo TEXT,
    PorDefecto INTEGER NOT NULL DEFAULT 0,
    Nombre TEXT
);

CREATE TABLE Rol (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE UsuarioRol (
    ID INTEGER PRIMARY KEY,
    UsuarioID INTEGER NOT NULL REFERENCES Usuario(ID),
    RolID INTEGER NOT NULL REFERENCES Rol(ID),
    SucursalID INTEGER REFERENCES Sucursal(ID)
);

CREATE TABLE SKU (
    ID INTEGER PRIMARY KEY,
    ProductoID INTEGER REFERENCES Producto(ID),
    TalleID INTEGER REFERENCES Talle(ID),
    VarianteID INTEGER REFERENCES Variante(ID),
    EsSaldo INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE SKUCodigoBarras (
    ID INTEGER PRIMARY KEY,
    SKUEmpresaID INTEGER REFERENCES SKUEmpresa(ID),
    CodigoBarras TEXT,
    EsInterno INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE SKUComponente (
    ID INTEGER PRIMARY KEY,
    SKUEmpresaID INTEGER REFERENCES SKUEmpresa(ID),
    ComponenteID INTEGER REFERENCES SKUEmpresa(ID),
    Cantidad REAL NOT NULL DEFAULT 0
);

CREATE TABLE SKUEmpresa (
    ID INTEGER PRIMARY KEY,
    SKUID INTEGER REFERENCES SKU(ID),
    ProductoEmpresaID INTEGER REFERENCES ProductoEmpresa(ID),
    CalidadID INTEGER REFERENCES Calidad(ID),
    Nombre TEXT,
    CodigoInternoID INTEGER REFERENCES SKUCodigoBarras(ID),
    CostoID INTEGER REFERENCES Costo(ID),
    EstadoSKU INTEGER NOT NULL DEFAULT 0,
    EsSaldo INTEGER NOT NULL DEFAULT 0,
    IDUnidadVentas INTEGER,
    PacksMayorista INTEGER
);

CREATE TABLE SucursalEmpleadosFijos (
    ID INTEGER PRIMARY KEY,
    SucursalID INTEGER REFERENCES Sucursal(ID),
    EmpleadoID INTEGER REFERENCES Cliente(ID),
    TipoEmpleadoID INTEGER REFERENCES TipoEmpleado(ID)
);

CREATE TABLE SucursalEmpleadosVar (
    ID INTEGER PRIMARY KEY,
    SucursalID INTEGER REFERENCES Sucursal(ID),
    EmpleadoID INTEGER REFERENCES Cliente(ID),
    TipoEmpleadoID INTEGER REFERENCES TipoEmpleado(ID),
    VigenciaDesde TEXT NOT NULL,
    VigenciaHasta TEXT,
    Comentarios TEXT
);

CREATE TABLE Talle (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    Orden INTEGER NOT NULL DEFAULT 0,
    Valor1 TEXT,
    Valor2 TEXT
);

CREATE TABLE TarjetaCredito (
    ID INTEGER PRIMARY KEY,
    Codigo TEXT,
    TipoTarjeta INTEGER NOT NULL DEFAULT 0,
    ImagenID INTEGER REFERENCES Imagen(ID),
    Nombre TEXT
);

CREATE TABLE TarjetaFidelizacion (
    ID INTEGER PRIMARY KEY,
    TasaConversionPuntosML REAL NOT NULL DEFAULT 0,
    Nombre TEXT
);

CREATE TABLE Temporada (
    ID INTEGER PRIMARY KEY,
    Activo INTEGER NOT NULL DEFAULT 0,
    Nombre TEXT
);

CREATE TABLE TerminoPago (
    ID INTEGER PRIMARY KEY,
    PtajePagoContado REAL NOT NULL DEFAULT 0,
    DiasVencimientoFactura INTEGER NOT NULL DEFAULT 0,
    Dato4 TEXT,
    Nombre TEXT
);

CREATE TABLE TerminoPagoEmpresa (
    ID INTEGER PRIMARY KEY,
    TerminoPagoID INTEGER REFERENCES TerminoPago(ID),
    EmpresaID INTEGER REFERENCES Empresa(ID)
);

CREATE TABLE TipoDocumento (
    ID INTEGER PRIMARY KEY,
    Codigo TEXT,
    Tipo INTEGER NOT NULL DEFAULT 0,
    Modo INTEGER NOT NULL DEFAULT 0,
    ModoImpresion INTEGER NOT NULL DEFAULT 0,
    CondicionIVA INTEGER NOT NULL DEFAULT 0,
    MonedaID INTEGER REFERENCES Moneda(ID),
    EsContado INTEGER NOT NULL DEFAULT 0,
    EsCredito INTEGER NOT NULL DEFAULT 0,
    EsDevolucion INTEGER NOT NULL DEFAULT 0,
    EsCFE INTEGER NOT NULL DEFAULT 0,
    EsExpo INTEGER NOT NULL DEFAULT 0,
    Fiscal INTEGER NOT NULL DEFAULT 0,
    Manual INTEGER NOT NULL DEFAULT 0,
    CalculaImpuestos INTEGER NOT NULL DEFAULT 0,
    MueveStock INTEGER NOT NULL DEFAULT 0,
    RequiereFactura INTEGER NOT NULL DEFAULT 0,
    ImpresionEnRollo INTEGER NOT NULL DEFAULT 0,
    CantLineasFormulario INTEGER NOT NULL DEFAULT 0,
    ImagenMenuID INTEGER REFERENCES Imagen(ID),
    TipoDocGeneracionValeID INTEGER REFERENCES TipoDocumento(ID),
    TipoDocumentoContraDocumentoID INTEGER REFERENCES TipoDocumento(ID),
    Nombre TEXT
);

CREATE TABLE TipoDocumentoIdentidad (
    ID INTEGER PRIMARY KEY,
    Mascara TEXT,
    Nombre TEXT
);

CREATE TABLE TipoEmpleado (
    ID INTEGER PRIMARY KEY,
    PuedeSerVendedorFactura INTEGER NOT NULL DEFAULT 0,
    Nombre TEXT,
    HabilitadoControlHorario INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE TipoMedioPago (
    ID INTEGER PRIMARY KEY,
    Codigo TEXT,
    TipoMPago INTEGER NOT NULL DEFAULT 0,
    EsDepositable INTEGER NOT NULL DEFAULT 0,
    HabilitadoCobranza INTEGER NOT NULL DEFAULT 0,
    SolicitarEnArqueo INTEGER NOT NULL DEFAULT 1,
    CierreCajaNegativo INTEGER NOT NULL DEFAULT 0,
    ModificarCobranzaCajaCerrada INTEGER NOT NULL DEFAULT 0,
    Nombre TEXT
);

CREATE TABLE TipoMedioPagoEmpresa (
    ID INTEGER PRIMARY KEY,
    TipoMedioPagoID INTEGER REFERENCES TipoMedioPago(ID),
    EmpresaID INTEGER REFERENCES Empresa(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    MensajeCobranza TEXT
);

CREATE TABLE TipoMovimientoCaja (
    ID INTEGER PRIMARY KEY,
    Codigo TEXT,
    Signo INTEGER NOT NULL DEFAULT 0,
    RequiereDescripcion INTEGER NOT NULL DEFAULT 0,
    RolAutorizaID INTEGER REFERENCES Rol(ID),
    EsDeposito INTEGER NOT NULL DEFAULT 0,
    HabilitadoMovimientoManual INTEGER NOT NULL DEFAULT 0,
    Nombre TEXT
);

CREATE TABLE TipoProducto (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE UnidadGestion (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    UsaTalles INTEGER NOT NULL DEFAULT 0,
    Habilitada INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE VistaGrilla (
    ID INTEGER PRIMARY KEY,
    Ventana TEXT NOT NULL,
    Nombre TEXT,
    UsuarioID INTEGER REFERENCES Usuario(ID),
    Publica INTEGER NOT NULL DEFAULT 0,
    Layout TEXT
);

CREATE TABLE Vale (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ClienteID INTEGER REFERENCES Cliente(ID),
    SucursalID INTEGER REFERENCES Sucursal(ID),
    MonedaID INTEGER REFERENCES Moneda(ID),
    MontoIVAInc REAL NOT NULL DEFAULT 0,
    MontoSinIVA REAL NOT NULL DEFAULT 0,
    Vencimiento TEXT,
    FechaUso TEXT,
    FechaCancelacion TEXT,
    CodigoGiftCard TEXT,
    Comentarios TEXT,
    VersionApp TEXT,
    UsoValeVencidoAutorizadoPor INTEGER,
    TipoDocumentoID INTEGER REFERENCES TipoDocumento(ID),
    SerieInterna TEXT,
    NumeroInterno INTEGER,
    FechaDocumento TEXT NOT NULL
);

CREATE TABLE ValorCategoria (
    ID INTEGER PRIMARY KEY,
    ProductoID INTEGER REFERENCES Producto(ID),
    SKUID INTEGER REFERENCES SKU(ID),
    CategoriaID INTEGER REFERENCES CategoriaProducto(ID),
    Valor TEXT
);

CREATE TABLE VariableNegocio (
    ID INTEGER PRIMARY KEY,
    Codigo TEXT,
    Nombre TEXT,
    Valor TEXT,
    VigenciaDesde TEXT,
    VigenciaHasta TEXT
);

CREATE TABLE Variante (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE TipoDocumentoRol (
    ID INTEGER PRIMARY KEY,
    TipoDocumentoID INTEGER NOT NULL REFERENCES TipoDocumento(ID),
    RolID INTEGER NOT NULL REFERENCES Rol(ID)
);

-- Cobranza: planes de pago habilitados por sucursal, numeradores de documentos y mapeo de impresoras por POS.
CREATE TABLE PlanPagosSucursal (
    ID INTEGER PRIMARY KEY,
    PlanPagosID INTEGER NOT NULL REFERENCES PlanPagos(ID),
    SucursalID INTEGER NOT NULL REFERENCES Sucursal(ID)
);

CREATE TABLE NumeradorDocumento (
    ID INTEGER PRIMARY KEY,
    TipoDocumentoID INTEGER REFERENCES TipoDocumento(ID),
    Codigo TEXT,
    Serie TEXT,
    UltimoNumero INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE GrupoComisionesSucursal (
    ID INTEGER PRIMARY KEY,
    SucursalID INTEGER NOT NULL REFERENCES Sucursal(ID),
    PromocionesGrupoID INTEGER NOT NULL REFERENCES PromocionesGrupo(ID),
    VigenciaDesde TEXT NOT NULL,
    VigenciaHasta TEXT
);

CREATE TABLE MapeoImpresoraLocal (
    ID INTEGER PRIMARY KEY,
    POSID INTEGER NOT NULL REFERENCES POS(ID),
    TipoDocumentoID INTEGER REFERENCES TipoDocumento(ID),
    NombreImpresoraSistema TEXT,
    IsImpresionCustomizada INTEGER NOT NULL DEFAULT 0,
    IDReporteLayout INTEGER REFERENCES ReporteLayout(ID),
    ParamsImpresora TEXT,
    ImplImprimible INTEGER,
    DireccionIPImpresora TEXT,
    Opciones TEXT,
    IDImpresoraVirtual INTEGER REFERENCES FormularioNumerador(ID),
    IsImpresoraTicketCambio INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE PromocionEnGrupoPlanPagos (
    ID INTEGER PRIMARY KEY,
    PromocionEnGrupoID INTEGER NOT NULL REFERENCES PromocionEnGrupo(ID),
    PlanPagosID INTEGER NOT NULL REFERENCES PlanPagos(ID)
);

CREATE TABLE PromocionEnGrupoPromocionFinanciera (
    ID INTEGER PRIMARY KEY,
    PromocionEnGrupoID INTEGER NOT NULL REFERENCES PromocionEnGrupo(ID),
    PromocionFinancieraID INTEGER NOT NULL REFERENCES PromocionFinanciera(ID)
);

CREATE TABLE HuellaUsuario (
    ID INTEGER PRIMARY KEY,
    UsuarioID INTEGER NOT NULL REFERENCES Usuario(ID),
    Dedo INTEGER NOT NULL,
    Minucias BLOB
);

CREATE TABLE ConfiguracionCampoDato (
    ID INTEGER PRIMARY KEY,
    Entidad TEXT NOT NULL,
    Campo TEXT NOT NULL,
    Visible INTEGER NOT NULL DEFAULT 1,
    Obligatorio INTEGER NOT NULL DEFAULT 0
);

-- Propiedades de las interfaces de la sucursal (secuenciales y carpeta de la interfaz con el shopping).
CREATE TABLE Propiedades_Sucursal (
    ID INTEGER PRIMARY KEY,
    ID_SUCURSAL INTEGER NOT NULL REFERENCES Sucursal(ID),
    Interfaz TEXT,
    Clave TEXT NOT NULL,
    Valor TEXT,
    UNIQUE (ID_SUCURSAL, Clave)
);

CREATE TABLE Notificacion (
    ID INTEGER PRIMARY KEY,
    UsuarioOrigenID INTEGER REFERENCES Usuario(ID),
    SucursalDestinoID INTEGER REFERENCES Sucursal(ID),
    Fecha TEXT NOT NULL,
    Tipo INTEGER NOT NULL DEFAULT 0,
    Asunto TEXT,
    Mensaje TEXT,
    Leida INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ObjetivoSucursal (
    ID INTEGER PRIMARY KEY,
    SucursalID INTEGER NOT NULL REFERENCES Sucursal(ID),
    Codigo TEXT NOT NULL,
    FechaDesde TEXT NOT NULL,
    FechaHasta TEXT NOT NULL,
    ObjetivoMonto REAL NOT NULL DEFAULT 0,
    ObjetivoUnidades REAL NOT NULL DEFAULT 0
);

-- Rangos de numeración autorizados (CAE) de los comprobantes fiscales electrónicos, y el último número usado de cada uno.
CREATE TABLE CAE (
    ID INTEGER PRIMARY KEY,
    CAERucE TEXT NOT NULL,
    CAETCFE TEXT NOT NULL,
    CAESerie TEXT NOT NULL,
    CAEDNro INTEGER NOT NULL,
    CAEHNro INTEGER NOT NULL,
    CAENroAutorizacion TEXT,
    CAEFechaAutorizacion TEXT,
    CAEFechaVencimiento TEXT,
    CAEUltimoNroUtilizado INTEGER NOT NULL DEFAULT 0,
    UNIQUE (CAERucE, CAETCFE, CAESerie, CAEDNro)
);

-- Certificados de firma electrónica de la instalación.
CREATE TABLE CertificadoElectronico (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT NOT NULL,
    FchVencimiento TEXT NOT NULL
);

-- Sesiones de sincronización con el servidor central (la última da el estado de la réplica).
CREATE TABLE SesionSincronizacion (
    ID INTEGER PRIMARY KEY,
    Inicio TEXT NOT NULL,
    Fin TEXT,
    Estado INTEGER NOT NULL,
    Resumen TEXT
);

-- Pedidos de control de sincronización de cada sucursal (lo pide el servidor central) y su último resultado.
CREATE TABLE SincroControlSucursal (
    ID INTEGER PRIMARY KEY,
    SucursalID INTEGER NOT NULL UNIQUE REFERENCES Sucursal(ID),
    Estado TEXT NOT NULL,
    Fecha TEXT,
    Resultado TEXT
);

-- Registro de lo que hacen las interfaces y los procesos desatendidos.
CREATE TABLE InterfaceLog (
    ID INTEGER PRIMARY KEY,
    Fecha TEXT NOT NULL,
    Interfaz TEXT,
    Nivel TEXT,
    Entidad TEXT,
    IDEntidad TEXT,
    Mensaje TEXT
);

-- Datos de la instalación (versión del sistema, mantenimiento de la base).
CREATE TABLE ConfiguracionSistema (
    Clave TEXT PRIMARY KEY,
    Valor TEXT
);

-- Comprobantes electrónicos ya enviados al servidor de sincronización de CFE.
CREATE TABLE SincronizacionCFE (
    FacturaID INTEGER PRIMARY KEY REFERENCES Factura(ID),
    Fecha TEXT NOT NULL
);
