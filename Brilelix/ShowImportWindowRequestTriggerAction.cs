/*
 * Opens the import window modally over the main window with the request's view model and sets
 * Confirmed only when the window returns true, which its OK button does.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Dorvonia.Windows.Interactivity;
using Brilelix.Core.ViewModels;

namespace Brilelix
{
   [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
   internal class ShowImportWindowRequestTriggerAction : InteractionRequestTriggerAction
   {
      protected override void Invoke(InteractionRequestedEventArgs e)
      {
         var confirmation = (ShowImportWindowRequestConfirmation) e.Context;
         var view = new ImportWindow(confirmation.ViewModel)
         {
            Owner = Application.Current.MainWindow,
         };
         confirmation.Confirmed = view.ShowDialog() == true;
      }
   }
}
