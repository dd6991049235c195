/*
 * Pairs three confirmation types, each adding one settable payload property, with request types
 * that close the generic InteractionRequest over them, so each request carries its own typed
 * payload.
 */
using Dorvonia.Windows.Interactivity;

namespace Brilelix.Core.ViewModels
{
    public class ShowEmphasisFilterWindowRequestConfirmation : Confirmation
    {
        /// <summary>
        /// Stays null until a caller assigns it; nothing here sets a default.
        /// </summary>
        public EmphasisFilterWindowViewModel ViewModel { get; set; }
    }

    public class ShowEmphasisFilterWindowRequest :
        InteractionRequest<ShowEmphasisFilterWindowRequestConfirmation> { }

    public class ShowFolderBrowserDialogRequestConfirmation : Confirmation
    {
        /// <summary>
        /// A plain string with no validation; null if never assigned.
        /// </summary>
        public string SelectedPath { get; set; }
    }

    public class ShowFolderBrowserDialogRequest :
        InteractionRequest<ShowFolderBrowserDialogRequestConfirmation> { }

    public class ShowImportWindowRequestConfirmation : Confirmation
    {
        public ImportWindowViewModel ViewModel { get; set; }
    }

    public class ShowImportWindowRequest :
        InteractionRequest<ShowImportWindowRequestConfirmation> { }
}
