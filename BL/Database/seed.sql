-- RalbeFen: datos iniciales. El usuario Admin tiene la contraseña "Test" (Login envía EncryptMD5("TEST", true)).

INSERT INTO GrupoComercial (ID, Nombre) VALUES (1, 'RalbeFen');
INSERT INTO Empresa (ID, Nombre, NroRegImpositivo, GrupoComercialID, RazonSocial) VALUES (1, 'RalbeFen S.A.', '30-71234567-8', 1, 'RalbeFen S.A.');
INSERT INTO Sucursal (ID, IDSucursal, Nombre, EmpresaID) VALUES (1, 1, 'Casa Central', 1);
INSERT INTO POS (ID, Numero, Descripcion, SucursalID) VALUES (1, 1, 'Caja 1', 1);

INSERT INTO Usuario (ID, IDUsuario, NombreUsuario, Password, Borrado) VALUES (1, 1, 'Admin', '033BD94B1168D7E4F0D644C3C95E35BF', 0);
INSERT INTO PermisoFuncionUsuario (UsuarioID, CodigoFuncion) VALUES
    (1, 'CONSULTAR_FACTURAS_VENTA'),
    (1, 'MODIFICAR_COBRANZA'),
    (1, 'ANULAR_DOCUMENTO'),
    (1, 'COMPENSAR_MEDIOS_PAGO'),
    (1, 'PAGAR_VALE_POR_CI'),
    -- Los que piden los menús (SetMenuItemsVisibility): documentos de venta y vales, remitos, proveedores y órdenes web.
    (1, 'FACTURACION_MINORISTA'),
    (1, 'REMITOS'),
    (1, 'INGRESO_RECIBOS_PROVEEDOR'),
    (1, 'INGRESO_FACTURAS_PROVEEDOR'),
    (1, 'VER_ESTADO_CUENTA_PROVEEDOR'),
    (1, 'VER_FACTURAS_PROVEEDOR'),
    (1, 'OMS_HABILITADO');

-- [Facturacion: productos, precios, monedas, tipos de documento, medios de pago, impuestos, stock]
-- Monedas: el peso es la moneda local de la empresa; el dólar cotiza 40 a la compra y 42 a la venta.
INSERT INTO Moneda (ID, Codigo, Simbolo, Nombre) VALUES (1000, 'UYU', '$', 'Peso uruguayo'), (1001, 'USD', 'U$S', 'Dólar');
INSERT INTO MonedaCotizacion (ID, MonedaID, Fecha, Compra, Venta) VALUES (1000, 1001, '2024-01-01 00:00:00.000', 40, 42);
UPDATE Empresa SET MonedaID = 1000, TipoDocumentoRegImpositivoDefault = 1 WHERE ID = 1;
-- El Admin puede descontar hasta 100% sin autorización.
UPDATE Usuario SET TopeDescuentoLineaFactura = 100 WHERE ID = 1;
-- Impuestos y unidades de medida.
INSERT INTO Impuesto (ID, Nombre, Tasa) VALUES (1000, 'IVA básico', 22), (1001, 'IVA mínimo', 10), (1002, 'Exento', 0);
INSERT INTO UnidadMedida (ID, Nombre, CantDecimales) VALUES (1000, 'Unidad', 0), (1001, 'Kilo', 3);
-- Documentos de venta de mostrador (Tipo 5: minorista) con sus numeradores: contado, nota de crédito (devolución) y crédito.
INSERT INTO TipoDocumento (ID, Codigo, Nombre, Tipo, Modo, ModoImpresion, CondicionIVA, EsContado, EsCredito, EsDevolucion, CalculaImpuestos, MueveStock) VALUES
    (1000, 'TICKET_CONTADO', 'Ticket contado', 5, 0, 0, 1, 1, 0, 0, 1, 1),
    (1001, 'NC_CONTADO', 'Nota de crédito contado', 5, 2, 0, 1, 1, 0, 1, 1, 1),
    (1002, 'FACTURA_CREDITO', 'Factura crédito', 5, 0, 0, 3, 0, 1, 0, 1, 1);
INSERT INTO NumeradorDocumento (ID, TipoDocumentoID, Serie, UltimoNumero) VALUES (1000, 1000, 'A', 0), (1001, 1001, 'NC', 0), (1002, 1002, 'B', 0);
-- Dónde imprime el POS 1 cada documento de venta (y sus vouchers de tarjeta).
INSERT INTO MapeoImpresoraLocal (ID, POSID, TipoDocumentoID, NombreImpresoraSistema, IsImpresionCustomizada, IsImpresoraTicketCambio) VALUES
    (1000, 1, 1000, 'Microsoft Print to PDF', 0, 0),
    (1001, 1, 1001, 'Microsoft Print to PDF', 0, 0),
    (1002, 1, 1002, 'Microsoft Print to PDF', 0, 0);
-- Medios de pago de la empresa, en pesos y dólares.
INSERT INTO TipoMedioPago (ID, Codigo, Nombre, TipoMPago, EsDepositable, HabilitadoCobranza, SolicitarEnArqueo) VALUES
    (1000, 'EFECTIVO', 'Efectivo', 1, 1, 1, 1),
    (1001, 'TARJETA', 'Tarjeta de crédito', 2, 0, 1, 1),
    (1002, 'CHEQUE', 'Cheque', 3, 1, 1, 1),
    (1003, 'CTA_CTE', 'Cuenta corriente', 4, 0, 1, 0),
    (1004, 'VALE', 'Vale', 5, 0, 1, 1),
    (1005, 'PUNTOS', 'Puntos', 7, 0, 1, 0);
INSERT INTO TipoMedioPagoEmpresa (ID, TipoMedioPagoID, EmpresaID, MonedaID) VALUES
    (1000, 1000, 1, 1000), (1001, 1000, 1, 1001), (1002, 1001, 1, 1000), (1003, 1001, 1, 1001),
    (1004, 1002, 1, 1000), (1005, 1003, 1, 1000), (1006, 1004, 1, 1000), (1007, 1005, 1, 1000);
-- El depósito de ventas de la sucursal 1.
INSERT INTO Deposito (ID, Nombre, SucursalID) VALUES (1000, 'Depósito de ventas', 1);
UPDATE Sucursal SET DepositoVentasID = 1000 WHERE ID = 1;
-- Productos: cada uno con un SKU, su código interno y un código de barras EAN.
INSERT INTO Producto (ID, CodigoInterno, Nombre, Descripcion, ContabilizaStockDefecto, UnidadMedidaID) VALUES
    (1000, 'REM001', 'Remera básica', 'Remera de algodón', 1, 1000),
    (1001, 'JEA001', 'Jean clásico', 'Jean de corte recto', 1, 1000),
    (1002, 'MED001', 'Medias (par)', 'Medias de algodón', 1, 1000),
    (1003, 'YER001', 'Yerba 1 kg', 'Yerba mate', 1, 1000);
INSERT INTO ProductoEmpresa (ID, ProductoID, EmpresaID, ImpuestoID, HabilitadoVenta, Activo) VALUES
    (1000, 1000, 1, 1000, 1, 1), (1001, 1001, 1, 1000, 1, 1), (1002, 1002, 1, 1000, 1, 1), (1003, 1003, 1, 1001, 1, 1);
INSERT INTO SKU (ID, ProductoID) VALUES (1000, 1000), (1001, 1001), (1002, 1002), (1003, 1003);
INSERT INTO SKUEmpresa (ID, SKUID, ProductoEmpresaID, Nombre) VALUES
    (1000, 1000, 1000, 'Remera básica'), (1001, 1001, 1001, 'Jean clásico'), (1002, 1002, 1002, 'Medias (par)'), (1003, 1003, 1003, 'Yerba 1 kg');
INSERT INTO SKUCodigoBarras (ID, SKUEmpresaID, CodigoBarras, EsInterno) VALUES
    (1000, 1000, 'REM001', 1), (1001, 1001, 'JEA001', 1), (1002, 1002, 'MED001', 1), (1003, 1003, 'YER001', 1),
    (1004, 1000, '7790001000011', 0), (1005, 1001, '7790001000028', 0), (1006, 1002, '7790001000035', 0), (1007, 1003, '7790001000042', 0);
