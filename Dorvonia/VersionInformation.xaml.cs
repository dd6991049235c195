/*
 * Backs a window that shows an image and a list of AssemblyInformation entries, both held in
 * dependency properties so the markup can bind to them. The constructor gives each window its own
 * empty collection, which callers fill, and the close button ends the window.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace Dorvonia.Windows
{
  public partial class VersionInformation : Window
  {
    public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof (System.Windows.Media.Imaging.BitmapSource), typeof (VersionInformation));

    public System.Windows.Media.Imaging.BitmapSource ImageSource
    {
      // The as cast yields null when the property has never been set.
      get { return GetValue(ImageSourceProperty) as System.Windows.Media.Imaging.BitmapSource; }
      set { SetValue(ImageSourceProperty, value); }
    }

    public static readonly DependencyProperty AssemblyInformationsProperty = DependencyProperty.Register("AssemblyInformations", typeof (ObservableCollection<AssemblyInformation>), typeof (VersionInformation));

    public ObservableCollection<AssemblyInformation> AssemblyInformations
    {
      get { return GetValue(AssemblyInformationsProperty) as ObservableCollection<AssemblyInformation>; }
      set { SetValue(AssemblyInformationsProperty, value); }
    }

    public VersionInformation()
    {
      // Assigned per instance, before InitializeComponent runs the markup, so bindings find a
      // collection to display and windows never share one.
      this.AssemblyInformations = new ObservableCollection<AssemblyInformation>();

      this.InitializeComponent();
    }

    /// <summary>
    /// Closes the window.
    /// </summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }
}
