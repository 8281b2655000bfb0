/*
 * Shows the ten fingers as toggle buttons, checked for those the user has registered, with a
 * status line below. LoadRegisteredFingers needs CommonFacade and CurrentUser set, and it rewrites
 * the status text. LoadButtonState enables the buttons only when LectorConectado is true and no
 * registration is running, and it appends a note to the status text when there is no reader.
 */
using IPoint.Common.BL;
using IPoint.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MileLio.Commons.UI.Controls
{
    /// <summary>
    /// Los diez dedos del usuario: marca los que tiene registrados; registrar uno nuevo requiere un lector de huellas.
    /// </summary>
    public class RegistroHuella : UserControl
    {
        #region Class members
        /// <summary>
        /// The position in this array is the finger number, 0 to 4 for the right hand and 5 to 9
        /// for the left. It is compared with the numbers GetDedosRegistrados returns.
        /// </summary>
        static readonly string[] Dedos = { "Pulgar der.", "Índice der.", "Medio der.", "Anular der.", "Meñique der.", "Pulgar izq.", "Índice izq.", "Medio izq.", "Anular izq.", "Meñique izq." };
        readonly List<ToggleButtonDedo> botones;
        readonly TextBlock estado = new TextBlock { Margin = new Thickness(4) };
        #endregion

        #region Constructors
        public RegistroHuella()
        {
            botones = Dedos.Select((x, i) => new ToggleButtonDedo(i, x)).ToList();
            WrapPanel dedos = new WrapPanel();
            foreach (ToggleButtonDedo b in botones)
                dedos.Children.Add(b);
            StackPanel panel = new StackPanel();
            panel.Children.Add(dedos);
            panel.Children.Add(estado);
            Content = panel;
        }
        #endregion

        #region Properties
        public CommonFacade CommonFacade { get; set; }
        public Usuario CurrentUser { get; set; }

        /// <summary>
        /// Hay un lector de huellas conectado (en este equipo, ninguno).
        /// </summary>
        public bool LectorConectado { get; set; }
        #endregion

        #region Methods
        public void LoadRegisteredFingers()
        {
            List<int> registrados = CommonFacade.GetDedosRegistrados(CurrentUser.GetEntityID());
            foreach (ToggleButtonDedo b in botones)
                b.IsChecked = registrados.Contains(b.Dedo);
            // Counts the entries returned. For example, the list {0, 6} checks the right thumb and
            // the left index finger and shows 2.
            estado.Text = registrados.Count + " huella(s) registrada(s).";
        }

        /// <summary>
        /// Habilita el registro de huellas sólo si hay lector y no se está registrando ya una.
        /// </summary>
        public void LoadButtonState(bool registrando)
        {
            foreach (ToggleButtonDedo b in botones)
                b.IsEnabled = LectorConectado && !registrando;
            // Appends to the current status, so each call adds one more note until
            // LoadRegisteredFingers rewrites the text.
            if (!LectorConectado)
                estado.Text += " No hay un lector de huellas conectado.";
        }
        #endregion

        class ToggleButtonDedo : System.Windows.Controls.Primitives.ToggleButton
        {
            public ToggleButtonDedo(int dedo, string nombre)
            {
                Dedo = dedo;
                Content = nombre;
                Margin = new Thickness(2);
                MinWidth = 80;
            }

            /// <summary>
            /// Index into Dedos, set once in the constructor.
            /// </summary>
            public int Dedo { get; private set; }
        }
    }
}
