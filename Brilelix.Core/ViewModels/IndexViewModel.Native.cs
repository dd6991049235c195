using System.Runtime.CompilerServices;
using Brilelix.Core.DataModels;
using Native;

namespace Brilelix.Core.ViewModels
{
    public partial class IndexViewModel
    {
        internal unsafe IndexViewModel(IndexHandle* index, MainWindowViewModel mainWindowViewModel, MultisampleViewModel multisampleViewModel)
        {
            _index = index;
            _mainWindowViewModel = mainWindowViewModel;
            _multisampleViewModel = multisampleViewModel;
            MainWindowViewModel.SampleNames.CollectionChanged += SampleNamesOnCollectionChanged;
        }

        /// <summary>
        /// The record belongs to the image, which frees it.
        /// </summary>
        private void DisposeNative()
        {
        }

        /// <summary>
        /// Raises a key or sample field that was written and marks the document modified.
        /// </summary>
        private void OnIndexFieldChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
            MainWindowViewModel.IsModified = true;
        }
    }
}
