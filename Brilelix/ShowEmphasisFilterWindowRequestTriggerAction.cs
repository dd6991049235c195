/*
 * Opens the emphasis filter window modally over the main window with the view model from the
 * request's confirmation, and records whether it ended with a true result.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Dorvonia.Windows.Interactivity;
using Brilelix.Core.ViewModels;

namespace Brilelix
{
   [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
   internal class ShowEmphasisFilterWindowRequestTriggerAction : InteractionRequestTriggerAction
   {
      protected override void Invoke(InteractionRequestedEventArgs e)
      {
         var confirmation = (ShowEmphasisFilterWindowRequestConfirmation) e.Context;
         var view = new EmphasisFilterWindow(confirmation.ViewModel)
         {
            Owner = Application.Current.MainWindow,
         };
         // ShowDialog returns a nullable bool; null counts as not confirmed.
         confirmation.Confirmed = view.ShowDialog() == true;
      }
   }
}