UPDATE SKUEmpresa SET CodigoInternoID = ID WHERE ID BETWEEN 1000 AND 1003;
-- Stock inicial en el depósito de ventas.
INSERT INTO MovimientoStock (ID, SKUEmpresaID, DepositoID, Fecha, Cantidad, Concepto, UsuarioID) VALUES
    (1000, 1000, 1000, '2024-01-01 08:00:00.000', 50, 'Stock inicial', 1),
    (1001, 1001, 1000, '2024-01-01 08:00:00.000', 20, 'Stock inicial', 1),
    (1002, 1002, 1000, '2024-01-01 08:00:00.000', 100, 'Stock inicial', 1),
    (1003, 1003, 1000, '2024-01-01 08:00:00.000', 30, 'Stock inicial', 1);
-- La lista de precios de la sucursal (precios sin IVA, en pesos).
INSERT INTO ListaPrecio (ID, Nombre) VALUES (1000, 'Lista general');
INSERT INTO ListaPrecioSucursal (ID, ListaPrecioID, SucursalID, Ordenbusqueda) VALUES (1000, 1000, 1, 1);
INSERT INTO PrecioSKU (ID, ListaPrecioID, SKUEmpresaID, ProductoEmpresaID, MonedaID, Precio) VALUES
    (1000, 1000, 1000, 1000, 1000, 800),
    (1001, 1000, 1001, 1001, 1000, 2000),
    (1002, 1000, 1002, 1002, 1000, 150),
    (1003, 1000, 1003, 1003, 1000, 250);
-- Promoción de la sucursal: llevando 3 pares de medias, 10% de descuento en ellas.
INSERT INTO PromocionesGrupo (ID, Nombre, SucursalID) VALUES (1000, 'Promociones Casa Central', 1);
INSERT INTO Promocion (ID, TipoPromocionComision, Nombre, Descuento, CantidadMinima, ProductoEmpresaID) VALUES (1000, 0, '3 pares de medias', 10, 3, 1002);
INSERT INTO PromocionEnGrupo (ID, PromocionID, PromocionesGrupoID, Habilitada) VALUES (1000, 1000, 1000, 1);
-- Parámetros de la facturación (valores de la sucursal 1).
INSERT INTO Parametro (ID, Codigo, Nombre) VALUES
    (1000, 'TXT_LIN_FACTURA', 'Texto de las líneas de factura ({0} producto, {1} código, {2} propiedades)'),
    (1001, 'ACPT_DEVOLUCION_SIN_BOLETA', 'Se aceptan devoluciones sin la factura de venta'),
    (1002, 'COPIAR_DIRECCION_CLIENTE_A_FACTURA', 'Copiar la dirección del cliente a la factura'),
    (1003, 'SOLICITUD_CLIENTE_EN_FACTURAS', 'Pedir el cliente en las facturas'),
    (1004, 'FACTURAR_ARTICULOS_PRECIO_0', 'Se pueden facturar artículos a precio 0'),
    (1005, 'AGERGAR_PRODUCTOS_POR_GRILLA_POR_DEFECTO', 'La grilla de talles agrega marcando'),
    (1006, 'CONTROLAR_CANTIDAD_ARTICULOS', 'El cajero confirma la cantidad de artículos'),
    (1007, 'CANTIDAD_DECIMALES_AL_FACTURAR', 'Decimales de las cantidades'),
    (1008, 'SUGERIR_SIG_NUM_FACTURA_MANUAL', 'Sugerir el número de las facturas manuales'),
    (1009, 'MOSTRAR_PRECIO_SIN_IVA_FACTURACION', 'La facturación muestra los precios sin IVA'),
    (1010, 'VTA_MAX_UNIDADES_FACTURA_RETAIL', 'Máximo de unidades por factura'),
    (1011, 'SOLICITAR_DEPOSITO_FACTURAR', 'Elegir el depósito al facturar'),
    (1012, 'SOLICITAR_REF_FACTURA_EN_DEVOLUCIONES', 'Pedir la factura de venta en las devoluciones'),
    (1013, 'FACT_LINEAS_AGRUPADAS', 'Mostrar las líneas agrupadas'),
    (1014, 'FACTURACION_SUCURSAL_FACTURA_SUSPENDIDA', 'Elegir la sucursal de las facturas suspendidas'),
    (1015, 'FACTURACION_POS_FACTURA_SUSPENDIDA', 'Elegir el POS de las facturas suspendidas'),
    (1016, 'FACTURACION_ASOCIAR_TARJFID_AL_SEL_CLIENTE', 'Asociar la tarjeta de fidelización al elegir el cliente'),
    (1017, 'SUSPENDER_FACTURAS_HABILITADO', 'Se pueden suspender facturas'),
    (1018, 'BUSQUEDA_RAPIDA_FACTURACION', 'Búsqueda rápida de artículos'),
    (1019, 'DIAS_MORA_BLOQUEO_FACTURACION', 'Días de mora desde los que se bloquea la facturación a crédito'),
    (1020, 'DESCUENTO_FACTURA_DEFECTO', 'Descuento (%) con que empieza cada factura'),
    (1021, 'FIDELIZACION_FACTOR_PUNTOS', 'Puntos de fidelización por unidad de moneda local'),
    (1022, 'CUPON_DESCUENTO_REGISTRO_MAIL', 'Descuento (%) del cupón por registrar el correo'),
    (1023, 'MAX_TOTAL_MONTO_FISCAL', 'Monto máximo de un comprobante fiscal'),
    (1024, 'CODIGO_AUTORIZACION_CHEQUES_NOMBRE', 'Nombre del código de autorización de cheques');
INSERT INTO ParametroValor (ID, ParametroID, Codigo, Valor) VALUES
    (1000, 1003, 'CLIENTE_NO_REQUERIDO', 'No pedir'),
    (1001, 1003, 'CLIENTE_REQUERIDO', 'Obligatorio'),
    (1002, 1003, 'CLIENTE_SOLICITADO', 'Pedir (se puede dar el motivo)');
INSERT INTO ParametroInst (ID, ParametroID, SucursalID, ValorPrimitivo, ValorID) VALUES
    (1000, 1000, 1, '{0} {2}', NULL),
    (1001, 1001, 1, '1', NULL),
    (1002, 1002, 1, '1', NULL),
    (1003, 1003, 1, NULL, 1000),
    (1004, 1004, 1, '0', NULL),
    (1005, 1005, 1, '0', NULL),
    (1006, 1006, 1, '0', NULL),
    (1007, 1007, 1, '0', NULL),
    (1008, 1008, 1, '1', NULL),
    (1009, 1009, 1, '0', NULL),
    (1010, 1010, 1, '200', NULL),
    (1011, 1011, 1, '0', NULL),
    (1012, 1012, 1, '1', NULL),
    (1013, 1013, 1, '0', NULL),
    (1014, 1014, 1, '0', NULL),
    (1015, 1015, 1, '0', NULL),
    (1016, 1016, 1, '1', NULL),
    (1017, 1017, 1, '1', NULL),
    (1018, 1018, 1, '1', NULL),
    (1019, 1019, 1, '60', NULL),
    (1020, 1020, 1, '0', NULL),
    (1021, 1021, 1, '0.01', NULL),
    (1022, 1022, 1, '10', NULL),
    (1023, 1023, 1, '0', NULL),
    (1024, 1024, 1, 'Código de autorización', NULL);

-- [Cobranza: planes, promociones, tarjetas]
-- Bancos, tarjetas y planes de pago habilitados en la sucursal 1, y una promoción financiera (6 cuotas sin interés con
-- 10% de descuento en factura, tope 2000, los jueves y viernes, con tarjeta VISA del Banco República).
INSERT INTO Banco (ID, Nombre, Codigo, IDPais) VALUES
    (2000, 'Banco República', 'BROU', NULL),
    (2001, 'Santander', 'SANTANDER', NULL);
INSERT INTO TarjetaCredito (ID, Codigo, Nombre, TipoTarjeta) VALUES
    (2000, 'VISA', 'VISA', 0),
    (2001, 'MASTER', 'MasterCard', 0),
    (2002, 'MAESTRO', 'Maestro (débito)', 1);
