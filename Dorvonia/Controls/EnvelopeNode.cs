/*
 * Positions a WPF control by its X and Y dependency properties. A change to either property runs a
 * static callback, which forwards the old and new values to an instance handler that rebuilds
 * Margin from both coordinates.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorvonia.Windows.Controls
{
    internal class EnvelopeNode : Control
    {
        public static readonly DependencyProperty XProperty;
        public static readonly DependencyProperty YProperty;

        static EnvelopeNode()
        {
            // Both properties default to 0.0, and the callbacks run only when a value changes, so
            // Margin keeps its default until X or Y is first set to a different value.
            XProperty = DependencyProperty.Register("X", typeof(double), typeof(EnvelopeNode), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnXChanged)));
            YProperty = DependencyProperty.Register("Y", typeof(double), typeof(EnvelopeNode), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnYChanged)));
            // Makes the control take the style keyed by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EnvelopeNode), new FrameworkPropertyMetadata(typeof(EnvelopeNode)));
        }

        public double X
        {
            get { return (double)GetValue(EnvelopeNode.XProperty); }
            set { SetValue(EnvelopeNode.XProperty, value); }
        }
        public double Y
        {
            get { return (double)GetValue(EnvelopeNode.YProperty); }
            set { SetValue(EnvelopeNode.YProperty, value); }
        }
        protected void OnXChanged(RoutedPropertyChangedEventArgs<double> e)
        {
            // Shifts left and up by 4 and reads the current Y, so the other coordinate is kept;
            // X=10 and Y=20 give Margin (6, 16, -4, -4).
            Margin = new Thickness(e.NewValue - 4.0, Y - 4.0, -4.0, -4.0);
        }
        protected void OnYChanged(RoutedPropertyChangedEventArgs<double> e)
        {
            Margin = new Thickness(X - 4.0, e.NewValue - 4.0, -4.0, -4.0);
        }

        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback goes ahead only when the changed object is an EnvelopeNode.
            EnvelopeNode envelopeNode = d as EnvelopeNode;
            if (envelopeNode != null)
            {
                envelopeNode.OnXChanged(new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue));
            }
        }
        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EnvelopeNode envelopeNode = d as EnvelopeNode;
            if (envelopeNode != null)
            {
                envelopeNode.OnYChanged(new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue));
            }
        }
    }
}
