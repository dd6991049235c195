/*
 * A RangeBase that adds clamped step methods and mouse wheel stepping; Step picks the small or
 * large change from the keyboard state at each call.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Dorvonia.Windows.Controls
{
    public class RangeControl : RangeBase
    {
        public double Step
        {
            get
            {
                // Only Shift alone selects SmallChange; Shift with another modifier, or none,
                // gives LargeChange.
                return (Keyboard.Modifiers == ModifierKeys.Shift) ? SmallChange : LargeChange;
            }
        }

        public void IncreaseStep()
        {
            // Clamps to Maximum: at Value 95 with Maximum 100 and Step 10 the result is 100.
            Value = Math.Min(Value + Step, Maximum);
        }

        public void IncreaseSmall()
        {
            Value = Math.Min(Value + SmallChange, Maximum);
        }

        public void IncreaseLarge()
        {
            Value = Math.Min(Value + LargeChange, Maximum);
        }

        public void DecreaseStep()
        {
            Value = Math.Max(Value - Step, Minimum);
        }

        public void DecreaseSmall()
        {
            Value = Math.Max(Value - SmallChange, Minimum);
        }

        public void DecreaseLarge()
        {
            Value = Math.Max(Value - LargeChange, Minimum);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // A zero or negative delta steps down; each notch moves one Step whatever its size.
            if (0 < e.Delta)
            {
                IncreaseStep();
            }
            else
            {
                DecreaseStep();
            }
        }
    }
}
