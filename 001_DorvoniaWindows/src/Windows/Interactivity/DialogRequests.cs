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
            confirmation.Result = MessageBox.Show(confirmation.Message, confirmation.Title, confirmation.Button);
            confirmation.Confirmed = confirmation.Result == MessageBoxResult.OK || confirmation.Result == MessageBoxResult.Yes;
        }
    }

    public class ShowOpenFileDialogRequestConfirmation : Confirmation
    {
        public string FileName { get; set; }

        public string Filter { get; set; }
    }

    public class ShowOpenFileDialogRequest : InteractionRequest<ShowOpenFileDialogRequestConfirmation> { }

    public class ShowOpenFileDialogRequestTriggerAction : InteractionRequestTriggerAction
    {
        protected override void Invoke(InteractionRequestedEventArgs e)
        {
            var confirmation = (ShowOpenFileDialogRequestConfirmation)e.Context;
            var dialog = new OpenFileDialog { Title = confirmation.Title, Filter = confirmation.Filter, FileName = confirmation.FileName };
            confirmation.Confirmed = dialog.ShowDialog() == true;
            confirmation.FileName = dialog.FileName;
        }
    }

    public class ShowSaveFileDialogRequestConfirmation : Confirmation
    {
        public string FileName { get; set; }

        public string Filter { get; set; }
    }

    public class ShowSaveFileDialogRequest : InteractionRequest<ShowSaveFileDialogRequestConfirmation> { }

    public class ShowSaveFileDialogRequestTriggerAction : InteractionRequestTriggerAction
    {
        protected override void Invoke(InteractionRequestedEventArgs e)
        {
            var confirmation = (ShowSaveFileDialogRequestConfirmation)e.Context;
            var dialog = new SaveFileDialog { Title = confirmation.Title, Filter = confirmation.Filter, FileName = confirmation.FileName };
            confirmation.Confirmed = dialog.ShowDialog() == true;
            confirmation.FileName = dialog.FileName;
        }
    }
}
