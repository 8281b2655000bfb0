/*
 * Holds bindable state for one menu entry. The three subtitle strings and the blink flag raise
 * PropertyChanged through the shared Notify helper whenever they are set, so bound UI refreshes.
 * The popup, the first/last flags and the shortcut are plain auto-properties that raise no
 * notification.
 */
using RalbeFen.Util;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace RalbeFen.Facturacion
{
    public class BottomMenu : INotifyPropertyChanged
    {
        #region Props
        private string _subtitle1;

        public string Subtitle1
        {
            get { return _subtitle1; }
            set
            {
                // The setter raises the notification on every assignment, even when the new value
                // equals the old one; the other subtitle setters and BlinkSubtitle1 follow the
                // same pattern.
                _subtitle1 = value;
                Notify("Subtitle1");
            }
        }
        private string _subtitle2;

        public string Subtitle2
        {
            get { return _subtitle2; }
            set
            {
                _subtitle2 = value;
                Notify("Subtitle2");
            }
        }
        private string _subtitle3;

        public string Subtitle3
        {
            get { return _subtitle3; }
            set
            {
                _subtitle3 = value;
                Notify("Subtitle3");
            }
        }

        public Popup MenuPopup { get; set; }
        public bool IsFirst { get; set; }
        public bool IsLast { get; set; }

        private bool _blinkSubtitle1 = false;

        public BottomMenu()
        {
        }

        public bool BlinkSubtitle1
        {
            get { return _blinkSubtitle1; }
            set
            {
                _blinkSubtitle1 = value;
                Notify("BlinkSubtitle1");
            }
        }

        public KeyShortCut ShortCut { get; set; }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The property name is passed as a literal string, so each setter's string must match its
        /// property name exactly or bindings on that property will not refresh.
        /// </summary>
        private void Notify(string prop)
        {
            // With no subscribers the event field is null, and this check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion
    }
}
