/*
 * Dialog bound to an import view model; the OK handler sets DialogResult to true, which closes the
 * modal window and makes ShowDialog return true.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Brilelix.Core.ViewModels;

namespace Brilelix
{
   [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
   public partial class ImportWindow
   {
      public ImportWindow(ImportWindowViewModel importWindowViewModel)
      {
         DataContext = importWindowViewModel;
         InitializeComponent();
      }

      private void OkButtonOnClick(object sender, RoutedEventArgs e)
      {
         DialogResult = true;
      }
   }
}
