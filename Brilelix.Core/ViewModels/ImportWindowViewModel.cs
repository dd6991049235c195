/*
 * Backs an import dialog that lists multisamples and samples with check boxes. It keeps running
 * counts of how many multisamples and samples are selected, and how many samples are independent,
 * so the check-all and uncheck-all commands can be enabled without rescanning the lists. The two
 * property-changed handlers update those counts on each IsSelected or IsIndependent flip and ask
 * the affected commands to requery. The object may hold a native KromeSampleImage, which is
 * released through Module1 when it is disposed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Brilelix.Core.DataModels;
using Dorvonia.ComponentModel;
using Dorvonia.Windows.Input;

namespace Brilelix.Core.ViewModels
{
    public partial class ImportWindowViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Native image held by this object; DisposeNative releases its contents, frees it and then
        /// clears the field, so a second call finds null and does nothing.
        /// </summary>
        private unsafe KromeSampleImage* _kromeSampleImage;
        private ObservableCollection<ImportMultisampleViewModel> _multisamples;
        /// <summary>
        /// Number of multisamples whose IsSelected is true, kept by MultisampleOnPropertyChanged
        /// instead of counted on demand; it stays right only if IsSelected is raised once per real
        /// change.
        /// </summary>
        private int _selectedMultisampleCount;
        private ObservableCollection<ImportSampleViewModel> _samples;
        private int _selectedSampleCount;
        /// <summary>
        /// Number of samples whose IsIndependent is true, read only by the uncheck-all rule for
        /// samples.
        /// </summary>
        private int _independentSampleCount;

        private RelayCommand _checkAllMultisamplesCommand;
        private RelayCommand _uncheckAllMultisamplesCommand;

        private RelayCommand _checkAllSamplesCommand;
        private RelayCommand _uncheckAllSamplesCommand;

        public ObservableCollection<ImportMultisampleViewModel> Multisamples
        {
            get { return _multisamples; }
        }
        public ObservableCollection<ImportSampleViewModel> Samples
        {
            get { return _samples; }
        }
        public ICommand CheckAllMultisamplesCommand
        {
            get { return _checkAllMultisamplesCommand; }
        }
        public ICommand UncheckAllMultisamplesCommand
        {
            get { return _uncheckAllMultisamplesCommand; }
        }
        public ICommand CheckAllSamplesCommand
        {
            get { return _checkAllSamplesCommand; }
        }
        public ICommand UncheckAllSamplesCommand
        {
            get { return _uncheckAllSamplesCommand; }
        }

        /// <summary>
        /// Order matters here: KromeSampleImage_Dispose runs on the object before delete frees its
        /// memory, with the struct's byte size passed explicitly.
        /// </summary>
        private unsafe void DisposeNative()
        {
            KromeSampleImage* kromeSampleImage = KromeSampleImage;
            if (kromeSampleImage != null)
            {
                Module1.KromeSampleImage_Dispose(kromeSampleImage);
                Module1.delete(kromeSampleImage, (ulong)sizeof(KromeSampleImage));
            }
            _kromeSampleImage = null;
        }

        internal unsafe KromeSampleImage* KromeSampleImage
        {
            get { return _kromeSampleImage; }
        }

        /// <summary>
        /// Moves the selected-multisample counter by one per IsSelected change and makes both
        /// multisample commands requery. Check-all depends on the count reaching
        /// Multisamples.Count, and uncheck-all on it leaving zero. Other property names, and
        /// senders of other types, are ignored.
        /// </summary>
        private void MultisampleOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                ImportMultisampleViewModel multisampleViewModel = sender as ImportMultisampleViewModel;
                if (multisampleViewModel != null)
                {
                    if (multisampleViewModel.IsSelected)
                    {
                        _selectedMultisampleCount++;
                    }
                    else
                    {
                        _selectedMultisampleCount--;
                    }

                    _checkAllMultisamplesCommand.RaiseCanExecuteChanged();
                    _uncheckAllMultisamplesCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private void SampleOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                ImportSampleViewModel sampleViewModel = sender as ImportSampleViewModel;
                if (sampleViewModel != null)
                {
                    if (sampleViewModel.IsSelected)
                    {
                        _selectedSampleCount++;
                    }
                    else
                    {
                        _selectedSampleCount--;
                    }

                    _checkAllSamplesCommand.RaiseCanExecuteChanged();
                    _uncheckAllSamplesCommand.RaiseCanExecuteChanged();
                }
            }
            else if (e.PropertyName == "IsIndependent")
            {
                // An IsIndependent flip only alters the uncheck-all rule, so the check-all command
                // for samples is not asked to requery.
                ImportSampleViewModel sampleViewModel = sender as ImportSampleViewModel;
                if (sampleViewModel != null)
                {
                    if (sampleViewModel.IsIndependent)
                    {
                        _independentSampleCount++;
                    }
                    else
                    {
                        _independentSampleCount--;
                    }

                    _uncheckAllSamplesCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Assignments that flip IsSelected feed the counter through MultisampleOnPropertyChanged;
        /// once all items are selected the counter equals Count and CanExecute turns false.
        /// </summary>
        private void CheckAllMultisamplesCommandOnExecute()
        {
            for (int i = 0; i < Multisamples.Count; i++)
            {
                Multisamples[i].IsSelected = true;
            }
        }

        private bool CheckAllMultisamplesCommandOnCanExecute()
        {
            // With 5 multisamples and 3 selected, 3 < 5 enables the command; with all 5 selected
            // it is disabled, and with an empty list it is never enabled.
            return _selectedMultisampleCount < Multisamples.Count;
        }

        private void UncheckAllMultisamplesCommandOnExecute()
        {
            for (int i = 0; i < Multisamples.Count; i++)
            {
                Multisamples[i].IsSelected = false;
            }
        }

        private bool UncheckAllMultisamplesCommandOnCanExecute()
        {
            // Enabled as soon as one multisample is selected.
            return 0 < _selectedMultisampleCount;
        }

        private void CheckAllSamplesCommandOnExecute()
        {
            for (int i = 0; i < Samples.Count; i++)
            {
                Samples[i].IsSelected = true;
            }
        }

        private bool CheckAllSamplesCommandOnCanExecute()
        {
            return _selectedSampleCount < Samples.Count;
        }

        private void UncheckAllSamplesCommandOnExecute()
        {
            for (int i = 0; i < Samples.Count; i++)
            {
                Samples[i].IsSelected = false;
            }
        }

        private bool UncheckAllSamplesCommandOnCanExecute()
        {
            // Enabled only when more samples are selected than there are non-independent samples.
            // With 10 samples, 3 of them independent, 8 selected gives 7 < 8 and enables it, while
            // 7 selected disables it.
            return Samples.Count - _independentSampleCount < _selectedSampleCount;
        }

        /// <summary>
        /// A true argument releases managed state through DisposeManaged; false releases only the
        /// native image through DisposeNative.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
            else
            {
                DisposeNative();
            }
        }
        public void Dispose()
        {
            // SuppressFinalize tells the runtime that no finalizer needs to run after an explicit
            // Dispose.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
