#nullable enable
using System;
using System.Linq;

using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using Dorvonia.Windows.Controls;
using System.ComponentModel;

namespace Dorvonia.Windows.Controls
{
    /// <summary>
    /// <para>Represents a typical ADSR envelope, with a Delay to beginning, a Start, an
    /// Attack (A), a Decay (D), a Break, a Slope (S), a Sustain, a Release (R) and a End.</para>
    /// </summary>
    /// <remarks>
    /// <para>The setter of <see cref="MinimumLevel"/> and <see cref="MaximumLevel"/> will modify
    /// other properties of this <see cref="Envelope"/> to remain between the new defined
    /// range.</para>
    /// </remarks>
    /// <example>
    /// <para>The XAML to use this <see cref="Envelope"/> would be something like:</para>
    /// <code>
    /// <![CDATA[<cpControls:Envelope AttackLevel="89" AttackTime="1000" BreakLevel="77" DecayTime="350" DelayTime="500" MaximumLevel="150" MinimumLevel="-25" ReleaseLevel="10" ReleaseTime="2500" StartLevel="20" SustainLevel="50" SlopeTime="850" />]]></code>
    /// </example>
    public class Envelope : Control
    {
        /// <summary>
        /// Identifies the <see cref="MinimumLevel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumLevelProperty =
            DependencyProperty.Register(
                nameof(MinimumLevel),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    -100d,
                    OnMinimumLevelChanged,
                    CoerceMinimumLevel));
        /// <summary>
        /// Identifies the <see cref="MaximumLevel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumLevelProperty =
            DependencyProperty.Register(
                nameof(MaximumLevel),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    100d,
                    OnMaximumLevelChanged,
                    CoerceMaximumLevel));
        /// <summary>
        /// Identifies the <see cref="DelayTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DelayTimeProperty =
            DependencyProperty.Register(
                nameof(DelayTime),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    0.0,
                    OnDelayTimeChanged,
                    CoerceTime));
        /// <summary>
        /// Identifies the <see cref="StartLevel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StartLevelProperty =
            DependencyProperty.Register(
                nameof(StartLevel),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    0.0,
                    OnStartLevelChanged,
                    CoerceLevel));
        /// <summary>
        /// Identifies the <see cref="AttackTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AttackTimeProperty =
            DependencyProperty.Register(
                nameof(AttackTime),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    0.0,
                    OnAttackTimeChanged,
                    CoerceTime));
        /// <summary>
        /// Identifies the <see cref="AttackLevel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AttackLevelProperty =
            DependencyProperty.Register(
                nameof(AttackLevel),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    100d,
                    OnAttackLevelChanged,
                    CoerceLevel));
        /// <summary>
        /// Identifies the <see cref="DecayTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DecayTimeProperty =
            DependencyProperty.Register(
                nameof(DecayTime),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    0.0,
                    OnDecayTimeChanged,
                    CoerceTime));
        /// <summary>
        /// Identifies the <see cref="BreakLevel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BreakLevelProperty =
            DependencyProperty.Register(
                nameof(BreakLevel),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    100d,
                    OnBreakLevelChanged,
                    CoerceLevel));
        /// <summary>
        /// Identifies the <see cref="SlopeTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SlopeTimeProperty =
            DependencyProperty.Register(
                nameof(SlopeTime),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    0.0,
                    OnSlopeTimeChanged,
                    CoerceTime));
        /// <summary>
        /// Identifies the <see cref="SustainLevel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SustainLevelProperty =
            DependencyProperty.Register(
                nameof(SustainLevel),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    100d,
                    OnSustainLevelChanged,
                    CoerceLevel));
        /// <summary>
        /// Identifies the <see cref="ReleaseTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ReleaseTimeProperty =
            DependencyProperty.Register(
                nameof(ReleaseTime),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    0.0,
                    OnReleaseTimeChanged,
                    CoerceTime));
        /// <summary>
        /// Identifies the <see cref="ReleaseLevel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ReleaseLevelProperty =
            DependencyProperty.Register(
                nameof(ReleaseLevel),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(
                    0.0,
                    OnReleaseLevelChanged,
                    CoerceLevel));
        /// <summary>
        /// These are private properties that cache the level-to-pixel mapping computed on resize
        /// and when a bound changes.
        /// They are presumably read by the control template through bindings.
        /// </summary>
        private static readonly DependencyProperty YOffsetProperty =
            DependencyProperty.Register(
                nameof(YOffset),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(0.0));
        /// <summary>
        /// The default of -1 gives a plain Y flip until the first resize replaces it.
        /// </summary>
        private static readonly DependencyProperty YRatioProperty =
            DependencyProperty.Register(
                nameof(YRatio),
                typeof(double),
                typeof(Envelope),
                new FrameworkPropertyMetadata(-1.0));

        private Polyline? _envelopeCurve;

        static Envelope()
        {
            // Makes the control look up its default style, and with it the template that provides
            // the "EnvelopeCurve" part, keyed on this type.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(Envelope), new FrameworkPropertyMetadata(typeof(Envelope)));
        }

        #region Dependency properties get and set

        /// <summary>
        /// Gets or sets the minimum a level of this <see cref="Envelope"/> can reach.
        /// It is a dependency property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the minimum a level
        /// of this <see cref="Envelope"/> can reach. The default value is -100.0.</value>
        [Bindable(true), Category("Control"), Description("The minimum a level of this Envelope can reach.")]
        public double MinimumLevel
        {
            get => (double)GetValue(MinimumLevelProperty);
            set => SetValue(MinimumLevelProperty, value);
        }
        /// <summary>
        /// Gets or sets the maximum a level of this <see cref="Envelope"/> can reach.
        /// It is a dependency property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the maximum a level
        /// of this <see cref="Envelope"/> can reach. The default value is 100.0.</value>
        [Bindable(true), Category("Control"), Description("The maximum a level of this Envelope can reach.")]
        public double MaximumLevel
        {
            get => (double)GetValue(MaximumLevelProperty);
            set => SetValue(MaximumLevelProperty, value);
        }
        /// <summary>
        /// Gets or sets the delay before the beginning. It is a dependency property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the time before
        /// the beginning. The default value is 0.0.</value>
        [Bindable(true), Category("Control"), Description("The delay before the beginning.")]
        public double DelayTime
        {
            get => (double)GetValue(DelayTimeProperty);
            set => SetValue(DelayTimeProperty, value);
        }
        /// <summary>
        /// Gets or sets the starting level of this <see cref="Envelope"/>.
        /// It is a dependency property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the starting level
        /// of this <see cref="Envelope"/>. The default value is 0.0.</value>
        [Bindable(true), Category("Control"), Description("The starting level of this Envelope's Point's Level (Y) property.")]
        public double StartLevel
        {
            get => (double)GetValue(StartLevelProperty);
            set => SetValue(StartLevelProperty, value);
        }
        /// <summary>
        /// Gets or sets the duration from <see cref="StartLevel"/> until <see cref="AttackLevel"/>.
        /// It is a dependency property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the duration from
        /// <see cref="StartLevel"/> until <see cref="AttackLevel"/>. The default value
        /// is 0.0.</value>
        [Bindable(true), Category("Control"), Description("The duration from StartLevel until AttackLevel.")]
        public double AttackTime
        {
            get => (double)GetValue(AttackTimeProperty);
            set => SetValue(AttackTimeProperty, value);
        }
        /// <summary>
        /// Gets or sets the attack level of this <see cref="Envelope"/>.  It is a dependency
        /// property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the attack level
        /// of this <see cref="Envelope"/>. The default value is 100.0.</value>
        [Bindable(true), Category("Control"), Description("The attack level of this Envelope's Point's Level (Y) property.")]
        public double AttackLevel
        {
            get => (double)GetValue(AttackLevelProperty);
            set => SetValue(AttackLevelProperty, value);
        }
        /// <summary>
        /// Gets or sets the duration from <see cref="AttackLevel"/> until
        /// <see cref="BreakLevel"/>. It is a dependency property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the duration from
        /// <see cref="AttackLevel"/> until <see cref="BreakLevel"/>. The default value
        /// is 0.0.</value>
        [Bindable(true), Category("Control"), Description("The duration from AttackLevel until BreakLevel.")]
        public double DecayTime
        {
            get => (double)GetValue(DecayTimeProperty);
            set => SetValue(DecayTimeProperty, value);
        }
        /// <summary>
        /// Gets or sets the break level of this <see cref="Envelope"/>. It is a dependency
        /// property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the break level of
        /// this <see cref="Envelope"/>. The default value is 100.0.</value>
        [Bindable(true), Category("Control"), Description("The break level of this Envelope's Point's Level (Y) property.")]
        public double BreakLevel
        {
            get => (double)GetValue(BreakLevelProperty);
            set => SetValue(BreakLevelProperty, value);
        }
        /// <summary>
        /// Gets or sets the duration from <see cref="BreakLevel"/> until
        /// <see cref="SustainLevel"/>. It is a dependency property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the duration from
        /// <see cref="BreakLevel"/> until <see cref="SustainLevel"/>. The default value
        /// is 0.0.</value>
        [Bindable(true), Category("Control"), Description("The duration from BreakLevel until SustainLevel.")]
        public double SlopeTime
        {
            get => (double)GetValue(SlopeTimeProperty);
            set => SetValue(SlopeTimeProperty, value);
        }
        /// <summary>
        /// Gets or sets the sustain level of this <see cref="Envelope"/>. It is a dependency
        /// property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the sustain level of
        /// this <see cref="Envelope"/>. The default value is 100.0.</value>
        [Bindable(true), Category("Control"), Description("The sustain level of this Envelope's Point's Level (Y) property.")]
        public double SustainLevel
        {
            get => (double)GetValue(SustainLevelProperty);
            set => SetValue(SustainLevelProperty, value);
        }
        /// <summary>
        /// Gets or sets the duration from the end of sustain until <see cref="ReleaseLevel"/>.
        /// It is a dependency property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the duration from
        /// the end of sustain until <see cref="ReleaseLevel"/>. The default value
        /// is 0.0.</value>
        [Bindable(true), Category("Control"), Description("The duration from the end of sustain until ReleaseLevel.")]
        public double ReleaseTime
        {
            get => (double)GetValue(ReleaseTimeProperty);
            set => SetValue(ReleaseTimeProperty, value);
        }
        /// <summary>
        /// Gets or sets the release level of this <see cref="Envelope"/>. It is a dependency
        /// property.
        /// </summary>
        /// <value>A value of type <strong>Double</strong> that represents the release level
        /// of this <see cref="Envelope"/>. The default value is 0.0.
        /// </value>
        [Bindable(true), Category("Control"), Description("The release level of this Envelope's Stop Point's Level (Y) property.")]
        public double ReleaseLevel
        {
            get => (double)GetValue(ReleaseLevelProperty);
            set => SetValue(ReleaseLevelProperty, value);
        }

        #endregion Dependency properties get and set

        #region Level changed events

        /// <summary>
        /// Occurs when a <see cref="MinimumLevel"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> MinimumLevelChanged;
        /// <summary>
        /// Occurs when a <see cref="MaximumLevel"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> MaximumLevelChanged;
        /// <summary>
        /// Occurs when a <see cref="DelayTime"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> DelayTimeChanged;
        /// <summary>
        /// Occurs when a <see cref="StartLevel"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> StartLevelChanged;
        /// <summary>
        /// Occurs when a <see cref="AttackTime"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> AttackTimeChanged;
        /// <summary>
        /// Occurs when a <see cref="AttackLevel"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> AttackLevelChanged;
        /// <summary>
        /// Occurs when a <see cref="DecayTime"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> DecayTimeChanged;
        /// <summary>
        /// Occurs when a <see cref="BreakLevel"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> BreakLevelChanged;
        /// <summary>
        /// Occurs when a <see cref="SlopeTime"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> SlopeTimeChanged;
        /// <summary>
        /// Occurs when a <see cref="SustainLevel"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> SustainLevelChanged;
        /// <summary>
        /// Occurs when a <see cref="ReleaseTime"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> ReleaseTimeChanged;
        /// <summary>
        /// Occurs when a <see cref="ReleaseLevel"/> value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> ReleaseLevelChanged;

        #endregion Level changed events

        #region OnApplyTemplate method

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or
        /// internal processes (such as a rebuilding layout pass) call
        /// <see cref="FrameworkElement.ApplyTemplate()"/> method.  In
        /// simplest terms, this means the method is called just before a UI element
        /// displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhooks the handler from the previous template part before a new template is
            // applied. Without this, a replaced polyline would still call back into this control.
            if (this._envelopeCurve != null)
            {
                this._envelopeCurve.SizeChanged -= new SizeChangedEventHandler(EnvelopeCurve_SizeChanged);
            }
            // The template part must be a Polyline named "EnvelopeCurve". If it is missing or of
            // another type, the field stays null, nothing is drawn, and the change handlers skip
            // their curve updates.
            this._envelopeCurve = this.GetTemplateChild("EnvelopeCurve")
                as Polyline;
            if (this._envelopeCurve != null)
            {
                this._envelopeCurve.SizeChanged += new SizeChangedEventHandler(EnvelopeCurve_SizeChanged);
                // The points are rebuilt from the current property values in a fixed order of six:
                // start, attack, break, sustain start, sustain end and release. All the change
                // handlers index Points[0] to Points[5] by position, so this count and this order
                // must stay the same.
                this._envelopeCurve.Points.Clear();
                this._envelopeCurve.Points.Add(new Point(this.DelayTime, this.StartLevel));
                // Each X is the previous point's X plus a duration, so the times are relative and
                // the curve is cumulative. For example, delay 500, attack 1000, decay 350, slope
                // 850 and release 2500 give X values of 500, 1500, 1850, 2700, 2750 and 5250.
                this._envelopeCurve.Points.Add(new Point(this._envelopeCurve.Points[0].X +
                    this.AttackTime, this.AttackLevel));
                this._envelopeCurve.Points.Add(new Point(this._envelopeCurve.Points[1].X +
                    this.DecayTime, this.BreakLevel));
                this._envelopeCurve.Points.Add(new Point(this._envelopeCurve.Points[2].X +
                    this.SlopeTime, this.SustainLevel));
                // The sustain plateau has no time property of its own. It is drawn a fixed 50
                // units wide, and every time handler repeats this same constant when it shifts
                // point 4, so the value must be changed in every place at once.
                this._envelopeCurve.Points.Add(new Point(this._envelopeCurve.Points[3].X + 50,
                    this.SustainLevel));
                this._envelopeCurve.Points.Add(new Point(this._envelopeCurve.Points[4].X +
                    this.ReleaseTime, this.ReleaseLevel));
            }
        }

        #endregion OnApplyTemplate method

        #region Protected virtual methods to raise the level changed events

        /// <summary>
        /// Raises the <see cref="MinimumLevelChanged"/> event.  This allows
        /// to provide a custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this minimum level</param>
        /// <param name="newValue">New value to set this minimum level</param>
        protected virtual void OnMinimumLevelChanged(double oldValue, double newValue)
        {
            // Raising the minimum pulls every level that falls below it up to the new floor. Each
            // assignment goes through CoerceLevel and raises its own change event before
            // MinimumLevelChanged is raised.
            this.StartLevel = Math.Max(newValue,
                this.StartLevel);
            this.AttackLevel = Math.Max(newValue,
                this.AttackLevel);
            this.BreakLevel = Math.Max(newValue,
                this.BreakLevel);
            this.SustainLevel = Math.Max(newValue,
                this.SustainLevel);
            this.ReleaseLevel = Math.Max(newValue,
                this.ReleaseLevel);
            // The level-to-pixel mapping spans the bounds, so it follows them without a resize.
            if (this._envelopeCurve != null)
            {
                this.EnvelopeCurve_SizeChanged(this._envelopeCurve, null!);
            }
            // Listeners receive the requested new value. The level adjustments above have already
            // run when the event is raised.
            if (this.MinimumLevelChanged != null)
            {
                this.MinimumLevelChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="MaximumLevelChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this maximum level</param>
        /// <param name="newValue">New value to set this maximum level</param>
        protected virtual void OnMaximumLevelChanged(double oldValue, double newValue)
        {
            // Lowering the maximum pulls every level that is above it down to the new ceiling, in
            // the same order as OnMinimumLevelChanged.
            this.StartLevel = Math.Min(newValue,
                this.StartLevel);
            this.AttackLevel = Math.Min(newValue,
                this.AttackLevel);
            this.BreakLevel = Math.Min(newValue,
                this.BreakLevel);
            this.SustainLevel = Math.Min(newValue,
                this.SustainLevel);
            this.ReleaseLevel = Math.Min(newValue,
                this.ReleaseLevel);
            if (this._envelopeCurve != null)
            {
                this.EnvelopeCurve_SizeChanged(this._envelopeCurve, null!);
            }
            if (this.MaximumLevelChanged != null)
            {
                this.MaximumLevelChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="DelayTimeChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this delay time</param>
        /// <param name="newValue">New value to set this delay time</param>
        protected virtual void OnDelayTimeChanged(double oldValue, double newValue)
        {
            if (this._envelopeCurve != null)
            {
                // A time change moves this point and every later point, because each X is derived
                // from the X before it. The points must be updated from first to last, since each
                // line reads the X that the previous line has just written.
                this._envelopeCurve.Points[0] = new Point(newValue, this._envelopeCurve.Points[0].Y);
                this._envelopeCurve.Points[1] = new Point(this._envelopeCurve.Points[0].X +
                    this.AttackTime, this._envelopeCurve.Points[1].Y);
                this._envelopeCurve.Points[2] = new Point(this._envelopeCurve.Points[1].X +
                    this.DecayTime, this._envelopeCurve.Points[2].Y);
                this._envelopeCurve.Points[3] = new Point(this._envelopeCurve.Points[2].X +
                    this.SlopeTime, this._envelopeCurve.Points[3].Y);
                this._envelopeCurve.Points[4] = new Point(this._envelopeCurve.Points[3].X + 50,
                    this._envelopeCurve.Points[4].Y);
                this._envelopeCurve.Points[5] = new Point(this._envelopeCurve.Points[4].X +
                    this.ReleaseTime, this._envelopeCurve.Points[5].Y);
            }
            if (this.DelayTimeChanged != null)
            {
                this.DelayTimeChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="StartLevelChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this start level</param>
        /// <param name="newValue">New value to set this start level</param>
        protected virtual void OnStartLevelChanged(double oldValue, double newValue)
        {
            if (this._envelopeCurve != null)
            {
                // Level changes touch only the Y of one point, because no X depends on a level.
                this._envelopeCurve.Points[0] = new Point(this._envelopeCurve.Points[0].X,
                    newValue);
            }
            if (this.StartLevelChanged != null)
            {
                this.StartLevelChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="AttackTimeChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this Attack time</param>
        /// <param name="newValue">New value to set this Attack time</param>
        protected virtual void OnAttackTimeChanged(double oldValue, double newValue)
        {
            if (this._envelopeCurve != null)
            {
                // Only points from index 1 onward move. Point 0 keeps its X because it depends
                // only on DelayTime.
                this._envelopeCurve.Points[1] = new Point(this._envelopeCurve.Points[0].X +
                    newValue, this._envelopeCurve.Points[1].Y);
                this._envelopeCurve.Points[2] = new Point(this._envelopeCurve.Points[1].X +
                    this.DecayTime, this._envelopeCurve.Points[2].Y);
                this._envelopeCurve.Points[3] = new Point(this._envelopeCurve.Points[2].X +
                    this.SlopeTime, this._envelopeCurve.Points[3].Y);
                this._envelopeCurve.Points[4] = new Point(this._envelopeCurve.Points[3].X + 50,
                    this._envelopeCurve.Points[4].Y);
                this._envelopeCurve.Points[5] = new Point(this._envelopeCurve.Points[4].X +
                    this.ReleaseTime, this._envelopeCurve.Points[5].Y);
            }
            if (this.AttackTimeChanged != null)
            {
                this.AttackTimeChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="AttackLevelChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this Attack level</param>
        /// <param name="newValue">New value to set this Attack level</param>
        protected virtual void OnAttackLevelChanged(double oldValue, double newValue)
        {
            if (this._envelopeCurve != null)
            {
                this._envelopeCurve.Points[1] = new Point(this._envelopeCurve.Points[1].X,
                    newValue);
            }
            if (this.AttackLevelChanged != null)
            {
                this.AttackLevelChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="DecayTimeChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this decay time</param>
        /// <param name="newValue">New value to set this decay time</param>
        protected virtual void OnDecayTimeChanged(double oldValue, double newValue)
        {
            if (this._envelopeCurve != null)
            {
                // Points 2 to 5 shift, and the earlier points do not depend on DecayTime.
                this._envelopeCurve.Points[2] = new Point(this._envelopeCurve.Points[1].X +
                    newValue, this._envelopeCurve.Points[2].Y);
                this._envelopeCurve.Points[3] = new Point(this._envelopeCurve.Points[2].X +
                    this.SlopeTime, this._envelopeCurve.Points[3].Y);
                this._envelopeCurve.Points[4] = new Point(this._envelopeCurve.Points[3].X + 50,
                    this._envelopeCurve.Points[4].Y);
                this._envelopeCurve.Points[5] = new Point(this._envelopeCurve.Points[4].X +
                    this.ReleaseTime, this._envelopeCurve.Points[5].Y);
            }
            if (this.DecayTimeChanged != null)
            {
                this.DecayTimeChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="BreakLevelChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this break level</param>
        /// <param name="newValue">New value to set this break level</param>
        protected virtual void OnBreakLevelChanged(double oldValue, double newValue)
        {
            if (this._envelopeCurve != null)
            {
                this._envelopeCurve.Points[2] = new Point(this._envelopeCurve.Points[2].X,
                    newValue);
            }
            if (this.BreakLevelChanged != null)
            {
                this.BreakLevelChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="SlopeTimeChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this slope time</param>
        /// <param name="newValue">New value to set this slope time</param>
        protected virtual void OnSlopeTimeChanged(double oldValue, double newValue)
        {
            if (this._envelopeCurve != null)
            {
                // Points 3 to 5 shift, and the earlier points do not depend on SlopeTime.
                this._envelopeCurve.Points[3] = new Point(this._envelopeCurve.Points[2].X +
                    newValue, this._envelopeCurve.Points[3].Y);
                this._envelopeCurve.Points[4] = new Point(this._envelopeCurve.Points[3].X + 50,
                    this._envelopeCurve.Points[4].Y);
                this._envelopeCurve.Points[5] = new Point(this._envelopeCurve.Points[4].X +
                    this.ReleaseTime, this._envelopeCurve.Points[5].Y);
            }
            if (this.SlopeTimeChanged != null)
            {
                this.SlopeTimeChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="SustainLevelChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this sustain level</param>
        /// <param name="newValue">New value to set this sustain level</param>
        protected virtual void OnSustainLevelChanged(double oldValue, double newValue)
        {
            if (this._envelopeCurve != null)
            {
                // The sustain level is shared by both ends of the plateau, so points 3 and 4 must
                // get the same Y.
                this._envelopeCurve.Points[3] = new Point(this._envelopeCurve.Points[3].X,
                    newValue);
                this._envelopeCurve.Points[4] = new Point(this._envelopeCurve.Points[4].X,
                    newValue);
            }
            if (this.SustainLevelChanged != null)
            {
                this.SustainLevelChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="ReleaseTimeChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this Release time</param>
        /// <param name="newValue">New value to set this Release time</param>
        protected virtual void OnReleaseTimeChanged(double oldValue, double newValue)
        {
            if (this._envelopeCurve != null)
            {
                // Release is the last segment, so only the final point moves.
                this._envelopeCurve.Points[5] = new Point(this._envelopeCurve.Points[4].X +
                    newValue, this._envelopeCurve.Points[5].Y);
            }
            if (this.ReleaseTimeChanged != null)
            {
                this.ReleaseTimeChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="ReleaseLevelChanged"/> event.  This allows to provide a
        /// custom handler for the event.
        /// </summary>
        /// <param name="oldValue">Old value to set this Release level</param>
        /// <param name="newValue">New value to set this Release level</param>
        protected virtual void OnReleaseLevelChanged(double oldValue, double newValue)
        {
            if (this._envelopeCurve != null)
            {
                this._envelopeCurve.Points[5] = new Point(this._envelopeCurve.Points[5].X,
                    newValue);
            }
            if (this.ReleaseLevelChanged != null)
            {
                this.ReleaseLevelChanged(this, new RoutedPropertyChangedEventArgs<double>(
                    oldValue, newValue));
            }
        }

        #endregion Protected virtual methods to raise the level changed events

        #region Inner dependency properties

        private double YOffset
        {
            get => (double)GetValue(YOffsetProperty);
            set => SetValue(YOffsetProperty, value);
        }
        private double YRatio
        {
            get => (double)GetValue(YRatioProperty);
            set => SetValue(YRatioProperty, value);
        }

        #endregion Inner dependency properties

        #region Changed static methods

        /// <summary>
        /// Each static callback forwards to the matching protected virtual method, so a derived
        /// class can override the instance method to react to the change.
        /// </summary>
        private static void OnMinimumLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnMinimumLevelChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnMaximumLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnMaximumLevelChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnDelayTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnDelayTimeChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnStartLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnStartLevelChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnAttackTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnAttackTimeChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnAttackLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnAttackLevelChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnDecayTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnDecayTimeChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnBreakLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnBreakLevelChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnSlopeTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnSlopeTimeChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnSustainLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnSustainLevelChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnReleaseTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnReleaseTimeChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnReleaseLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as Envelope;
            if (p != null)
            {
                p.OnReleaseLevelChanged((double)e.OldValue, (double)e.NewValue);
            }
        }

        #endregion Changed static methods

        #region Coerce static methods

        /// <summary>
        /// Keeps the minimum no higher than the current maximum. If a minimum above the maximum is
        /// requested, the stored value becomes the maximum, so both bounds are equal.
        /// </summary>
        private static object CoerceMinimumLevel(DependencyObject d, object baseValue)
        {
            var p = d as Envelope;
            if (p != null)
            {
                baseValue = Math.Min(p.MaximumLevel, (double)baseValue);
            }
            return baseValue;
        }
        /// <summary>
        /// This mirrors CoerceMinimumLevel and keeps the maximum no lower than the current minimum.
        /// Because the two coercions read each other, setting both bounds to a range that lies
        /// entirely beyond the current one depends on the order of the assignments. For example,
        /// going from -100..100 to 200..300 needs the maximum to be set first.
        /// </summary>
        private static object CoerceMaximumLevel(DependencyObject d, object baseValue)
        {
            var p = d as Envelope;
            if (p != null)
            {
                baseValue = Math.Max(p.MinimumLevel, (double)baseValue);
            }
            return baseValue;
        }
        /// <summary>
        /// Times are clamped to be at least zero, so the X values of the curve never decrease from
        /// one point to the next.
        /// </summary>
        private static object CoerceTime(DependencyObject d, object baseValue)
        {
            if (d is Envelope)
            {
                baseValue = Math.Max(0, (double)baseValue);
            }
            return baseValue;
        }
        /// <summary>
        /// Clamps a level into [MinimumLevel, MaximumLevel]. This runs only when the level is set,
        /// so the bound change handlers re-assign each level to keep this invariant after the range
        /// moves.
        /// </summary>
        private static object CoerceLevel(DependencyObject d, object baseValue)
        {
            var p = d as Envelope;
            if (p != null)
            {
                baseValue = Math.Max(p.MinimumLevel, Math.Min(p.MaximumLevel, (double)baseValue));
            }
            return baseValue;
        }

        #endregion Coerce static methods

        #region Private event handler

        private void EnvelopeCurve_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The sender is always the polyline the handler was attached to in OnApplyTemplate, or
            // that polyline passed by a bound change, so the null-forgiving dereference below
            // depends on it. The event arguments are not read.
            var envelopeCurve = sender as Polyline;
            double yMaximum = this.MaximumLevel;
            // The floor of the scale is never above zero, so level 0 stays inside the drawn area
            // even when MinimumLevel is positive. With a minimum of 20 and a maximum of 100, the
            // span used is 100, not 80.
            double yMinimum = Math.Min(0, this.MinimumLevel);

            // Maps a level to a pixel row inside the polyline: y = YOffset + level * YRatio. For
            // example, with a height of 200, a maximum of 100 and a minimum of -100, YOffset is
            // 200 * 100 / 200 = 100 and YRatio is -1, so level 100 lands on row 0, level 0 on row
            // 100 and level -100 on row 200.
            this.YOffset = envelopeCurve!.ActualHeight * yMaximum / (yMaximum - yMinimum);
            // The ratio is negative because screen Y grows downward while levels grow upward. If
            // the two bounds are equal and both zero, the divisor is zero and the result is
            // infinite or NaN.
            this.YRatio = -envelopeCurve.ActualHeight / (yMaximum - yMinimum);
        }

        #endregion Private event handler
    }
}
