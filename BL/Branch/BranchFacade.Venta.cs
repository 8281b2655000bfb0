using IPoint.Branch.BL.TaskSystem;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// La venta de mostrador: lo que la ventana de facturación busca y calcula sobre la factura antes de grabarla
    /// (artículos y precios, líneas, totales, promociones, cliente), y las facturas suspendidas.
    /// </summary>
    public partial class BranchFacade
    {
        #region Vuelto
        /// <summary>
        /// El vuelto de la factura según sus pagos (en su moneda): lo pagado de más se devuelve en efectivo hasta lo pagado con
        /// medios que no son vales, y el resto (vales usados por más que lo que faltaba) en un vale nuevo; y los puntos que la venta
        /// da en la tarjeta de fidelización (el precio de cada línea en moneda local por su factor de puntos).
        /// </summary>
        public ReturnFacturacion GetReturnFactura(Factura factura, TarjetaFidelizacion tarjetaFidelizacion, QueryHelper queryHelper)
        {
            Func<FacturaMedioPago, decimal> enMonedaFactura = mp => ConvertPrecio(mp.Monto - mp.TarjetaCreditoPropinaTmp, mp.Moneda, factura.Moneda);
            decimal pagado = Math.Round(factura.MediosPago.Sum(enMonedaFactura), 2);
            decimal excedente = Math.Max(0m, pagado - Math.Round(factura.TotalFinalIVAIncl, 2));
            decimal pagadoSinVales = Math.Round(factura.MediosPago.Where(mp => mp.TipoMPago != TipoMPago.Vale).Sum(enMonedaFactura), 2);
            var retorno = new ReturnFacturacion
            {
                VueltoEfectivoEnMonedaFactura = Math.Min(excedente, pagadoSinVales),
                TarjetaFidelizacion = factura.FidelizacionCliente == null ? (long?)null : factura.FidelizacionCliente.Numero
            };
            retorno.VueltoValeEnMonedaFactura = excedente - retorno.VueltoEfectivoEnMonedaFactura;
            if (tarjetaFidelizacion != null && factura.Moneda != null)
            {
                Moneda monedaLocal = GetMonedaLocal(queryHelper);
                retorno.PuntosGenerados = Math.Round(factura.Lineas.Sum(l => ConvertPrecio(l.PrecioLineaImpuestoInc, factura.Moneda, monedaLocal) * l.FactorPuntos), 2);
            }
            return retorno;
        }
        #endregion

        #region Artículos

        /// <summary>
        /// El stock del SKU en la sucursal (o sólo en su depósito de ventas, soloDepositoVentas), con lo que se espera tener (teorico).
        /// </summary>
        public ConsultaStock GetConsultaStockSKUEmpresa(SKUEmpresa sku, long idSucursal, bool teorico, QueryHelper queryHelper, bool soloDepositoVentas)
        {
            var datos = (SKUEmpresaSelectionData)new SKUEmpresaSelectionData().CreateSelectionDataFromEntity(sku);
            ConsultaStock consulta = GetConsultaStockSKUEmpresa(datos, idSucursal, teorico, queryHelper);
            Sucursal sucursal = Datos.GetObjectByID<Sucursal>(idSucursal);
            if (soloDepositoVentas && sucursal != null && sucursal.DepositoVentas != null)
            {
                double enVentas = GetStock(sku.GetEntityID(), sucursal.DepositoVentas.GetEntityID());
                consulta.CantDisponibleTeorica += enVentas - consulta.CantDeposito;
                consulta.CantDeposito = enVentas;
            }
            return consulta;
        }
        #endregion

        #region Precios

        /// <summary>El descuento (%) que la categoría de cliente tiene en las facturas (0 si no tiene categoría).</summary>
        public double GetDescuentoCategoriaCliente(CategoriaClienteRetail categoria, QueryHelper queryHelper = null)
        {
            if (categoria == null)
                return 0;
            CategoriaClienteRetail leida = Datos.GetObjectByID<CategoriaClienteRetail>(categoria.ID, Cargadas(queryHelper));
            return leida == null ? 0 : leida.Descuento;
        }

        /// <summary>El descuento (%) con que empieza cada factura nueva (parámetro DESCUENTO_FACTURA_DEFECTO; null si no está).</summary>
        public double? GetDescuentoFacturaDefault()
        {
            ParametroInst valor = GetValorParametro(Pos, ParametrosCodes.DESCUENTO_FACTURA_DEFECTO, true);
            string texto = valor == null ? null : valor.GetString();
            double descuento;
            return !string.IsNullOrWhiteSpace(texto) && double.TryParse(texto, NumberStyles.Number, CultureInfo.InvariantCulture, out descuento) ? descuento : (double?)null;
        }
        #endregion

        #region Líneas y totales
        /// <summary>
        /// La línea de factura del SKU, con el precio de venta que le corresponde al cliente en la moneda de la factura
        /// (GetPrecioSKUEmpresaRetail: PrecioNotFoundException si no tiene).
        /// </summary>
        public FacturaLinea CreateLineaFacturaRetail(SKUEmpresa sku, double cantidad, Cliente cliente, Moneda moneda, ListaPrecio listaPrecios, Sucursal sucursal,
            string formatoTextoLinea, List<CategoriaProducto> categorias, bool calculaImpuestos, string codigoEscaneado, QueryHelper queryHelper)
        {
            decimal precio = GetPrecioSKUEmpresaRetail(sku.ID, cliente == null ? (long?)null : cliente.ID, moneda, listaPrecios, sucursal, queryHelper);
            decimal precioLista = listaPrecios == null && cliente == null ? precio
                : GetPreciosSKUsEmpresaForSales(new List<long> { sku.ID }, null, moneda, null, sucursal, queryHelper).Where(x => x.Key == sku.ID).Select(x => x.Value).DefaultIfEmpty(precio).First();
            return CreateLineaFacturaRetail(sku, cantidad, moneda, precio, precioLista, sucursal, formatoTextoLinea, categorias, calculaImpuestos, codigoEscaneado, null);
        }

        /// <summary>
        /// La línea de factura del SKU al precio dado (sin impuestos); su texto sale del formato (parámetro TXT_LIN_FACTURA: {0} nombre
        /// del producto, {1} código, {2} propiedades del SKU), su impuesto del producto (0 si el documento no calcula impuestos).
        /// imagenes: las imágenes ya leídas (por producto y SKU), para no volver a leerlas.
        /// </summary>
        public FacturaLinea CreateLineaFacturaRetail(SKUEmpresa sku, double cantidad, Moneda moneda, decimal precioUnitario, decimal precioUnitarioLista, Sucursal sucursal,
            string formatoTextoLinea, List<CategoriaProducto> categorias, bool calculaImpuestos, string codigoEscaneado, Dictionary<Tuple<long, long?>, Imagen> imagenes)
        {
            if (sku == null)
                throw new ArgumentNullException("sku");
            ProductoEmpresa productoEmpresa = sku.ProductoEmpresa;
            Producto producto = productoEmpresa == null ? null : productoEmpresa.Producto;
            string codigo = sku.CodigoInterno != null ? sku.CodigoInterno.CodigoBarras : producto == null ? null : producto.CodigoInterno;
            string propiedades = PropiedadesSKU(sku, categorias);
            var linea = new FacturaLinea
            {
                SKUEmpresa = sku,
                Cantidad = cantidad,
                CodigoSKU = codigo,
                CodigoEscaneado = codigoEscaneado,
                TextoLinea = TextoLinea(formatoTextoLinea, producto == null ? sku.Nombre : producto.Nombre, codigo, propiedades),
                ProductoPropiedades = propiedades,
                Impuesto = calculaImpuestos && productoEmpresa != null && productoEmpresa.Impuesto != null ? (decimal)productoEmpresa.Impuesto.Tasa : 0m,
                MonedaSimbolo = moneda == null ? null : moneda.Simbolo,
                EsSaldo = sku.EsSaldo,
                IDUnidadVenta = sku.IDUnidadVentas,
                FactorPuntos = FactorPuntosFidelizacion()
            };
            linea.SetPrecioUnitario(precioUnitario);
            linea.PrecioUnitarioLista = precioUnitarioLista;
            linea.PrecioUnitarioListaImpuestoInc = Math.Round(precioUnitarioLista * (1m + linea.Impuesto / 100m), 2);
            linea.StockActual = sku.SKU == null || sku.SKU.ContabilizaStock ? GetStockSucursal(sku.ID, (sucursal ?? Sucursal).ID) : Math.Abs(cantidad);
            Costo costo = productoEmpresa != null && productoEmpresa.CostoNivelProducto ? productoEmpresa.Costo : sku.Costo;
            if (costo != null && costo.Moneda != null && moneda != null)
                linea.CostoSKU = Math.Round(ConvertPrecio(costo.CostoValor, costo.Moneda, moneda), 4);
            if (producto != null && producto.ImagenPrincipal != null)
            {
                var clave = Tuple.Create(producto.ID, (long?)sku.ID);
                Imagen imagen;
                if (imagenes == null || !imagenes.TryGetValue(clave, out imagen))
                {
                    imagen = producto.ImagenPrincipal;
                    imagen.ImageURL = imagen.ImageURL ?? GetURLImage(imagen.GetEntityID());
                    if (imagenes != null)
                        imagenes[clave] = imagen;
                }
                linea.ImagenPrincipal = imagen;
            }
            CalcularLinea(linea, 0);
            return linea;
        }

        /// <summary>Las propiedades (valores de categorías, talle, variante) del SKU, separadas por '-'.</summary>
        string PropiedadesSKU(SKUEmpresa sku, List<CategoriaProducto> categorias)
        {
            var valores = new List<string>();
            if (sku.SKU != null && sku.SKU.Talle != null)
                valores.Add(sku.SKU.Talle.Nombre);
            if (sku.SKU != null && sku.SKU.Variante != null)
                valores.Add(sku.SKU.Variante.Nombre);
            if (categorias != null && sku.ValoresCategorias != null)
                valores.AddRange(categorias.Select(c => sku.GetValorCategoria(c.ID)).Where(v => v != null && !string.IsNullOrWhiteSpace(v.Valor)).Select(v => v.Valor));
            return string.Join("-", valores.Where(v => !string.IsNullOrWhiteSpace(v)).Distinct());
        }

        static string TextoLinea(string formato, string nombre, string codigo, string propiedades)
        {
            if (string.IsNullOrWhiteSpace(formato))
                return nombre;
            try
            {
                return string.Format(formato, nombre, codigo, propiedades).Trim();
            }
            catch (FormatException)
            {
                return nombre;
            }
        }

        /// <summary>Los puntos de fidelización por unidad de moneda local (parámetro FIDELIZACION_FACTOR_PUNTOS; 0 si no está).</summary>
        decimal FactorPuntosFidelizacion()
        {
            ParametroInst valor = GetValorParametro(Pos, ParametrosCodes.FIDELIZACION_FACTOR_PUNTOS, true);
            decimal factor;
            return valor != null && decimal.TryParse(valor.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out factor) ? factor : 0m;
        }

        /// <summary>
        /// Calcula las líneas y los totales de la factura: en cada línea el precio con o sin impuestos (desde el último que se le dio),
        /// y su importe con los descuentos de la línea, de las promociones y de la factura; en la factura los totales sin y con
        /// impuestos y el monto gravado; el total con impuestos suma el interés de tarjeta que paga el cliente y resta el descuento
        /// de las promociones financieras de sus pagos. conservarLineas: las líneas ya están calculadas (factura grabada), sólo se suman.
        /// </summary>
        public void CalculateFacturaTotals(Factura factura, bool conservarLineas)
        {
            if (factura == null)
                return;
            if (!conservarLineas && factura.ValeVendido != null)
                ActualizarLineaValeVendido(factura);
            if (!conservarLineas)
                foreach (FacturaLinea linea in factura.Lineas)
                    CalcularLinea(linea, factura.Descuento);
            factura.TotalFinalSinIVA = factura.Lineas.Sum(x => x.PrecioLinea);
            factura.MontoGravado = factura.Lineas.Where(x => x.Impuesto != 0).Sum(x => x.PrecioLinea);
            factura.TotalFinalIVAIncl = factura.Lineas.Sum(x => x.PrecioLineaImpuestoInc) + factura.Redondeo
                + factura.MediosPago.Sum(x => x.MontoInteserClienteTemp) - factura.DescuentoTotalPromoFinancierasIVAInc;
            factura.Monto = factura.TotalFinalIVAIncl;
            // Las vistas de la factura muestran lo calculado: los precios e importes de cada línea y los totales.
            foreach (FacturaLinea linea in factura.Lineas)
                linea.RaisePropertiesChanged(nameof(FacturaLinea.PrecioUnitario), nameof(FacturaLinea.PrecioUnitarioImpuestoInc), nameof(FacturaLinea.PrecioLinea),
                    nameof(FacturaLinea.PrecioLineaImpuestoInc), nameof(FacturaLinea.Importe), nameof(FacturaLinea.ImporteIVAIncl));
            factura.RaisePropertiesChanged(nameof(Factura.TotalFinalSinIVA), nameof(Factura.MontoGravado), nameof(Factura.TotalFinalIVAIncl), nameof(Factura.Monto),
                nameof(Factura.SubTotal), nameof(Factura.TotalIVA));
        }

        /// <summary>Sincroniza los precios con y sin impuestos de la línea y calcula su importe con los descuentos.</summary>
        static void CalcularLinea(FacturaLinea linea, double descuentoFactura)
        {
            decimal factorImpuesto = 1m + linea.Impuesto / 100m;
            bool manual = linea.PrecioManual;
            if (linea.PrecioIngresadoConImpuesto)
                linea.PrecioUnitario = Math.Round(linea.PrecioUnitarioImpuestoInc / factorImpuesto, 6);
            else
                linea.PrecioUnitarioImpuestoInc = Math.Round(linea.PrecioUnitario * factorImpuesto, 2);
            linea.PrecioManual = manual;
            decimal neto = linea.PrecioUnitario * (decimal)linea.Cantidad
                * (1m - linea.Descuento / 100m) * (1m - linea.DescuentoPromoReglas / 100m) * (1m - (decimal)descuentoFactura / 100m);
            linea.PrecioLinea = Math.Round(neto, 2);
            linea.PrecioLineaImpuestoInc = Math.Round(neto * factorImpuesto, 2);
        }
        #endregion

        #region Promociones
        /// <summary>El sistema (IDSistema) de las condiciones especiales que son cupones de descuento.</summary>
        public const string SistemaCupones = "CUPON";

        /// <summary>El grupo de promociones de la sucursal, con sus promociones (null si no tiene).</summary>
        public PromocionesGrupo GetGrupoPromocionesSucursal(Sucursal sucursal)
        {
            PromocionesGrupo grupo = Datos.GetFirst<PromocionesGrupo>("SucursalID = @p0", (sucursal ?? Sucursal).ID);
            if (grupo != null)
                LoadPropertiesIfNull(grupo, null, x => x.PromocionesEnGrupo);
            return grupo;
        }

        /// <summary>
        /// Aplica a la factura las promociones habilitadas (de tipo Normal): cada una cuyas líneas (las de su producto, o todas)
        /// suman al menos su cantidad mínima da a esas líneas su descuento de promoción; luego recalcula los totales.
        /// Devuelve las promociones aplicadas y los mensajes que se muestran al cajero.
        /// </summary>
        public EjecucionPromosResult EjecutarPromociones(Factura factura, List<PromocionEnGrupo> promocionesHabilitadas, List<VariableNegocio> variablesNegocio)
        {
            var resultado = new EjecucionPromosResult();
            if (factura == null)
                return resultado;
            foreach (FacturaLinea linea in factura.Lineas)
            {
                linea.DescuentoPromoReglas = 0;
                linea.PromocionesAplicadas.RemoveAll(x => x.Promocion != null && x.Promocion.TipoPromocionComision == TipoPromocionComision.Normal);
            }
            factura.PromocionesAplicadas.RemoveAll(x => x.Promocion != null && x.Promocion.TipoPromocionComision == TipoPromocionComision.Normal);
            foreach (PromocionEnGrupo enGrupo in (promocionesHabilitadas ?? new List<PromocionEnGrupo>()).Where(x => x.Promocion != null && x.Promocion.TipoPromocionComision == TipoPromocionComision.Normal))
            {
                Promocion promocion = enGrupo.Promocion;
                List<FacturaLinea> lineas = factura.Lineas.Where(l => l.Cantidad > 0 && l.SKUEmpresa != null
                    && (promocion.ProductoEmpresa == null || l.SKUEmpresa.IDProductoEmpresa == promocion.ProductoEmpresa.ID)).ToList();
                if (!lineas.Any() || lineas.Sum(l => l.Cantidad) < Math.Max(1, promocion.CantidadMinima))
                    continue;
                foreach (FacturaLinea linea in lineas)
                {
                    linea.DescuentoPromoReglas = Math.Max(linea.DescuentoPromoReglas, (decimal)promocion.Descuento);
                    linea.PromocionesAplicadas.Add(new PromocionAplicada
                    {
                        Promocion = promocion,
                        PromocionesGrupo = enGrupo.PromocionesGrupo,
                        Descuento = Math.Round(linea.PrecioUnitario * (decimal)linea.Cantidad * (decimal)promocion.Descuento / 100m, 2)
                    });
                }
                resultado.PromocionesAplicadas.Add(enGrupo);
                resultado.AccionesAMostrar.Add(string.IsNullOrWhiteSpace(promocion.Accion)
                    ? StringUtils.FormatString("{0}: {1}% de descuento en {2} artículos", promocion.Nombre, promocion.Descuento, lineas.Sum(l => l.Cantidad))
                    : promocion.Accion);
            }
            // Los cupones de descuento cargados como condición especial de la factura descuentan en todas sus líneas.
            foreach (PropiedadExternaFactura cupon in (factura.PropiedadesFactura ?? new List<PropiedadExternaFactura>()).Where(x => x.IDSistema == SistemaCupones && x.Autorizado))
            {
                decimal descuento;
                if (!decimal.TryParse(cupon.Resultado, NumberStyles.Number, CultureInfo.InvariantCulture, out descuento) || descuento <= 0)
                    continue;
                foreach (FacturaLinea linea in factura.Lineas.Where(l => l.Cantidad > 0))
                    linea.DescuentoPromoReglas = Math.Max(linea.DescuentoPromoReglas, descuento);
                resultado.AccionesAMostrar.Add(StringUtils.FormatString("Cupón {0}: {1}% de descuento", cupon.IDPropiedad, descuento));
            }
            CalculateFacturaTotals(factura, false);
            return resultado;
        }
        #endregion

        #region Cliente
        /// <summary>El cliente con lo que la facturación usa de él: direcciones, tarjetas de fidelización, categoría y datos de empresa.</summary>
        public Cliente GetClienteForFacturacion(long idCliente, QueryHelper queryHelper = null)
        {
            Cliente cliente = Datos.GetObjectByID<Cliente>(idCliente, Cargadas(queryHelper));
            if (cliente is ClienteRetail)
            {
                var retail = (ClienteRetail)cliente;
                retail.Direcciones = null;
                LoadPropertiesIfNull(retail, queryHelper, x => x.Direcciones);
                var fidelizaciones = new TrackableCollection<FidelizacionCliente>();
                foreach (FidelizacionCliente f in Datos.GetAll<FidelizacionCliente>(Cargadas(queryHelper), "ClienteRetailID = @p0", idCliente))
                    fidelizaciones.Add(f);
                retail.Fidelizaciones = fidelizaciones;
            }
            else if (cliente is ClienteMayorista && ((ClienteMayorista)cliente).DatosEmpresa != null)
                LoadPropertiesIfNull(((ClienteMayorista)cliente).DatosEmpresa, queryHelper, x => x.Direcciones);
            return cliente;
        }

        /// <summary>
        /// Los usuarios cuyo nombre de usuario (o número de usuario) es el código y cuyo nombre contiene el dado (los nulos no
        /// filtran), no borrados; soloEmpleados: sólo los que son empleados habilitados (el puesto lo controla quien los usa).
        /// </summary>
        public List<UsuarioSelectionData> GetUsuariosByFilters(string nombre, string codigo, string apellido, string email, bool soloEmpleados, QueryHelper queryHelper)
        {
            IEnumerable<Usuario> usuarios = Datos.GetAll<Usuario>(Cargadas(queryHelper), "Borrado = 0");
            if (!string.IsNullOrWhiteSpace(codigo))
                usuarios = usuarios.Where(u => string.Equals(u.NombreUsuario, codigo.Trim(), StringComparison.OrdinalIgnoreCase) || u.IDUsuario.ToString(CultureInfo.InvariantCulture) == codigo.Trim());
            Func<Usuario, string> nombreEmpleado = u => u.Empleado == null ? u.NombreUsuario : u.Empleado.NombreApellido;
            if (!string.IsNullOrWhiteSpace(nombre))
                usuarios = usuarios.Where(u => (nombreEmpleado(u) ?? string.Empty).IndexOf(nombre.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            if (!string.IsNullOrWhiteSpace(apellido))
                usuarios = usuarios.Where(u => u.Empleado != null && (u.Empleado.Apellido ?? string.Empty).IndexOf(apellido.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            if (!string.IsNullOrWhiteSpace(email))
                usuarios = usuarios.Where(u => u.Empleado != null && string.Equals(u.Empleado.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
            if (soloEmpleados)
                usuarios = usuarios.Where(u => u.Empleado != null && u.Empleado.EmpleadoHabilitado);
            return usuarios.Select(u => new UsuarioSelectionData { ID = u.ID, IDUsuario = u.IDUsuario, NombreUsuario = u.NombreUsuario }).ToList();
        }

        /// <summary>La primera tarjeta de fidelización del cliente (null si no tiene o no es retail).</summary>
        public FidelizacionCliente GetTarjetaFidelizacion(ClienteRetail cliente, QueryHelper queryHelper)
        {
            if (cliente == null)
                return null;
            return Datos.GetAll<FidelizacionCliente>(Cargadas(queryHelper), "ClienteRetailID = @p0", cliente.ID).FirstOrDefault();
        }

        /// <summary>
        /// Los clientes retail que cumplen los filtros dados (los nulos no filtran; los textos, contenidos, salvo documento, código y RUT que
        /// son exactos). codigo: el número de cliente. incluirEmpleados: también los empleados.
        /// </summary>
        public List<EntitySelectionData> GetClientesRetailByFilters(string nombre = null, string documento = null, string codigo = null, string numRegImpositivo = null,
            string email = null, bool incluirEmpleados = false, bool soloConCredito = false, EntityID<CategoriaClienteRetail> categoria = null, string apellido = null,
            QueryHelper queryHelper = null)
        {
            var condiciones = new List<string> { "Clase IN ('ClienteRetail', 'ClienteFinalRetail'" + (incluirEmpleados ? ", 'Empleado'" : "") + ")" };
            var parametros = new List<object>();
            Action<string, object> filtro = (sql, valor) => { condiciones.Add(sql.Replace("@p", "@p" + parametros.Count)); parametros.Add(valor); };
            if (!string.IsNullOrWhiteSpace(nombre)) filtro("Nombre LIKE @p", "%" + nombre.Trim() + "%");
            if (!string.IsNullOrWhiteSpace(apellido)) filtro("Apellido LIKE @p", "%" + apellido.Trim() + "%");
            if (!string.IsNullOrWhiteSpace(documento)) filtro("DocumentoIdentidad = @p", documento.Trim());
            if (!string.IsNullOrWhiteSpace(numRegImpositivo)) filtro("NumeroRegistroImpositivo = @p", numRegImpositivo.Trim());
            if (!string.IsNullOrWhiteSpace(email)) filtro("Email LIKE @p", "%" + email.Trim() + "%");
            long id;
            if (!string.IsNullOrWhiteSpace(codigo)) filtro("ID = @p", long.TryParse(codigo.Trim(), out id) ? id : -1);
            if (categoria != null) filtro("CategoriaClienteID = @p", categoria.ID);
            if (soloConCredito) condiciones.Add("CategoriaClienteID IN (SELECT ID FROM CategoriaClienteRetail WHERE CreditoMaximo > 0)");
            return Datos.ExecuteSelect("SELECT ID FROM Cliente WHERE " + string.Join(" AND ", condiciones) + " ORDER BY ID", parametros.ToArray()).Rows
                .Cast<System.Data.DataRow>().Select(r => new EntitySelectionData { ID = Convert.ToInt64(r[0]) }).ToList();
        }

        /// <summary>Los clientes mayoristas que cumplen los filtros dados (RUT exacto; nombre y razón social contenidos).</summary>
        public List<EntitySelectionData> GetClientesMayoristasByFilters(string nombre = null, string empresaCliente = null, string codigo = null, string numRegImpositivo = null,
            bool soloConCredito = false, bool incluirDeshabilitados = false, QueryHelper queryHelper = null)
        {
            var condiciones = new List<string> { "Clase = 'ClienteMayorista'" };
            var parametros = new List<object>();
            Action<string, object> filtro = (sql, valor) => { condiciones.Add(sql.Replace("@p", "@p" + parametros.Count)); parametros.Add(valor); };
            if (!string.IsNullOrWhiteSpace(nombre)) filtro("Nombre LIKE @p", "%" + nombre.Trim() + "%");
            if (!string.IsNullOrWhiteSpace(empresaCliente)) filtro("EmpresaCliente LIKE @p", "%" + empresaCliente.Trim() + "%");
            if (!string.IsNullOrWhiteSpace(numRegImpositivo)) filtro("NumeroRegistroImpositivo = @p", numRegImpositivo.Trim());
            long id;
            if (!string.IsNullOrWhiteSpace(codigo)) filtro("ID = @p", long.TryParse(codigo.Trim(), out id) ? id : -1);
            if (soloConCredito) condiciones.Add("CreditoValor > 0");
            return Datos.ExecuteSelect("SELECT ID FROM Cliente WHERE " + string.Join(" AND ", condiciones) + " ORDER BY ID", parametros.ToArray()).Rows
                .Cast<System.Data.DataRow>().Select(r => new EntitySelectionData { ID = Convert.ToInt64(r[0]) }).ToList();
        }

        /// <summary>
        /// Lo que el cliente debe, en moneda local: (vencido, a vencer) de sus facturas a crédito con importe pendiente.
        /// </summary>
        public Tuple<decimal, decimal> GetSaldoClienteML(EntityID<Cliente> cliente)
        {
            Moneda local = GetMonedaLocal();
            decimal vencido = 0, aVencer = 0;
            foreach (System.Data.DataRow fila in Datos.ExecuteSelect(
                "SELECT f.ImportePendiente, f.MonedaID, f.FechaVencimiento FROM Factura f JOIN TipoDocumento t ON t.ID = f.TipoDocumentoID " +
                "WHERE f.ClienteID = @p0 AND t.EsCredito = 1 AND COALESCE(f.Suspendida, 0) = 0 AND f.ImportePendiente > 0", cliente.ID).Rows)
            {
                decimal pendiente = ConvertPrecio(Convert.ToDecimal(fila[0]), new EntityID<Moneda>(Convert.ToInt64(fila[1])), local.GetEntityID());
                DateTime? vence = fila[2] == DBNull.Value ? (DateTime?)null : (DateTime)AccesoDatosFecha(fila[2]);
                if (vence.HasValue && vence.Value.Date < DateTime.Today)
                    vencido += pendiente;
                else
                    aVencer += pendiente;
            }
            return Tuple.Create(Math.Round(vencido, 2), Math.Round(aVencer, 2));
        }

        /// <summary>Los días de atraso de la factura a crédito impaga más vencida del cliente (0 si no tiene).</summary>
        public int GetDiasAtrasoMaximoCliente(EntityID<Cliente> cliente)
        {
            object masVieja = Datos.ExecuteScalar("SELECT MIN(f.FechaVencimiento) FROM Factura f JOIN TipoDocumento t ON t.ID = f.TipoDocumentoID " +
                "WHERE f.ClienteID = @p0 AND t.EsCredito = 1 AND COALESCE(f.Suspendida, 0) = 0 AND f.ImportePendiente > 0 AND f.FechaVencimiento IS NOT NULL", cliente.ID);
            if (masVieja == null)
                return 0;
            return Math.Max(0, (DateTime.Today - ((DateTime)AccesoDatosFecha(masVieja)).Date).Days);
        }

        /// <summary>El último cupón de descuento enviado al cliente a ese correo, con el correo (null si no tiene).</summary>
        public Tuple<CuponDescuento, string> GetUltimoCupon(EntityID<Cliente> cliente, string email)
        {
            CuponDescuento cupon = Datos.GetAll<CuponDescuento>("ClienteID = @p0 AND Email = @p1", cliente.ID, email ?? string.Empty).OrderByDescending(x => x.FechaEmision).FirstOrDefault();
            return cupon == null ? null : Tuple.Create(cupon, cupon.Email);
        }

        /// <summary>
        /// Genera (y guarda) el cupón de descuento para el cliente que registró su correo, con el descuento del parámetro
        /// CUPON_DESCUENTO_REGISTRO_MAIL y un mes de vigencia; devuelve el cupón y el correo al que enviarlo, o null si no se dan cupones.
        /// </summary>
        public Tuple<CuponDescuento, string> GenerarCuponDescuento(ClienteFinalRetail cliente)
        {
            ParametroInst parametro = GetValorParametro(Pos, ParametrosCodes.CUPON_DESCUENTO_REGISTRO_MAIL, true);
            double descuento;
            if (cliente == null || string.IsNullOrWhiteSpace(cliente.Email) || parametro == null
                || !double.TryParse(parametro.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out descuento) || descuento <= 0)
                return null;
            var cupon = new CuponDescuento
            {
                Cliente = cliente,
                Email = cliente.Email,
                Codigo = "CUP" + cliente.ID + DateTime.Now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture),
                Descuento = descuento,
                FechaEmision = DateTime.Now,
                Vencimiento = DateTime.Today.AddMonths(1)
            };
            Datos.Save(cupon);
            return Tuple.Create(cupon, cliente.Email);
        }

        /// <summary>
        /// El cupón de descuento del código, si se puede usar (no está usado ni vencido); BusinessException si no.
        /// </summary>
        public CuponDescuento ValidarCuponDescuento(string codigo)
        {
            CuponDescuento cupon = string.IsNullOrWhiteSpace(codigo) ? null : Datos.GetFirst<CuponDescuento>("UPPER(Codigo) = @p0", codigo.Trim().ToUpperInvariant());
            if (cupon == null)
                throw new BusinessException(StringUtils.FormatString("No existe el cupón {0}.", codigo), ExceptionType.Validation);
            if (cupon.Usado)
                throw new BusinessException(StringUtils.FormatString("El cupón {0} ya se usó.", cupon.Codigo), ExceptionType.Validation);
            if (cupon.Vencimiento < DateTime.Today)
                throw new BusinessException(StringUtils.FormatString("El cupón {0} venció el {1:dd/MM/yyyy}.", cupon.Codigo, cupon.Vencimiento), ExceptionType.Validation);
            return cupon;
        }

        /// <summary>Envía el cupón por correo (en segundo plano; alTerminar recibe el resultado).</summary>
        public void EnviarCuponMail(CuponDescuento cupon, string email, MailConfig configuracion, Action<System.ComponentModel.AsyncCompletedEventArgs> alTerminar)
        {
            string cuerpo = StringUtils.FormatString("<p>Gracias por registrar su correo. Su cupón <b>{0}</b> le da un {1}% de descuento en su próxima compra en {2}, hasta el {3:dd/MM/yyyy}.</p>",
                cupon.Codigo, cupon.Descuento, Empresa.Nombre, cupon.Vencimiento);
            IPoint.Common.Utils.MailUtils.SendMail(configuracion, email, "Su cupón de descuento", cuerpo, true, null, alTerminar);
        }

        static object AccesoDatosFecha(object valor)
        {
            return IPoint.Common.BL.AccesoDatos.DeValorDB(valor, typeof(DateTime));
        }
        #endregion

        #region Facturas suspendidas
        /// <summary>
        /// Guarda la factura como suspendida (sin numerarla ni mover stock ni caja), con los pagos ya ingresados, para reanudarla o
        /// facturarla después; devuelve su ID.
        /// </summary>
        public long SuspenderFactura(Factura factura)
        {
            if (factura == null || !factura.Lineas.Any())
                throw new BusinessException("No hay artículos para suspender la factura.", ExceptionType.Validation);
            Datos.EjecutarEnTransaccion(() =>
            {
                factura.Suspendida = true;
                factura.Empresa = factura.Empresa ?? Empresa;
                factura.Sucursal = factura.Sucursal ?? Sucursal;
                factura.POS = factura.POS ?? Pos;
                if (factura.FechaDocumento == default(DateTime))
                    factura.FechaDocumento = DateTime.Now;
                if (factura.EnvioVenta != null)
                    Datos.Save(factura.EnvioVenta);
                if (factura.DatosSecundarios != null)
                    Datos.Save(factura.DatosSecundarios);
                if (factura.ID != 0)
                    BorrarDetalleFactura(factura.ID);
                GuardarValeVendido(factura, false);
                Datos.Save(factura);
                foreach (FacturaLinea linea in factura.Lineas)
                {
                    linea.ID = 0;
                    linea.Factura = factura;
                    Datos.Save(linea);
                }
                foreach (FacturaMedioPago pago in factura.MediosPago)
                {
                    pago.ID = 0;
                    pago.Factura = factura;
                    Datos.Save(pago);
                }
                foreach (PropiedadExternaFactura propiedad in factura.PropiedadesFactura ?? new List<PropiedadExternaFactura>())
                {
                    propiedad.ID = 0;
                    propiedad.Factura = factura;
                    Datos.Save(propiedad);
                }
            });
            return factura.ID;
        }

        /// <summary>
        /// La factura suspendida, lista para seguir facturándola: una factura nueva (sin ID) con sus líneas y datos, sus SKU cargados
        /// y sus líneas con el texto y las propiedades de sus SKU (categorias). withDetails: también sus pagos ya cargados.
        /// </summary>
        public Factura ReanudarFactura(EntityID<ISTEntity> idFactura, List<CategoriaProducto> categorias, bool withDetails = true, QueryHelper queryHelper = null)
        {
            Factura suspendida = Datos.GetObjectByID<Factura>(idFactura.ID, Cargadas(queryHelper));
            if (suspendida == null || !suspendida.Suspendida)
                throw new BusinessException(StringUtils.FormatString("La factura {0} no está suspendida.", idFactura.ID), ExceptionType.Validation);
            LoadPropertiesIfNull(suspendida, queryHelper, x => x.Lineas, x => x.PropiedadesFactura, x => x.TerminosPago);
            if (withDetails)
                LoadPropertiesIfNull(suspendida, queryHelper, x => x.MediosPago);
            suspendida.ID = 0;
            suspendida.IDDocumento = idFactura.ID;
            suspendida.Suspendida = false;
            suspendida.SerieInterna = null;
            suspendida.NumeroInterno = 0;
            foreach (FacturaLinea linea in suspendida.Lineas)
            {
                linea.ID = 0;
                if (linea.SKUEmpresa != null)
                {
                    LoadPropertiesIfNull(linea.SKUEmpresa, queryHelper, x => x.CodigosBarras, x => x.Componentes);
                    linea.ProductoPropiedades = PropiedadesSKU(linea.SKUEmpresa, categorias);
                    linea.StockActual = GetStockSucursal(linea.SKUEmpresa.ID, Sucursal.ID);
                }
                linea.PrecioOriginalTemp = linea.PrecioUnitarioLista;
            }
            foreach (PropiedadExternaFactura propiedad in suspendida.PropiedadesFactura ?? new List<PropiedadExternaFactura>())
                propiedad.ID = 0;
            foreach (FacturaMedioPago pago in suspendida.MediosPago)
                pago.ID = 0;
            if (suspendida.EnvioVenta != null)
                suspendida.EnvioVenta.ID = 0;
            if (suspendida.DatosSecundarios != null)
                suspendida.DatosSecundarios.ID = 0;
            suspendida.StartTracking();
            CalculateFacturaTotals(suspendida, false);
            return suspendida;
        }

        /// <summary>Borra la factura suspendida (la que se reanudó, o una que ya no se va a facturar).</summary>
        public void DeleteFacturaSuspendida(EntityID<ISTEntity> idFactura)
        {
            Datos.EjecutarEnTransaccion(() =>
            {
                if (Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM Factura WHERE ID = @p0 AND Suspendida = 1", idFactura.ID)) == 0)
                    return;
                BorrarDetalleFactura(idFactura.ID);
                Datos.ExecuteNonQuery("DELETE FROM Factura WHERE ID = @p0", idFactura.ID);
            });
        }

        void BorrarDetalleFactura(long idFactura)
        {
            Datos.ExecuteNonQuery("DELETE FROM FacturaLinea WHERE FacturaID = @p0", idFactura);
            Datos.ExecuteNonQuery("DELETE FROM FacturaMedioPago WHERE FacturaID = @p0", idFactura);
            Datos.ExecuteNonQuery("DELETE FROM PropiedadExternaFactura WHERE FacturaID = @p0", idFactura);
        }
        #endregion

        #region Facturas grabadas
        /// <summary>La factura grabada con todo lo que la ventana de facturación muestra de ella; null si no existe.</summary>
        public Factura GetFacturaForFacturacion(EntityID<Factura> idFactura, QueryHelper queryHelper = null)
        {
            Factura factura = Datos.GetObjectByID<Factura>(idFactura.ID, Cargadas(queryHelper));
            if (factura == null)
                return null;
            LoadPropertiesIfNull(factura, queryHelper, x => x.Lineas, x => x.MediosPago, x => x.TerminosPago, x => x.Formularios, x => x.PropiedadesFactura, x => x.Remitos,
                x => x.PromocionesAplicadas);
            foreach (FacturaLinea linea in factura.Lineas)
            {
                LoadPropertiesIfNull(linea, queryHelper, x => x.PromocionesAplicadas);
                linea.PrecioOriginalTemp = linea.PrecioUnitario;
                if (linea.SKUEmpresa != null)
                    LoadPropertiesIfNull(linea.SKUEmpresa, queryHelper, x => x.CodigosBarras, x => x.Componentes);
            }
            if (factura.Cliente != null)
                factura.Cliente = GetClienteForFacturacion(factura.Cliente.ID, queryHelper);
            return factura;
        }

        /// <summary>
        /// La factura (no suspendida) del ID, de esta sucursal o de cualquiera (todasLasSucursales); null si no existe.
        /// La usan las devoluciones para tomar de ella el cliente, el vendedor y los precios.
        /// </summary>
        public Factura SearchFactura(EntityID<Factura> idFactura, bool todasLasSucursales, QueryHelper queryHelper)
        {
            Factura factura = Datos.GetFirst<Factura>("ID = @p0 AND COALESCE(Suspendida, 0) = 0" + (todasLasSucursales ? "" : " AND SucursalID = @p1"), idFactura.ID, Sucursal.ID);
            if (factura != null)
                LoadPropertiesIfNull(factura, queryHelper, x => x.Lineas);
            return factura;
        }

        /// <summary>
        /// La factura de venta del ID con sus líneas y lo que se pagó por unidad en cada una (con los descuentos), para devolver
        /// al precio pagado; null si no existe. todasLasSucursales: la busca en toda la empresa.
        /// </summary>
        public FacturaOrigenVenta SearchFacturaWS(EntityID<Factura> idFactura, bool todasLasSucursales, QueryHelper queryHelper)
        {
            Factura factura = SearchFactura(idFactura, todasLasSucursales, queryHelper);
            if (factura == null || factura.TipoDocumentoEsDevolucion)
                return null;
            return new FacturaOrigenVenta
            {
                IDFacturaDTO = factura.ID,
                IDMoneda = factura.IDMoneda,
                FacturaLineas = factura.Lineas.Where(l => l.Cantidad != 0).Select(l => new FacturaOrigenVentaLinea
                {
                    IDSKUEmpresa = l.IDSKUEmpresa,
                    TotalLinea = l.PrecioLineaImpuestoInc,
                    PrecioUnitarioPagadoIVAInc = Math.Round(l.PrecioLineaImpuestoInc / (decimal)l.Cantidad, 2)
                }).ToList()
            };
        }

        /// <summary>True si ya hay una factura del tipo manual con la serie y el número de la factura.</summary>
        public bool ExisteFacturaManual(Factura factura)
        {
            if (factura == null || factura.TipoDocumento == null || factura.NumeroInterno <= 0)
                return false;
            return Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM Factura WHERE TipoDocumentoID = @p0 AND COALESCE(SerieInterna, '') = @p1 AND NumeroInterno = @p2 AND ID <> @p3 AND COALESCE(Suspendida, 0) = 0",
                factura.TipoDocumento.ID, factura.SerieInterna ?? string.Empty, factura.NumeroInterno, factura.ID)) > 0;
        }

        /// <summary>La última factura (no suspendida) del POS, excepto las que se están editando (sin fecha de impresión) si se pide.</summary>
        public EntityID<Factura> GetUltimaFacturaImpresaEnPos(bool aExcludeFacturasEnEdicion, QueryHelper queryHelper)
        {
            object id = Datos.ExecuteScalar("SELECT ID FROM Factura WHERE POSID = @p0 AND COALESCE(Suspendida, 0) = 0" +
                (aExcludeFacturasEnEdicion ? " AND FechaImpresion IS NOT NULL" : "") + " ORDER BY FechaDocumento DESC, ID DESC LIMIT 1", Pos.ID);
            return id == null ? null : new EntityID<Factura>(Convert.ToInt64(id));
        }
        #endregion

        #region Importación de archivos

        #endregion

        #region Controles al abrir la facturación
        /// <summary>True si la sucursal tiene depósito de ventas y es suyo.</summary>
        public bool IsDepositoVentasConfigurado()
        {
            Sucursal sucursal = Datos.GetObjectByID<Sucursal>(Sucursal.ID);
            return sucursal != null && sucursal.DepositoVentas != null
                && Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM Deposito WHERE ID = @p0 AND SucursalID = @p1", sucursal.DepositoVentas.ID, sucursal.ID)) > 0;
        }

        /// <summary>El tipo de documento con que se generan los vales del tipo dado (null si no genera vales).</summary>
        public TipoDocumento GetTipoDocumentoVale(TipoDocumento tipoDocumento, QueryHelper queryHelper)
        {
            if (tipoDocumento == null)
                return null;
            TipoDocumento leido = Datos.GetObjectByID<TipoDocumento>(tipoDocumento.ID, Cargadas(queryHelper));
            return leido == null ? null : leido.TipoDocGeneracionVale;
        }

        /// <summary>True si el POS tiene impresora de tickets de cambio.</summary>
        public bool CanPrintTicketCambio(long idPos)
        {
            return GetMapeoImpresoraLocal(new EntityID<POS>(idPos)).Any(m => m.IsImpresoraTicketCambio);
        }

        /// <summary>La serie y el número que llevará el comprobante fiscal electrónico de la factura (el del numerador de su tipo).</summary>
        public SerieNumero GetSiguienteNumeroCFE(Factura factura)
        {
            return factura == null || factura.TipoDocumento == null ? null : GetSiguienteNumeroDocumento(factura.TipoDocumento.GetEntityID(), null);
        }

        /// <summary>Los canales de venta.</summary>
        public List<CanalVenta> GetCanalVenta(QueryHelper queryHelper)
        {
            return Datos.GetAll<CanalVenta>(Cargadas(queryHelper), null);
        }

        /// <summary>Quita los cupones de descuento vencidos sin usar (los de más de un mes).</summary>
        public void ClearCuponesNoUsados()
        {
            Datos.ExecuteNonQuery("DELETE FROM CuponDescuento WHERE Usado = 0 AND Vencimiento < @p0", DateTime.Today.AddMonths(-1));
        }
        #endregion
    }
}

namespace IPoint.Branch.BL.TaskSystem
{
    /// <summary>Lo que resultó de ejecutar las promociones sobre una factura.</summary>
    public class EjecucionPromosResult
    {
        public EjecucionPromosResult()
        {
            PromocionesAplicadas = new List<PromocionEnGrupo>();
            AccionesAMostrar = new List<string>();
        }

        /// <summary>Las promociones que se aplicaron (una vez por cada aplicación).</summary>
        public List<PromocionEnGrupo> PromocionesAplicadas { get; set; }
        /// <summary>Los mensajes que se le muestran al cajero.</summary>
        public List<string> AccionesAMostrar { get; set; }
    }
}

namespace IPoint.Branch.BL
{
    /// <summary>La factura de venta de la que se devuelve mercadería: lo pagado por unidad en cada línea.</summary>
    public class FacturaOrigenVenta
    {
        public long IDFacturaDTO { get; set; }
        public long IDMoneda { get; set; }
        public List<FacturaOrigenVentaLinea> FacturaLineas { get; set; }
    }

    public class FacturaOrigenVentaLinea
    {
        public long IDSKUEmpresa { get; set; }
        public decimal TotalLinea { get; set; }
        public decimal PrecioUnitarioPagadoIVAInc { get; set; }
    }
}
