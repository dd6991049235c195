/*
 * Shows a 128-key piano keyboard as a WPF user control and reports which key was pressed. The
 * constructor builds a star-sized grid, creates one Key button per index, stores that index in the
 * button's Tag, and places all white keys before all black keys. A click goes to Key_Click, which
 * reads the Tag back and raises KeyTapped with the index. SetKeyState recolours a key by the same
 * index, so event numbers and SetKeyState numbers both mean positions in _keys.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brilelix
{
    /// <summary>
    /// Key tapped event data.
    /// </summary>
    public class KeyTappedEventArgs : EventArgs
    {
        /// <summary>
        /// タップされたKey
        /// </summary>
        public int Key;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="key"></param>
        public KeyTappedEventArgs(int key)
        {
            this.Key = key;
        }
    }
    /// <summary>
    /// Key tapped event handler.
    /// </summary>
    public delegate void KeyTappedEventHandler(object sender, KeyTappedEventArgs e);

    /// <summary>
    /// Keyboard.xaml の相互作用ロジック
    /// </summary>
    public partial class Keyboard : UserControl
    {
        /// <summary>
        /// KeyTapped.
        /// </summary>
        public event KeyTappedEventHandler KeyTapped;

        /// <summary>
        /// Keys.
        /// </summary>
        private Key[] _keys = new Key[128];
        /// <summary>
        /// A single gradient brush shared by every black key, both at layout and whenever
        /// SetKeyState puts a black key back to state 0.
        /// </summary>
        private LinearGradientBrush _blackBrush;

        /// <summary>
        /// Builds the grid and the keys. Every Key_Click subscription and every Tag is set here, so
        /// keys added any other way would raise no KeyTapped.
        /// </summary>
        public Keyboard()
        {
            // Named XAML elements such as _baseGrid are only connected by InitializeComponent, so
            // it must run before the grid is touched.
            InitializeComponent();
            // Heights 3:3:4 let white keys span all three rows while black keys span the first
            // two, that is the top 6/10 of the keyboard.
            this._baseGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3.0, GridUnitType.Star) });
            this._baseGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3.0, GridUnitType.Star) });
            this._baseGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4.0, GridUnitType.Star) });
            // 75 passes of 3 give 225 equal columns. Each octave takes 21 columns (7 white keys of
            // 3), so 10 full octaves fill 210. The last partial octave ends with key 127, a G at
            // column 210 + 12 = 222, which spans columns 222 to 224 and exactly fills the grid.
            for (int i = 0; i < 75; i++)
            {
                this._baseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
                this._baseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
                this._baseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            }

            #region Keys.
            // The Tag holds the array index, which Key_Click reads back as the key number.
            for (int i = 0; i < this._keys.Length; i++)
            {
                this._keys[i] = new Key();
                this._keys[i].Click += this.Key_Click;
                this._keys[i].Tag = i;
            }
            // A vertical gradient that is gray at the top and blends into solid black by the
            // halfway point.
            this._blackBrush = new LinearGradientBrush
            {
                EndPoint = new Point(0.5, 1.0),
                StartPoint = new Point(0.5, 0.0)
            };
            this._blackBrush.GradientStops.Add(new GradientStop(Colors.Black, 0.5));
            this._blackBrush.GradientStops.Add(new GradientStop(Colors.Gray, 0.0));

            // 白鍵
            for (int i = 0; i < this._keys.Length; i++)
            {
                // pitch selects the key within an octave, and octave is that octave's first
                // column. For example, i = 25 gives pitch 1 and octave 42, so the key is a C#
                // placed at column 44.
                var pitch = i % 12;
                var octave = 21 * (i / 12);
                switch (pitch)
                {
                    // White keys sit 3 columns apart at offsets 0 to 18, so the seven of them tile
                    // their octave's 21 columns with no gaps.
                    case 0:     // C
                        this._keys[i].Background = Brushes.White;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 3);
                        Grid.SetColumn(this._keys[i], 0 + octave);
                        Grid.SetColumnSpan(this._keys[i], 3);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                    case 2:     // D
                        this._keys[i].Background = Brushes.White;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 3);
                        Grid.SetColumn(this._keys[i], 3 + octave);
                        Grid.SetColumnSpan(this._keys[i], 3);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                    case 4:     // E
                        this._keys[i].Background = Brushes.White;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 3);
                        Grid.SetColumn(this._keys[i], 6 + octave);
                        Grid.SetColumnSpan(this._keys[i], 3);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                    case 5:     // F
                        this._keys[i].Background = Brushes.White;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 3);
                        Grid.SetColumn(this._keys[i], 9 + octave);
                        Grid.SetColumnSpan(this._keys[i], 3);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                    case 7:     // G
                        this._keys[i].Background = Brushes.White;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 3);
                        Grid.SetColumn(this._keys[i], 12 + octave);
                        Grid.SetColumnSpan(this._keys[i], 3);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                    case 9:     // A
                        this._keys[i].Background = Brushes.White;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 3);
                        Grid.SetColumn(this._keys[i], 15 + octave);
                        Grid.SetColumnSpan(this._keys[i], 3);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                    case 11:     // B
                        this._keys[i].Background = Brushes.White;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 3);
                        Grid.SetColumn(this._keys[i], 18 + octave);
                        Grid.SetColumnSpan(this._keys[i], 3);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                }
            }

            // 黒鍵
            for (int i = 0; i < this._keys.Length; i++)
            {
                // Black keys are added only after every white key, so they come later in Children
                // and draw on top where they overlap.
                var pitch = i % 12;
                var octave = 21 * (i / 12);
                switch (pitch)
                {
                    // A black key's 2 columns straddle the boundary between two white keys. Here
                    // columns 2 and 3 take the last column of C (0 to 2) and the first of D (3 to
                    // 5).
                    case 1:     // C#
                        this._keys[i].Background = this._blackBrush;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 2);
                        Grid.SetColumn(this._keys[i], 2 + octave);
                        Grid.SetColumnSpan(this._keys[i], 2);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                    case 3:     // D#
                        this._keys[i].Background = this._blackBrush;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 2);
                        Grid.SetColumn(this._keys[i], 5 + octave);
                        Grid.SetColumnSpan(this._keys[i], 2);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                    case 6:     // F#
                        this._keys[i].Background = this._blackBrush;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 2);
                        Grid.SetColumn(this._keys[i], 11 + octave);
                        Grid.SetColumnSpan(this._keys[i], 2);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                    case 8:     // G#
                        this._keys[i].Background = this._blackBrush;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 2);
                        Grid.SetColumn(this._keys[i], 14 + octave);
                        Grid.SetColumnSpan(this._keys[i], 2);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                    case 10:     // A#
                        this._keys[i].Background = this._blackBrush;
                        Grid.SetRow(this._keys[i], 0);
                        Grid.SetRowSpan(this._keys[i], 2);
                        Grid.SetColumn(this._keys[i], 17 + octave);
                        Grid.SetColumnSpan(this._keys[i], 2);
                        this._baseGrid.Children.Add(this._keys[i]);
                        break;
                }
            }
            #endregion

        }

        /// <summary>
        /// Set key state.
        /// </summary>
        /// <param name="key">Key number.</param>
        /// <param name="state">Key state (0, 1 or 2).</param>
        public void SetKeyState(int key, int state)
        {
            // The key index must be below 128, because any black or white pitch at 128 or above
            // indexes past _keys and throws. A negative key leaves a negative remainder, which
            // matches no case, so the call does nothing.
            switch (key % 12)
            {
                case 0:     // White key.
                case 2:
                case 4:
                case 5:
                case 7:
                case 9:
                case 11:
                    // State 0 restores the key's normal colour, while 1 and 2 highlight it as
                    // salmon and red. Any other state leaves the background unchanged.
                    switch (state)
                    {
                        case 0:
                            this._keys[key].Background = Brushes.White;
                            break;
                        case 1:
                            this._keys[key].Background = Brushes.Salmon;
                            break;
                        case 2:
                            this._keys[key].Background = Brushes.Red;
                            break;
                    }
                    break;
                // For example, key 61 gives 61 % 12 = 1, so state 0 puts back the shared black
                // gradient rather than white.
                case 1:     // Black key.
                case 3:
                case 6:
                case 8:
                case 10:
                    switch (state)
                    {
                        case 0:
                            this._keys[key].Background = this._blackBrush;
                            break;
                        case 1:
                            this._keys[key].Background = Brushes.Salmon;
                            break;
                        case 2:
                            this._keys[key].Background = Brushes.Red;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Key button.
        /// </summary>
        private class Key : Button
        {
            /// <summary>
            /// コンストラクタ
            /// </summary>
            public Key()
            {
            }
        }

        /// <summary>
        /// Only Key buttons subscribe to this handler, so the cast of sender is to Key.
        /// </summary>
        private void Key_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds a boxed int set in the constructor, and unboxing it gives the index passed
            // to SetKeyState-style callers.
            var key = (int)((Key)sender).Tag;

            // The event is raised only when something has subscribed, so a click with no
            // subscribers does nothing.
            if (this.KeyTapped != null)
                this.KeyTapped(this, new KeyTappedEventArgs(key));
        }
    }
}
