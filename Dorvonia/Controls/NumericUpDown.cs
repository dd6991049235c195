/*
 * A spin box that shows Value in a template text box and steps it with up and down repeat buttons.
 * The text box is bound two-way to Value through a range check, and the buttons call the
 * RangeControl step methods, so Shift switches to the small change. OnApplyTemplate undoes the
 * previous template's binding and handlers before wiring the new parts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Dorvonia.Windows.Controls
{
    public class NumericUpDown : RangeControl
    {
        /// <summary>
        /// Built once and reused for each template's text box, always targeting this control's
        /// Value.
        /// </summary>
        private Binding _valueBinding = new Binding();

        private TextBox _valueTextBox = null;

        private RepeatButton _upButton = null;

        private RepeatButton _downButton = null;

        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown),
                new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        public NumericUpDown()
            : base()
        {
            _valueBinding.Source = this;
            _valueBinding.Path = new PropertyPath("Value");
            _valueBinding.Mode = BindingMode.TwoWay;
            // Non-numeric or out-of-range text fails this rule and leaves Value unchanged.
            _valueBinding.ValidationRules.Add(new RangeValidationRule(this));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Removes the binding from a replaced text box so it stops writing into Value.
            if (_valueTextBox != null)
            {
                if (BindingOperations.IsDataBound(_valueTextBox, TextBox.TextProperty))
                {
                    BindingOperations.ClearBinding(_valueTextBox, TextBox.TextProperty);
                }
            }

            if (_upButton != null)
            {
                _upButton.Click -= UpButton_Click;
            }

            if (_downButton != null)
            {
                _downButton.Click -= DownButton_Click;
            }

            _valueTextBox = GetTemplateChild("ValueTextBox") as TextBox;
            _upButton = GetTemplateChild("UpButton") as RepeatButton;
            _downButton = GetTemplateChild("DownButton") as RepeatButton;

            if (_valueTextBox != null)
            {
                // TextBox.Text bindings update their source when the box loses focus, so typed
                // text reaches Value only then.
                BindingOperations.SetBinding(_valueTextBox, TextBox.TextProperty, _valueBinding);
            }

            if (_upButton != null)
            {
                _upButton.Click += UpButton_Click;
            }

            if (_downButton != null)
            {
                _downButton.Click += DownButton_Click;
            }
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // Held buttons repeat, and each repeat reads Step again, so Shift can be pressed
            // mid-hold.
            IncreaseStep();
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            DecreaseStep();
        }
    }
}
