/*
 * Wraps a Button together with its name, an Alt access key taken from its label text and an
 * optional grid row handle.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace RalbeFen.Facturacion
{
    public class PopupButton
    {
        public Button Button { get; set; }

        public string ButtonName { get; set; }

        public Key AltKey { get; set; }

        public int GridRowHandle { get; set; }

        public PopupButton(Button button, string content)
        {
            Button = button;
            ButtonName = button.Name;

            // Only the first underscore counts. For content "_Guardar", the character after it,
            // 'G', becomes Key.G through KeyConverter. Content with no underscore leaves AltKey at
            // its default value.
            int ix = content.IndexOf("_");
            if (ix != -1)
            {
                char key = content[ix + 1];
                KeyConverter kex = new KeyConverter();
                AltKey = (Key)kex.ConvertFromString(key.ToString());
            }
        }
        public PopupButton(Button button, string content, int rowHandle) : this(button, content)
        {
            // When the two-argument constructor is used, GridRowHandle stays 0.
            GridRowHandle = rowHandle;
        }

        public override string ToString()
        {
            return Button.Name + " ->" + AltKey.ToString() + " (" + GridRowHandle.ToString() + ")";
        }
    }
}
