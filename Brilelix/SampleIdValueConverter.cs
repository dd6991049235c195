using System;
using System.Globalization;
using System.Windows.Data;

namespace Brilelix
{
    /// <summary>
    /// A SampleId to its entry in SampleNames and back: entry 0 is no sample (-1), entry n + 1 is
    /// sample n. No selection (-1) names nothing and leaves the SampleId as it is.
    /// </summary>
    internal class SampleIdValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value < 0 ? Binding.DoNothing : (int)value - 1;
        }
    }
}
