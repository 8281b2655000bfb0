/*
 * Lets the user pick an external source for special invoice conditions by clicking its image, asks
 * the matching reader for data, and reports the outcome through DialogResult. On success, Results
 * holds one PropiedadExternaFactura for the reader's main property, then one for each additional
 * data entry. Every entry is tagged with the reader's id and image. Of the sources, only the
 * coupon and TAPunto readers use Facade, and only TAPunto uses App.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.Interfaces;
using IPoint.Branch.BL;
using IPoint.Entities;
using IPoint.Common.BL.Utils;
using IPoint.Common.BL;
using MileLio.Commons.Properties;
using ConectoresExternos = IPoint.ConectoresExternos;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for CondicionesEspecialesPopup.xaml
    /// </summary>
    public partial class CondicionesEspecialesPopup : Window
    {
        public bool ShowDemoComponents { get; set; }


        private IIPointApp App;
        private BranchFacade Facade;

        public List<PropiedadExternaFactura> Results { get; set; }


        public CondicionesEspecialesPopup(bool showDemoComponents)
        {
            // Set before InitializeComponent so the value is already in place when the XAML is
            // loaded.
            ShowDemoComponents = showDemoComponents;
            InitializeComponent();
        }

        public CondicionesEspecialesPopup(BranchFacade Facade, IIPointApp app)
        {
            InitializeComponent();
            this.Facade = Facade;
            App = app;
        }

        public CondicionesEspecialesPopup(BranchFacade Facade, IIPointApp app, bool showDemoComponents)
        {
            ShowDemoComponents = showDemoComponents;
            InitializeComponent();
            this.Facade = Facade;
            App = app;
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IPropiedadExternaFacturaReader r = null;

            // The sender is matched against the named images from the XAML to choose the reader.
            if (sender == nacionManual)
                r = new ConectoresExternos.LaNacionManual();
            else
                if (sender == cuponPromo)
                    r = new ConectoresExternos.CuponPromoReader(Facade);
                else
                    if (sender == nacion)
                        r = new ConectoresExternos.LaNacionReader();
                    else
                        if (sender == groupon)
                            r = new ConectoresExternos.GrouponReader();
                        else
                            if (sender == elPais)
                            {
                                // The elPais source reuses LaNacionReader, switched over by
                                // SetTipoPais.
                                var pa = new ConectoresExternos.LaNacionReader();
                                pa.SetTipoPais();
                                r = pa;
                            }
                            else
                                if (sender == taPunto)
                                {
                                    // TAPunto's parameters come from the
                                    // EXEC_PROG_AFTER_FACTURA_PARAMS value of the session's POS,
                                    // or of the branch when no POS object is found for that id.
                                    ISTEntity p = Facade.GetObjectByID<POS>(App.SessionManager.POSid.Value);
                                    if (p == null)
                                        p = App.SessionManager.Sucursal;

                                    var ppc = Facade.GetValorParametro(p,ParametrosCodes.EXEC_PROG_AFTER_FACTURA_PARAMS);
                                    string parametros = ppc.GetString();
                                    r = new ConectoresExternos.TAPunto(parametros);
                                }

            if (r.RequestData())
            {
                // A new list replaces any earlier result on each click.
                Results = new List<PropiedadExternaFactura> ();
				Results.Add (new PropiedadExternaFactura () {
					Autorizado = r.Result.Autorizado,
					IDPropiedad = r.Result.IDPropiedad,
					IDSistema = r.IDReader,
					Propiedad = r.Result.Propiedad,
					Resultado = r.Result.Resultado,
					ImagenSistema = r.ImageAdress
				});
                // Each extra key becomes its own entry that shares the main entry's authorization,
                // property id and source. For example, two extra keys give three entries in total.
                foreach (string key in r.Result.DatosAdicionales.Keys)
					Results.Add(new PropiedadExternaFactura()
					{
						Autorizado = r.Result.Autorizado,
						IDPropiedad = r.Result.IDPropiedad,
						IDSistema = r.IDReader,
						Propiedad = key,
						Resultado = r.Result.DatosAdicionales[key],
						ImagenSistema = r.ImageAdress
					});

				// Setting DialogResult closes a window shown with ShowDialog and tells the caller
				// whether to read Results.
				this.DialogResult = true;
            }
            else
                DialogResult = false;
        }
    }


}
