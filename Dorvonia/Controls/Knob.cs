/*
 * A dial control built on RangeControl: Value maps onto a rotation angle, vertical mouse drags
 * change Value, and a double-click swaps a read-only text block for an editable text box bound
 * back to Value. OnApplyTemplate looks up both text parts by name and rewires them each time a
 * template is applied. Changes to Value, Minimum and Maximum each recompute the private Angle
 * property. The render size sets the private DialSize property. A drag records its start point and
 * starting Value on button down, and every later move sets Value from the total vertical offset
 * since that press.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorvonia.Windows.Controls
{
    public class Knob : RangeControl
    {
        public static readonly double MarkerSizeScalingFactor = 0.125;

        public static readonly double FontSizeScalingFactor = 0.25;

        public static readonly DependencyProperty BorderThicknessProperty;

        public static readonly DependencyProperty MarkerBrushProperty;

        /// <summary>
        /// Built once in the constructor and reused for whichever text box the current template
        /// supplies, so it always points at this control's Value.
        /// </summary>
        private Binding _valueBinding = new Binding();

        private TextBlock _valueTextBlock = null;

        private TextBox _valueTextBox = null;

        private bool _isMouseCaptured = false;

        /// <summary>
        /// Where the drag started; every move is measured against this point rather than the
        /// previous move, so small rounding never accumulates.
        /// </summary>
        private Point _mouseCapturedPosition;

        private Point _mouseCurrentPosition;

        /// <summary>
        /// Value at the moment of the press, the base that the drag offset is added to.
        /// </summary>
        private double _oldValue;

        static Knob()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Knob),
                new FrameworkPropertyMetadata(typeof(Knob)));

            BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(double), typeof(Knob),
                new FrameworkPropertyMetadata(0.0));

            MarkerBrushProperty = DependencyProperty.Register("MarkerBrush", typeof(Brush), typeof(Knob),
                new FrameworkPropertyMetadata(Brushes.Black));
        }

        public Knob()
            : base()
        {
            _valueBinding.Source = this;
            _valueBinding.Path = new PropertyPath("Value");
            _valueBinding.Mode = BindingMode.TwoWay;
            // Text that does not parse, or lies outside Minimum to Maximum, fails this rule and is
            // not written into Value.
            _valueBinding.ValidationRules.Add(new RangeValidationRule(this));
        }

        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Brush MarkerBrush
        {
            get { return GetValue(MarkerBrushProperty) as Brush; }
            set { SetValue(MarkerBrushProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaches the text box of a previous template so it stops writing into Value and
            // stops raising LostFocus here.
            if (_valueTextBox != null)
            {
                if (BindingOperations.IsDataBound(_valueTextBox, TextBox.TextProperty))
                {
                    BindingOperations.ClearBinding(_valueTextBox, TextBox.TextProperty);
                }

                _valueTextBox.LostFocus -= ValueTextBox_LostFocus;
            }

            _valueTextBlock = GetTemplateChild("ValueTextBlock") as TextBlock;
            _valueTextBox = GetTemplateChild("ValueTextBox") as TextBox;

            if (_valueTextBox != null)
            {
                BindingOperations.SetBinding(_valueTextBox, TextBox.TextProperty, _valueBinding);
                _valueTextBox.LostFocus += ValueTextBox_LostFocus;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Takes the shorter side so a round dial fits the box; a 120 by 80 render gives 80.
            DialSize = Math.Min(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            // Maps the range onto -150 to +150 degrees: with Minimum 0 and Maximum 100, Value 75
            // gives 300 * (0.75 - 0.5) = 75 degrees, and Value 0 gives -150, the property's
            // default.
            Angle = 300.0 * ((newValue - Minimum) / (Maximum - Minimum) - 0.5);
        }

        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);

            // Uses the incoming newMinimum because the callback runs as the minimum changes; the
            // same holds for newMaximum below.
            Angle = 300.0 * ((Value - newMinimum) / (Maximum - newMinimum) - 0.5);
        }

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);

            Angle = 300.0 * ((Value - Minimum) / (newMaximum - Minimum) - 0.5);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            if (_valueTextBlock != null)
            {
                _valueTextBlock.Visibility = Visibility.Hidden;
            }

            if (_valueTextBox != null)
            {
                _valueTextBox.Visibility = Visibility.Visible;
                _valueTextBox.Focus();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // The drag only starts if capture succeeds; without capture, moves outside the control
            // would be lost.
            if (CaptureMouse())
            {
                _isMouseCaptured = true;

                _mouseCapturedPosition = e.GetPosition(this);
                _mouseCurrentPosition = _mouseCapturedPosition;
                _oldValue = Value;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (_isMouseCaptured)
            {
                _mouseCurrentPosition = e.GetPosition(this);

                // Dragging upward lowers Y and so raises Value: from Value 10 with Step 1, moving
                // 20 pixels up gives 30, then clamps to the range. Step is read on each move, so
                // pressing Shift mid-drag rescales the whole offset.
                Value = Math.Max(Minimum, Math.Min(Maximum, _oldValue + Step * (_mouseCapturedPosition.Y - _mouseCurrentPosition.Y)));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (_isMouseCaptured)
            {
                _mouseCurrentPosition = e.GetPosition(this);

                // Applies the release point once more so the final Value matches where the button
                // came up.
                Value = Math.Max(Minimum, Math.Min(Maximum, _oldValue + Step * (_mouseCapturedPosition.Y - _mouseCurrentPosition.Y)));

                ReleaseMouseCapture();
                _isMouseCaptured = false;
            }
        }

        /// <summary>
        /// A capture taken away before the release, by another element or the window losing
        /// activation, ends the drag too.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            _isMouseCaptured = false;
        }

        private static readonly DependencyProperty DialSizeProperty = DependencyProperty.Register("DialSize", typeof(double), typeof(Knob),
            new FrameworkPropertyMetadata(0.0));

        private double DialSize
        {
            get { return (double)GetValue(DialSizeProperty); }
            set { SetValue(DialSizeProperty, value); }
        }

        private static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(Knob),
            new FrameworkPropertyMetadata(-150.0));

        private double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// Ends an edit by showing the text block again and hiding the text box that lost focus.
        /// </summary>
        private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_valueTextBlock != null)
            {
                _valueTextBlock.Visibility = Visibility.Visible;
            }

            TextBox textBox = sender as TextBox;

            if ( textBox != null )
            {
                textBox.Visibility = Visibility.Hidden;
            }
        }
    }
}
