/*
 * Stores a keyboard shortcut as a key plus modifiers, with value equality: two instances with the
 * same key and modifiers compare equal and hash alike.
 */
using System.Windows.Input;

namespace RalbeFen.Util
{
    /// <summary>
    /// Atajo de teclado: una tecla con sus modificadores (Ctrl, Alt, Shift).
    /// </summary>
    public class KeyShortCut
    {
        public KeyShortCut(Key key, ModifierKeys modifiers = ModifierKeys.None)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Key Key { get; private set; }
        public ModifierKeys Modifiers { get; private set; }

        public override bool Equals(object obj)
        {
            KeyShortCut otro = obj as KeyShortCut;
            return otro != null && otro.Key == Key && otro.Modifiers == Modifiers;
        }

        public override int GetHashCode()
        {
            // The modifier flags (Alt, Control, Shift, Windows) fit in the low four bits, so the
            // key is shifted four bits before the XOR.
            return ((int)Key << 4) ^ (int)Modifiers;
        }

        public override string ToString()
        {
            return Modifiers == ModifierKeys.None ? Key.ToString() : Modifiers + "+" + Key;
        }
    }
}
