/*
 * Builds one selectable entry for each sample and each multisample of a loaded image. For each
 * multisample it records the set of samples its index range refers to. Every multisample's
 * PropertyChanged also goes to MultisampleOnSelectionChanged. That handler recomputes, for every
 * sample, whether any selected multisample uses it; a used sample is forced selected and marked
 * not independent. ImportSampleViewModel.IsSelected then refuses to clear while its sample is not
 * independent. DisposeManaged removes every handler, then releases the image through
 * DisposeNative.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Brilelix.Core.DataModels;
using Dorvonia.ComponentModel;
using Dorvonia.Windows.Input;

namespace Brilelix.Core.ViewModels
{
    public partial class ImportWindowViewModel
    {
        /// <summary>
        /// The samples each multisample's indices use, by multisample.
        /// </summary>
        private readonly List<HashSet<int>> _usedSampleIds = new List<HashSet<int>>();

        /// <summary>
        /// Takes over the image, which Dispose frees; nothing is selected at first.
        /// </summary>
        internal unsafe ImportWindowViewModel(KromeSampleImage* kromeSampleImage)
        {
            _kromeSampleImage = kromeSampleImage;
            _multisamples = new ObservableCollection<ImportMultisampleViewModel>();
            _samples = new ObservableCollection<ImportSampleViewModel>();
            // The loop index becomes each sample's Number, so Numbers match the native positions
            // that the indices' SampleId values refer to.
            for (int i = 0; i < Module1.Count(&kromeSampleImage->Samples); i++)
            {
                var sample = new ImportSampleViewModel(i, Module1.Sample_Name_Get(Module1.SampleAt(kromeSampleImage, i)));
                sample.PropertyChanged += SampleOnPropertyChanged;
                _samples.Add(sample);
            }
            // Every sample starts out independent, because nothing is selected yet.
            _independentSampleCount = _samples.Count;
            for (int i = 0; i < Module1.Count(&kromeSampleImage->Multisamples); i++)
            {
                KromeSampleImage.Multisample* multisample = Module1.MultisampleAt(kromeSampleImage, i);
                var used = new HashSet<int>();
                // This walks the indices StartIndex to StartIndex + IndexCount - 1. The set drops
                // repeats: three indices that all point at sample 5 store just {5}.
                for (int j = 0; j < multisample->IndexCount; j++)
                {
                    used.Add(Module1.IndexAt(kromeSampleImage, multisample->StartIndex + j)->SampleId);
                }
                // The set's position in the list equals the multisample's Number i, and
                // MultisampleOnSelectionChanged looks the set up by that Number.
                _usedSampleIds.Add(used);
                var multisampleViewModel = new ImportMultisampleViewModel(i, multisample->IndexCount);
                multisampleViewModel.PropertyChanged += MultisampleOnPropertyChanged;
                multisampleViewModel.PropertyChanged += MultisampleOnSelectionChanged;
                _multisamples.Add(multisampleViewModel);
            }
            _checkAllMultisamplesCommand = new RelayCommand(CheckAllMultisamplesCommandOnExecute, CheckAllMultisamplesCommandOnCanExecute);
            _uncheckAllMultisamplesCommand = new RelayCommand(UncheckAllMultisamplesCommandOnExecute, UncheckAllMultisamplesCommandOnCanExecute);
            _checkAllSamplesCommand = new RelayCommand(CheckAllSamplesCommandOnExecute, CheckAllSamplesCommandOnCanExecute);
            _uncheckAllSamplesCommand = new RelayCommand(UncheckAllSamplesCommandOnExecute, UncheckAllSamplesCommandOnCanExecute);
        }

        /// <summary>
        /// A sample that a selected multisample uses is no longer independent, and stays selected.
        /// </summary>
        private void MultisampleOnSelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ImportMultisampleViewModel.IsSelected))
            {
                foreach (ImportSampleViewModel sample in Samples)
                {
                    // The result is rebuilt from every selected multisample, not from the one that
                    // changed. Unselecting one multisample therefore frees a sample only when no
                    // other selected multisample still uses it. The cost is samples times
                    // multisamples on each change.
                    bool isUsed = Multisamples.Any(m => m.IsSelected && _usedSampleIds[m.Number].Contains(sample.Number));
                    if (isUsed)
                    {
                        // Selection is forced before independence is cleared. A sample that
                        // becomes independent again keeps its current selection until the user
                        // changes it.
                        sample.IsSelected = true;
                    }
                    sample.IsIndependent = !isUsed;
                }
            }
        }

        /// <summary>
        /// Handlers are removed before the native data is released.
        /// </summary>
        private void DisposeManaged()
        {
            foreach (ImportMultisampleViewModel multisample in Multisamples)
            {
                multisample.PropertyChanged -= MultisampleOnPropertyChanged;
                multisample.PropertyChanged -= MultisampleOnSelectionChanged;
            }
            foreach (ImportSampleViewModel sample in Samples)
            {
                sample.PropertyChanged -= SampleOnPropertyChanged;
            }
            DisposeNative();
        }
    }

    public class ImportMultisampleViewModel : BindableBase
    {
        private bool _isSelected;

        internal ImportMultisampleViewModel(int number, int indexCount)
        {
            Number = number;
            IndexCount = indexCount;
        }

        public int Number { get; }

        public int IndexCount { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
    }

    public class ImportSampleViewModel : BindableBase
    {
        private bool _isSelected;
        /// <summary>
        /// Starts true because no multisample is selected when the entry is created.
        /// </summary>
        private bool _isIndependent = true;

        internal ImportSampleViewModel(int number, string name)
        {
            Number = number;
            Name = name;
        }

        public int Number { get; }

        public string Name { get; }

        /// <summary>
        /// A sample that a selected multisample uses can't be unselected.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            // While the sample is not independent, setting false still stores true. For example,
            // unchecking a locked sample leaves it checked.
            set { SetProperty(ref _isSelected, value || !IsIndependent); }
        }

        /// <summary>
        /// False while a selected multisample's index uses this sample.
        /// </summary>
        public bool IsIndependent
        {
            get { return _isIndependent; }
            set { SetProperty(ref _isIndependent, value); }
        }
    }
}
