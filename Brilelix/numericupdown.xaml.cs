using System;
using System.Windows;
using System.Windows.Controls;

namespace Brilelix
{
    /// <summary>
    /// Note number changed event handler.
    /// </summary>
    public delegate void NoteNumberChangedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Value changed event handler.
    /// </summary>
    public delegate void ValueChangedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// NumericUpDown.xaml の相互作用ロジック
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        /// <summary>
        /// Value Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnValueChanged)));
        /// <summary>
        /// Minimum Dependency Property.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnMinimumChanged)));
        /// <summary>
        /// Maximum Dependency Property.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(100, new PropertyChangedCallback(OnMaximumChanged)));

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public NumericUpDown()
        {
            InitializeComponent();

            // The default Value of 0 raises no change callback, so the text box is filled here
            // once.
            this.ValueTextBox.Text = this.Value.ToString();
        }

        /// <summary>
        /// 現在値。
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            // Clamping happens only in this CLR setter. A binding or a direct SetValue on
            // ValueProperty is not clamped here.
            set { SetValue(ValueProperty, Math.Min(Math.Max(value, Minimum), Maximum)); }
        }

        /// <summary>
        /// 最小値。
        /// </summary>
        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            // Maximum is raised first so that it never falls below the new Minimum. For example,
            // with 0–100, setting Minimum to 150 makes Maximum 150, then Minimum 150, and
            // OnMinimumChanged pulls Value up to 150.
            set { SetValue(MaximumProperty, Math.Max(this.Maximum, value)); SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// 最大値。
        /// </summary>
        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            // Mirror of Minimum: Minimum is lowered first so that it never rises above the new
            // Maximum. For example, with 0–100, setting Maximum to -5 makes both limits -5.
            set { SetValue(MinimumProperty, Math.Min(this.Minimum, value)); SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// ValueChanged.
        /// </summary>
        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// [DependencyProperty:Value]
        /// 値変更に伴うイベント－値変更元。
        /// </summary>
        /// <param name="sender">変更された依存プロパティ値。</param>
        /// <param name="e">依存プロパティ値変更イベントデータ。</param>
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var v = sender as NumericUpDown;
            if (v != null)
            {
                // Writing the text raises TextChanged, which parses the same number back. Value is
                // then unchanged, so no further callback fires and the loop stops.
                v.ValueTextBox.Text = v.Value.ToString();
                if (v.ValueChanged != null)
                    v.ValueChanged(v, EventArgs.Empty);
            }
        }

        /// <summary>
        /// [DependencyProperty:Minimum]
        /// 最小値変更に伴うイベント－値変更元。
        /// </summary>
        /// <param name="sender">変更された依存プロパティ値。</param>
        /// <param name="e">依存プロパティ値変更イベントデータ。</param>
        private static void OnMinimumChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var v = sender as NumericUpDown;
            if (v != null)
            {
                // Goes through the clamping Value setter, so a raised Minimum pulls Value up and
                // fires ValueChanged if Value moves.
                v.Value = Math.Max(v.Value, v.Minimum);
            }
        }

        /// <summary>
        /// [DependencyProperty:Maximum]
        /// 最大値変更に伴うイベント－値変更元。
        /// </summary>
        /// <param name="sender">変更された依存プロパティ値。</param>
        /// <param name="e">依存プロパティ値変更イベントデータ。</param>
        private static void OnMaximumChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var v = sender as NumericUpDown;
            if (v != null)
            {
                // Goes through the clamping Value setter, so a lowered Maximum pulls Value down.
                v.Value = Math.Min(v.Value, v.Maximum);
            }
        }

        /// <summary>
        /// [TextBox.TextChanged]
        /// テキスト変更に伴うイベント－値変更元。
        /// </summary>
        /// <param name="sender">Eventを発行したオブジェクト。</param>
        /// <param name="e">Eventで使用するパラメータ。</param>
        private void ValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var val = 0;
            // The text is parsed in full on every keystroke. Empty or non-numeric text is replaced
            // by the current Value, so the box can never be left blank.
            if (int.TryParse(this.ValueTextBox.Text, out val))
            {
                // This assignment clamps the parsed number to the Minimum–Maximum range. A clamped
                // number that leaves Value as it was raises no callback, so the text is put back
                // here.
                this.Value = val;
                if (this.Value != val)
                    this.ValueTextBox.Text = this.Value.ToString();
            }
            else
                this.ValueTextBox.Text = this.Value.ToString();
        }

        /// <summary>
        /// [TextBox.MouseWheel]
        /// マウスホイールでの値変更イベント－値変更元。
        /// </summary>
        /// <param name="sender">Eventを発行したオブジェクト。</param>
        /// <param name="e">Eventで使用するパラメータ。</param>
        private void ValueTextBox_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Each wheel event moves Value by exactly one, whatever the size of Delta. A Delta of
            // 0 counts as a step down. At a limit, the clamp keeps Value where it is.
            this.Value += (0 < e.Delta) ? 1 : -1;
        }

        /// <summary>
        /// [UpButton.Click]
        /// </summary>
        /// <param name="sender">Eventを発行したオブジェクト。</param>
        /// <param name="e">Eventで使用するパラメータ。</param>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            this.Value += 1;
        }

        /// <summary>
        /// [UpButton.MouseWheel]
        /// </summary>
        /// <param name="sender">Eventを発行したオブジェクト。</param>
        /// <param name="e">Eventで使用するパラメータ。</param>
        private void UpButton_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // The wheel steps the same way over either button as over the text box, so a button's
            // direction does not affect the wheel.
            this.Value += (0 < e.Delta) ? 1 : -1;
        }

        /// <summary>
        /// [DownButton.Click]
        /// </summary>
        /// <param name="sender">Eventを発行したオブジェクト。</param>
        /// <param name="e">Eventで使用するパラメータ。</param>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            // At Minimum, the setter clamps the result back, so Value and the text stay unchanged.
            this.Value -= 1;
        }

        /// <summary>
        /// [DownButton.MouseWheel]
        /// </summary>
        /// <param name="sender">Eventを発行したオブジェクト。</param>
        /// <param name="e">Eventで使用するパラメータ。</param>
        private void DownButton_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            this.Value += (0 < e.Delta) ? 1 : -1;
        }
    }
}
