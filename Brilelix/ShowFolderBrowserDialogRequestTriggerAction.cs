/*
 * Shows a Windows Forms folder browser titled and preset from the request's confirmation, then
 * writes back whether OK was pressed and the path the dialog holds.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Dorvonia.Windows.Interactivity;
using Brilelix.Core.ViewModels;

namespace Brilelix
{
   [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
   internal class ShowFolderBrowserDialogRequestTriggerAction : InteractionRequestTriggerAction
   {
      protected override void Invoke(InteractionRequestedEventArgs e)
      {
         var confirmation = (ShowFolderBrowserDialogRequestConfirmation) e.Context;

         using var view = new FolderBrowserDialog
         {
            Description = confirmation.Title,
            SelectedPath = confirmation.SelectedPath,
         };
         
         confirmation.Confirmed = view.ShowDialog() == DialogResult.OK;
         // The path is written back whether or not the dialog was confirmed.
         confirmation.SelectedPath = view.SelectedPath;
      }
   }
}
