/*
 * Hosts the emphasis filter view model, set as data context before InitializeComponent so the XAML
 * bindings resolve against it at once, and passes the base grid's actual width to the model's
 * ViewWidth on every size change.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Brilelix.Core.ViewModels;

namespace Brilelix
{
   [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
   public partial class EmphasisFilterWindow
   {
      public EmphasisFilterWindow(EmphasisFilterWindowViewModel emphasisFilterWindowViewModel)
      {
         DataContext = emphasisFilterWindowViewModel;
         InitializeComponent();
      }

      private void BaseGridOnSizeChanged(object sender, SizeChangedEventArgs e)
      {
         ((EmphasisFilterWindowViewModel) DataContext).ViewWidth = BaseGrid.ActualWidth;
      }
   }
}