INSERT INTO PlanPagos (ID, TarjetaCreditoID, Nombre, Cuotas, Arancel, Interes, InteresPagaCliente, PorcentajeInteresAbsorcionCliente, PorcentajeInteresAbsorcionEmpresa, ImporteDesde, ImporteHasta, MostrarComoPromo) VALUES
    (2000, 2000, 'VISA 1 pago', 1, 3, 0, 0, 0, 0, NULL, NULL, 0),
    (2001, 2000, 'VISA 3 cuotas', 3, 4, 0, 0, 0, 0, 1000, NULL, 1),
    (2002, 2000, 'VISA 6 cuotas', 6, 5, 10, 10, 100, 0, 3000, NULL, 0),
    (2003, 2001, 'MasterCard 1 pago', 1, 3, 0, 0, 0, 0, NULL, NULL, 0),
    (2004, 2002, 'Maestro', 1, 1.5, 0, 0, 0, 0, NULL, NULL, 0);
INSERT INTO PlanPagosSucursal (ID, PlanPagosID, SucursalID) VALUES (2000, 2000, 1), (2001, 2001, 1), (2002, 2002, 1), (2003, 2003, 1), (2004, 2004, 1);
INSERT INTO PromocionFinanciera (ID, Nombre, PlanPagosID, BancoID, SucursalID, InteresPagaCliente, DescuentoEnFactura, TopeReintegro, PorcentajeInteresAbsorcionBanco, PorcentajeInteresAbsorcionEmpresa, Jueves, Viernes) VALUES
    (2000, 'VISA 6 cuotas BROU sin interés', 2002, 2000, 1, 0, 10, 2000, 50, 50, 1, 1);
-- El POS 1 cierra ventas (su cobro acepta la factura; sin esto sólo la suspende).
UPDATE POS SET PuedeCerrarVta = 1 WHERE ID = 1;
-- Parámetros del cobro (de la sucursal 1; los de la empresa, sin sucursal): sin terminal de tarjetas, tickets de cambio a pedido,
-- facturas sin envío automático por correo, cliente obligatorio desde 50.000.
INSERT INTO Parametro (ID, Codigo, Nombre) VALUES
    (2000, 'MOSTRAR_PORCENTAJE_COMISION_FACTURACION', 'La facturación muestra el porcentaje de comisión del vendedor'),
    (2001, 'CONTROL_INGRESO_HORARIO_VENDEDOR', 'El vendedor debe haber registrado su entrada'),
    (2002, 'CAJERO_PUEDE_SER_VENDEDOR_FACTURA', 'El cajero puede ser el vendedor de la factura'),
    (2003, 'IMPORTE_REQ_CLIENTE_FACT', 'Importe desde el que la factura requiere cliente'),
    (2004, 'CAJERO_ES_VENDEDOR_DEFAULT', 'El cajero es el vendedor por defecto'),
    (2005, 'IMPRESION_TICKET_CAMBIO', 'Impresión de tickets de cambio'),
    (2006, 'VALIDADOR_TX_CREDITO', 'Validador de transacciones con tarjeta'),
    (2007, 'FE_FIRMAR_CONTINGENCIA_AL_GUARDAR', 'Firmar los comprobantes de contingencia al guardarlos'),
    (2008, 'CODIGO_AUTORIZACION_CHEQUES_REQUERIDO', 'Los cheques requieren código de autorización'),
    (2009, 'PROPINAS_EN_TARJ_CREDITO', 'Se cobran propinas con tarjeta'),
    (2010, 'FIN_FACT_AL_PAGAR_TOTAL_TRANSACCION_ONLINE', 'Finalizar la factura al pagar el total con tarjeta en línea'),
    (2011, 'ASIGNAR_CODIGO_GIFTCARD_VALES', 'Asignar código de gift card a los vales'),
    (2012, 'ENVIO_FACTURA_POR_MAIL', 'Envío de facturas por correo'),
    (2013, 'TEXTO_ENVIO_FACTURA_POR_MAIL', 'Texto del correo de las facturas'),
    (2014, 'PERMITIR_FACTURAR_CON_STOCK_NEGATIVO', 'Se puede facturar sin stock'),
    (2015, 'SOLICITAR_TARJETA_BIN', 'Pedir el BIN de las tarjetas'),
    (2016, 'NOMBRE_SISTEMA_AUTORIZACION_TC_EXTERNA', 'Sistema de autorización externa de tarjetas'),
    (2017, 'FACTURACION_PREGUNTAR_TAXFREE', 'Preguntar si la venta es tax free'),
    (2018, 'PEDIR_AUT_EN_NOTA_CREDITO', 'Las notas de crédito requieren autorización'),
    (2019, 'SOLICITAR_CARGA_CORREO_CLIENTE', 'Pedir el correo del cliente'),
    (2020, 'ACTUALIZAR_PRECIOS_EN_0_EN_FACTURACION', 'Actualizar los precios en cero al facturar'),
    (2021, 'FACTURACION_GENERAR_ORDEN_ENVIOVENTA', 'Generar orden de envío de la venta'),
    (2022, 'ENABLE_BETA_FUNCTIONS', 'Funciones en prueba');
INSERT INTO ParametroValor (ID, ParametroID, Codigo, Valor) VALUES
    (2000, 2005, 'IMPRESION_TICKET_CAMBIO_PREGUNTAR', 'Preguntar'),
    (2001, 2005, 'IMPRESION_TICKET_CAMBIO_IMRIMIR_AUTO', 'Imprimir siempre'),
    (2002, 2005, 'IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR', 'No imprimir'),
    (2003, 2006, 'VALIDADOR_TX_CREDITO_NONE', 'Sin validador'),
    (2004, 2012, 'ENVIO_FACTURA_POR_MAIL_NO_ENVIAR_AUTO', 'No enviar'),
    (2005, 2012, 'ENVIO_FACTURA_POR_MAIL_PREGUNTAR', 'Preguntar'),
    (2006, 2012, 'ENVIO_FACTURA_POR_MAIL_ENVIAR_SIEMPRE', 'Enviar siempre'),
    (2007, 2012, 'ENVIO_FACTURA_POR_MAIL_PREGUNTAR_IMPRIMIR', 'Preguntar e imprimir');
INSERT INTO ParametroInst (ID, ParametroID, SucursalID, ValorPrimitivo, ValorID) VALUES
    (2000, 2000, 1, '0', NULL),
    (2001, 2001, 1, '0', NULL),
    (2002, 2002, 1, '1', NULL),
    (2003, 2003, 1, '50000', NULL),
    (2004, 2004, 1, '1', NULL),
    (2005, 2005, 1, NULL, 2000),
    (2006, 2006, 1, NULL, 2003),
    (2007, 2007, 1, '0', NULL),
    (2008, 2008, 1, '0', NULL),
    (2009, 2009, 1, '0', NULL),
    (2010, 2010, NULL, '0', NULL),
    (2011, 2011, NULL, '0', NULL),
    (2012, 2012, 1, NULL, 2004),
    (2013, 2013, 1, 'Le enviamos adjunta su factura. Gracias por su compra.', NULL),
    (2014, 2014, 1, '0', NULL),
    (2015, 2015, 1, '0', NULL),
    (2016, 2016, 1, 'POS externo', NULL),
    (2017, 2017, 1, '0', NULL),
    (2018, 2018, 1, '0', NULL),
    (2019, 2019, 1, '0', NULL),
    (2020, 2020, 1, '0', NULL),
    (2021, 2021, 1, '0', NULL),
    (2022, 2022, 1, '0', NULL);

-- [Vales]
-- El vale de compra (Tipo 17), con su numerador y su impresora en el POS 1: lo venden los tickets y facturas de venta, que
-- también dan en él el vuelto en vale. Su ID es 8, el documento que reimprime la reimpresión de vales (Misc/ReimprimirVale).
INSERT INTO TipoDocumento (ID, Codigo, Nombre, Tipo, ModoImpresion) VALUES (8, 'VALE', 'Vale de compra', 17, 1);
INSERT INTO NumeradorDocumento (ID, TipoDocumentoID, Serie, UltimoNumero) VALUES (3000, 8, 'V', 3);
INSERT INTO MapeoImpresoraLocal (ID, POSID, TipoDocumentoID, NombreImpresoraSistema, IsImpresionCustomizada, IsImpresoraTicketCambio) VALUES
    (3000, 1, 8, 'Microsoft Print to PDF', 0, 0),
    (3001, 1, NULL, 'Microsoft Print to PDF', 0, 1);
