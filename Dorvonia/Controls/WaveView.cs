/*
 * Draws a list of samples as a polyline stretched over a template grid, the first sample at the
 * left edge and the last at the right, with MaximumLevel at the top and MinimumLevel at the
 * bottom. The drawing is recomputed when the template is applied, the grid resizes, a level
 * changes, the Samples list is replaced, or an observable Samples list raises a change. Existing
 * points are rewritten in place, surplus ones trimmed, and missing ones appended rather than
 * rebuilding the collection each time. A replaced single item only rewrites its own point.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Dorvonia.Windows.Controls
{
    public class WaveView : Control
    {
        public static readonly DependencyProperty SamplesProperty;

        public static readonly DependencyProperty MinimumLevelProperty;

        public static readonly DependencyProperty MaximumLevelProperty;

        public static readonly DependencyProperty StrokeThicknessProperty;

        /// <summary>
        /// Its size sets the drawing area, and its SizeChanged event triggers a full redraw.
        /// </summary>
        private Grid _baseGrid;

        private Polyline _wavePolyline;

        static WaveView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WaveView),
                new FrameworkPropertyMetadata(typeof(WaveView)));

            // Any IList of doubles works; only lists that also raise collection changes redraw on
            // edits, others only when the property is set again.
            SamplesProperty = DependencyProperty.Register("Samples", typeof(IList<double>), typeof(WaveView),
                new FrameworkPropertyMetadata(null, OnSamplesChanged));

            MinimumLevelProperty = DependencyProperty.Register("MinimumLevel", typeof(double), typeof(WaveView),
                new FrameworkPropertyMetadata(0.0, OnMinimumLevelChanged));

            MaximumLevelProperty = DependencyProperty.Register("MaximumLevel", typeof(double), typeof(WaveView),
                new FrameworkPropertyMetadata(1.0, OnMaximumLevelChanged));

            // With no metadata the default is 0.0; changes trigger no redraw here.
            StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(WaveView));
        }

        public IList<double> Samples
        {
            get { return GetValue(SamplesProperty) as IList<double>; }
            set { SetValue(SamplesProperty, value); }
        }

        public double MinimumLevel
        {
            get { return (double)GetValue(MinimumLevelProperty); }
            set { SetValue(MinimumLevelProperty, value); }
        }

        public double MaximumLevel
        {
            get { return (double)GetValue(MaximumLevelProperty); }
            set { SetValue(MaximumLevelProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_baseGrid != null)
            {
                _baseGrid.SizeChanged -= BaseGridOnSizeChanged;
            }

            _baseGrid = GetTemplateChild("BaseGrid") as Grid;
            _wavePolyline = GetTemplateChild("WavePolyline") as Polyline;

            if (_baseGrid != null)
            {
                _baseGrid.SizeChanged += BaseGridOnSizeChanged;
            }

            // Samples or levels set before the template existed could not be drawn, so the first
            // drawing happens here.
            UpdateWavePolyline();
        }

        /// <summary>
        /// Moves the collection subscription from the old list to the new one, so edits to a list
        /// no longer assigned stop redrawing this view.
        /// </summary>
        protected void OnSamplesChanged(IList<double> oldValue, IList<double> newValue)
        {
            INotifyCollectionChanged oldCollection = oldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= SamplesOnCollectionChanged;
            }

            INotifyCollectionChanged newCollection = newValue as INotifyCollectionChanged;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += SamplesOnCollectionChanged;
            }

            UpdateWavePolyline();
        }

        protected void OnMinimumLevelChanged(double oldValue, double newValue)
        {
            UpdateWavePolyline();
        }

        protected void OnMaximumLevelChanged(double oldValue, double newValue)
        {
            UpdateWavePolyline();
        }

        private static void OnSamplesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WaveView waveView = d as WaveView;

            waveView?.OnSamplesChanged(e.OldValue as IList<double>, e.NewValue as IList<double>);
        }

        private static void OnMinimumLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WaveView waveView = d as WaveView;

            waveView?.OnMinimumLevelChanged((double)e.OldValue, (double)e.NewValue);
        }

        private static void OnMaximumLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WaveView waveView = d as WaveView;

            waveView?.OnMaximumLevelChanged((double)e.OldValue, (double)e.NewValue);
        }

        private void BaseGridOnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateWavePolyline();
        }

        /// <summary>
        /// Actions outside these cases cause no redraw.
        /// </summary>
        private void SamplesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:     
                // Moves shift items to new indices, so every point is recomputed.
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    UpdateWavePolyline();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // A replace keeps the count and so every x, which lets only the point at the
                    // replaced index be redrawn.
                    UpdateWavePolyline(e.NewStartingIndex, e.NewStartingIndex + 1);
                    break;
            }
        }

        /// <summary>
        /// An endIndex below zero means up to the last sample; the defaults redraw all points.
        /// </summary>
        private void UpdateWavePolyline(int startIndex = 0, int endIndex = -1)
        {
            if (_wavePolyline != null && _baseGrid != null)
            {
                if (Samples != null)
                {
                    int numberOfPoints = Samples.Count;
                    PointCollection points = _wavePolyline.Points;

                    if (points == null)
                    {
                        points = new PointCollection();
                        _wavePolyline.Points = points;
                    }
                    else
                    {
                        // Trims points beyond the sample count from the end, so a list that shrank
                        // from 10 to 6 items keeps points 0 to 5.
                        while (numberOfPoints < points.Count)
                        {
                            points.RemoveAt(points.Count - 1);
                        }
                    }

                    if (endIndex < 0)
                    {
                        endIndex = numberOfPoints;
                    }

                    double baseWidth = _baseGrid.ActualWidth;
                    double baseHeight = _baseGrid.ActualHeight;
                    // y example: with levels 0 to 1 on a 200 high grid, a sample of 0.25 gives 200
                    // * (1 - 0.25) = 150, three quarters of the way down.
                    for (int index = startIndex; index < endIndex; index++)
                    {
                        // x spreads samples evenly: with 5 samples on a 100 wide grid, index 2
                        // gets x 50. A single sample sits at x 0, and equal levels make y
                        // non-finite.
                        Point point = new Point
                        (
                            baseWidth * (index / (double)System.Math.Max(1, numberOfPoints - 1)),
                            baseHeight * (1.0 - (Samples[index] - MinimumLevel) / (MaximumLevel - MinimumLevel))
                        );

                        // Indices already present are overwritten; the rest are appended in order,
                        // which keeps indices aligned with samples.
                        if (index < points.Count)
                        {
                            points[index] = point;
                        }
                        else
                        {
                            points.Add(point);
                        }
                    }
                }
                else
                {
                    // With no samples the line is cleared rather than left showing the last list.
                    _wavePolyline.Points = null;
                }
            }
        }
    }
}
