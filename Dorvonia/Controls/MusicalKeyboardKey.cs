/*
 * A keyboard key is a button whose State picks one colour from its KeyColors list. The chosen
 * colour is written into the second gradient stop of the template's "Rectangle" fill. Both the
 * colour list and the state trigger the same repaint, so changing either updates the key.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Dorvonia.Windows.Controls
{
    /// <summary>
    /// A named collection type so a key's colours can be declared as one value in markup.
    /// </summary>
    internal class MusicalKeyboardKeyColors : ObservableCollection<Color>
    {
    }

    internal class MusicalKeyboardKey : ButtonBase
    {
        public static readonly DependencyProperty KeyColorsProperty;

        public static readonly DependencyProperty StateProperty;

        /// <summary>
        /// Set from the template; until then both change callbacks find it null and leave the key's
        /// look alone.
        /// </summary>
        private Rectangle _rectangle;

        static MusicalKeyboardKey()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MusicalKeyboardKey),
                new FrameworkPropertyMetadata(typeof(MusicalKeyboardKey)));

            KeyColorsProperty = DependencyProperty.Register("KeyColors", typeof(MusicalKeyboardKeyColors), typeof(MusicalKeyboardKey),
                new FrameworkPropertyMetadata(null, OnKeyColorsChanged));

            StateProperty = DependencyProperty.Register("State", typeof(int), typeof(MusicalKeyboardKey),
                new FrameworkPropertyMetadata(0, OnStateChanged));
        }

        public MusicalKeyboardKeyColors KeyColors
        {
            get { return GetValue(KeyColorsProperty) as MusicalKeyboardKeyColors; }
            set { SetValue(KeyColorsProperty, value); }
        }

        public int State
        {
            get { return (int)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _rectangle = GetTemplateChild("Rectangle") as Rectangle;
        }

        /// <summary>
        /// Repaints with the colour at the current State whenever the colour list is replaced.
        /// </summary>
        private static void OnKeyColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MusicalKeyboardKey key = d as MusicalKeyboardKey;

            if (key != null && key._rectangle != null)
            {
                GradientBrush keyBrush = key._rectangle.Fill as GradientBrush;

                // The repaint is skipped when the fill is not a gradient, no colours are set, or
                // State is past the end of the list.
                if (keyBrush != null && key.KeyColors != null && key.State < key.KeyColors.Count)
                {
                    keyBrush.GradientStops[1].Color = key.KeyColors[key.State];
                }
            }
        }

        /// <summary>
        /// Same repaint as OnKeyColorsChanged, run when State changes.
        /// </summary>
        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MusicalKeyboardKey key = d as MusicalKeyboardKey;

            if (key != null && key._rectangle != null)
            {
                GradientBrush keyBrush = key._rectangle.Fill as GradientBrush;

                if (keyBrush != null && key.KeyColors != null && key.State < key.KeyColors.Count)
                {
                    keyBrush.GradientStops[1].Color = key.KeyColors[key.State];
                }
            }
        }
    }
}