UPDATE TipoDocumento SET TipoDocGeneracionValeID = 8 WHERE ID IN (1000, 1002);
-- La venta de vales no aplica el descuento de la factura; los vales se buscan por cédula (la de la empresa) o RUT.
INSERT INTO Parametro (ID, Codigo, Nombre) VALUES (3000, 'APLICAR_DESCUENTO_VENTA_VALES', 'La venta de vales aplica descuentos');
INSERT INTO ParametroInst (ID, ParametroID, SucursalID, ValorPrimitivo) VALUES (3000, 3000, 1, '0');
INSERT INTO TipoDocumentoIdentidad (ID, Nombre, Mascara) VALUES (3000, 'Cédula', '[0-9]{6,8}');
UPDATE Empresa SET IDTipoDocumentoIdentidadDefault = 3000 WHERE ID = 1;
-- Vales de Martín Suárez, sin vencimiento: V-1 disponible, V-2 ya utilizado y V-3 cancelado.
INSERT INTO Cliente (ID, Clase, Nombre, Apellido, DocumentoIdentidad, CondicionIVA, EstadoAvisos) VALUES (3000, 'ClienteFinalRetail', 'Martín', 'Suárez', '38765432', 0, 0);
INSERT INTO Vale (ID, ClienteID, SucursalID, MonedaID, MontoIVAInc, MontoSinIVA, FechaUso, FechaCancelacion, Comentarios, TipoDocumentoID, SerieInterna, NumeroInterno, FechaDocumento) VALUES
    (3000, 3000, 1, 1000, 500, 500, NULL, NULL, 'Regalo de cumpleaños', 8, 'V', 1, '2024-06-01 10:00:00.000'),
    (3001, 3000, 1, 1000, 300, 300, '2024-06-10 11:30:00.000', NULL, NULL, 8, 'V', 2, '2024-06-02 10:00:00.000'),
    (3002, 3000, 1, 1000, 200, 200, NULL, '2024-06-05 09:00:00.000', 'Anulado por error de carga', 8, 'V', 3, '2024-06-03 10:00:00.000');

-- [Busqueda de facturas y documentos]
-- Motivos de reimpresión y de anulación de formularios, y canales de venta de las facturas.
INSERT INTO MotivoReimpresionDocumento (ID, Nombre) VALUES (4000, 'Papel atascado'), (4001, 'Copia para el cliente'), (4002, 'Formulario dañado');
-- El motivo con que Misc/ReimprimirVale reimprime los vales (lo nombra por su número, 6).
INSERT INTO MotivoReimpresionDocumento (ID, Nombre) VALUES (6, 'Reimpresión de vale');
-- Lo que piden las autorizaciones de la búsqueda de facturas (borrar, vendedor, no impresa, CFE): el Admin las tiene.
INSERT INTO PermisoFuncionUsuario (UsuarioID, CodigoFuncion) VALUES
    (1, 'BORRAR_DOCUMENTO_MANUAL_O_NO_IMPRESO'),
    (1, 'ELIMINAR_FACTURA_CAJA_CERRADA'),
    (1, 'MODIFICAR_VENDEDOR_FACT_FINALIZADAS'),
    (1, 'MARCAR_FACTURA_NO_IMPRESA'),
    (1, 'REIMPRIMIR_CFE'),
    (1, 'ELIMINAR_FIRMA_CFE_ERROR');
INSERT INTO CanalVenta (ID, Nombre) VALUES (4000, 'Local'), (4001, 'Web'), (4002, 'Teléfono');
-- La nota de crédito anula el ticket contado.
UPDATE TipoDocumento SET TipoDocumentoContraDocumentoID = 1001 WHERE ID = 1000;
-- Factura manual (en libreta de formularios preimpresos A) que el POS 1 numera con su libreta; remito de entrega a clientes, a facturar.
INSERT INTO FormularioNumerador (ID, Nombre, IDImpresora, UltimaSerieImpresa, UltimoNumeroImpreso) VALUES (4000, 'Libreta de facturas A', 4000, 'A', 0);
INSERT INTO TipoDocumento (ID, Codigo, Nombre, Tipo, Modo, ModoImpresion, CondicionIVA, EsContado, Manual, CalculaImpuestos, MueveStock, TipoDocGeneracionValeID) VALUES
    (4000, 'FACTURA_MANUAL', 'Factura manual', 5, 0, 0, 1, 1, 1, 1, 1, 8);
INSERT INTO TipoDocumento (ID, Codigo, Nombre, Tipo, RequiereFactura) VALUES (4001, 'REMITO_CLIENTE', 'Remito a cliente', 16, 1);
-- Ticket fiscal (impreso en la impresora fiscal, ModoImpresion 2): el documento que ofrece la reimpresión (Misc/ReimprimirDocumento);
-- entra en el menú del POS 1 con los demás minoristas (al final).
INSERT INTO TipoDocumento (ID, Codigo, Nombre, Tipo, Modo, ModoImpresion, CondicionIVA, EsContado, Fiscal, CalculaImpuestos, MueveStock) VALUES
    (4002, 'TICKET_FISCAL', 'Ticket fiscal', 5, 0, 2, 1, 1, 1, 1, 1);
INSERT INTO NumeradorDocumento (ID, TipoDocumentoID, Serie, UltimoNumero) VALUES (4000, 4002, 'F', 0);
INSERT INTO MapeoImpresoraLocal (ID, POSID, TipoDocumentoID, NombreImpresoraSistema, IsImpresionCustomizada, IDImpresoraVirtual) VALUES
    (4000, 1, 4000, 'Microsoft Print to PDF', 0, 4000);
-- El POS 1 (número fiscal 1) imprime el ticket fiscal en su impresora fiscal (HayImpresoraFiscal: el menú Impresora fiscal),
-- por el puerto COM1 y con la implementación de impresión de la impresora fiscal (ImplImprimible 1: cierres X y Z, auditoría).
UPDATE POS SET NumeroFiscal = 1 WHERE ID = 1;
INSERT INTO MapeoImpresoraLocal (ID, POSID, TipoDocumentoID, NombreImpresoraSistema, IsImpresionCustomizada, ParamsImpresora, ImplImprimible) VALUES
    (4001, 1, 4002, 'Impresora Fiscal', 1, 'COM1;9600', 1);
-- La reimpresión no pide elegir diseño e impresora (sucursal 1).
INSERT INTO Parametro (ID, Codigo, Nombre) VALUES (4000, 'ELEGIR_REPORTE_IMPRESORA_REMITO', 'Elegir diseño e impresora al reimprimir');
INSERT INTO ParametroInst (ID, ParametroID, SucursalID, ValorPrimitivo) VALUES (4000, 4000, 1, '0');

-- [Caja]
-- La caja del POS 1. Una caja está abierta cuando su último arqueo de apertura o cierre (ArqueoCaja) es una apertura:
-- empieza abierta (apertura 5000, sin valores) para que se pueda vender desde el primer inicio.
INSERT INTO Caja (ID, NombreCaja, SucursalID, GenerarAsientoResumido) VALUES (5000, 'Caja Principal', 1, 0);
UPDATE POS SET CajaAcumulaID = 5000 WHERE ID = 1;
INSERT INTO ArqueoCaja (ID, CajaID, TipoArqueo, Fecha, Comentarios, UsuarioID) VALUES (5000, 5000, 1, '2024-01-01 08:00:00.000', 'Apertura inicial', 1);
-- Tipos de movimiento de caja (Signo: 1 suma a la caja, -1 saca de ella: Signo.Ingreso al banco o la tesorería). VENTA y DEVOLUCION registran pagos de ventas (MovimientoCaja.FacturaMedioPago),
-- VUELTO el vuelto en efectivo de una venta.
INSERT INTO TipoMovimientoCaja (ID, Codigo, Nombre, Signo, RequiereDescripcion, EsDeposito, HabilitadoMovimientoManual) VALUES
    (5000, 'VENTA', 'Venta', 1, 0, 0, 0),
    (5001, 'DEVOLUCION', 'Devolución', -1, 0, 0, 0),
    (5002, 'INGRESO', 'Ingreso de valores', 1, 1, 0, 1),
    (5003, 'RETIRO', 'Retiro de valores', -1, 1, 0, 1),
    (5004, 'DEPOSITO', 'Depósito bancario', -1, 0, 1, 1),
    (5005, 'DIF_CAJA', 'Diferencia de arqueo', 1, 0, 0, 0),
    (5006, 'COMP_MONEDA', 'Compensación de monedas (salida)', -1, 0, 0, 0),
    (5007, 'COMP_MONEDA_ING', 'Compensación de monedas (entrada)', 1, 0, 0, 0),
    (5008, 'COMP_MPAGO', 'Compensación de medios de pago (salida)', -1, 0, 0, 0),
    (5009, 'COMP_MPAGO_ING', 'Compensación de medios de pago (entrada)', 1, 0, 0, 0),
    (5010, 'TRANSF_CAJA', 'Transferencia a otra caja', -1, 0, 0, 0),
    (5011, 'TRANSF_CAJA_ING', 'Transferencia de otra caja', 1, 0, 0, 0),
    (5012, 'REMESA', 'Remesa', -1, 0, 0, 0),
    (5013, 'REMESA_ING', 'Remesa recibida', 1, 0, 0, 0),
    (5014, 'VUELTO', 'Vuelto', -1, 0, 0, 0);
