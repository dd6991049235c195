/*
 * A note number picker clamped to 0 through 127 and starting at 60. The up and down template
 * buttons and the mouse wheel each move it by one. Every change in the effective value raises
 * NoteNumberChanged with the old and new numbers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Dorvonia.Windows.Controls
{
    public class MusicalUpDown : Control
    {
        public static readonly DependencyProperty NoteNumberProperty;

        private RepeatButton _upButton;

        private RepeatButton _downButton;

        static MusicalUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MusicalUpDown),
                new FrameworkPropertyMetadata(typeof(MusicalUpDown)));

            NoteNumberProperty = DependencyProperty.Register("NoteNumber", typeof(int), typeof(MusicalUpDown),
                new FrameworkPropertyMetadata(60, OnNoteNumberChanged, CoerceNoteNumber));
        }

        public int NoteNumber
        {
            get { return (int)GetValue(NoteNumberProperty); }
            set { SetValue(NoteNumberProperty, value); }
        }

        /// <summary>
        /// Raised from the property callback, which fires only when the effective value changes;
        /// setting 200 while at 127 coerces to 127 and raises nothing.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<int> NoteNumberChanged;

        public void IncreaseNoteNumber()
        {
            // Stops at the top of the range so a held RepeatButton does not keep issuing writes
            // that coercion would cancel.
            if (NoteNumber < 127)
            {
                NoteNumber++;
            }
        }

        public void DecreaseNoteNumber()
        {
            if (0 < NoteNumber)
            {
                NoteNumber--;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhooks the buttons of a previous template so a re-templated control does not step
            // twice per click.
            if (_upButton != null)
            {
                _upButton.Click -= UpButton_Click;
            }

            if (_downButton != null)
            {
                _downButton.Click -= DownButton_Click;
            }

            _upButton = GetTemplateChild("UpButton") as RepeatButton;
            _downButton = GetTemplateChild("DownButton") as RepeatButton;

            if (_upButton != null)
            {
                _upButton.Click += UpButton_Click;
            }

            if (_downButton != null)
            {
                _downButton.Click += DownButton_Click;
            }
        }

        protected void OnNoteNumberChanged(int oldValue, int newValue)
        {
            if (NoteNumberChanged != null)
            {
                NoteNumberChanged(this, new RoutedPropertyChangedEventArgs<int>(oldValue, newValue));
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // Moves one note per wheel notch regardless of how large the delta is; a zero or
            // negative delta steps down.
            if (0 < e.Delta)
            {
                IncreaseNoteNumber();
            }
            else
            {
                DecreaseNoteNumber();
            }
        }

        private static void OnNoteNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MusicalUpDown musicalUpDown = d as MusicalUpDown;

            if (musicalUpDown != null)
            {
                musicalUpDown.OnNoteNumberChanged((int)e.OldValue, (int)e.NewValue);
            }
        }

        private static object CoerceNoteNumber(DependencyObject d, object baseValue)
        {
            if (d is MusicalUpDown)
            {
                // Clamps out-of-range input rather than rejecting it: 130 becomes 127 and -5
                // becomes 0.
                baseValue = Math.Max(0, Math.Min(127, (int)baseValue));
            }

            return baseValue;
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            IncreaseNoteNumber();
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            DecreaseNoteNumber();
        }
    }
}
