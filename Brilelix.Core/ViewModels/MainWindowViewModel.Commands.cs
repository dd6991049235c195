/*
 * Owns the native main data model and keeps two ObservableCollections of view models aligned,
 * position for position, with the native sample and multisample lists. Every edit changes both the
 * native list and its collection in a set order, then updates IsModified and raises property
 * notifications. Commands wrap these operations, and dialogs are shown by raising request objects
 * whose confirmation objects carry back the user's answer. Clear and Load remove every view model
 * before the native image changes and rebuild them through OnImageReplaced. Import loads a second
 * image, shows a check window, and appends the checked items.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Dorvonia.Windows.Input;
using Dorvonia.Windows.Interactivity;
using Brilelix.Core.DataModels;
using Brilelix.Core.IO;
using Native;

namespace Brilelix.Core.ViewModels
{
	public partial class MainWindowViewModel
	{
		/// <summary>
		/// The filter string holds pairs of the form description|pattern: WAV files first, then all
		/// files.
		/// </summary>
		private const String WaveFileFilter = "WAVE files (*.wav)|*.wav|All files (*.*)|*.*";

		public unsafe MainWindowViewModel()
		{
			// The block is raw memory until initialize runs, and GetMetaImageHeader, called next,
			// reads the initialized model.
			_mainDataModel = (MainDataModel*)Module1.@new((ulong)sizeof(MainDataModel));
			Native.Native.initialize(_mainDataModel);
			_metaImageHeader = new MetaImageHeaderViewModel(Module1.GetMetaImageHeader(_mainDataModel), this);
			_multisamples = new ObservableCollection<MultisampleViewModel>();
			_multisamples.CollectionChanged += MultisamplesOnCollectionChanged;
			_samples = new ObservableCollection<SampleViewModel>();
			_samples.CollectionChanged += SamplesOnCollectionChanged;
			// The sample name list starts with "(none)", ahead of any sample name.
			_sampleNames = new ObservableCollection<String> { "(none)" };
			_audioOutputDeviceNames = new ObservableCollection<String>(Native.Native.getAudioOutputDeviceNames());

			_newCommand = new RelayCommand(NewCommandOnExecute);
			_openCommand = new RelayCommand(OpenCommandOnExecute);
			_saveCommand = new RelayCommand(() => ExecuteSaveProcedure());
			_importCommand = new RelayCommand(ImportCommandOnExecute);
			_exitConfirmCommand = new RelayCommand<CancelEventArgs>(ExitConfirmCommandOnExecute);
			_appendMultisampleCommand = new RelayCommand(() => AddMultisample());
			_insertMultisampleCommand = new RelayCommand(() => AddMultisample(SelectedMultisample.Number), InsertMultisampleCommandOnCanExecute);
			_copyMultisampleCommand = new RelayCommand(CopyMultisampleCommandOnExecute, CopyMultisampleCommandOnCanExecute);
			_upMultisampleCommand = new RelayCommand(() => MoveMultisample(-1), UpMultisampleCommandOnCanExecute);
			_downMultisampleCommand = new RelayCommand(() => MoveMultisample(1), DownMultisampleCommandOnCanExecute);
			_removeMultisampleCommand = new RelayCommand(() => DeleteMultisample(SelectedMultisample.Number), RemoveMultisampleCommandOnCanExecute);
			_appendSampleCommand = new RelayCommand(() => AddSampleFromFile(-1));
			_insertSampleCommand = new RelayCommand(() => AddSampleFromFile(SelectedSample.Number), InsertSampleCommandOnCanExecute);
			_copySampleCommand = new RelayCommand(CopySampleCommandOnExecute, CopySampleCommandOnCanExecute);
			// Sample Up and Down pass an absolute target position to MoveSample, whereas the
			// multisample commands pass a step of -1 or 1.
			_upSampleCommand = new RelayCommand(() => MoveSample(SelectedSample.Number - 1), UpSampleCommandOnCanExecute);
			_downSampleCommand = new RelayCommand(() => MoveSample(SelectedSample.Number + 1), DownSampleCommandOnCanExecute);
			_removeSampleCommand = new RelayCommand(() => DeleteSample(SelectedSample.Number), RemoveSampleCommandOnCanExecute);
			_exportSampleCommand = new RelayCommand(ExportSampleCommandOnExecute, ExportSampleCommandOnCanExecute);
			_showEmphasisFilterImpulseResponseCommand = new RelayCommand(ShowEmphasisFilterImpulseResponseCommandOnExecute, ShowEmphasisFilterImpulseResponseCommandOnCanExecute);

			_showMessageBoxRequest = new ShowMessageBoxRequest();
			_showOpenFileDialogRequest = new ShowOpenFileDialogRequest();
			_showSaveFileDialogRequest = new ShowSaveFileDialogRequest();
			_showFolderBrowserDialogRequest = new ShowFolderBrowserDialogRequest();
			_showImportWindowRequest = new ShowImportWindowRequest();
			_showEmphasisFilterWindowRequest = new ShowEmphasisFilterWindowRequest();
		}

		/// <summary>
		/// The word at an address as a double, through the mu-law curve in SampleDataMode 1.
		/// </summary>
		public unsafe Double GetSampleData(Int32 address)
		{
			Double value = Module1.GetValueAt(MainDataModel, address);
			// In mode 1 the value goes through MuLawCompress with 255.0 as its first argument;
			// every other mode returns the raw value.
			return SampleDataMode == 1 ? Module1.MuLawCompress(255.0, value) : value;
		}

		public unsafe void Clear()
		{
			RemoveViewModels();
			Module1.ClearImage(MainDataModel);
			// A null path leaves CurrentPath empty for a new image, and IsModified becomes false.
			OnImageReplaced(null);
		}

		public unsafe void Load(String path)
		{
			// View models leave before the native image changes, so none of them still points into
			// records that LoadImage replaces.
			RemoveViewModels();
			WideString* nativePath = WideString.From(path);
			try
			{
				Module1.LoadImage(MainDataModel, nativePath);
			}
			finally
			{
				WideString.Delete(nativePath);
				// This runs in finally, so view models are rebuilt and CurrentPath is set even
				// when LoadImage throws. The exception still propagates afterwards.
				OnImageReplaced(path);
			}
		}

		/// <summary>
		/// Optimizes the sample data, then writes META.IMG and SAMPLE.IMG in the folder.
		/// </summary>
		public unsafe void Save(String path)
		{
			OptimizeSamples();
			WideString* nativePath = WideString.From(path);
			try
			{
				Module1.SaveImage(MainDataModel, nativePath);
			}
			finally
			{
				WideString.Delete(nativePath);
			}
			CurrentPath = path;
			// These two lines are reached only if SaveImage returns normally; a throw leaves the
			// path and the modified flag unchanged.
			IsModified = false;
		}

		/// <summary>
		/// Imports a WAV file as the last sample and selects it.
		/// </summary>
		public unsafe void AddSample(String path)
		{
			WaveFile.Import(MainDataModel, path);
			SampleList* sampleList = Module1.GetSampleList(MainDataModel);
			// The new view model wraps the native list's last record, at Count - 1, which is where
			// WaveFile.Import has just appended.
			Samples.Add(new SampleViewModel((SampleHandle*)Module1.At(sampleList, Module1.Count(sampleList) - 1), this));
			SelectedSample = Samples[Samples.Count - 1];
			OnSampleDataChanged();
		}

		public unsafe void DeleteSample(Int32 index)
		{
			// The selection is cleared first, so SelectedSample never refers to a view model that
			// has left the collection.
			if (SelectedSample == Samples[index])
				SelectedSample = null;
			// Here the native record goes before the view model does, which is the reverse of the
			// order in DeleteMultisample.
			Module1.RemoveSample(MainDataModel, index);
			Samples.RemoveAt(index);
			OnSampleDataChanged();
		}

		/// <summary>
		/// Adds an empty multisample at a position, the end by default, and selects it.
		/// </summary>
		public unsafe void AddMultisample(Int32 position = -1)
		{
			// -1, or any negative value, appends at the end.
			if (position < 0)
				position = Multisamples.Count;
			Module1.AddMultisample(MainDataModel, position);
			// The handle is fetched only after the native insert, so At(position) returns the new
			// record rather than the one it displaced.
			Multisamples.Insert(position, new MultisampleViewModel((MultisampleHandle*)Module1.At(Module1.GetMultisampleList(MainDataModel), position), this));
			SelectedMultisample = Multisamples[position];
			IsModified = true;
		}

		/// <summary>
		/// The view model leaves first, while the records it reads as it goes still exist.
		/// </summary>
		public unsafe void DeleteMultisample(Int32 index)
		{
			if (SelectedMultisample == Multisamples[index])
				SelectedMultisample = null;
			Multisamples.RemoveAt(index);
			Module1.RemoveMultisample(MainDataModel, index);
			RefreshMultisamples();
			IsModified = true;
		}

		private unsafe void MoveMultisample(Int32 step)
		{
			Int32 index = SelectedMultisample.Number;
			// Index 2 with step -1 moves the multisample to position 1. The native list and the
			// collection move by the same indices, so the two stay aligned.
			Module1.MoveMultisample(MainDataModel, index, index + step);
			Multisamples.Move(index, index + step);
			IsModified = true;
		}

		private unsafe void CopyMultisampleCommandOnExecute()
		{
			Int32 position = SelectedMultisample.Number + 1;
			// The record at position - 1 is duplicated into the position just after it. Selected
			// multisample 3 gives a copy at 4.
			Module1.DuplicateMultisample(MainDataModel, position - 1, position);
			Multisamples.Insert(position, new MultisampleViewModel((MultisampleHandle*)Module1.At(Module1.GetMultisampleList(MainDataModel), position), this));
			SelectedMultisample = Multisamples[position];
			IsModified = true;
		}

		/// <summary>
		/// Asks for a WAV file and adds it; a position other than -1 moves it there.
		/// </summary>
		private void AddSampleFromFile(Int32 position)
		{
			ShowOpenFileDialogRequestConfirmation confirmation = new ShowOpenFileDialogRequestConfirmation();
			confirmation.Title = "Select a WAVE file to add.";
			confirmation.Filter = WaveFileFilter;
			_showOpenFileDialogRequest.Raise(confirmation);
			if (!confirmation.Confirmed)
				return;
			AddSample(confirmation.FileName);
			// AddSample has appended the new sample and selected it, so MoveSample moves it from
			// the end to the chosen position. With 5 samples, inserting at 2 adds the sample at 5,
			// then moves it to 2 and shifts the old 2 to 4 down by one.
			if (0 <= position)
				MoveSample(position);
		}

		/// <summary>
		/// Moves the selected sample to a position.
		/// </summary>
		private unsafe void MoveSample(Int32 position)
		{
			Int32 index = SelectedSample.Number;
			Module1.MoveSample(MainDataModel, index, position);
			Samples.Move(index, position);
			IsModified = true;
		}

		private unsafe void CopySampleCommandOnExecute()
		{
			Int32 position = SelectedSample.Number + 1;
			Module1.DuplicateSample(MainDataModel, position - 1, position);
			Samples.Insert(position, new SampleViewModel((SampleHandle*)Module1.At(Module1.GetSampleList(MainDataModel), position), this));
			SelectedSample = Samples[position];
			IsModified = true;
		}

		private void ExportSampleCommandOnExecute()
		{
			ShowSaveFileDialogRequestConfirmation confirmation = new ShowSaveFileDialogRequestConfirmation();
			confirmation.Title = "Export the sample as a WAVE file.";
			confirmation.Filter = WaveFileFilter;
			confirmation.FileName = SelectedSample.Name + ".wav";
			_showSaveFileDialogRequest.Raise(confirmation);
			if (confirmation.Confirmed)
				SelectedSample.Export(confirmation.FileName);
		}

		private void ShowEmphasisFilterImpulseResponseCommandOnExecute()
		{
			// The using block disposes the view model and frees its native block once Raise
			// returns.
			using (EmphasisFilterWindowViewModel viewModel = new EmphasisFilterWindowViewModel(this, SelectedSample))
			{
				ShowEmphasisFilterWindowRequestConfirmation confirmation = new ShowEmphasisFilterWindowRequestConfirmation();
				confirmation.Title = "Emphasis filter impulse response";
				confirmation.ViewModel = viewModel;
				_showEmphasisFilterWindowRequest.Raise(confirmation);
			}
		}

		private void NewCommandOnExecute()
		{
			if (CheckModification())
				Clear();
		}

		private void OpenCommandOnExecute()
		{
			if (!CheckModification())
				return;
			String path = ShowFolderBrowserDialog("Select a folder that contains \"META.IMG\" and \"SAMPLE.IMG\".");
			if (path != null)
				Load(path);
		}

		/// <summary>
		/// Asks for a folder, and whether to overwrite the files there; returns false when the
		/// user cancels.
		/// </summary>
		private Boolean ExecuteSaveProcedure()
		{
			String path = ShowFolderBrowserDialog("Select a folder to save \"META.IMG\" and \"SAMPLE.IMG\" in.");
			if (path == null)
				return false;
			// Either file being present is enough to ask before overwriting.
			if (File.Exists(Path.Combine(path, "META.IMG")) || File.Exists(Path.Combine(path, "SAMPLE.IMG")))
			{
				ShowMessageBoxRequestConfirmation confirmation = new ShowMessageBoxRequestConfirmation();
				confirmation.Title = "Confirm";
				confirmation.Message = "\"META.IMG\" and \"SAMPLE.IMG\" already exist. Do you want to overwrite these?";
				confirmation.Button = MessageBoxButton.YesNo;
				_showMessageBoxRequest.Raise(confirmation);
				if (confirmation.Result != MessageBoxResult.Yes)
					return false;
			}
			Save(path);
			return true;
		}

		/// <summary>
		/// Appends the multisamples and samples the user checks in another image.
		/// </summary>
		private unsafe void ImportCommandOnExecute()
		{
			String path = ShowFolderBrowserDialog("Select a folder to import \"META.IMG\" and \"SAMPLE.IMG\" from.");
			if (path == null)
				return;
			// The image's memory is zeroed before LoadImage uses it. If loading throws, the catch
			// frees the image and rethrows. On success the image passes to ImportWindowViewModel,
			// whose Dispose frees it.
			KromeSampleImage* image = (KromeSampleImage*)Module1.@new((ulong)sizeof(KromeSampleImage));
			Module1.Clear(image, sizeof(KromeSampleImage));
			WideString* nativePath = WideString.From(path);
			try
			{
				Module1.LoadImage(image, nativePath);
			}
			catch
			{
				Module1.delete(image, (ulong)sizeof(KromeSampleImage));
				throw;
			}
			finally
			{
				WideString.Delete(nativePath);
			}
			using (ImportWindowViewModel viewModel = new ImportWindowViewModel(image))
			{
				ShowImportWindowRequestConfirmation confirmation = new ShowImportWindowRequestConfirmation();
				confirmation.Title = "Import";
				confirmation.ViewModel = viewModel;
				_showImportWindowRequest.Raise(confirmation);
				if (confirmation.Confirmed)
					Import(viewModel);
			}
		}

		private unsafe void Import(ImportWindowViewModel viewModel)
		{
			// Each array has one spare element, so it is never empty even with zero items. Fixed
			// on an empty array would give a null pointer.
			Boolean[] multisampleChecks = new Boolean[viewModel.Multisamples.Count + 1];
			Boolean[] sampleChecks = new Boolean[viewModel.Samples.Count + 1];
			for (Int32 i = 0; i < viewModel.Multisamples.Count; i++)
				multisampleChecks[i] = viewModel.Multisamples[i].IsSelected;
			for (Int32 i = 0; i < viewModel.Samples.Count; i++)
				sampleChecks[i] = viewModel.Samples[i].IsSelected;
			fixed (Boolean* multisampleCheck = multisampleChecks, sampleCheck = sampleChecks)
			{
				// Last is set from the real item count, so the spare slot lies outside the range
				// that ImportImage sees.
				CheckList multisampleCheckList = new CheckList { First = multisampleCheck, Last = multisampleCheck + viewModel.Multisamples.Count };
				CheckList sampleCheckList = new CheckList { First = sampleCheck, Last = sampleCheck + viewModel.Samples.Count };
				Module1.ImportImage(MainDataModel, viewModel.KromeSampleImage, &multisampleCheckList, &sampleCheckList);
			}
			// Only records past the existing view models get new ones, which matches ImportImage
			// adding its records after the current ones.
			AddViewModels();
			OnSampleDataChanged();
		}

		private String ShowFolderBrowserDialog(String title)
		{
			ShowFolderBrowserDialogRequestConfirmation confirmation = new ShowFolderBrowserDialogRequestConfirmation();
			confirmation.Title = title;
			// The dialog opens at the current path, or with no path when no image has been saved
			// or loaded.
			confirmation.SelectedPath = CurrentPath;
			_showFolderBrowserDialogRequest.Raise(confirmation);
			return confirmation.Confirmed ? confirmation.SelectedPath : null;
		}

		/// <summary>
		/// Removes every item view model one at a time, so each is unhooked and disposed.
		/// </summary>
		private void RemoveViewModels()
		{
			SelectedSample = null;
			SelectedMultisample = null;
			// Removing items one at a time from the end raises a Remove event for each, so each is
			// unhooked and disposed. Calling Clear would raise Reset, and the collection handlers
			// throw on Reset.
			while (Multisamples.Count > 0)
				Multisamples.RemoveAt(Multisamples.Count - 1);
			while (Samples.Count > 0)
				Samples.RemoveAt(Samples.Count - 1);
		}

		/// <summary>
		/// Adds view models for the records past the ones the collections hold.
		/// </summary>
		private unsafe void AddViewModels()
		{
			SampleList* sampleList = Module1.GetSampleList(MainDataModel);
			// Counting starts at the current Count: after RemoveViewModels every record gets a
			// view model, and after an import only the new ones do.
			for (Int32 i = Samples.Count; i < Module1.Count(sampleList); i++)
				Samples.Add(new SampleViewModel((SampleHandle*)Module1.At(sampleList, i), this));
			MultisampleList* multisampleList = Module1.GetMultisampleList(MainDataModel);
			for (Int32 i = Multisamples.Count; i < Module1.Count(multisampleList); i++)
				Multisamples.Add(new MultisampleViewModel((MultisampleHandle*)Module1.At(multisampleList, i), this));
			IsModified = true;
		}

		private void OnImageReplaced(String path)
		{
			AddViewModels();
			// A null property name tells listeners that every header property may have changed.
			MetaImageHeader.RaisePropertyChanged(null);
			RaisePropertyChanged(nameof(ActualSampleDataSize));
			CurrentPath = path;
			IsModified = false;
		}

		private void OnSampleDataChanged()
		{
			RaisePropertyChanged(nameof(ActualSampleDataSize));
			IsModified = true;
		}

		private void RefreshMultisamples()
		{
			// Removing or moving a multisample changes the header's counts and shifts Number and
			// StartIndex for the entries after it, so all of them are raised again.
			MetaImageHeader.RaisePropertyChanged(nameof(MetaImageHeaderViewModel.MultisampleCount));
			MetaImageHeader.RaisePropertyChanged(nameof(MetaImageHeaderViewModel.IndexCount));
			foreach (MultisampleViewModel multisample in Multisamples)
			{
				multisample.RaisePropertyChanged(nameof(MultisampleViewModel.Number));
				multisample.RaisePropertyChanged(nameof(MultisampleViewModel.StartIndex));
			}
			_upMultisampleCommand.RaiseCanExecuteChanged();
			_downMultisampleCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Hooks added multisamples, unhooks and disposes removed ones, and keeps the header's
		/// counts, the Numbers and Up/Down in step. A Reset is not handled, as for Samples.
		/// </summary>
		private void MultisamplesOnCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (MultisampleViewModel multisample in e.NewItems)
						multisample.PropertyChanged += MultisampleOnPropertyChanged;
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (MultisampleViewModel multisample in e.OldItems)
					{
						multisample.PropertyChanged -= MultisampleOnPropertyChanged;
						multisample.Dispose();
					}
					break;
				case NotifyCollectionChangedAction.Move:
					// A move changes no membership, but Numbers change, so the refresh below still
					// runs.
					break;
				default:
					// Reset and Replace reach this branch and throw.
					throw new Exception("An unknown error has occurred.");
			}
			RefreshMultisamples();
		}
	}
}