-- Documento interno con que se imprime el cierre Z en rollo (su mapeo de impresora).
INSERT INTO TipoDocumento (ID, Codigo, Nombre, Tipo) VALUES (5000, 'CIERRE_Z', 'Cierre Z', 18);
INSERT INTO MapeoImpresoraLocal (ID, POSID, TipoDocumentoID, NombreImpresoraSistema, IsImpresionCustomizada, IsImpresoraTicketCambio) VALUES (5000, 1, 5000, 'Microsoft Print to PDF', 0, 0);
-- Parámetros de los arqueos y movimientos de caja (de la sucursal 1): el efectivo se cuenta viendo lo teórico, no se cierra con
-- devoluciones de IVA pendientes, el cierre muestra la remesa, al abrir no se confirman los formularios preimpresos, no hay
-- movimientos sin saldo y la cotización entre monedas extranjeras es la vigente.
INSERT INTO Parametro (ID, Codigo, Nombre) VALUES
    (5000, 'EFECTIVO_CIEGO_ARQUEO', 'El efectivo se cuenta sin ver lo teórico'),
    (5001, 'CERRAR_CAJA_CON_DEV_PROMO_TARJETA_PEND', 'Se puede cerrar la caja con devoluciones de IVA de promociones pendientes'),
    (5002, 'TRANSF_SALDO_CIERRE_CAJA', 'Saldo de la caja al cerrarla'),
    (5003, 'INGRESO_NUMERADORES_APERTURA_CAJA', 'Formularios preimpresos que se confirman al abrir la caja'),
    (5004, 'MOV_CAJA_SIN_SALDO', 'Se pueden registrar movimientos de caja sin saldo'),
    (5005, 'COTIZACION_MANUAL_MONEDAS_EXTRANJERAS', 'Se ingresa la cotización entre monedas extranjeras'),
    (5006, 'MOSTRAR_PREIMPRESOS_APERTURA_CAJA', 'La apertura muestra los siguientes formularios preimpresos'),
    (5007, 'DIF_MAX_ARQUEO_INGNORA_NOTIFICACION', 'Diferencia de arqueo que no se notifica');
INSERT INTO ParametroValor (ID, ParametroID, Codigo, Valor) VALUES
    (5000, 5002, 'TRANSF_SALDO_CIERRE_CAJA_Transfiere', 'Se transfiere'),
    (5001, 5002, 'TRANSF_SALDO_CIERRE_CAJA_Remesa', 'Se muestra la remesa'),
    (5002, 5003, 'INGRESO_NUMERADORES_APERTURA_CAJA_NO', 'No se confirman'),
    (5003, 5003, 'INGRESO_NUMERADORES_APERTURA_CAJA_TODOS', 'Todos'),
    (5004, 5003, 'INGRESO_NUMERADORES_APERTURA_CAJA_TODOS_NO_MANUALES', 'Todos menos los manuales');
INSERT INTO ParametroInst (ID, ParametroID, SucursalID, ValorPrimitivo, ValorID) VALUES
    (5000, 5000, 1, '0', NULL),
    (5001, 5001, 1, '0', NULL),
    (5002, 5002, 1, NULL, 5001),
    (5003, 5003, 1, NULL, 5002),
    (5004, 5004, 1, '0', NULL),
    (5005, 5005, 1, '0', NULL),
    (5006, 5006, 1, '1', NULL),
    (5007, 5007, 1, '0', NULL);

-- [Recibos, clientes y compras]
-- Tipos de documento de recibos (Tipo 11: de cobro, 15: de pago a proveedores, ReciboCompra, de la clase que RegistroPago lista), de facturas de compra (Tipo 10) y la factura de mora (crédito).
INSERT INTO TipoDocumento (ID, Codigo, Nombre, Tipo, EsContado, EsCredito, EsDevolucion, Manual, CalculaImpuestos, MueveStock) VALUES
    (6000, 'RECIBO', 'Recibo de cobro', 11, 0, 0, 0, 0, 0, 0),
    (6001, 'RECIBO_DEV', 'Recibo de devolución', 11, 0, 0, 1, 0, 0, 0),
    (6002, 'RECIBO_MAN', 'Recibo manual', 11, 0, 0, 0, 1, 0, 0),
    (6003, 'RECIBO_PROV', 'Recibo de pago a proveedor', 15, 0, 0, 0, 0, 0, 0),
    (6004, 'FC_COMPRA_CRED', 'Factura de compra crédito', 10, 0, 1, 0, 0, 1, 1),
    (6005, 'FC_COMPRA_CONT', 'Factura de compra contado', 10, 1, 0, 0, 0, 1, 1),
    (6006, 'FC_COMPRA_SERV', 'Factura de compra de servicios', 10, 0, 1, 0, 0, 1, 0),
    (6007, 'FC_MORA', 'Factura de mora', 1, 0, 1, 0, 0, 0, 0);
-- Movimientos de caja de los recibos (lo que cobra o devuelve un recibo de cliente, lo que se paga a un proveedor) y de las compras de contado.
INSERT INTO TipoMovimientoCaja (ID, Codigo, Nombre, Signo, RequiereDescripcion, EsDeposito, HabilitadoMovimientoManual) VALUES
    (6000, 'RECIBO_COBRO', 'Cobro de recibo', 1, 0, 0, 0),
    (6001, 'RECIBO_PAGO', 'Pago de recibo', -1, 0, 0, 0),
    (6002, 'COMPRA_CONTADO', 'Pago de compra de contado', -1, 0, 0, 0);
-- Términos de pago a crédito (Dato4: dónde se usan).
INSERT INTO TerminoPago (ID, Nombre, PtajePagoContado, DiasVencimientoFactura, Dato4) VALUES
    (6000, '30 días', 0, 30, NULL),
    (6001, 'Entrega 30% y 60 días', 30, 60, 'FACTURACION'),
    (6002, 'Compra a 60 días', 0, 60, 'COMPRA');
INSERT INTO TerminoPagoEmpresa (ID, TerminoPagoID, EmpresaID) VALUES (6000, 6000, 1), (6001, 6001, 1), (6002, 6002, 1);
-- Una clienta con crédito (su categoría) y tarjeta de fidelización con puntos (un punto vale 0,50 en moneda local).
INSERT INTO CategoriaClienteRetail (ID, Nombre, CreditoMaximo) VALUES (6000, 'Crédito de la casa', 50000);
INSERT INTO Cliente (ID, Clase, Nombre, Apellido, DocumentoIdentidad, Email, FechaNacimiento, CategoriaClienteID, CondicionIVA, EstadoAvisos) VALUES
    (6000, 'ClienteFinalRetail', 'Ana', 'Pereyra', '41234567', 'ana.pereyra@example.com', '1990-05-14 00:00:00.000', 6000, 0, 0);
INSERT INTO ClientePropiedadExterna (ID, ClienteID, Sistema, Propiedad, Valor, Autorizado) VALUES
    (6000, 6000, 'FACEBOOK', 'page_fan', '1', 1);
