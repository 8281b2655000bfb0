// Los conectores de condiciones especiales de la factura (CondicionesEspecialesPopup). Los cupones y la tarjeta de
// La Nación ingresada a mano se leen del cajero; los que consultan servicios de terceros (La Nación, Groupon, TA Punto)
// son stand-ins, en stubs/ConectoresExternos.
using IPoint.Branch.BL;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Utils;
using System;
using System.Globalization;

namespace IPoint.ConectoresExternos
{
    /// <summary>Base de los conectores: guardan el resultado de la lectura.</summary>
    public abstract class ConectorPropiedadExterna : IPropiedadExternaFacturaReader
    {
        protected ConectorPropiedadExterna(string idReader, string imagen)
        {
            IDReader = idReader;
            ImageAdress = imagen;
        }

        public string IDReader { get; protected set; }
        public string ImageAdress { get; protected set; }
        public PropiedadExternaResult Result { get; protected set; }

        public abstract bool RequestData();

        /// <summary>Pide al cajero el código (null si cancela).</summary>
        protected static string PedirCodigo(string titulo, string campo)
        {
            var popup = new MessageInputPopup(titulo, null, true, true);
            popup.AddTextField(campo, null, true);
            return popup.ShowWindowDialog() == true ? Convert.ToString(popup.GetFieldValue(campo), CultureInfo.InvariantCulture) : null;
        }
    }

    /// <summary>Cupón de descuento emitido por la empresa: el cajero ingresa su código y se valida en la base.</summary>
    public class CuponPromoReader : ConectorPropiedadExterna
    {
        readonly BranchFacade facade;

        public CuponPromoReader(BranchFacade facade)
            : base(BranchFacade.SistemaCupones, null)
        {
            this.facade = facade;
        }

        public override bool RequestData()
        {
            string codigo = PedirCodigo("Cupón de descuento", "Código del cupón");
            if (string.IsNullOrWhiteSpace(codigo))
                return false;
            try
            {
                var cupon = facade.ValidarCuponDescuento(codigo);
                Result = new PropiedadExternaResult
                {
                    Autorizado = true,
                    IDPropiedad = cupon.Codigo,
                    Propiedad = "Cupón " + cupon.Codigo,
                    Resultado = cupon.Descuento.ToString(CultureInfo.InvariantCulture)
                };
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
        }
    }

    /// <summary>Tarjeta del club La Nación ingresada a mano: queda su número en la factura.</summary>
    public class LaNacionManual : ConectorPropiedadExterna
    {
        public LaNacionManual()
            : base("LANACION", null)
        {
        }

        public override bool RequestData()
        {
            string numero = PedirCodigo("Club La Nación", "Número de tarjeta");
            if (string.IsNullOrWhiteSpace(numero))
                return false;
            Result = new PropiedadExternaResult { Autorizado = true, IDPropiedad = numero.Trim(), Propiedad = "Tarjeta Club La Nación", Resultado = numero.Trim() };
            return true;
        }
    }
}
