/*
 * Draws a stretch of the selected sample's waveform as a polyline, with vertical marker lines for
 * its start, end, loop and eight offset addresses. A click sets whichever of those addresses the
 * main view model has tapping enabled for. ViewRatio is pixels per address, and the scroll bar
 * value is an offset from the sample's StartAddress. Changes on the main view model, the selected
 * sample, the size or ViewRatio rerun AdjustScrollBar, then Redraw, then AdjustLines.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Brilelix.Core.ViewModels;

namespace Brilelix
{
   [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
   public partial class WaveViewer
   {
      public static readonly double CenterLineScalingFactor = 0.5;
      /// <summary>
      /// Pixels per sample address, default 1; every change reruns the full refresh.
      /// </summary>
      public static readonly DependencyProperty ViewRatioProperty = DependencyProperty.Register("ViewRatio", typeof (double), typeof (WaveViewer), new FrameworkPropertyMetadata(1d, OnViewRatioChanged));

      private MainWindowViewModel _mainWindowViewModel;
      private SampleViewModel _selectedSample;

      public WaveViewer()
      {
         DataContextChanged += OnDataContextChanged;
         InitializeComponent();
      }

      public double ViewRatio
      {
         get { return (double) GetValue(ViewRatioProperty); }
         set { SetValue(ViewRatioProperty, value); }
      }

      /// <summary>
      /// Static callback from the property metadata; it forwards to the instance method only when
      /// the owner is a WaveViewer.
      /// </summary>
      private static void OnViewRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var waveViewer = d as WaveViewer;

         if (waveViewer != null)
            waveViewer.OnViewRatioChanged(waveViewer, (double) e.OldValue, (double) e.NewValue);
      }

      private void OnViewRatioChanged(object sender, double oldValue, double newValue)
      {
         AdjustScrollBar();
         Redraw();
         AdjustLines();
      }

      /// <summary>
      /// Moves the subscription to the new main view model and picks up its current selected
      /// sample, so a new data context is drawn at once instead of waiting for a SelectedSample
      /// change.
      /// </summary>
      private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if (_mainWindowViewModel != null)
            _mainWindowViewModel.PropertyChanged -= MainWindowViewModelOnPropertyChanged;

         _mainWindowViewModel = e.NewValue as MainWindowViewModel;

         if (_mainWindowViewModel != null)
            _mainWindowViewModel.PropertyChanged += MainWindowViewModelOnPropertyChanged;

         // The new view model's selection, or none, replaces the old one's.
         if (_selectedSample != null)
            _selectedSample.PropertyChanged -= SelectedSampleOnPropertyChanged;

         _selectedSample = _mainWindowViewModel?.SelectedSample;

         if (_selectedSample != null)
            _selectedSample.PropertyChanged += SelectedSampleOnPropertyChanged;

         AdjustScrollBar();
         Redraw();
         AdjustLines();
      }

      private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         if (_selectedSample != null)
         {
            var position = e.GetPosition(BackgroundRectangle);
            // One click writes the same address to every field whose tapping flag is on.
            var address = (uint) GetAddress(position);

            if (_mainWindowViewModel.IsStartAddressTappingEnabled)
               _selectedSample.StartAddress = address;

            if (_mainWindowViewModel.IsEndAddressTappingEnabled)
               _selectedSample.EndAddress = address;

            if (_mainWindowViewModel.IsLoopAddressTappingEnabled)
               _selectedSample.LoopAddress = address;

            if (_mainWindowViewModel.IsOffset1AddressTappingEnabled)
               _selectedSample.Offset1Address = address;

            if (_mainWindowViewModel.IsOffset2AddressTappingEnabled)
               _selectedSample.Offset2Address = address;

            if (_mainWindowViewModel.IsOffset3AddressTappingEnabled)
               _selectedSample.Offset3Address = address;

            if (_mainWindowViewModel.IsOffset4AddressTappingEnabled)
               _selectedSample.Offset4Address = address;

            if (_mainWindowViewModel.IsOffset5AddressTappingEnabled)
               _selectedSample.Offset5Address = address;

            if (_mainWindowViewModel.IsOffset6AddressTappingEnabled)
               _selectedSample.Offset6Address = address;

            if (_mainWindowViewModel.IsOffset7AddressTappingEnabled)
               _selectedSample.Offset7Address = address;

            if (_mainWindowViewModel.IsOffset8AddressTappingEnabled)
               _selectedSample.Offset8Address = address;
         }
      }

      /// <summary>
      /// The address under a point of BackgroundRectangle: scroll offset plus x divided by pixels
      /// per address, plus the sample start.
      /// </summary>
      internal int GetAddress(Point position)
      {
         // Example: start 1000, scroll value 100, x 51, ViewRatio 2 gives 1000 + 100 + 25.5,
         // rounded to 1126.
         return (int) Math.Round(PositionScrollBar.Value + (position.X / ViewRatio) + (_selectedSample?.StartAddress ?? 0));
      }

      private void MainWindowViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         var mainWindowViewModel = sender as MainWindowViewModel;
         if (mainWindowViewModel == null)
            return;

         switch (e.PropertyName)
         {
            case "SelectedSample":
               if (_selectedSample != null)
                  _selectedSample.PropertyChanged -= SelectedSampleOnPropertyChanged;

               _selectedSample = mainWindowViewModel.SelectedSample;

               if (_selectedSample != null)
                  _selectedSample.PropertyChanged += SelectedSampleOnPropertyChanged;

               AdjustScrollBar();
               Redraw();
               AdjustLines();
               break;

            // The scroll range and marker lines do not read sample data, so only the points are
            // redrawn.
            case "SampleDataMode":
               Redraw();
               break;
         }
      }

      private void SelectedSampleOnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (sender is SampleViewModel)
         {
            // Start and end set the scroll range and what Redraw shows; loop and offset addresses
            // only move their lines.
            switch (e.PropertyName)
            {
               case "StartAddress":
                  AdjustScrollBar();
                  Redraw();
                  AdjustLines();
                  break;

               case "EndAddress":
                  AdjustScrollBar();
                  Redraw();
                  AdjustLines();
                  break;

               case "LoopAddress":
                  AdjustLines();
                  break;

               case "Offset1Address":
                  AdjustLines();
                  break;

               case "Offset2Address":
                  AdjustLines();
                  break;

               case "Offset3Address":
                  AdjustLines();
                  break;

               case "Offset4Address":
                  AdjustLines();
                  break;

               case "Offset5Address":
                  AdjustLines();
                  break;

               case "Offset6Address":
                  AdjustLines();
                  break;

               case "Offset7Address":
                  AdjustLines();
                  break;

               case "Offset8Address":
                  AdjustLines();
                  break;
            }
         }
      }

      /// <summary>
      /// A resize changes how many addresses fit, so the full refresh runs.
      /// </summary>
      private void BackgroundRectangleOnSizeChanged(object sender, SizeChangedEventArgs e)
      {
         AdjustScrollBar();
         Redraw();
         AdjustLines();
      }

      private void PositionScrollBarOnScroll(object sender, ScrollEventArgs e)
      {
         // The text shows the absolute address at the left edge: StartAddress plus the scroll
         // offset.
         if (_selectedSample != null)
            PositionTextBlock.Text = Math.Round(_selectedSample.StartAddress + PositionScrollBar.Value).ToString();
         else
            PositionTextBlock.Text = "0";
         // Scrolling does not change the range, so AdjustScrollBar is skipped.
         Redraw();
         AdjustLines();
      }

      /// <summary>
      /// The visible length is the point count left by the last Redraw. Example: start 1000, end
      /// 5000 and 800 points give Maximum 3200, ViewportSize 800 and LargeChange 533 after integer
      /// division; a sample shorter than the view clamps Maximum to 0.
      /// </summary>
      internal void AdjustScrollBar()
      {
         if (_selectedSample != null)
         {
            PositionTextBlock.Text = Math.Round(_selectedSample.StartAddress + PositionScrollBar.Value).ToString();

            var dataLength = DataLine.Points.Count;

            PositionScrollBar.Maximum = Math.Max(0, _selectedSample.EndAddress - _selectedSample.StartAddress - dataLength);
            PositionScrollBar.ViewportSize = dataLength;
            PositionScrollBar.LargeChange = 2*dataLength/3;
            PositionScrollBar.SmallChange = 1.0;
         }
         else
         {
            // Without a sample the scroll bar is pinned at 0 with a minimal viewport.
            PositionTextBlock.Text = "0";
            PositionScrollBar.Maximum = 0;
            PositionScrollBar.Value = 0;
            PositionScrollBar.ViewportSize = 1;
            PositionScrollBar.LargeChange = 1;
            PositionScrollBar.SmallChange = 0.1;
         }
      }

      /// <summary>
      /// Builds one point per visible address, the width divided by ViewRatio and truncated.
      /// Example: width 800 and ViewRatio 2 give 400 points at x 0, 2, ..., 798. Existing points
      /// are overwritten in place, new ones appended and extras removed at the end, so the
      /// collection is reused rather than rebuilt.
      /// </summary>
      internal void Redraw()
      {
         var dataLength = (int) (BackgroundRectangle.ActualWidth/ViewRatio);
         var dataPoints = DataLine.Points;
         var center = BackgroundRectangle.ActualHeight/2.0;

         if (_mainWindowViewModel != null && _selectedSample != null)
         {
            // Absolute address of the first point; a fractional scroll value is rounded here.
            var scrollPosition = (int) Math.Round(_selectedSample.StartAddress + PositionScrollBar.Value);

            for (var i = 0; i < dataLength; ++i)
            {
               var address = i + scrollPosition;
               // y is center times (1 - value): 1 maps to the top edge, 0 to the middle and -1 to
               // the bottom; addresses at or past EndAddress lie on the center line.
               var dataPoint = address < _selectedSample.EndAddress
                                  ? new Point(ViewRatio*i, center*(1.0 - _mainWindowViewModel.GetSampleData(address)))
                                  : new Point(ViewRatio*i, center);

               if (i < dataPoints.Count)
                  dataPoints[i] = dataPoint;
               else
                  dataPoints.Add(dataPoint);
            }
         }
         else
         {
            for (var i = 0; i < dataLength; ++i)
            {
               var dataPoint = new Point(ViewRatio*i, center);

               if (i < dataPoints.Count)
                  dataPoints[i] = dataPoint;
               else
                  dataPoints.Add(dataPoint);
            }
         }

         // Drop points beyond the new length, for instance after the view narrowed.
         while (dataLength < dataPoints.Count)
            dataPoints.RemoveAt(dataPoints.Count - 1);
      }

      /// <summary>
      /// Places each marker at ViewRatio times its distance from the address at the left edge.
      /// Example: start 1000, loop 1300, scroll 200 and ViewRatio 2 put the loop line at x 200. The
      /// start line sits at minus ViewRatio times the scroll value, left of view once scrolled.
      /// With no sample all lines sit at x 0.
      /// </summary>
      internal void AdjustLines()
      {
         if (_selectedSample != null)
         {
            SetLinePosition(StartLine, ViewRatio*(0.0 - PositionScrollBar.Value));

            SetLinePosition(EndLine, ViewRatio*(_selectedSample.EndAddress - _selectedSample.StartAddress - PositionScrollBar.Value));
            SetLinePosition(LoopLine, ViewRatio*(_selectedSample.LoopAddress - _selectedSample.StartAddress - PositionScrollBar.Value));
            SetLinePosition(Offset1Line, ViewRatio*(_selectedSample.Offset1Address - _selectedSample.StartAddress - PositionScrollBar.Value));
            SetLinePosition(Offset2Line, ViewRatio*(_selectedSample.Offset2Address - _selectedSample.StartAddress - PositionScrollBar.Value));
            SetLinePosition(Offset3Line, ViewRatio*(_selectedSample.Offset3Address - _selectedSample.StartAddress - PositionScrollBar.Value));
            SetLinePosition(Offset4Line, ViewRatio*(_selectedSample.Offset4Address - _selectedSample.StartAddress - PositionScrollBar.Value));
            SetLinePosition(Offset5Line, ViewRatio*(_selectedSample.Offset5Address - _selectedSample.StartAddress - PositionScrollBar.Value));
            SetLinePosition(Offset6Line, ViewRatio*(_selectedSample.Offset6Address - _selectedSample.StartAddress - PositionScrollBar.Value));
            SetLinePosition(Offset7Line, ViewRatio*(_selectedSample.Offset7Address - _selectedSample.StartAddress - PositionScrollBar.Value));
            SetLinePosition(Offset8Line, ViewRatio*(_selectedSample.Offset8Address - _selectedSample.StartAddress - PositionScrollBar.Value));
         }
         else
         {
            SetLinePosition(StartLine, 0);
            SetLinePosition(EndLine, 0);
            SetLinePosition(LoopLine, 0);
            SetLinePosition(Offset1Line, 0);
            SetLinePosition(Offset2Line, 0);
            SetLinePosition(Offset3Line, 0);
            SetLinePosition(Offset4Line, 0);
            SetLinePosition(Offset5Line, 0);
            SetLinePosition(Offset6Line, 0);
            SetLinePosition(Offset7Line, 0);
            SetLinePosition(Offset8Line, 0);
         }
      }

      /// <summary>
      /// Both ends get the same x, so the line moves sideways without tilting.
      /// </summary>
      private void SetLinePosition(Line line, double position)
      {
         line.X1 = position;
         line.X2 = position;
      }
   }
}
