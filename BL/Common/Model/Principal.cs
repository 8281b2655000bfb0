using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.IO;

namespace IPoint.Common.BL.Model
{
    /// <summary>El estado de la última sesión de sincronización con el servidor central.</summary>
    public class MyMergeSessionStatus
    {
        /// <summary>Estado de la última sesión: 1 en curso, 2 terminada bien, 3 con errores (null: nunca sincronizó).</summary>
        public int? LastSyncStatus { get; set; }
        public DateTime? LastSyncDate { get; set; }
        public string LastSyncStatusDesc { get; set; }
        public string LastSyncSummary { get; set; }
    }

    /// <summary>La impresora fiscal como implementación de impresión: cada operación va al driver de la impresora.</summary>
    public class ImprimibleFiscal : Imprimible
    {
        readonly IPoint.ImpresionFiscal.ImpresionFiscal impresora = new IPoint.ImpresionFiscal.ImpresionFiscal();

        public override void RealizarCierre(bool _realizarCierre, int _vendedorID, string _parametrosImpresora)
        {
            impresora.Cierre(_parametrosImpresora, _realizarCierre);
        }

        public override void PrintInformeAuditoriaFecha(DateTime desde, DateTime hasta, bool resumido, string _parametrosImpresora)
        {
            impresora.InformeAuditoria(_parametrosImpresora, desde, hasta, null, null, resumido);
        }

        public override void PrintInformeAuditoriaNumero(short desde, short hasta, bool resumido, string _parametrosImpresora)
        {
            impresora.InformeAuditoria(_parametrosImpresora, null, null, desde, hasta, resumido);
        }

        public override void ReimprimirUtimoDocumento(string _parametrosImpresora)
        {
            impresora.ReimprimirUltimoComprobante(_parametrosImpresora);
        }

        /// <summary>Las opciones del driver: el puerto, su velocidad y si corta el papel al terminar cada comprobante.</summary>
        public override System.Collections.Generic.List<Tuple<string, ImprimibleCustomPropertyType>> GetCustomizableProperties()
        {
            return new System.Collections.Generic.List<Tuple<string, ImprimibleCustomPropertyType>>
            {
                Tuple.Create("Puerto", ImprimibleCustomPropertyType.TXT),
                Tuple.Create("Velocidad", ImprimibleCustomPropertyType.INT),
                Tuple.Create("CortaPapel", ImprimibleCustomPropertyType.BOOL)
            };
        }
    }

    /// <summary>
    /// Interfaz con el shopping por archivos: cada registro queda como un archivo de texto, nombrado por su tipo (FACTURA, CIERRE ...)
    /// y su secuencia (facturas y cierres tienen secuencias propias), en la carpeta que el shopping recoge.
    /// </summary>
    public class InterfazShoppingArchivo : IShopping
    {
        readonly string carpeta;

        public InterfazShoppingArchivo(string carpeta, bool imprimirResultadoEnFactura)
        {
            this.carpeta = carpeta;
            ImprimirResultadoEnFactura = imprimirResultadoEnFactura;
        }

        public bool ImprimirResultadoEnFactura { get; private set; }

        public string Enviar(long secuencia, string registro)
        {
            Directory.CreateDirectory(carpeta);
            string archivo = Path.Combine(carpeta, registro.Split(';')[2] + "_" + secuencia.ToString("D8") + ".txt");
            File.WriteAllText(archivo, registro);
            return Path.GetFileName(archivo);
        }
    }
}

namespace IPoint.Server.BL.Model.ReportsDTO
{
    /// <summary>El avance de un objetivo de venta de la sucursal en su período.</summary>
    public class RptObjetivoSucursal
    {
        public string Codigo { get; set; }
        public decimal ObjetivoPeriodoMonto { get; set; }
        public decimal ValorPeriodoMonto { get; set; }
        public double ObjetivoPeriodoUnidades { get; set; }
        public double ValorPeriodoUnidades { get; set; }
    }
}
