/*
 * Code-behind for a WPF window that edits samples and multisamples held by a MainWindowViewModel
 * set as DataContext. New, Open and window closing first pass through CheckDataModification, which
 * can call SaveData. Data is loaded from, and saved to, a folder that holds META.IMG and
 * SAMPLE.IMG. The address previous/next buttons move up-down values to nearby sign changes in the
 * sample data. Clicks on the wave viewer or the keyboard are written into every field whose tap
 * check box is checked. Most handlers catch exceptions and show the message in an error box, so a
 * failure leaves the window running.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Dorvonia.ComponentModel;
using Dorvonia.Windows;
using Dorvonia.Windows.Controls;
using Brilelix.Core.ViewModels;

using IOPath = System.IO.Path;
using IOFile = System.IO.File;
using MessageBox = System.Windows.MessageBox;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Brilelix {
	public partial class View : Window {
		#region Properties

		/// <summary>
		/// DataContext must be a MainWindowViewModel; the cast throws otherwise.
		/// </summary>
		private MainWindowViewModel Model => (MainWindowViewModel)DataContext;
		
		#endregion

		#region Constructors

		public View() {
			InitializeComponent();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns false if the folder dialog is not confirmed or the user declines to overwrite,
		/// and true once Model.Save returns. Exceptions from Save reach the caller. The
		/// backslash-terminated pathname is used only for the existence checks; Save receives the
		/// raw selected path.
		/// </summary>
		private bool SaveData() {
			using FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.SelectedPath = Model.CurrentPath;
			dlg.Description = "Select a folder to save \"META.IMG\" and \"SAMPLE.IMG\" in.";
			if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
			string pathname = dlg.SelectedPath;
			// Makes plain concatenation form a file path: "C:\Data" becomes "C:\Data\", so the
			// check looks at "C:\Data\META.IMG". A root such as "C:\" already ends in a backslash
			// and is left as is.
			if ((pathname != null) && (0 < pathname.Length) && (pathname.ElementAt(pathname.Length - 1) != '\\')) pathname += "\\";
			if (IOFile.Exists(pathname + "META.IMG") || IOFile.Exists(pathname + "SAMPLE.IMG")) {
				if (MessageBox.Show("\"META.IMG\" and \"SAMPLE.IMG\" already exist. Do you want to overwrite these?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.No) return false;
			}
			Model.Save(dlg.SelectedPath);
			return true;
		}
		/// <summary>
		/// True means the current data may be replaced. That is the case when it is unmodified,
		/// when the user answers No, or when the user answers Yes and SaveData completes. Cancel,
		/// or a save aborted in its dialogs, returns false. Exceptions from SaveData are not caught
		/// here.
		/// </summary>
		private bool CheckDataModification() {
			if (Model.IsModified) {
				MessageBoxResult result = MessageBox.Show("The data has been modified. Do you save it?", "Save changes?", MessageBoxButton.YesNoCancel);
				if (result != MessageBoxResult.Cancel) {
					if ((result == MessageBoxResult.Yes) && !SaveData()) return false;
				} else return false;
			}
			return true;
		}
		/// <summary>
		/// Walks backward from address - 1 until the product of the two neighbouring samples is
		/// zero or negative, meaning a sign change or a zero sample. It stops at 0 without reading
		/// a negative index. For example, samples [5, 3, -2, -4, 1] starting at 4 test index 3
		/// (product 8, go on), then index 2 (3 * -2 = -6), and return 2.
		/// </summary>
		private int GetPreviousAddress(int address) {
			address--;
			if (address < 0) address = 0;
			for (; 0 < address; address--) if (Model.GetSampleData(address - 1) * Model.GetSampleData(address) <= 0) break;
			return address;
		}
		/// <summary>
		/// Finds the nearest zero crossing strictly after the address by the same sign test,
		/// clamped to the address limit, the Maximum of the address up-downs. Because the address is
		/// incremented first, address - 1 is never negative.
		/// </summary>
		private int GetNextAddress(int address) {
			address++;
			if (Model.AddressLimit < address) address = (int)Model.AddressLimit;
			// With samples [5, 3, -2, -4, 1] and a start of 0, index 1 gives 15 and the walk goes
			// on, then index 2 gives -6 and 2 is returned. If no sign change is found, the result
			// is AddressLimit.
			for (; address < Model.AddressLimit; address++) if (Model.GetSampleData(address - 1) * Model.GetSampleData(address) <= 0) break;
			return address;
		}
		/// <summary>
		/// Highlights the key range of the selected index on the keyboard. The lower bound is
		/// exclusive and comes from the previous index's TopKey, or 0 for the first index. The
		/// upper bound is this index's TopKey, inclusive. With no selection, lo and hi are 0 and
		/// origin is -1, so every key is cleared.
		/// </summary>
		private void SelectKeyboardKeys() {
			int lo = 0;
			int hi = 0;
			int origin = -1;
			IndexViewModel index = IndexListView.SelectedItem as IndexViewModel;
			if (index != null) {
				if (0 < IndexListView.SelectedIndex) lo = ((IndexViewModel)IndexListView.Items[IndexListView.SelectedIndex - 1]).TopKey;
				hi = index.TopKey;
				origin = index.OriginalKey;
			}
			// State 2 for the original key takes priority over the range state 1. With a previous
			// TopKey of 59, a TopKey of 64 and an original key of 60, note 60 gets 2, notes 61 to
			// 64 get 1, and all others get 0.
			for (int note = 0; note < 128; note++) {
				if (origin == note) KeyRangeKeyboard.SetKeyState(note, 2);
				else if ((lo < note) && (note <= hi)) KeyRangeKeyboard.SetKeyState(note, 1);
				else KeyRangeKeyboard.SetKeyState(note, 0);
			}
		}

		private void View_Closing(object sender, CancelEventArgs e) {
			try {
				// The audio output is released only when the close goes ahead. If an exception
				// escapes, such as a failed save, the window stays open.
				if (CheckDataModification()) Model.IsSamplePlaybackEnabled = false;
				else e.Cancel = true;
			} catch (Exception ex) {
				// Any exception during the check cancels the close, so the user can retry or save
				// elsewhere.
				MessageBox.Show(ex.Message, "Error");
				e.Cancel = true;
			}
		}
		private void FileMenuNewItem_Click(object sender, RoutedEventArgs e) {
			try {
				if (!CheckDataModification()) return;
				// Both list selections are reset before the model is cleared, so the lists start
				// with nothing selected.
				SampleListView.SelectedIndex = -1;
				MultisampleListView.SelectedIndex = -1;
				Model.Clear();
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		/// <summary>
		/// The selections are reset only after the folder dialog returns OK, so cancelling the
		/// dialog leaves the current data and its selections untouched.
		/// </summary>
		private void FileMenuOpenItem_Click(object sender, RoutedEventArgs e) {
			try {
				if (!CheckDataModification()) return;
				using FolderBrowserDialog dlg = new FolderBrowserDialog();
				dlg.SelectedPath = Model.CurrentPath;
				dlg.Description = "Select a folder that contains \"META.IMG\" and \"SAMPLE.IMG\".";
				if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
				SampleListView.SelectedIndex = -1;
				MultisampleListView.SelectedIndex = -1;
				Model.Load(dlg.SelectedPath);
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		/// <summary>
		/// The result of SaveData is ignored; a cancelled dialog or a declined overwrite simply
		/// does nothing.
		/// </summary>
		private void FileMenuSaveItem_Click(object sender, RoutedEventArgs e) {
			try {
				SaveData();
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		private void FileMenuExitItem_Click(object sender, RoutedEventArgs e) {
			Close();
		}
		/// <summary>
		/// Shows a modal version dialog listing three assemblies: this executable, the one defining
		/// MainWindowViewModel and the one defining BindableBase. If the "LogoImage" resource is
		/// not a BitmapImage, the cast gives null.
		/// </summary>
		private void HelpMenuVersionItem_Click(object sender, RoutedEventArgs e) {
			try {
				VersionInformation dlg = new VersionInformation();
				dlg.Owner = this;
				dlg.ImageSource = Resources["LogoImage"] as BitmapImage;
				dlg.AssemblyInformations.Add(new AssemblyInformation(Assembly.GetExecutingAssembly()));
				dlg.AssemblyInformations.Add(new AssemblyInformation(Assembly.GetAssembly(typeof(MainWindowViewModel))));
				dlg.AssemblyInformations.Add(new AssemblyInformation(Assembly.GetAssembly(typeof(BindableBase))));
				dlg.ShowDialog();
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}

		/// <summary>
		/// The Win32 OpenFileDialog.ShowDialog returns bool?, so only an explicit true adds the
		/// file.
		/// </summary>
		private void AddSampleButton_Click(object sender, RoutedEventArgs e) {
			try {
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.DefaultExt = "wav";
				dlg.Filter = "WAVE files (*.wav)|*.wav|All files (*.*)|*.*";
				if (dlg.ShowDialog() == true) Model.AddSample(dlg.FileName);
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		/// <summary>
		/// Re-applying the same index after deletion selects the item that moved into the deleted
		/// slot, so repeated deletes walk down the list.
		/// </summary>
		private void DeleteSampleButton_Click(object sender, RoutedEventArgs e) {
			try {
				int index = SampleListView.SelectedIndex;
				if (0 <= index) {
					Model.DeleteSample(index);
					SampleListView.SelectedIndex = index;
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		private void ExportSampleButton_Click(object sender, RoutedEventArgs e) {
			try {
				SampleViewModel sample = SampleListView.SelectedItem as SampleViewModel;
				if (sample == null) return;
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.DefaultExt = "wav";
				dlg.Filter = "WAVE files (*.wav)|*.wav|All files (*.*)|*.*";
				// The sample's Name is offered as the default file name.
				dlg.FileName = sample.Name;
				if (dlg.ShowDialog() == true) sample.Export(dlg.FileName);
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		/// <summary>
		/// A range change alters the visible span, so the scroll bar is adjusted before the redraw,
		/// and the marker lines are placed last against the new view.
		/// </summary>
		private void AddressRangeNumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			SampleDataWaveViewer.AdjustScrollBar();
			SampleDataWaveViewer.Redraw();
			SampleDataWaveViewer.AdjustLines();
		}
		/// <summary>
		/// Moving a single address only shifts its marker line, so no redraw is needed.
		/// </summary>
		private void AddressNumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			SampleDataWaveViewer.AdjustLines();
		}
		/// <summary>
		/// Each previous/next handler truncates the up-down's double value to int and writes back
		/// the nearest sign-change address found in that direction.
		/// </summary>
		private void StartAddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			StartAddressUpDown.Value = GetPreviousAddress((int)StartAddressUpDown.Value);
		}
		private void StartAddressNextButton_Click(object sender, RoutedEventArgs e) {
			StartAddressUpDown.Value = GetNextAddress((int)StartAddressUpDown.Value);
		}
		private void EndAddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			EndAddressUpDown.Value = GetPreviousAddress((int)EndAddressUpDown.Value);
		}
		private void EndAddressNextButton_Click(object sender, RoutedEventArgs e) {
			EndAddressUpDown.Value = GetNextAddress((int)EndAddressUpDown.Value);
		}
		private void LoopAddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			LoopAddressUpDown.Value = GetPreviousAddress((int)LoopAddressUpDown.Value);
		}
		private void LoopAddressNextButton_Click(object sender, RoutedEventArgs e) {
			LoopAddressUpDown.Value = GetNextAddress((int)LoopAddressUpDown.Value);
		}
		private void Offset1AddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			Offset1AddressUpDown.Value = GetPreviousAddress((int)Offset1AddressUpDown.Value);
		}
		private void Offset1AddressNextButton_Click(object sender, RoutedEventArgs e) {
			Offset1AddressUpDown.Value = GetNextAddress((int)Offset1AddressUpDown.Value);
		}
		private void Offset2AddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			Offset2AddressUpDown.Value = GetPreviousAddress((int)Offset2AddressUpDown.Value);
		}
		private void Offset2AddressNextButton_Click(object sender, RoutedEventArgs e) {
			Offset2AddressUpDown.Value = GetNextAddress((int)Offset2AddressUpDown.Value);
		}
		private void Offset3AddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			Offset3AddressUpDown.Value = GetPreviousAddress((int)Offset3AddressUpDown.Value);
		}
		private void Offset3AddressNextButton_Click(object sender, RoutedEventArgs e) {
			Offset3AddressUpDown.Value = GetNextAddress((int)Offset3AddressUpDown.Value);
		}
		private void Offset4AddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			Offset4AddressUpDown.Value = GetPreviousAddress((int)Offset4AddressUpDown.Value);
		}
		private void Offset4AddressNextButton_Click(object sender, RoutedEventArgs e) {
			Offset4AddressUpDown.Value = GetNextAddress((int)Offset4AddressUpDown.Value);
		}
		private void Offset5AddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			Offset5AddressUpDown.Value = GetPreviousAddress((int)Offset5AddressUpDown.Value);
		}
		private void Offset5AddressNextButton_Click(object sender, RoutedEventArgs e) {
			Offset5AddressUpDown.Value = GetNextAddress((int)Offset5AddressUpDown.Value);
		}
		private void Offset6AddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			Offset6AddressUpDown.Value = GetPreviousAddress((int)Offset6AddressUpDown.Value);
		}
		private void Offset6AddressNextButton_Click(object sender, RoutedEventArgs e) {
			Offset6AddressUpDown.Value = GetNextAddress((int)Offset6AddressUpDown.Value);
		}
		private void Offset7AddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			Offset7AddressUpDown.Value = GetPreviousAddress((int)Offset7AddressUpDown.Value);
		}
		private void Offset7AddressNextButton_Click(object sender, RoutedEventArgs e) {
			Offset7AddressUpDown.Value = GetNextAddress((int)Offset7AddressUpDown.Value);
		}
		private void Offset8AddressPreviousButton_Click(object sender, RoutedEventArgs e) {
			Offset8AddressUpDown.Value = GetPreviousAddress((int)Offset8AddressUpDown.Value);
		}
		private void Offset8AddressNextButton_Click(object sender, RoutedEventArgs e) {
			Offset8AddressUpDown.Value = GetNextAddress((int)Offset8AddressUpDown.Value);
		}
		/// <summary>
		/// Play is started on PreviewMouseDown and stopped on PreviewMouseUp, so the sound lasts
		/// while the button is held. Argument 0 plays from the start, and 1 to 8 play from the
		/// matching offsets.
		/// </summary>
		private void SampleStartPlaybackButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			if (SampleListView.SelectedItem is SampleViewModel sample) sample.Play(0);
		}
		private void SampleOffset1PlaybackButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			if (SampleListView.SelectedItem is SampleViewModel sample) sample.Play(1);
		}
		private void SampleOffset2PlaybackButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			if (SampleListView.SelectedItem is SampleViewModel sample) sample.Play(2);
		}
		private void SampleOffset3PlaybackButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			if (SampleListView.SelectedItem is SampleViewModel sample) sample.Play(3);
		}
		private void SampleOffset4PlaybackButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			if (SampleListView.SelectedItem is SampleViewModel sample) sample.Play(4);
		}
		private void SampleOffset5PlaybackButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			if (SampleListView.SelectedItem is SampleViewModel sample) sample.Play(5);
		}
		private void SampleOffset6PlaybackButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			if (SampleListView.SelectedItem is SampleViewModel sample) sample.Play(6);
		}
		private void SampleOffset7PlaybackButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			if (SampleListView.SelectedItem is SampleViewModel sample) sample.Play(7);
		}
		private void SampleOffset8PlaybackButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			if (SampleListView.SelectedItem is SampleViewModel sample) sample.Play(8);
		}
		/// <summary>
		/// A single mouse-up handler stops playback for all of the playback buttons.
		/// </summary>
		private void SamplePlaybackButton_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
			if (SampleListView.SelectedItem is SampleViewModel sample) sample.Stop();
		}


		/// <summary>
		/// Any exception from the model is shown as an error instead of escaping the click handler.
		/// </summary>
		private void AddMultisampleButton_Click(object sender, RoutedEventArgs e) {
			try {
				Model.AddMultisample();
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		/// <summary>
		/// Re-selecting the same index selects the multisample that moved into the deleted slot.
		/// </summary>
		private void DeleteMultisampleButton_Click(object sender, RoutedEventArgs e) {
			try {
				int index = MultisampleListView.SelectedIndex;
				if (0 <= index) {
					Model.DeleteMultisample(index);
					MultisampleListView.SelectedIndex = index;
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		/// <summary>
		/// Nothing happens unless a multisample is selected.
		/// </summary>
		private void AddIndexButton_Click(object sender, RoutedEventArgs e) {
			try {
				if (MultisampleListView.SelectedItem is MultisampleViewModel multisample) multisample.AddIndex();
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		/// <summary>
		/// Requires both a selected multisample and a selected index before deleting.
		/// </summary>
		private void DeleteIndexButton_Click(object sender, RoutedEventArgs e) {
			try {
				if (!(MultisampleListView.SelectedItem is MultisampleViewModel multisample)) return;
				int index = IndexListView.SelectedIndex;
				if (0 <= index) {
					multisample.DeleteIndex(index);
					IndexListView.SelectedIndex = index;
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		/// <summary>
		/// The success message appears only if CheckIndices returns normally; if it throws, the
		/// exception message is shown in the error box instead.
		/// </summary>
		private void CheckIndicesButton_Click(object sender, RoutedEventArgs e) {
			try {
				if (MultisampleListView.SelectedItem is MultisampleViewModel multisample) {
					multisample.CheckIndices();
					MessageBox.Show("These indices have valid top key values.", "OK");
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error");
			}
		}
		/// <summary>
		/// The highlight depends on the selected index and its predecessor, so it is rebuilt on
		/// every selection change.
		/// </summary>
		private void IndexListView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			SelectKeyboardKeys();
		}
		/// <summary>
		/// Editing a TopKey or OriginalKey value changes the highlighted range, so the keyboard is
		/// refreshed here as well.
		/// </summary>
		private void MusicalUpDown_NoteNumberChanged(object sender, RoutedPropertyChangedEventArgs<int> e) {
			SelectKeyboardKeys();
		}
		/// <summary>
		/// The click is mapped to an address relative to the viewer's background rectangle. Every
		/// checked tap box receives that same address, so several markers can be set with one
		/// click.
		/// </summary>
		private void SampleDataWaveViewer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			int address = SampleDataWaveViewer.GetAddress(e.GetPosition(SampleDataWaveViewer.BackgroundRectangle));
			if (StartAddressTapCheckBox.IsChecked == true) StartAddressUpDown.Value = address;
			if (EndAddressTapCheckBox.IsChecked == true) EndAddressUpDown.Value = address;
			if (LoopAddressTapCheckBox.IsChecked == true) LoopAddressUpDown.Value = address;
			if (Offset1AddressTapCheckBox.IsChecked == true) Offset1AddressUpDown.Value = address;
			if (Offset2AddressTapCheckBox.IsChecked == true) Offset2AddressUpDown.Value = address;
			if (Offset3AddressTapCheckBox.IsChecked == true) Offset3AddressUpDown.Value = address;
			if (Offset4AddressTapCheckBox.IsChecked == true) Offset4AddressUpDown.Value = address;
			if (Offset5AddressTapCheckBox.IsChecked == true) Offset5AddressUpDown.Value = address;
			if (Offset6AddressTapCheckBox.IsChecked == true) Offset6AddressUpDown.Value = address;
			if (Offset7AddressTapCheckBox.IsChecked == true) Offset7AddressUpDown.Value = address;
			if (Offset8AddressTapCheckBox.IsChecked == true) Offset8AddressUpDown.Value = address;
		}
		/// <summary>
		/// Both key fields can take the tapped note at once if both of their tap boxes are checked.
		/// </summary>
		private void KeyRangeKeyboard_KeyTapped(object sender, Dorvonia.Windows.Controls.KeyTappedEventArgs e) {
			if (TopKeyTapCheckBox.IsChecked == true) TopKeyUpDown.NoteNumber = e.Key;
			if (OriginalKeyTapCheckBox.IsChecked == true) OriginalKeyUpDown.NoteNumber = e.Key;
		}

		#endregion
	}
}
