/*
 * Accepts text only when NoteNameValueConverter recognises it as a note name, and otherwise
 * reports a prompt.
 */
using System.Globalization;
using System.Windows.Controls;
using Dorvonia.Windows.Data;

namespace Dorvonia.Windows.Controls
{
    internal class NoteNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!NoteNameValueConverter.IsNoteName(value as string))
            {
                return new ValidationResult(false, "Please enter a note name.");
            }

            return ValidationResult.ValidResult;
        }
    }
}
