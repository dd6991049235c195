/*
 * Stores a numeric range as two double dependency properties, Minimum and Maximum, so both can be
 * set from XAML, bound or styled; each property wrapper only forwards to GetValue and SetValue.
 */
using System.Windows;

namespace Dorvonia.Windows
{
  public class ValueRange : DependencyObject
  {
    /// <summary>
    /// Registered without metadata, so an unset Minimum or Maximum reads as 0.0, and the two values
    /// are stored independently with no ordering check between them.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(ValueRange));

    public double Minimum
    {
      get { return (double) this.GetValue(ValueRange.MinimumProperty); }
      set { this.SetValue(ValueRange.MinimumProperty, value); }
    }

    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(ValueRange));

    public double Maximum
    {
      get { return (double) this.GetValue(ValueRange.MaximumProperty); }
      set { this.SetValue(ValueRange.MaximumProperty, value); }
    }
  }
}
