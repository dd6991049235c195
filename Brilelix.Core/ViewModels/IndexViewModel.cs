/*
 * Exposes one index entry of the native image as bindable properties. Each field is read and
 * written through Module1 accessors on the entry the handle currently points to, so nothing is
 * cached on the managed side. The item's position comes from the owning MultisampleViewModel's
 * Indices list. Its sample name comes from MainWindowViewModel.SampleNames, whose Replace changes
 * it watches so the name stays current. Writes to SampleId, TopKey and OriginalKey skip values
 * that are unchanged.
 */
using System;
using System.Collections.ObjectModel;
using Brilelix.Core.DataModels;
using Dorvonia.ComponentModel;
using Native;

namespace Brilelix.Core.ViewModels
{
    public partial class IndexViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Handle to the entry; the Index property dereferences it on every access instead of
        /// holding a direct pointer.
        /// </summary>
        private unsafe IndexHandle* _index;
        private MainWindowViewModel _mainWindowViewModel;
        private MultisampleViewModel _multisampleViewModel;

        public int Number
        {
            // Position of this item in the owning list, found by a linear search on each read; it
            // is -1 if the item is no longer in the list. The parent raises Number when
            // neighbouring items shift.
            get { return MultisampleViewModel.Indices.IndexOf(this); }
        }
        public unsafe int SampleId
        {
            get { return Module1.Index_SampleId_Get(Index); }
            set
            {
                // Comparing with the current native value first avoids a redundant native write
                // and change notification when a binding pushes back the same number.
                if (SampleId != value)
                {
                    Module1.Index_SampleId_Set(Index, value);
                    OnIndexFieldChanged();
                }
            }
        }
        public string SampleName
        {
            // Names sit one slot ahead of sample ids, so SampleId 4 reads entry 5 and SampleId -1
            // reads entry 0.
            get { return MainWindowViewModel.SampleNames[SampleId + 1]; }
        }
        public unsafe int Bank
        {
            get { return Module1.Index_Bank_Get(Index); }
        }
        public unsafe int TopKey
        {
            get { return Module1.Index_TopKey_Get(Index); }
            set
            {
                if (TopKey != value)
                {
                    Module1.Index_TopKey_Set(Index, value);
                    OnIndexFieldChanged();
                }
            }
        }
        public unsafe int OriginalKey
        {
            get { return Module1.Index_OriginalKey_Get(Index); }
            set
            {
                if (OriginalKey != value)
                {
                    Module1.Index_OriginalKey_Set(Index, value);
                    OnIndexFieldChanged();
                }
            }
        }
        public unsafe bool ConstantPitch
        {
            get { return Module1.Index_ConstantPitch_Get(Index); }
        }
        public unsafe int Pitch
        {
            get { return Module1.Index_Pitch_Get(Index); }
        }
        public unsafe int Level
        {
            get { return Module1.Index_Level_Get(Index); }
        }
        public unsafe int Unknown1
        {
            get { return Module1.Index_Unknown1_Get(Index); }
        }
        public unsafe int Unknown2
        {
            get { return Module1.Index_Unknown2_Get(Index); }
        }
        public unsafe int FilterCutoff
        {
            get { return Module1.Index_FilterCutoff_Get(Index); }
        }
        public unsafe int FilterResonance
        {
            get { return Module1.Index_FilterResonance_Get(Index); }
        }
        public unsafe int FadeInTime
        {
            get { return Module1.Index_FadeInTime_Get(Index); }
        }
        public unsafe int Unknown3
        {
            get { return Module1.Index_Unknown3_Get(Index); }
        }
        public unsafe int LevelBoost
        {
            get { return Module1.Index_LevelBoost_Get(Index); }
        }
        public unsafe int LowBoost
        {
            get { return Module1.Index_LowBoost_Get(Index); }
        }
        public unsafe int EqLow
        {
            get { return Module1.Index_EqLow_Get(Index); }
        }
        public unsafe int EqMid
        {
            get { return Module1.Index_EqMid_Get(Index); }
        }
        public unsafe int EqHigh
        {
            get { return Module1.Index_EqHigh_Get(Index); }
        }

        private void DisposeManaged()
        {
            // The handler is detached from the shared SampleNames collection first, so that
            // collection's event no longer references this item or calls it once its native side
            // is released.
            MainWindowViewModel.SampleNames.CollectionChanged -= SampleNamesOnCollectionChanged;
            DisposeNative();
        }

        /// <summary>
        /// Lets MultisampleViewModel raise Number and other notifications on this item when the
        /// list around it changes. A SampleId raise also raises SampleName, which reads it.
        /// </summary>
        internal void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
            if (propertyName == nameof(SampleId))
            {
                base.RaisePropertyChanged(nameof(SampleName));
            }
        }

        private unsafe KromeSampleImage.Index* Index
        {
            // Each read dereferences the handle, so the entry address is taken from the handle at
            // that moment rather than stored.
            get { return *(KromeSampleImage.Index**)_index; }
        }
        private MainWindowViewModel MainWindowViewModel
        {
            get { return _mainWindowViewModel; }
        }
        private MultisampleViewModel MultisampleViewModel
        {
            get { return _multisampleViewModel; }
        }

        /// <summary>
        /// Reacts only to Replace actions whose range covers this item's name slot, SampleId + 1.
        /// Replacing 2 names from slot 5 covers slots 5 and 6: SampleId 5 (slot 6) raises
        /// SampleName, while SampleId 6 (slot 7) does not. Adds and removes are ignored.
        /// </summary>
        private void SampleNamesOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (sender is ObservableCollection<string>)
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                {
                    if (e.NewStartingIndex <= SampleId + 1)
                    {
                        if (SampleId + 1 < e.NewItems.Count + e.NewStartingIndex)
                        {
                            RaisePropertyChanged("SampleName");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A true argument detaches from SampleNames and then releases native state; false releases
        /// only native state.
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
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
