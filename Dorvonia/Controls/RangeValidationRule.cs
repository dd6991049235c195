/*
 * Checks that text parses as a number inside the Minimum to Maximum range of the given control,
 * reading the limits at each check so later range changes apply.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorvonia.Windows.Controls
{
    public class RangeValidationRule : ValidationRule
    {
        private RangeBase _rangeBase;

        public RangeValidationRule(RangeBase rangeBase)
            : base()
        {
            _rangeBase = rangeBase;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                // Uses the thread's current culture for the decimal separator; null or non-numeric
                // text throws and is caught below.
                double doubleValue = double.Parse(value as string);

                // The limits are inclusive: with range 0 to 10, "10" passes and "10.5" fails.
                if (doubleValue < _rangeBase.Minimum || _rangeBase.Maximum < doubleValue)
                {
                    return new ValidationResult(false,
                        "Please enter a number in the range: " + _rangeBase.Minimum + " - " + _rangeBase.Maximum + ".");
                }
            }
            catch (Exception exception)
            {
                // Turns any parse exception into a failed result carrying the exception's message.
                return new ValidationResult(false, "Illegal characters or " + exception.Message);
            }

            return ValidationResult.ValidResult;
        }
    }
}
