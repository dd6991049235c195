/*
 * Hosts up to 128 template-defined keys, finds each by a name built from its index, and raises
 * KeyTapped with that index when a key is clicked. Callers change a key's look through
 * SetKeyState, which forwards an integer state to the key. Keys the template does not define stay
 * null and are skipped.
 */
using System.Windows;
using System.Windows.Controls;
using Dorvonia.Windows.Data;

namespace Dorvonia.Windows.Controls
{
    public delegate void KeyTappedEventHandler(object sender, KeyTappedEventArgs e);

    /// <summary>
    /// The states a key shows; each is an index into the key's colours.
    /// </summary>
    public enum KeyState
    {
        Normal,
        Emphasized,
        Selected,
    }

    public class MusicalKeyboard : Control
    {
        /// <summary>
        /// Indexed by key number 0 to 127; a slot is null when the template has no part for it.
        /// </summary>
        private MusicalKeyboardKey[] _keys = new MusicalKeyboardKey[128];

        static MusicalKeyboard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MusicalKeyboard),
                new FrameworkPropertyMetadata(typeof(MusicalKeyboard)));
        }

        public event KeyTappedEventHandler KeyTapped;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            NoteNameValueConverter noteNameValueConverter = new NoteNameValueConverter();

            for (int noteNumber = 0; noteNumber < _keys.Length; noteNumber++)
            {
                if (_keys[noteNumber] != null)
                {
                    // Unhooks the key of a previous template before the slot is overwritten, so
                    // old keys stop raising KeyTapped.
                    _keys[noteNumber].Click -= Key_Click;
                }

                // The name is "Key" plus two lowercase hex digits: index 60 looks up "Key3c",
                // index 5 looks up "Key05".
                _keys[noteNumber] = GetTemplateChild("Key" + string.Format("{0:x2}", noteNumber)) as MusicalKeyboardKey;

                if (_keys[noteNumber] != null)
                {
                    // The boxed index in Tag is how Key_Click learns which key was pressed.
                    _keys[noteNumber].Tag = noteNumber;
                    _keys[noteNumber].ToolTip = noteNameValueConverter.Convert(noteNumber, typeof(string), null, null);

                    _keys[noteNumber].Click += Key_Click;
                }
            }
        }

        /// <summary>
        /// The key must lie within 0 to 127, or the array access throws.
        /// </summary>
        public void SetKeyState(int key, int state)
        {
            if (_keys[key] != null)
            {
                _keys[key].State = state;
            }
        }

        public void SetKeyState(int key, KeyState state)
        {
            SetKeyState(key, (int)state);
        }

        protected void OnKeyTapped(int key)
        {
            if (KeyTapped != null)
            {
                KeyTapped(this, new KeyTappedEventArgs(key));
            }
        }

        private void Key_Click(object sender, RoutedEventArgs e)
        {
            OnKeyTapped((int)((MusicalKeyboardKey)sender).Tag);
        }
    }
}
