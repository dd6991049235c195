/*
 * Links the key range keyboard to the main view model. It follows the selected multisample and
 * selected index, paints the index's key range and original key, and writes tapped keys back to
 * the index when tapping is enabled. Window closing goes to the exit-confirm command, and the
 * selected sample plays while a Play button is held.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Dorvonia.Windows.Controls;
using Brilelix.Core.ViewModels;

namespace Brilelix
{
   [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
   public partial class MainWindow
   {
      /// <summary>
      /// Cached view model and selections; subscriptions on the view model and index are removed
      /// before their fields are replaced, so an object that is no longer current stops calling
      /// into this window.
      /// </summary>
      private MainWindowViewModel _mainWindowViewModel;
      private MultisampleViewModel _selectedMultisample;
      private IndexViewModel _selectedIndex;

      public MainWindow()
      {
         DataContextChanged += OnDataContextChanged;
         InitializeComponent();
      }

      private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if (_mainWindowViewModel != null)
            _mainWindowViewModel.PropertyChanged -= MainWindowViewModelOnPropertyChanged;

         // A data context of any other type leaves the field null, so the handlers below do
         // nothing until a MainWindowViewModel is set.
         _mainWindowViewModel = e.NewValue as MainWindowViewModel;

         if (_mainWindowViewModel != null)
            _mainWindowViewModel.PropertyChanged += MainWindowViewModelOnPropertyChanged;
      }

      private void MainWindowViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         var mainWindowViewModel = sender as MainWindowViewModel;
         if (mainWindowViewModel == null)
            return;

         switch (e.PropertyName)
         {
            case "SelectedMultisample":
               // Kept for SelectKeyboardKeys, which reads the previous index's top key from it;
               // keys are repainted only on the next index or key change.
               _selectedMultisample = mainWindowViewModel.SelectedMultisample;
               break;

            case "SelectedIndex":
               if (_selectedIndex != null)
                  _selectedIndex.PropertyChanged -= SelectedIndexOnPropertyChanged;

               _selectedIndex = mainWindowViewModel.SelectedIndex;

               if (_selectedIndex != null)
               {
                  _selectedIndex.PropertyChanged += SelectedIndexOnPropertyChanged;
                  // Repaint only when an index is selected; clearing the selection leaves the
                  // keyboard as it was.
                  SelectKeyboardKeys();
               }
               break;
         }
      }

      private void SelectedIndexOnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (sender is IndexViewModel)
         {
            switch (e.PropertyName)
            {
               case "TopKey":
                  SelectKeyboardKeys();
                  break;

               case "OriginalKey":
                  SelectKeyboardKeys();
                  break;
            }
         }
      }

      /// <summary>
      /// With both flags on, one tap sets top and original key to the same key; the index's TopKey
      /// and OriginalKey notifications then repaint the keyboard.
      /// </summary>
      private void KeyRangeKeyboardOnKeyTapped(object sender, Dorvonia.Windows.Controls.KeyTappedEventArgs e)
      {
         if (_mainWindowViewModel != null && _selectedIndex != null)
         {
            if (_mainWindowViewModel.IsTopKeyTappingEnabled)
               _selectedIndex.TopKey = e.Key;

            if (_mainWindowViewModel.IsOriginalKeyTappingEnabled)
               _selectedIndex.OriginalKey = e.Key;
         }
      }

      private void ExitMenuItemOnClick(object sender, RoutedEventArgs e)
      {
         Close();
      }

      private void MainWindowOnClosing(object sender, CancelEventArgs e)
      {
         // The command receives the CancelEventArgs, through which the close can be cancelled.
         _mainWindowViewModel?.ExitConfirmCommand.Execute(e);
      }

      /// <summary>
      /// A Play button plays while it is held; its Tag is the point: 0 the start, 1 to 8 the
      /// offsets.
      /// </summary>
      private void PlayButtonOnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         // Tag must be a string holding an integer, or the cast or int.Parse throws.
         _mainWindowViewModel?.SelectedSample?.Play(int.Parse((string)((FrameworkElement)sender).Tag));
      }

      private void PlayButtonOnPreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         _mainWindowViewModel?.SelectedSample?.Stop();
      }

      /// <summary>
      /// The selected index covers keys above the previous index's top key up to its own, so index
      /// 0 starts above key 0. Example: previous TopKey 47, TopKey 59, OriginalKey 53 emphasizes 48
      /// to 59, with 53 selected instead. With nothing selected every key is Normal. Number is used
      /// as the position in Indices.
      /// </summary>
      private void SelectKeyboardKeys()
      {
         var lowerKey = 0;    // keys between lowerKey (exclusive) and upperKey (inclusive) will be emphasized
         var upperKey = 0;    // keys between lowerKey (exclusive) and upperKey (inclusive) will be emphasized
         var originalKey = -1;

         if (_selectedMultisample != null && _selectedIndex != null)
         {
            var selectedIndexNumber = _selectedIndex.Number;

            if (0 < selectedIndexNumber)
               lowerKey = _selectedMultisample.Indices[selectedIndexNumber - 1].TopKey;

            upperKey = _selectedIndex.TopKey;
            originalKey = _selectedIndex.OriginalKey;
         }

         for (var key = 0; key < 128; ++key)
         {
            if (originalKey == key)
               KeyRangeKeyboard.SetKeyState(key, KeyState.Selected);

            else if (lowerKey < key && key <= upperKey)
               KeyRangeKeyboard.SetKeyState(key, KeyState.Emphasized);

            else
               KeyRangeKeyboard.SetKeyState(key, KeyState.Normal);
         }
      }
   }
}