INSERT INTO TarjetaFidelizacion (ID, Nombre, TasaConversionPuntosML) VALUES (6000, 'Club RalbeFen', 0.5);
INSERT INTO FidelizacionCliente (ID, ClienteRetailID, TarjetaFidelizacionID, Numero, Puntos) VALUES (6000, 6000, 6000, 600000001, 1000);
-- Un proveedor, con su razón social y dirección.
INSERT INTO Direccion (ID, Calle, Numero, Localidad, Ciudad, Pais) VALUES (6000, 'Av. Industria', '1450', 'Cerro', 'Montevideo', 'Uruguay');
INSERT INTO DatosEmpresa (ID, RazonSocial) VALUES (6000, 'Textil del Sur S.R.L.');
INSERT INTO DatosEmpresaDireccion (ID, DatosEmpresaID, DireccionID, TipoDireccion) VALUES (6000, 6000, 6000, 1);
INSERT INTO Proveedor (ID, Codigo, Nombre, NumRegImpositivo, Email, Notas, DatosEmpresaID) VALUES
    (6000, 'P001', 'Textil del Sur', '214567890012', 'ventas@textildelsur.example', 'Entrega los martes.', 6000);
-- Parámetros de recibos, mora y cobros por lote (valores de la sucursal 1).
INSERT INTO Parametro (ID, Codigo, Nombre) VALUES
    (6000, 'CAJERO_ES_COBRADOR_DEFAULT', 'El cajero es el cobrador de los recibos'),
    (6001, 'ENVIO_RECIBOS_POR_MAIL', 'Envío de recibos por correo'),
    (6002, 'TEXTO_ENVIO_RECIBOS_POR_MAIL', 'Texto del correo de los recibos'),
    (6003, 'TASA_MORA_MONEDA_LOCAL', 'Tasa anual de mora en moneda local (%)'),
    (6004, 'TASA_MORA_MONEDA_EXTRANJERA', 'Tasa anual de mora en moneda extranjera (%)'),
    (6005, 'VENDEDOR_FACTURA_MORA', 'Vendedor de las facturas de mora'),
    (6006, 'AUTOASIGNAR_PAGOS', 'Asignación automática de los pagos de un recibo'),
    (6007, 'DATOS_COBRANZA_Y_ESTADO_CUENTA', 'Documentos de la cobranza y del estado de cuenta'),
    (6008, 'TIPO_DOC_DEFECTO_FACTURA_MORA', 'Tipo de documento de las facturas de mora'),
    (6009, 'TERMINO_PAGO_DEFECTO_FACTURA_MORA', 'Término de pago de las facturas de mora'),
    (6010, 'TIPO_DOCUMENTO_RECIBOS_POR_LOTE', 'Tipo de documento de los recibos por lote'),
    (6011, 'TIPO_MEDIO_PAGO_RECIBOS_POR_LOTE', 'Medio de pago de los recibos por lote'),
    (6012, 'COBRADOR_RECIBOS_POR_LOTE', 'Cobrador de los recibos por lote'),
    (6013, 'PAGO_CON_FIDELIZACION_FACTURAS_CREDITO', 'Se pueden canjear puntos en las ventas a crédito');
INSERT INTO ParametroValor (ID, ParametroID, Codigo, Valor) VALUES
    (6000, 6001, 'RECIBO_ENVIAR_SIEMPRE', 'Enviar siempre'),
    (6001, 6001, 'RECIBO_PREGUNTAR', 'Preguntar'),
    (6002, 6001, 'RECIBO_NO_ENVIAR', 'No enviar'),
    (6003, 6006, 'RECIBO_AUTOASIGNAR_NO_AUTOASIGNAR', 'No asignar'),
    (6004, 6006, 'RECIBO_AUTOASIGNAR_AUTOASIGNAR_SIEMPRE', 'Asignar siempre'),
    (6005, 6006, 'RECIBO_AUTOASIGNAR_PERMITIR_SELECCIONAR', 'Dejar elegir'),
    (6006, 6007, 'SUCURSAL_LOCAL', 'Los de la sucursal'),
    (6007, 6007, 'TODA_LA_EMPRESA', 'Los de toda la empresa'),
    (6008, 6007, 'SELECCIONAR_OPCION', 'Dejar elegir');
INSERT INTO ParametroInst (ID, ParametroID, SucursalID, ValorPrimitivo, ValorID) VALUES
    (6000, 6000, 1, '1', NULL),
    (6001, 6001, 1, NULL, 6002),
    (6002, 6002, 1, 'Le enviamos adjunto su recibo de pago. Gracias.', NULL),
    (6003, 6003, 1, '36', NULL),
    (6004, 6004, 1, '12', NULL),
    (6005, 6005, 1, '1', NULL),
    (6006, 6006, 1, NULL, 6005),
    (6007, 6007, 1, NULL, 6008),
    (6008, 6008, 1, '6007', NULL),
    (6009, 6009, 1, '6000', NULL),
    (6010, 6010, 1, '6000', NULL),
    (6011, 6011, 1, (SELECT CAST(MIN(ID) AS TEXT) FROM TipoMedioPago WHERE TipoMPago = 1), NULL),
    (6012, 6012, 1, '1', NULL),
    (6013, 6013, 1, '1', NULL);

-- [Productos, stock y personal]
-- Puestos que marcan entrada y salida, y una empleada (también usuaria, clave "Test") con su puesto fijo en la sucursal 1.
INSERT INTO TipoEmpleado (ID, Nombre, PuedeSerVendedorFactura, HabilitadoControlHorario) VALUES
    (7000, 'Cajero', 1, 1),
    (7001, 'Repositor', 0, 1);
INSERT INTO Cliente (ID, Clase, Nombre, Apellido, DocumentoIdentidad, TipoEmpleadoID, EmpleadoHabilitado, CondicionIVA, EstadoAvisos) VALUES
    (7000, 'Empleado', 'Lucía', 'Fernández', '45678901', 7000, 1, 0, 0);
INSERT INTO Usuario (ID, IDUsuario, NombreUsuario, Password, Borrado, EmpleadoID) VALUES (7000, 7000, 'lfernandez', '033BD94B1168D7E4F0D644C3C95E35BF', 0, 7000);
INSERT INTO SucursalEmpleadosFijos (ID, SucursalID, EmpleadoID, TipoEmpleadoID) VALUES (7000, 1, 7000, 7000);
-- Lo que la consulta y la ficha de artículos muestran de los productos de la facturación: calidad, talle, unidad de
-- gestión y el valor de su categoría que define el SKU.
INSERT INTO Calidad (ID, Nombre, SolicitarPrecioAlFacturar, Habilitada) VALUES (7000, 'Primera', 0, 1), (7001, 'Outlet', 0, 1);
INSERT INTO Talle (ID, Nombre, Orden) VALUES (7000, 'S', 1), (7001, 'M', 2), (7002, 'L', 3), (7003, 'Único', 4);
INSERT INTO CategoriaProducto (ID, Nombre) VALUES (7000, 'Color'), (7001, 'Presentación');
INSERT INTO UnidadGestion (ID, Nombre, UsaTalles) VALUES (7000, 'Indumentaria', 1), (7001, 'Almacén', 0);
INSERT INTO EstructuraUnidadGestion (ID, UnidadGestionID, CategoriaID, DefineSKU, OrdenDespliegue) VALUES (7000, 7000, 7000, 1, 1), (7001, 7001, 7001, 1, 1);
UPDATE SKUEmpresa SET CalidadID = 7000 WHERE CalidadID IS NULL;
UPDATE SKU SET TalleID = CASE ID WHEN 1000 THEN 7001 WHEN 1001 THEN 7002 ELSE 7003 END WHERE TalleID IS NULL;
UPDATE Producto SET UnidadGestionID = CASE ID WHEN 1003 THEN 7001 ELSE 7000 END WHERE UnidadGestionID IS NULL;
INSERT INTO ValorCategoria (ID, ProductoID, SKUID, CategoriaID, Valor) VALUES
    (7000, 1000, 1000, 7000, 'Blanco'), (7001, 1001, 1001, 7000, 'Azul'), (7002, 1002, 1002, 7000, 'Negro'), (7003, 1003, 1003, 7001, '1 kg');
