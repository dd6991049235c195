/*
 * Exposes a sample-editing document to a WPF view: it holds a pointer to a native data model and
 * forwards audio, playback and normalization settings to `Native.Native` and `Module1` calls on
 * that pointer. Samples and multisamples live in observable collections. Handlers on those
 * collections keep three things in step: the parallel `SampleNames` list, the sample numbers and
 * the sample ids that indices refer to. Selection setters refresh command availability and push
 * the selected sample's address range to native playback. Disposal tears down the managed
 * collections, requests and commands first, then frees the native model.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dorvonia.ComponentModel;
using Dorvonia.Windows.Input;
using Dorvonia.Windows.Interactivity;
using Brilelix.Core.DataModels;
using Brilelix.Core.IO;

namespace Brilelix.Core.ViewModels
{
	public partial class MainWindowViewModel : BindableBase, IDisposable
	{
		/// <summary>
		/// Owned native model; every native call below receives it. It is freed in
		/// `DisposeUnmanagedResources` and is null afterwards.
		/// </summary>
		private unsafe MainDataModel* _mainDataModel;

		/// <summary>
		/// Its `SampleCount` notification is raised whenever samples are added or removed.
		/// </summary>
		private MetaImageHeaderViewModel _metaImageHeader;
		private ObservableCollection<MultisampleViewModel> _multisamples;
		private MultisampleViewModel _selectedMultisample;
		private IndexViewModel _selectedIndex;
		private ObservableCollection<SampleViewModel> _samples;
		private SampleViewModel _selectedSample;
		private ObservableCollection<String> _sampleNames;
		private ObservableCollection<String> _audioOutputDeviceNames;
		private String _currentPath;
		private Boolean _isModified;
		private Boolean _isStartAddressTappingEnabled;
		private Boolean _isEndAddressTappingEnabled;
		private Boolean _isLoopAddressTappingEnabled;
		private Boolean _isOffset1AddressTappingEnabled;
		private Boolean _isOffset2AddressTappingEnabled;
		private Boolean _isOffset3AddressTappingEnabled;
		private Boolean _isOffset4AddressTappingEnabled;
		private Boolean _isOffset5AddressTappingEnabled;
		private Boolean _isOffset6AddressTappingEnabled;
		private Boolean _isOffset7AddressTappingEnabled;
		private Boolean _isOffset8AddressTappingEnabled;
		private Boolean _isTopKeyTappingEnabled;
		private Boolean _isOriginalKeyTappingEnabled;
		private Int32 _sampleDataMode;

		private RelayCommand _newCommand;
		private RelayCommand _openCommand;
		private RelayCommand _saveCommand;
		private RelayCommand _importCommand;
		private RelayCommand<CancelEventArgs> _exitConfirmCommand;
		private RelayCommand _appendMultisampleCommand;
		private RelayCommand _insertMultisampleCommand;
		private RelayCommand _copyMultisampleCommand;
		private RelayCommand _upMultisampleCommand;
		private RelayCommand _downMultisampleCommand;
		private RelayCommand _removeMultisampleCommand;
		private RelayCommand _appendSampleCommand;
		private RelayCommand _insertSampleCommand;
		private RelayCommand _copySampleCommand;
		private RelayCommand _upSampleCommand;
		private RelayCommand _downSampleCommand;
		private RelayCommand _removeSampleCommand;
		private RelayCommand _exportSampleCommand;
		private RelayCommand _showEmphasisFilterImpulseResponseCommand;

		private ShowMessageBoxRequest _showMessageBoxRequest;
		private ShowOpenFileDialogRequest _showOpenFileDialogRequest;
		private ShowSaveFileDialogRequest _showSaveFileDialogRequest;
		private ShowFolderBrowserDialogRequest _showFolderBrowserDialogRequest;
		private ShowImportWindowRequest _showImportWindowRequest;
		private ShowEmphasisFilterWindowRequest _showEmphasisFilterWindowRequest;

		public MetaImageHeaderViewModel MetaImageHeader
		{
			get { return _metaImageHeader; }
			set { SetProperty(ref _metaImageHeader, value); }
		}

		public ObservableCollection<MultisampleViewModel> Multisamples
		{
			get { return _multisamples; }
			set { SetProperty(ref _multisamples, value); }
		}

		/// <summary>
		/// Changing the selection re-evaluates the multisample commands and copies the
		/// multisample's own selected index into `SelectedIndex`. A null selection clears
		/// `SelectedIndex` through the null-conditional access.
		/// </summary>
		public MultisampleViewModel SelectedMultisample
		{
			get { return _selectedMultisample; }
			set
			{
				if (SetProperty(ref _selectedMultisample, value))
				{
					_insertMultisampleCommand.RaiseCanExecuteChanged();
					_copyMultisampleCommand.RaiseCanExecuteChanged();
					_upMultisampleCommand.RaiseCanExecuteChanged();
					_downMultisampleCommand.RaiseCanExecuteChanged();
					_removeMultisampleCommand.RaiseCanExecuteChanged();
					// `MultisampleOnPropertyChanged` keeps this in sync when the multisample later
					// changes its own selection.
					SelectedIndex = SelectedMultisample?.SelectedIndex;
				}
			}
		}

		public IndexViewModel SelectedIndex
		{
			get { return _selectedIndex; }
			set { SetProperty(ref _selectedIndex, value); }
		}

		/// <summary>
		/// Read straight from `Module1` each time. Nothing here raises a change notification for
		/// it.
		/// </summary>
		public UInt32 AddressLimit
		{
			get { return Module1.AddressLimit; }
		}

		public ObservableCollection<SampleViewModel> Samples
		{
			get { return _samples; }
			set { SetProperty(ref _samples, value); }
		}

		/// <summary>
		/// The playback range is sent to native code on every assignment, even when the value is
		/// unchanged. With no selection, sample id -1 and an empty 0..0 range are sent.
		/// </summary>
		public unsafe SampleViewModel SelectedSample
		{
			get { return _selectedSample; }
			set
			{
				if (value != null)
					Native.Native.setSamplePlaybackParameters(MainDataModel, value.Number, value.ActualStartAddress, value.ActualEndAddress);
				else
					Native.Native.setSamplePlaybackParameters(MainDataModel, -1, 0, 0);
				// Command availability is re-evaluated only when the selection actually changes.
				if (SetProperty(ref _selectedSample, value))
				{
					_insertSampleCommand.RaiseCanExecuteChanged();
					_copySampleCommand.RaiseCanExecuteChanged();
					_upSampleCommand.RaiseCanExecuteChanged();
					_downSampleCommand.RaiseCanExecuteChanged();
					_removeSampleCommand.RaiseCanExecuteChanged();
					_exportSampleCommand.RaiseCanExecuteChanged();
					_showEmphasisFilterImpulseResponseCommand.RaiseCanExecuteChanged();
				}
			}
		}

		/// <summary>
		/// Parallel to `Samples` but shifted by one: the sample at position n has its name at n +
		/// 1. Slot 0 is never written by the sample handlers.
		/// </summary>
		public ObservableCollection<String> SampleNames
		{
			get { return _sampleNames; }
			set { SetProperty(ref _sampleNames, value); }
		}

		/// <summary>
		/// Computed by native code on each read. `OptimizeSamples` raises its change notification
		/// after rebuilding.
		/// </summary>
		public unsafe UInt32 ActualSampleDataSize
		{
			get { return Native.Native.getActualSampleDataSize(MainDataModel); }
		}

		public unsafe Boolean IsAutoNormalizationEnabled
		{
			get { return Native.Native.getIsAutoNormalizationEnabled(MainDataModel); }
			set { Native.Native.setIsAutoNormalizationEnabled(MainDataModel, value); }
		}

		/// <summary>
		/// The change notification is raised only when `Module1` reports that the value was
		/// applied.
		/// </summary>
		public unsafe Boolean AreUnknownFieldsEnabled
		{
			get { return Module1.AreUnknownFieldsEnabled(MainDataModel); }
			set
			{
				if (Module1.SetUnknownFieldsEnabled(MainDataModel, value))
					RaisePropertyChanged();
			}
		}

		public ObservableCollection<String> AudioOutputDeviceNames
		{
			get { return _audioOutputDeviceNames; }
			set { SetProperty(ref _audioOutputDeviceNames, value); }
		}

		/// <summary>
		/// As with the other native-backed setters, binding updates are raised only when the native
		/// setter returns true.
		/// </summary>
		public unsafe Int32 SelectedAudioOutputDeviceId
		{
			get { return Native.Native.getSelectedAudioOutputDeviceId(MainDataModel); }
			set
			{
				if (Native.Native.setSelectedAudioOutputDeviceId(MainDataModel, value))
					RaisePropertyChanged();
			}
		}

		public unsafe Boolean IsSamplePlaybackEnabled
		{
			get { return Native.Native.getIsSamplePlaybackEnabled(MainDataModel); }
			set
			{
				if (Native.Native.setIsSamplePlaybackEnabled(MainDataModel, value))
					RaisePropertyChanged();
			}
		}

		public String CurrentPath
		{
			get { return _currentPath; }
			set { SetProperty(ref _currentPath, value); }
		}

		/// <summary>
		/// Set by `OptimizeSamples`. `CheckModification` reads it to decide whether to prompt
		/// before the window closes.
		/// </summary>
		public Boolean IsModified
		{
			get { return _isModified; }
			set { SetProperty(ref _isModified, value); }
		}

		/// <summary>
		/// The tapping flags and `SampleDataMode` are plain bindable values. This class only stores
		/// them and raises change notifications.
		/// </summary>
		public Boolean IsStartAddressTappingEnabled
		{
			get { return _isStartAddressTappingEnabled; }
			set { SetProperty(ref _isStartAddressTappingEnabled, value); }
		}

		public Boolean IsEndAddressTappingEnabled
		{
			get { return _isEndAddressTappingEnabled; }
			set { SetProperty(ref _isEndAddressTappingEnabled, value); }
		}

		public Boolean IsLoopAddressTappingEnabled
		{
			get { return _isLoopAddressTappingEnabled; }
			set { SetProperty(ref _isLoopAddressTappingEnabled, value); }
		}

		public Boolean IsOffset1AddressTappingEnabled
		{
			get { return _isOffset1AddressTappingEnabled; }
			set { SetProperty(ref _isOffset1AddressTappingEnabled, value); }
		}

		public Boolean IsOffset2AddressTappingEnabled
		{
			get { return _isOffset2AddressTappingEnabled; }
			set { SetProperty(ref _isOffset2AddressTappingEnabled, value); }
		}

		public Boolean IsOffset3AddressTappingEnabled
		{
			get { return _isOffset3AddressTappingEnabled; }
			set { SetProperty(ref _isOffset3AddressTappingEnabled, value); }
		}

		public Boolean IsOffset4AddressTappingEnabled
		{
			get { return _isOffset4AddressTappingEnabled; }
			set { SetProperty(ref _isOffset4AddressTappingEnabled, value); }
		}

		public Boolean IsOffset5AddressTappingEnabled
		{
			get { return _isOffset5AddressTappingEnabled; }
			set { SetProperty(ref _isOffset5AddressTappingEnabled, value); }
		}

		public Boolean IsOffset6AddressTappingEnabled
		{
			get { return _isOffset6AddressTappingEnabled; }
			set { SetProperty(ref _isOffset6AddressTappingEnabled, value); }
		}

		public Boolean IsOffset7AddressTappingEnabled
		{
			get { return _isOffset7AddressTappingEnabled; }
			set { SetProperty(ref _isOffset7AddressTappingEnabled, value); }
		}

		public Boolean IsOffset8AddressTappingEnabled
		{
			get { return _isOffset8AddressTappingEnabled; }
			set { SetProperty(ref _isOffset8AddressTappingEnabled, value); }
		}

		public Boolean IsTopKeyTappingEnabled
		{
			get { return _isTopKeyTappingEnabled; }
			set { SetProperty(ref _isTopKeyTappingEnabled, value); }
		}

		public Boolean IsOriginalKeyTappingEnabled
		{
			get { return _isOriginalKeyTappingEnabled; }
			set { SetProperty(ref _isOriginalKeyTappingEnabled, value); }
		}

		public Int32 SampleDataMode
		{
			get { return _sampleDataMode; }
			set { SetProperty(ref _sampleDataMode, value); }
		}

		public ICommand NewCommand
		{
			get { return _newCommand; }
		}

		public ICommand OpenCommand
		{
			get { return _openCommand; }
		}

		public ICommand SaveCommand
		{
			get { return _saveCommand; }
		}

		public ICommand ImportCommand
		{
			get { return _importCommand; }
		}

		public ICommand ExitConfirmCommand
		{
			get { return _exitConfirmCommand; }
		}

		public ICommand AppendMultisampleCommand
		{
			get { return _appendMultisampleCommand; }
		}

		public ICommand InsertMultisampleCommand
		{
			get { return _insertMultisampleCommand; }
		}

		public ICommand CopyMultisampleCommand
		{
			get { return _copyMultisampleCommand; }
		}

		public ICommand UpMultisampleCommand
		{
			get { return _upMultisampleCommand; }
		}

		public ICommand DownMultisampleCommand
		{
			get { return _downMultisampleCommand; }
		}

		public ICommand RemoveMultisampleCommand
		{
			get { return _removeMultisampleCommand; }
		}

		public ICommand AppendSampleCommand
		{
			get { return _appendSampleCommand; }
		}

		public ICommand InsertSampleCommand
		{
			get { return _insertSampleCommand; }
		}

		public ICommand CopySampleCommand
		{
			get { return _copySampleCommand; }
		}

		public ICommand UpSampleCommand
		{
			get { return _upSampleCommand; }
		}

		public ICommand DownSampleCommand
		{
			get { return _downSampleCommand; }
		}

		public ICommand RemoveSampleCommand
		{
			get { return _removeSampleCommand; }
		}

		public ICommand ExportSampleCommand
		{
			get { return _exportSampleCommand; }
		}

		public ICommand ShowEmphasisFilterImpulseResponseCommand
		{
			get { return _showEmphasisFilterImpulseResponseCommand; }
		}

		public IInteractionRequest ShowMessageBoxRequest
		{
			get { return _showMessageBoxRequest; }
		}

		public IInteractionRequest ShowOpenFileDialogRequest
		{
			get { return _showOpenFileDialogRequest; }
		}

		public IInteractionRequest ShowSaveFileDialogRequest
		{
			get { return _showSaveFileDialogRequest; }
		}

		public IInteractionRequest ShowFolderBrowserDialogRequest
		{
			get { return _showFolderBrowserDialogRequest; }
		}

		public IInteractionRequest ShowImportWindowRequest
		{
			get { return _showImportWindowRequest; }
		}

		public IInteractionRequest ShowEmphasisFilterWindowRequest
		{
			get { return _showEmphasisFilterWindowRequest; }
		}

		/// <summary>
		/// With `disposing` false, only the native model is released. Managed objects are left
		/// alone.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				DisposeManagedResources();
			}
			else
			{
				DisposeUnmanagedResources();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Teardown order matters here. The collection handlers touch `MetaImageHeader`,
		/// `Multisamples`, `SampleNames` and the up/down commands, so those are released only after
		/// the collections are emptied.
		/// </summary>
		private void DisposeManagedResources()
		{
			// Clearing the selection first sends the -1 playback parameters while the native model
			// still exists.
			SelectedSample = null;
			if (Samples.Count > 0)
			{
				// Items are removed one at a time from index 0 rather than cleared. A Clear would
				// raise a Reset action, which the collection handler rejects with an exception.
				// Each Remove disposes the sample and drops its name.
				do
				{
					Samples.RemoveAt(0);
				} while (Samples.Count > 0);
			}
			// Unhooked only after emptying, so the removals above still run through the handler.
			Samples.CollectionChanged -= SamplesOnCollectionChanged;
			(Samples as IDisposable)?.Dispose();
			Samples = null;
			// `SelectedIndex` and `SelectedMultisample` are nulled while the multisample commands
			// still exist, because the `SelectedMultisample` setter raises `CanExecuteChanged` on
			// them.
			SelectedIndex = null;
			SelectedMultisample = null;
			if (Multisamples.Count > 0)
			{
				do
				{
					Multisamples.RemoveAt(0);
				} while (Multisamples.Count > 0);
			}
			Multisamples.CollectionChanged -= MultisamplesOnCollectionChanged;
			(Multisamples as IDisposable)?.Dispose();
			Multisamples = null;
			MetaImageHeader?.Dispose();
			MetaImageHeader = null;
			(ShowImportWindowRequest as IDisposable)?.Dispose();
			_showImportWindowRequest = null;
			(ShowFolderBrowserDialogRequest as IDisposable)?.Dispose();
			_showFolderBrowserDialogRequest = null;
			(ShowSaveFileDialogRequest as IDisposable)?.Dispose();
			_showSaveFileDialogRequest = null;
			(ShowOpenFileDialogRequest as IDisposable)?.Dispose();
			_showOpenFileDialogRequest = null;
			(ShowMessageBoxRequest as IDisposable)?.Dispose();
			_showMessageBoxRequest = null;
			(ExportSampleCommand as IDisposable)?.Dispose();
			_exportSampleCommand = null;
			(RemoveSampleCommand as IDisposable)?.Dispose();
			_removeSampleCommand = null;
			(DownSampleCommand as IDisposable)?.Dispose();
			_downSampleCommand = null;
			(UpSampleCommand as IDisposable)?.Dispose();
			_upSampleCommand = null;
			(CopySampleCommand as IDisposable)?.Dispose();
			_copySampleCommand = null;
			(InsertSampleCommand as IDisposable)?.Dispose();
			_insertSampleCommand = null;
			(AppendSampleCommand as IDisposable)?.Dispose();
			_appendSampleCommand = null;
			(RemoveMultisampleCommand as IDisposable)?.Dispose();
			_removeMultisampleCommand = null;
			(DownMultisampleCommand as IDisposable)?.Dispose();
			_downMultisampleCommand = null;
			(UpMultisampleCommand as IDisposable)?.Dispose();
			_upMultisampleCommand = null;
			(CopyMultisampleCommand as IDisposable)?.Dispose();
			_copyMultisampleCommand = null;
			(InsertMultisampleCommand as IDisposable)?.Dispose();
			_insertMultisampleCommand = null;
			(AppendMultisampleCommand as IDisposable)?.Dispose();
			_appendMultisampleCommand = null;
			(ExitConfirmCommand as IDisposable)?.Dispose();
			_exitConfirmCommand = null;
			(ImportCommand as IDisposable)?.Dispose();
			_importCommand = null;
			(SaveCommand as IDisposable)?.Dispose();
			_saveCommand = null;
			(OpenCommand as IDisposable)?.Dispose();
			_openCommand = null;
			(NewCommand as IDisposable)?.Dispose();
			_newCommand = null;
			(AudioOutputDeviceNames as IDisposable)?.Dispose();
			AudioOutputDeviceNames = null;
			(SampleNames as IDisposable)?.Dispose();
			SampleNames = null;
			// Called here as well, so a single `Dispose()` releases both managed and native state.
			DisposeUnmanagedResources();
		}

		/// <summary>
		/// Frees the model's internal resources before deleting the model memory itself. Setting
		/// the field to null makes a repeated call do nothing.
		/// </summary>
		private unsafe void DisposeUnmanagedResources()
		{
			MainDataModel* mainDataModel = MainDataModel;
			if (mainDataModel != null)
			{
				Native.Native.freeResources(mainDataModel);
				Module1.delete(mainDataModel, (ulong)sizeof(MainDataModel));
			}
			_mainDataModel = null;
		}

		internal unsafe MainDataModel* MainDataModel
		{
			get { return _mainDataModel; }
		}

		/// <summary>
		/// Shows a message box with the default buttons; the result is not read.
		/// </summary>
		internal void ShowMessageBox(String message, String title)
		{
			ShowMessageBoxRequestConfirmation confirmation = new ShowMessageBoxRequestConfirmation();
			confirmation.Title = title;
			confirmation.Message = message;
			_showMessageBoxRequest.Raise(confirmation);
		}

		/// <summary>
		/// After the image is rebuilt, every sample's actual addresses may have moved. Each sample
		/// recomputes them and re-raises all of its address properties.
		/// </summary>
		internal unsafe void OptimizeSamples()
		{
			Module1.RebuildImage(MainDataModel);
			IsModified = true;
			for (var i = 0; i < Samples.Count; i++)
			{
				Samples[i].UpdateActualAddresses();
				// The selected sample's new range is re-sent so that playback does not use stale
				// addresses.
				if (SelectedSample == Samples[i])
					Native.Native.setSamplePlaybackParameters(MainDataModel, SelectedSample.Number, SelectedSample.ActualStartAddress, SelectedSample.ActualEndAddress);
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.StartAddress));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.EndAddress));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.LoopAddress));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.Offset1Address));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.Offset2Address));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.Offset3Address));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.Offset4Address));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.Offset5Address));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.Offset6Address));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.Offset7Address));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.Offset8Address));
				Samples[i].RaisePropertyChanged(nameof(SampleViewModel.BufferAddress));
			}
			RaisePropertyChanged(nameof(ActualSampleDataSize));
		}

		/// <summary>
		/// Thin wrapper over native playback. The caller supplies the sample id and start address.
		/// </summary>
		internal unsafe void PlaySample(Int32 sampleId, UInt32 startAddress)
		{
			Native.Native.playSample(this.MainDataModel, sampleId, startAddress);
		}

		internal unsafe void StopSample()
		{
			Native.Native.stopSample(this.MainDataModel);
		}

		/// <summary>
		/// Follows only the currently selected multisample. Index changes on any other multisample
		/// are ignored.
		/// </summary>
		private void MultisampleOnPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			if (sender is MultisampleViewModel multisample)
			{
				if (e.PropertyName == nameof(MultisampleViewModel.SelectedIndex) && SelectedMultisample == multisample)
					SelectedIndex = multisample.SelectedIndex;
			}
		}

		/// <summary>
		/// Keeps `SampleNames`, sample numbers and index sample ids consistent with each change to
		/// `Samples`. Any action other than Replace, Add, Remove or Move (that is, Reset) throws.
		/// </summary>
		private void SamplesOnCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
		{
			if (sender is ObservableCollection<SampleViewModel> samples)
			{
				Int32 i;
				Int32 j;
				Int32 x;
				Int32 y;

				switch (e.Action)
				{
					// A replacement keeps the count unchanged, so neither `SampleCount` nor any
					// numbering is refreshed. Old items are unsubscribed and disposed, and new
					// items are subscribed with their names written into the shifted slots.
					case NotifyCollectionChangedAction.Replace:
						for (i = 0; i < e.OldItems.Count; i++)
						{
							SampleViewModel oldSample = e.OldItems[i] as SampleViewModel;
							oldSample.PropertyChanged -= SampleOnPropertyChanged;
							oldSample?.Dispose();
						}
						for (j = 0; j < e.NewItems.Count; j++)
						{
							SampleViewModel newSample = e.NewItems[j] as SampleViewModel;
							newSample.PropertyChanged += SampleOnPropertyChanged;
							SampleNames[e.NewStartingIndex + j + 1] = newSample.Name;
						}
						break;
					// Items inserted at position p get name slots from p + 1 onward.
					case NotifyCollectionChangedAction.Add:
						MetaImageHeader.RaisePropertyChanged(nameof(MetaImageHeaderViewModel.SampleCount));
						for (i = 0; i < e.NewItems.Count; i++)
						{
							SampleViewModel newSample = e.NewItems[i] as SampleViewModel;
							newSample.PropertyChanged += SampleOnPropertyChanged;
							SampleNames.Insert(e.NewStartingIndex + i + 1, newSample.Name);
						}
						// Every sample after the first inserted one has shifted, so all of them
						// renumber. Example: inserting at 2 into 5 samples makes 6, and samples 3
						// to 5 raise `Number`.
						for (j = e.NewStartingIndex + 1; j < samples.Count; j++)
							samples[j].RaisePropertyChanged(nameof(SampleViewModel.Number));
						// Indices whose sample id lies past the insertion point display a
						// different sample now, so they refresh. In that example, ids 3, 4 and 5
						// refresh.
						for (x = 0; x < Multisamples.Count; x++)
						{
							ObservableCollection<IndexViewModel> indices = Multisamples[x].Indices;
							for (y = 0; y < indices.Count; y++)
							{
								IndexViewModel index = indices[y];
								if (index.SampleId > e.NewStartingIndex)
									index.RaisePropertyChanged(nameof(IndexViewModel.SampleId));
							}
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						MetaImageHeader.RaisePropertyChanged(nameof(MetaImageHeaderViewModel.SampleCount));
						// Each pass removes the name slot at `OldStartingIndex + 1`. Later names
						// slide down into it, so a contiguous block of old items clears in order.
						for (i = 0; i < e.OldItems.Count; i++)
						{
							SampleViewModel oldSample = e.OldItems[i] as SampleViewModel;
							oldSample.PropertyChanged -= SampleOnPropertyChanged;
							oldSample?.Dispose();
							SampleNames.RemoveAt(e.OldStartingIndex + 1);
						}
						// This starts at `OldStartingIndex` itself, because the next sample has
						// moved into that position. Example: removing position 1 from 4 samples
						// renumbers the new positions 1 and 2.
						for (j = e.OldStartingIndex; j < samples.Count; j++)
							samples[j].RaisePropertyChanged(nameof(SampleViewModel.Number));
						for (x = 0; x < Multisamples.Count; x++)
						{
							ObservableCollection<IndexViewModel> indices = Multisamples[x].Indices;
							for (y = 0; y < indices.Count; y++)
							{
								IndexViewModel index = indices[y];
								// Uses >= here, unlike Add, because an id equal to the removed
								// position now refers to the following sample. An index that
								// named the removed sample now names none (-1).
								if (index.SampleId >= e.OldStartingIndex || index.SampleId < 0)
									index.RaisePropertyChanged(nameof(IndexViewModel.SampleId));
							}
						}
						break;
					// The name slot moves with the same one-slot offset. Only positions between
					// the two ends of the move change number.
					case NotifyCollectionChangedAction.Move:
						SampleNames.Move(e.OldStartingIndex + 1, e.NewStartingIndex + 1);
						x = e.OldStartingIndex;
						y = e.NewStartingIndex;
						// The ends are swapped so that x ≤ y. Example: moving 4 to 1 gives x = 1
						// and y = 4, and positions 1 to 4 renumber.
						if (y < x)
						{
							Int32 t = x;
							x = y;
							y = t;
						}
						for (j = x; j <= y; j++)
							samples[j].RaisePropertyChanged(nameof(SampleViewModel.Number));
						for (Int32 x1 = 0; x1 < Multisamples.Count; x1++)
						{
							ObservableCollection<IndexViewModel> indices = Multisamples[x1].Indices;
							for (Int32 y1 = 0; y1 < indices.Count; y1++)
							{
								IndexViewModel index = indices[y1];
								Int32 sampleId = index.SampleId;
								// Only indices whose id falls in the moved range now display a
								// different sample.
								if (x <= sampleId && sampleId <= y)
									index.RaisePropertyChanged(nameof(IndexViewModel.SampleId));
							}
						}
						break;
					default:
						throw new Exception("An unknown error has occurred.");
				}
				// The first and last positions may have changed, so the up/down availability is
				// rechecked.
				_upSampleCommand.RaiseCanExecuteChanged();
				_downSampleCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// On a rename, the name is written to slot `Number + 1`. Indices referencing that sample
		/// raise `SampleId` so that their displayed name refreshes.
		/// </summary>
		private void SampleOnPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			if (sender is SampleViewModel sample)
			{
				if (e.PropertyName == nameof(SampleViewModel.Name))
				{
					SampleNames[sample.Number + 1] = sample.Name;
					Int32 number = sample.Number;
					for (Int32 i = 0; i < Multisamples.Count; i++)
					{
						ObservableCollection<IndexViewModel> indices = Multisamples[i].Indices;
						for (Int32 j = 0; j < indices.Count; j++)
						{
							IndexViewModel index = indices[j];
							if (number == index.SampleId)
								index.RaisePropertyChanged(nameof(IndexViewModel.SampleId));
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true when closing may proceed. That happens when the data is unmodified, when
		/// the user answers No, or when the user answers Yes and the save succeeds. Cancel, or a
		/// failed save, returns false. Any other result also returns true.
		/// </summary>
		private Boolean CheckModification()
		{
			if (IsModified)
			{
				ShowMessageBoxRequestConfirmation confirmation = new ShowMessageBoxRequestConfirmation();
				confirmation.Title = "Save changes?";
				confirmation.Message = "The data has been modified. Would you like to save it?";
				confirmation.Button = MessageBoxButton.YesNoCancel;
				_showMessageBoxRequest.Raise(confirmation);
				switch (confirmation.Result)
				{
					case MessageBoxResult.Cancel:
						return false;
					case MessageBoxResult.Yes:
						if (!ExecuteSaveProcedure())
							return false;
						break;
				}
			}
			return true;
		}

		/// <summary>
		/// If closing proceeds, playback is switched off first. Otherwise the window's close is
		/// cancelled through the event arguments.
		/// </summary>
		private void ExitConfirmCommandOnExecute(CancelEventArgs e)
		{
			if (CheckModification())
			{
				IsSamplePlaybackEnabled = false;
			}
			else
			{
				e.Cancel = true;
			}
		}

		private Boolean InsertMultisampleCommandOnCanExecute()
		{
			return SelectedMultisample != null;
		}

		private Boolean CopyMultisampleCommandOnCanExecute()
		{
			return SelectedMultisample != null;
		}

		/// <summary>
		/// The nullable comparison is false when nothing is selected, so the command is disabled
		/// with no selection.
		/// </summary>
		private Boolean UpMultisampleCommandOnCanExecute()
		{
			return SelectedMultisample?.Number > 0;
		}

		private Boolean DownMultisampleCommandOnCanExecute()
		{
			// With a single multisample, the maximum index is 0 and no selection can move down.
			Int32 maximumIndex = Multisamples.Count - 1;
			return SelectedMultisample?.Number < maximumIndex;
		}

		private Boolean RemoveMultisampleCommandOnCanExecute()
		{
			return SelectedMultisample != null;
		}

		private Boolean InsertSampleCommandOnCanExecute()
		{
			return SelectedSample != null;
		}

		private Boolean CopySampleCommandOnCanExecute()
		{
			return SelectedSample != null;
		}

		/// <summary>
		/// Disabled for the first sample and when there is no selection, because the lifted
		/// comparison yields false on null.
		/// </summary>
		private Boolean UpSampleCommandOnCanExecute()
		{
			return SelectedSample?.Number > 0;
		}

		private Boolean DownSampleCommandOnCanExecute()
		{
			// The last position cannot move down. With an empty list, the maximum index is -1 and
			// the command stays disabled.
			Int32 maximumIndex = Samples.Count - 1;
			return SelectedSample?.Number < maximumIndex;
		}

		private Boolean RemoveSampleCommandOnCanExecute()
		{
			return SelectedSample != null;
		}

		private Boolean ExportSampleCommandOnCanExecute()
		{
			return SelectedSample != null;
		}

		/// <summary>
		/// Like export, this requires only that a sample is selected.
		/// </summary>
		private Boolean ShowEmphasisFilterImpulseResponseCommandOnCanExecute()
		{
			return SelectedSample != null;
		}
	}
}
