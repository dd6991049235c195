/*
 * Lets view models request message boxes and file dialogs without touching the UI. Each request
 * type carries a confirmation object. The matching trigger action in the view shows the dialog and
 * writes the user's answer back into that object. The open and save confirmations share one Show
 * routine and differ only in the dialog class they open.
 */
using System.Windows;
using Microsoft.Win32;

namespace Dorvonia.Windows.Interactivity
{
    public class ShowMessageBoxRequestConfirmation : Confirmation
    {
        public string Message { get; set; }

        public MessageBoxButton Button { get; set; } = MessageBoxButton.OK;

        public MessageBoxResult Result { get; set; }
    }

    public class ShowMessageBoxRequest : InteractionRequest<ShowMessageBoxRequestConfirmation> { }

    public class ShowMessageBoxRequestTriggerAction : InteractionRequestTriggerAction
    {
        protected override void Invoke(InteractionRequestedEventArgs e)
        {
            var confirmation = (ShowMessageBoxRequestConfirmation)e.Context;
            // Title comes from the Confirmation base. Button defaults to OK, which gives a
            // single-button box.
            confirmation.Result = MessageBox.Show(confirmation.Message, confirmation.Title, confirmation.Button);
            // Only OK and Yes count as confirmed, so No and Cancel leave Confirmed false. Result
            // keeps the exact button chosen.
            confirmation.Confirmed = confirmation.Result == MessageBoxResult.OK || confirmation.Result == MessageBoxResult.Yes;
        }
    }

    /// <summary>
    /// A file dialog's title, filter and the file name chosen.
    /// </summary>
    public class FileDialogRequestConfirmation : Confirmation
    {
        public string FileName { get; set; }

        public string Filter { get; set; }

        internal void Show(FileDialog dialog)
        {
            dialog.Title = Title;
            dialog.Filter = Filter;
            dialog.FileName = FileName;
            // ShowDialog returns a nullable bool, and only true means the user accepted. False or
            // null leave Confirmed false.
            Confirmed = dialog.ShowDialog() == true;
            // Copied back even after a cancel, so callers should check Confirmed before using
            // FileName.
            FileName = dialog.FileName;
        }
    }

    public class ShowOpenFileDialogRequestConfirmation : FileDialogRequestConfirmation { }

    public class ShowOpenFileDialogRequest : InteractionRequest<ShowOpenFileDialogRequestConfirmation> { }

    public class ShowOpenFileDialogRequestTriggerAction : InteractionRequestTriggerAction
    {
        /// <summary>
        /// Casts Context, so the request must carry a ShowOpenFileDialogRequestConfirmation. A new
        /// OpenFileDialog is created for each request.
        /// </summary>
        protected override void Invoke(InteractionRequestedEventArgs e)
        {
            ((ShowOpenFileDialogRequestConfirmation)e.Context).Show(new OpenFileDialog());
        }
    }

    public class ShowSaveFileDialogRequestConfirmation : FileDialogRequestConfirmation { }

    public class ShowSaveFileDialogRequest : InteractionRequest<ShowSaveFileDialogRequestConfirmation> { }

    public class ShowSaveFileDialogRequestTriggerAction : InteractionRequestTriggerAction
    {
        /// <summary>
        /// Casts Context to the save confirmation and opens a fresh SaveFileDialog each time.
        /// </summary>
        protected override void Invoke(InteractionRequestedEventArgs e)
        {
            ((ShowSaveFileDialogRequestConfirmation)e.Context).Show(new SaveFileDialog());
        }
    }
}