-- La remera también en calidad outlet (el pasaje de calidad la mueve entre las dos), con su precio.
INSERT INTO SKUEmpresa (ID, SKUID, ProductoEmpresaID, CalidadID, Nombre) VALUES (7000, 1000, 1000, 7001, 'Remera básica (outlet)');
INSERT INTO SKUCodigoBarras (ID, SKUEmpresaID, CodigoBarras, EsInterno) VALUES (7000, 7000, 'REM001OUT', 1);
UPDATE SKUEmpresa SET CodigoInternoID = 7000 WHERE ID = 7000;
INSERT INTO PrecioSKU (ID, ListaPrecioID, SKUEmpresaID, ProductoEmpresaID, MonedaID, Precio) VALUES (7000, 1000, 7000, 1000, 1000, 500);
-- Un segundo depósito en la sucursal, y una ubicación en cada depósito (el pasaje de calidad y los préstamos la piden).
INSERT INTO Deposito (ID, Nombre, SucursalID) VALUES (7000, 'Depósito trastienda', 1);
INSERT INTO DepositoUbicacion (ID, DepositoID, Pasillo, Estanteria, Estante) VALUES (7000, 1000, 'A', '1', '1'), (7001, 7000, 'B', '1', '1');
INSERT INTO MovimientoStock (ID, SKUEmpresaID, DepositoID, Fecha, Cantidad, Concepto, UsuarioID) VALUES
    (7000, 1000, 7000, '2024-01-01 08:00:00.000', 12, 'Stock inicial', 1);
-- Parámetros de la consulta de artículos, el control horario y el pasaje de calidad (valores de la sucursal 1).
INSERT INTO Parametro (ID, Codigo, Nombre) VALUES
    (7000, 'MOSTRAR_TODAS_LISTAS_PRECIOS', 'La consulta de artículos muestra el precio en todas las listas'),
    (7001, 'CONSULTA_ARTICULO_MARGEN', 'Cómo muestra el margen la consulta de artículos'),
    (7002, 'CONSULTA_ARTICULO_MOSTRAR_PRECIO_USD', 'La consulta de artículos muestra el precio en dólares'),
    (7003, 'CARGAR_HORA_ACTUAL_ENTRADA_SALIDA', 'El control horario propone la hora actual'),
    (7004, 'PEDIR_AUTORIZACION_CONTROL_HORARIO', 'El control horario pide la clave del empleado'),
    (7005, 'CONTROL_HORARIO_SOLO_HUELLA', 'El control horario sólo se registra con huella'),
    (7006, 'CONTROL_HORARIO_MOSTRAR_HORA', 'El control horario muestra la hora'),
    (7007, 'AUTORIZACION_CAMIO_PUESTO_CTRL_HORARIO', 'Cambiar de puesto en el control horario requiere autorización'),
    (7008, 'IMPRIMIR_ETIQUETA_PASAJE_CALIDAD_DEFAULT', 'El pasaje de calidad imprime la etiqueta');
INSERT INTO ParametroValor (ID, ParametroID, Codigo, Valor) VALUES
    (7000, 7001, 'CONSULTA_ARTICULO_MARGEN_NO_MOSTRAR', 'No mostrar'),
    (7001, 7001, 'CONSULTA_ARTICULO_MARGEN_PORCENTAJE', 'Porcentaje'),
    (7002, 7001, 'CONSULTA_ARTICULO_MARGEN_ETIQUETACOLORES', 'Etiqueta de colores');
INSERT INTO ParametroInst (ID, ParametroID, SucursalID, ValorPrimitivo, ValorID) VALUES
    (7000, 7000, 1, '1', NULL),
    (7001, 7001, 1, NULL, 7001),
    (7002, 7002, 1, '1', NULL),
    (7003, 7003, 1, '1', NULL),
    (7004, 7004, 1, '0', NULL),
    (7005, 7005, 1, '0', NULL),
    (7006, 7006, 1, '1', NULL),
    (7007, 7007, 1, '0', NULL),
    (7008, 7008, 1, '0', NULL);

-- [Pantallas del framework]
-- Fallas de mercadería que se eligen en el pasaje de calidad.
INSERT INTO FallaMercaderia (ID, IDFallaSKU, Nombre) VALUES
    (8000, 8000, 'Mancha'),
    (8001, 8001, 'Costura abierta'),
    (8002, 8002, 'Talle mal etiquetado');

-- [Ventana principal, parametros, menu, gadgets]
-- Parámetros que leen el inicio, la ventana principal y su tablero (valores de la sucursal 1).
INSERT INTO Parametro (ID, Codigo, Nombre) VALUES
    (9000, 'WEBSERVICE_DATE_CHECK_DIFFERENCE_H', 'Diferencia máxima (horas) con la hora del servidor'),
    (9001, 'CHECK_UPDATE_INTERVAL', 'Minutos entre búsquedas de actualizaciones'),
    (9002, 'SOLICITAR_USUARIO_AL_EMITIR_REMITO', 'Pedir autorización al surtir o recepcionar remitos'),
    (9003, 'DIR_DLLS_EXTENSION', 'Carpeta de las extensiones'),
    (9004, 'URL_DLLS_EXTENSION', 'Dirección de descarga de las extensiones'),
    (9005, 'COMPANY_SUPPORT_MAIL', 'Correo de soporte de la empresa'),
    (9006, 'MAIL_CONFIG_ADDRESS', 'Correo: dirección del remitente'),
    (9007, 'MAIL_CONFIG_FROM_DISPLAY_NAME', 'Correo: nombre del remitente'),
    (9008, 'MAIL_CONFIG_SMTP_SERVER', 'Correo: servidor SMTP'),
    (9009, 'MAIL_CONFIG_SMTP_PORT', 'Correo: puerto SMTP'),
    (9010, 'MAIL_CONFIG_SSL', 'Correo: usar SSL'),
    (9011, 'MAIL_CONFIG_PASSWORD', 'Correo: contraseña'),
    (9012, 'SHOW_PRODUCT_IMAGES_DEFAULT', 'Mostrar imágenes en la búsqueda de productos'),
    (9013, 'BUSQUEDA_PROD_INCL_CATEGORIAS', 'Búsqueda de productos: incluir categorías'),
    (9014, 'BUSQUEDA_PROD_INCL_STOCK', 'Búsqueda de productos: incluir stock'),
    (9015, 'BUSQUEDA_PROD_INCL_PRECIOS', 'Búsqueda de productos: incluir precios'),
    (9016, 'BUSQUEDA_PROD_INCL_STOCK_EMPRESA', 'Búsqueda de productos: incluir stock de la empresa'),
    (9017, 'BUSQUEDA_PROD_POR_PROVEEDOR', 'Búsqueda de productos: filtrar por proveedor'),
    (9018, 'MOSTRAR_MENU_INTERFAZ_SHOPPING_PERIODO', 'Mostrar el menú de la interfaz con el shopping'),
    (9019, 'PROMOCIONES_ENABLED', 'Módulo de promociones habilitado'),
    (9020, 'SELECCION_TIPO_CLIENTE_POR_DEFECTO', 'Tipo de cliente que se busca por defecto'),
    (9021, 'SINCRONIZAR_AL_CERRAR', 'Sincronizar al cerrar la aplicación'),
    (9022, 'CIERRE_CAJA_CAMBIO_CAJERO', 'Mostrar el cierre por cambio de cajero'),
    (9023, 'MOSTRAR_MENU_PRUEBA_IMPRESION', 'Mostrar el menú de prueba de impresión'),
    (9024, 'CUPON_AFTER_FACTURA_TIPO_DOC', 'Tipo de documento de los cupones (cheque obsequio)'),
    (9025, 'INCLUIR_DATOS_VENCIMIENTOS_AL_FACTURAR', 'Imprimir los vencimientos en las facturas'),
    (9026, 'EXEC_PROG_AFTER_FACTURA', 'Interfaz con el shopping después de cada factura'),
    (9027, 'EXEC_PROG_AFTER_CIERRE_CAJA', 'Interfaz con el shopping después de cada cierre de caja'),
    (9028, 'FE_FIRMADOR_CFE', 'Firmador de comprobantes electrónicos'),
    (9029, 'FE_CONNECTION_STRING', 'Facturación electrónica: base de datos del firmador'),
    (9030, 'FE_SERVIDOR_SINCRONIZACION', 'Facturación electrónica: servidor de sincronización'),
    (9031, 'FE_ID_EMPRESA', 'Facturación electrónica: empresa'),
    (9032, 'FE_PATH_INS_FIRMADOR', 'Facturación electrónica: carpeta de instalación del firmador'),
    (9033, 'FACTURACION_AUTO_FACTURAS_SUSPENDIDAS_WEB', 'Facturar solas las facturas web suspendidas'),
    (9034, 'USO_CIRCUITO_REMITO', 'Los remitos surtidos se envían aparte'),
    (9035, 'MAIL_ADMIN_OMS', 'Correo del administrador de órdenes web');
