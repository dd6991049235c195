/*
 * Presents one multisample of the native image as an editable list of IndexViewModel items. The
 * constructor reads this multisample's slice of the shared index list. Each edit goes first to the
 * native model through Module1 calls keyed by this multisample's position, then is mirrored on the
 * Indices collection. The collection's change handler refreshes the header count, the start
 * positions of the other multisamples and the numbers of the items. The selection decides which
 * commands are enabled. Disposal empties the collection one item at a time so each removed index
 * is disposed before the handler is detached.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Brilelix.Core.DataModels;
using Dorvonia.ComponentModel;
using Dorvonia.Windows.Input;
using Native;

namespace Brilelix.Core.ViewModels
{
    public class MultisampleViewModel : BindableBase, IDisposable
    {
        private unsafe MultisampleHandle* _multisample;
        private MainWindowViewModel _mainWindowViewModel;
        private ObservableCollection<IndexViewModel> _indices;
        /// <summary>
        /// Currently selected row; it decides which of the insert, move and remove commands are
        /// enabled and which position they act on.
        /// </summary>
        private IndexViewModel _selectedIndex;

        private RelayCommand _appendIndexCommand;
        private RelayCommand _insertIndexCommand;
        private RelayCommand _upIndexCommand;
        private RelayCommand _downIndexCommand;
        private RelayCommand _removeIndexCommand;

        private RelayCommand _checkIndicesCommand;

        public int Number
        {
            // Position of this multisample in the main list; it is also the multisample number
            // passed to the Module1 edit calls.
            get { return MainWindowViewModel.Multisamples.IndexOf(this); }
        }
        public unsafe int StartIndex
        {
            get { return Module1.Multisample_StartIndex_Get(Multisample); }
        }
        public unsafe int IndexCount
        {
            get { return Module1.Multisample_IndexCount_Get(Multisample); }
        }
        public unsafe int OffsetCount
        {
            get { return Module1.Multisample_OffsetCount_Get(Multisample); }
        }
        public ObservableCollection<IndexViewModel> Indices
        {
            get { return _indices; }
            set { SetProperty(ref _indices, value); }
        }
        public IndexViewModel SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Commands are requeried only when the selection really changes; append is left
                // out because it never depends on the selection.
                if (SetProperty(ref _selectedIndex, value))
                {
                    _insertIndexCommand.RaiseCanExecuteChanged();
                    _upIndexCommand.RaiseCanExecuteChanged();
                    _downIndexCommand.RaiseCanExecuteChanged();
                    _removeIndexCommand.RaiseCanExecuteChanged();
                }
            }
        }
        public ICommand AppendIndexCommand
        {
            get { return _appendIndexCommand; }
        }
        public ICommand InsertIndexCommand
        {
            get { return _insertIndexCommand; }
        }
        public ICommand UpIndexCommand
        {
            get { return _upIndexCommand; }
        }
        public ICommand DownIndexCommand
        {
            get { return _downIndexCommand; }
        }
        public ICommand RemoveIndexCommand
        {
            get { return _removeIndexCommand; }
        }
        public ICommand CheckIndicesCommand
        {
            get { return _checkIndicesCommand; }
        }

        internal unsafe MultisampleViewModel(MultisampleHandle* multisample, MainWindowViewModel mainWindowViewModel)
        {
            _multisample = multisample;
            _mainWindowViewModel = mainWindowViewModel;
            _indices = new ObservableCollection<IndexViewModel>();
            // Builds one IndexViewModel per entry of this multisample's slice of the shared index
            // list: with StartIndex 10 and IndexCount 3, that is entries 10, 11 and 12.
            IndexList* indexList = Module1.GetIndexList(mainWindowViewModel.MainDataModel);
            for (int i = 0; i < IndexCount; i++)
            {
                _indices.Add(new IndexViewModel((IndexHandle*)Module1.At(indexList, StartIndex + i), mainWindowViewModel, this));
            }
            // Subscribing only after the initial fill keeps these adds from running the Add
            // handler, which would raise notifications on the header and on other multisamples for
            // items that already existed.
            _indices.CollectionChanged += IndicesOnCollectionChanged;
            _appendIndexCommand = new RelayCommand(() => AddIndex());
            // Insert, up, down and remove read SelectedIndex.Number when they run; their
            // CanExecute rules require a selection.
            _insertIndexCommand = new RelayCommand(() => AddIndex(SelectedIndex.Number), InsertIndexCommandOnCanExecute);
            _upIndexCommand = new RelayCommand(() => MoveIndex(-1), UpIndexCommandOnCanExecute);
            _downIndexCommand = new RelayCommand(() => MoveIndex(1), DownIndexCommandOnCanExecute);
            _removeIndexCommand = new RelayCommand(() => DeleteIndex(SelectedIndex.Number), RemoveIndexCommandOnCanExecute);
            _checkIndicesCommand = new RelayCommand(CheckIndicesCommandOnExecute);
        }

        /// <summary>
        /// Adds an index with no sample at a position, the end by default, and selects it.
        /// </summary>
        public unsafe void AddIndex(int position = -1)
        {
            // With 4 indices, a call without an argument inserts at position 4, the end of the
            // list.
            if (position < 0)
            {
                position = Indices.Count;
            }
            // The native list changes before the managed one, so the Add handler fired by Insert
            // reads the new StartIndex and IndexCount. The index list is fetched after the native
            // insert, so the handle comes from the list as it now stands.
            Module1.AddIndex(MainWindowViewModel.MainDataModel, Number, position);
            IndexList* indexList = Module1.GetIndexList(MainWindowViewModel.MainDataModel);
            Indices.Insert(position, new IndexViewModel((IndexHandle*)Module1.At(indexList, StartIndex + position), MainWindowViewModel, this));
            // Selecting the new item also requeries the selection-based commands.
            SelectedIndex = Indices[position];
            MainWindowViewModel.IsModified = true;
        }

        public unsafe void DeleteIndex(int index)
        {
            // Clearing the selection first keeps SelectedIndex from pointing at an item that the
            // Remove handler is about to dispose. An out-of-range index throws from this lookup
            // before anything is changed.
            if (SelectedIndex == Indices[index])
            {
                SelectedIndex = null;
            }
            // Native removal comes before RemoveAt, as in AddIndex, so the Remove handler reads
            // the updated native counts.
            Module1.RemoveIndex(MainWindowViewModel.MainDataModel, Number, index);
            Indices.RemoveAt(index);
            MainWindowViewModel.IsModified = true;
        }

        /// <summary>
        /// Top keys must rise strictly from index to index and stay within 0 … 127.
        /// </summary>
        public void CheckIndices()
        {
            // Top keys 40, 60, 60 fail at index 2 because 60 is not above 60. A single key of 128
            // fails at index 0, and an empty list passes.
            for (int i = 0; i < Indices.Count; i++)
            {
                int topKey = Indices[i].TopKey;
                if (127 < topKey || (0 < i && topKey <= Indices[i - 1].TopKey))
                {
                    throw new Exception("Index " + i + " has an invalid top key value: " + topKey + ".");
                }
            }
        }

        /// <summary>
        /// step is -1 or 1, and the up and down CanExecute rules keep index + step inside the list.
        /// The native move runs first; Indices.Move then raises the Move case, which renumbers the
        /// affected items.
        /// </summary>
        private unsafe void MoveIndex(int step)
        {
            int index = SelectedIndex.Number;
            Module1.MoveIndex(MainWindowViewModel.MainDataModel, Number, index, index + step);
            Indices.Move(index, index + step);
            MainWindowViewModel.IsModified = true;
        }

        private void CheckIndicesCommandOnExecute()
        {
            // If the check throws, the exception leaves this method and no confirmation is shown.
            CheckIndices();
            MainWindowViewModel.ShowMessageBox("These indices have valid top key values.", "OK");
        }

        private void DisposeManaged()
        {
            // Clearing the selection while the commands still exist lets them requery before they
            // are dropped.
            SelectedIndex = null;

            // Items are removed one at a time rather than cleared, because Clear raises Reset,
            // which the handler answers with an exception, and each Remove event disposes the
            // removed IndexViewModel. For the same reason the handler is detached only after the
            // list is empty.
            if (Indices.Count != 0)
            {
                do
                {
                    Indices.RemoveAt(0);
                } while (Indices.Count != 0);
            }

            Indices.CollectionChanged -= IndicesOnCollectionChanged;

            (Indices as IDisposable)?.Dispose();
            // Setting Indices through SetProperty raises a change notification for bindings.
            Indices = null;

            (CheckIndicesCommand as IDisposable)?.Dispose();
            _checkIndicesCommand = null;

            (RemoveIndexCommand as IDisposable)?.Dispose();
            _removeIndexCommand = null;

            (DownIndexCommand as IDisposable)?.Dispose();
            _downIndexCommand = null;

            (UpIndexCommand as IDisposable)?.Dispose();
            _upIndexCommand = null;

            (InsertIndexCommand as IDisposable)?.Dispose();
            _insertIndexCommand = null;

            (AppendIndexCommand as IDisposable)?.Dispose();
            _appendIndexCommand = null;
            DisposeNative();
        }

        private void DisposeNative()
        {
        }

        internal void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        private unsafe KromeSampleImage.Multisample* Multisample
        {
            // Like IndexViewModel.Index, this dereferences the handle on each access instead of
            // storing the multisample address.
            get { return *(KromeSampleImage.Multisample**)_multisample; }
        }
        private MainWindowViewModel MainWindowViewModel
        {
            get { return _mainWindowViewModel; }
        }

        /// <summary>
        /// Keeps everything that depends on this list in step after a native edit: the header's
        /// IndexCount, this multisample's IndexCount, the StartIndex of multisamples that shifted,
        /// and the Number of items whose position changed. ObservableCollection raises single-item
        /// events, and the offset arithmetic below relies on that.
        /// </summary>
        private void IndicesOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ObservableCollection<IndexViewModel> indices = sender as ObservableCollection<IndexViewModel>;
            if (indices != null)
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        MainWindowViewModel.MetaImageHeader.RaisePropertyChanged("IndexCount");

                        ObservableCollection<MultisampleViewModel> multisamples = MainWindowViewModel.Multisamples;
                        // With StartIndex 10, adding 1 item at 3 gives a threshold of 14. Other
                        // multisamples starting at 14 or later are refreshed.
                        int newMultisampleStartIndex = StartIndex + e.NewStartingIndex + e.NewItems.Count;
                        for (int i = 0; i < multisamples.Count; i++)
                        {
                            MultisampleViewModel multisampleViewModel = multisamples[i];
                            if (ReferenceEquals(this, multisampleViewModel))
                            {
                                RaisePropertyChanged("IndexCount");
                                continue;
                            }

                            if (newMultisampleStartIndex <= multisampleViewModel.StartIndex)
                            {
                                multisampleViewModel.RaisePropertyChanged("StartIndex");
                            }
                        }

                        // Items after the inserted one shifted up by one. Inserting at 3 into a
                        // list that now holds 6 raises Number on items 4 and 5, and the new item
                        // itself gets no raise.
                        int newStartIndexPlusOne = e.NewStartingIndex + 1;
                        if (newStartIndexPlusOne < indices.Count)
                        {
                            do
                            {
                                indices[newStartIndexPlusOne].RaisePropertyChanged("Number");
                                newStartIndexPlusOne++;
                            } while (newStartIndexPlusOne < indices.Count);
                        }
                        break;
                    }

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        MainWindowViewModel.MetaImageHeader.RaisePropertyChanged("IndexCount");

                        // Removed items are disposed here, so any code that removes from Indices
                        // hands those items over to this handler.
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            (e.OldItems[i] as IndexViewModel)?.Dispose();
                        }

                        ObservableCollection<MultisampleViewModel> multisamples = MainWindowViewModel.Multisamples;
                        // With StartIndex 10, removing 1 item at 3 gives a threshold of 13.
                        int oldMultisampleStartIndex = StartIndex + e.OldStartingIndex + e.OldItems.Count - 1;
                        for (int i = 0; i < multisamples.Count; i++)
                        {
                            MultisampleViewModel multisampleViewModel = multisamples[i];
                            if (ReferenceEquals(this, multisampleViewModel))
                            {
                                RaisePropertyChanged("IndexCount");
                                continue;
                            }

                            if (oldMultisampleStartIndex <= multisampleViewModel.StartIndex)
                            {
                                multisampleViewModel.RaisePropertyChanged("StartIndex");
                            }
                        }

                        // Items from the removal point onward shifted down. Removing at 3 from 6
                        // items leaves 5, and items 3 and 4 are renumbered.
                        int oldStartIndex = e.OldStartingIndex;
                        if (oldStartIndex < indices.Count)
                        {
                            do
                            {
                                indices[oldStartIndex].RaisePropertyChanged("Number");
                                oldStartIndex++;
                            } while (oldStartIndex < indices.Count);
                        }
                        break;
                    }

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    {
                        break;
                    }

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    {
                        int oldStartingIndex = e.OldStartingIndex;
                        int newStartingIndex = e.NewStartingIndex;
                        // Ordering the two positions lets one loop cover the span in either
                        // direction. Moving 4 to 1, or 1 to 4, renumbers items 1 through 4, and
                        // items outside that span keep their numbers.
                        if (newStartingIndex < oldStartingIndex)
                        {
                            int temp = oldStartingIndex;
                            oldStartingIndex = newStartingIndex;
                            newStartingIndex = temp;
                        }

                        if (oldStartingIndex <= newStartingIndex)
                        {
                            do
                            {
                                Indices[oldStartingIndex].RaisePropertyChanged("Number");
                                oldStartingIndex++;
                            } while (oldStartingIndex <= newStartingIndex);
                        }
                        break;
                    }

                    default:
                    {
                        // Reset, which Clear raises, lands here, so the list must be emptied item
                        // by item as DisposeManaged does.
                        throw new Exception("An unknown error has occurred.");
                    }
                }

                // Up and down depend on the selected item's Number and on Count, and any of these
                // changes can alter either one.
                _upIndexCommand.RaiseCanExecuteChanged();
                _downIndexCommand.RaiseCanExecuteChanged();
            }
        }

        private bool InsertIndexCommandOnCanExecute()
        {
            return SelectedIndex != null;
        }

        private bool UpIndexCommandOnCanExecute()
        {
            // Up needs a selection that is not already at the top.
            return SelectedIndex != null && 0 < SelectedIndex.Number;
        }

        private bool DownIndexCommandOnCanExecute()
        {
            if (SelectedIndex != null)
            {
                // With 5 indices, selecting position 4 disables down, while position 3 enables it.
                return SelectedIndex.Number < Indices.Count - 1;
            }
            return false;
        }

        private bool RemoveIndexCommandOnCanExecute()
        {
            return SelectedIndex != null;
        }

        /// <summary>
        /// A true argument releases managed state, which ends by calling DisposeNative; false calls
        /// only DisposeNative, which is empty in this class.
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
