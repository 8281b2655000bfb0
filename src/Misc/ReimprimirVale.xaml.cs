using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System.Windows;

namespace RalbeFen.Misc
{
    public partial class ReimprimirVale : CasoUso
    {
        private const long TipoDocumento = 8;
        private const long MotivoReImpresion = 6;

        private BranchFacade Facade
        {
            get
            {
                return base.Facade as BranchFacade;
            }
        }

        public long NumeroInterno { get; set; }

        public ReimprimirVale(IIPointApp app) : base(app)
        {
            NumeroInterno = 0;
            InitializeComponent();
        }

        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            // Zero is the initial value and means no number was entered.
            if (NumeroInterno == 0)
                throw new BusinessException($"El número de Factura es nulo",ExceptionType.Error);

            var factura = Facade.GetFactura(new EntityID<Factura>(NumeroInterno));
            if (factura == null)
                throw new BusinessException($"La factura {NumeroInterno} no fue encontrada", ExceptionType.Error);
            var vale = factura.ValeAutoGenerado != null ? factura.ValeAutoGenerado : factura.ValeVendido;
            if (vale == null)
                throw new BusinessException($"La factura {NumeroInterno} no tiene Vale asociado", ExceptionType.Error);
            Facade.ReimprimirDocumento(TipoDocumento, vale.SerieInternaVale, vale.NumeroInternoVale, MotivoReImpresion, SessionManager.GetInstance().POSid.Value, "");
            if (!closing)
                Close(wait);
            return true;
        }
    }
}