INSERT INTO ParametroValor (ID, ParametroID, Codigo, Valor) VALUES
    (9000, 9020, 'CLIENTE_RETAIL', 'Cliente minorista'),
    (9001, 9020, 'CLIENTE_MAYORISTA', 'Cliente mayorista'),
    (9002, 9020, 'EMPLEADO', 'Empleado'),
    (9003, 9021, 'SINCRONIZAR_SIEMPRE', 'Sincronizar siempre'),
    (9004, 9021, 'PREGUNTAR', 'Preguntar'),
    (9005, 9021, 'CERRAR_SIN_SINCRONIZAR', 'Cerrar sin sincronizar'),
    (9006, 9026, 'EXEC_PROG_AFTER_FACTURA_NONE', 'Sin interfaz'),
    (9007, 9026, 'INTERFAZ_IRSA', 'Interfaz IRSA'),
    (9008, 9027, 'EXEC_PROG_AFTER_FACTURA_NONE', 'Sin interfaz'),
    (9009, 9027, 'INTERFAZ_IRSA', 'Interfaz IRSA'),
    (9010, 9028, 'FIRMADOR_CFE_NINGUNO', 'Sin facturación electrónica'),
    (9011, 9028, 'FIRMADOR_CFE_RANGO_INSTALACION', 'Firmador con rangos de CAE por instalación');
INSERT INTO ParametroInst (ID, ParametroID, SucursalID, ValorPrimitivo, ValorID) VALUES
    (9000, 9000, 1, '16', NULL),
    (9001, 9001, 1, '60', NULL),
    (9002, 9002, 1, '0', NULL),
    (9003, 9003, 1, NULL, NULL),
    (9004, 9004, 1, NULL, NULL),
    (9005, 9005, 1, 'soporte@ralbefen.example', NULL),
    (9006, 9006, 1, 'ventas@ralbefen.example', NULL),
    (9007, 9007, 1, 'RalbeFen Ventas', NULL),
    (9008, 9008, 1, 'smtp.ralbefen.example', NULL),
    (9009, 9009, 1, '587', NULL),
    (9010, 9010, 1, '1', NULL),
    (9011, 9011, 1, NULL, NULL),
    (9012, 9012, 1, '1', NULL),
    (9013, 9013, 1, '1', NULL),
    (9014, 9014, 1, '1', NULL),
    (9015, 9015, 1, '1', NULL),
    (9016, 9016, 1, NULL, NULL),
    (9017, 9017, 1, '0', NULL),
    (9018, 9018, 1, '1', NULL),
    (9019, 9019, 1, '1', NULL),
    (9020, 9020, 1, NULL, 9000),
    (9021, 9021, 1, NULL, 9004),
    (9022, 9022, 1, '1', NULL),
    (9023, 9023, 1, '1', NULL),
    (9024, 9024, 1, NULL, NULL),
    (9025, 9025, 1, '0', NULL),
    (9026, 9026, 1, NULL, 9006),
    (9027, 9027, 1, NULL, 9008),
    (9028, 9028, 1, NULL, 9010),
    (9029, 9029, 1, NULL, NULL),
    (9030, 9030, 1, NULL, NULL),
    (9031, 9031, 1, NULL, NULL),
    (9032, 9032, 1, NULL, NULL),
    (9033, 9033, 1, '0', NULL),
    (9034, 9034, 1, '1', NULL),
    (9035, 9035, 1, 'oms@ralbefen.example', NULL);
-- El usuario de la empresa en el sitio de soporte (Ayuda > Procesos de la empresa) y la conexión con TA Punto (condiciones especiales).
INSERT INTO Parametro (ID, Codigo, Nombre) VALUES (9036, 'WS_USUARIO', 'Usuario de la empresa en el sitio de soporte'), (9037, 'EXEC_PROG_AFTER_FACTURA_PARAMS', 'Conexión con TA Punto');
INSERT INTO ParametroInst (ID, ParametroID, SucursalID, ValorPrimitivo, ValorID) VALUES (9036, 9036, 1, 'RalbeFen', NULL), (9037, 9037, 1, NULL, NULL);
-- El menú de documentos del POS 1: cada tipo de factura minorista (5), de vale (17) y de remito (16) en su moneda (o la de la
-- empresa); el primer tipo minorista no manual es el documento por defecto (Home).
INSERT INTO ConfiguracionMenuPOS (POSID, TipoDocumentoID, MonedaID, PorDefecto)
    SELECT 1, t.ID, IFNULL(t.MonedaID, (SELECT MonedaID FROM Empresa WHERE ID = 1)),
        t.ID = (SELECT MIN(ID) FROM TipoDocumento WHERE Tipo = 5 AND Manual = 0)
    FROM TipoDocumento t WHERE t.Tipo IN (5, 16, 17) AND IFNULL(t.MonedaID, (SELECT MonedaID FROM Empresa WHERE ID = 1)) IS NOT NULL;
-- Los documentos del menú que aún no tienen impresora se imprimen en la predeterminada del sistema (CheckConfiguracionImpresoras).
INSERT INTO MapeoImpresoraLocal (POSID, TipoDocumentoID, NombreImpresoraSistema, IsImpresionCustomizada)
    SELECT DISTINCT 1, c.TipoDocumentoID, 'Microsoft Print to PDF', 0 FROM ConfiguracionMenuPOS c
    WHERE c.POSID = 1 AND NOT EXISTS (SELECT 1 FROM MapeoImpresoraLocal m WHERE m.POSID = 1 AND m.TipoDocumentoID = c.TipoDocumentoID);
-- Secuenciales y carpeta de la interfaz IRSA (sin usar mientras EXEC_PROG_AFTER_FACTURA no la elija).
INSERT INTO Propiedades_Sucursal (ID, ID_SUCURSAL, Interfaz, Clave, Valor) VALUES
    (9000, 1, 'INTERFAZ_IRSA', 'INTERFAZ_IRSA_SECUENCIAL_FACTURAS', '0'),
    (9001, 1, 'INTERFAZ_IRSA', 'INTERFAZ_IRSA_SECUENCIAL_CIERRES', '0'),
    (9002, 1, 'INTERFAZ_IRSA', 'INTERFAZ_IRSA_CARPETA', 'C:\MileLio_Files\Irsa\Envios');
-- Un reporte personalizado (menú Gadgets > Reportes): su Archivo es la consulta de sus datos.
INSERT INTO ReporteLayout (ID, TipoReporte, Nombre, PorDefecto, Archivo) VALUES
    (9000, 5, 'Ventas del día por POS', 0, 'SELECT p.Descripcion AS POS, COUNT(*) AS Facturas, SUM(f.TotalFinalIVAIncl) AS Total FROM Factura f JOIN POS p ON p.ID = f.POSID WHERE date(f.FechaDocumento) = date(''now'', ''localtime'') AND f.Suspendida = 0 GROUP BY p.Descripcion');
-- El diseño de factura: con él el POS imprime y envía por correo las facturas de venta (TicketCambioWizzard, MainDashboard).
INSERT INTO ReporteLayout (ID, TipoReporte, Nombre, PorDefecto, Archivo) VALUES (9001, 1, 'Factura', 1, 'Factura.repx');
-- El diseño de etiqueta de código de barras: con él se imprimen las etiquetas (ImpresionEtiquetas, ConsultaArticulo, FacturaCompraEdit, PasajeCalidad).
INSERT INTO ReporteLayout (ID, TipoReporte, Nombre, PorDefecto, Archivo) VALUES (9002, 4, 'Etiqueta', 1, 'Etiqueta.repx');
UPDATE MapeoImpresoraLocal SET IDReporteLayout = 9001 WHERE TipoDocumentoID IN (SELECT ID FROM TipoDocumento WHERE Tipo = 5);
