/*
 * Defines plain data holders for chart lines and symbols, and a Canvas that rebuilds its chart
 * whenever its chart data, axis labels or polar flag change, when a binding transfer targets
 * ChartData, or when it becomes visible. Each rebuild replaces the stored ChartController with a
 * new one built from the canvas itself, the data, the polar flag, the canvas Width and Height
 * truncated to int, fixed drawing settings and both labels. The conversion methods forward screen
 * coordinates to the current controller and return zero values until one exists.
 */
using RtmsApp.Driver;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace RtmsApp.Controls
{
    // Represents a single line to be drawn on the chart
    public class ChartDataItem
    {
        public Geometry Geometry;
        public double StrokeThickness;
        /// <summary>
        /// Stroke defaults to black and fill to transparent, so an item that sets only Geometry and
        /// StrokeThickness is an unfilled black outline.
        /// </summary>
        public Brush StrokeColor = Brushes.Black;
        public Brush FillColor = Brushes.Transparent;
    }

    /// <summary>
    /// Describes one marker with its position, rotation, visibility, look and whether it repeats at
    /// both ends; unless overridden it is a black-outlined circle of size 4 with 0.5 strokes.
    /// </summary>
    public class ChartDataSymbol
    {
        public Point StartPoint;
        public Point SymbolLocationPoint;
        public double RotationDeg;
        public Visibility Visibility;
        public bool IsSymbolOnBothEnds;
        public Brush StrokeColor = Brushes.Black;
        public Brush FillColor = Brushes.Transparent;
        public double SymbolStrokeThickness = 0.5;
        public double LineStrokeThickness = 0.5;
        public double Size = 4;
        public ChartDataSymbolTypes SymbolType = ChartDataSymbolTypes.Circle;
    }
    // The collection of data to draw
    public class ChartData
    {
        /// <summary>
        /// Both lists start empty rather than null, so a new ChartData can be filled by adding to
        /// them directly.
        /// </summary>
        public List<ChartDataItem> Items = new List<ChartDataItem>();
        public List<ChartDataSymbol> Symbols = new List<ChartDataSymbol>();
    }

    // The actual canvas that will host the chart visual
    public class ChartCanvas : Canvas
    {
        /// <summary>
        /// Set by the latest UpdateChart and null until the canvas has updated while visible, which
        /// is why each conversion method checks it.
        /// </summary>
        private ChartController _chart;

        /// <summary>
        /// The change callback runs only when a different ChartData is assigned; adding to its
        /// lists does not trigger a rebuild.
        /// </summary>
        public static readonly DependencyProperty ChartDataProperty =
            DependencyProperty.Register("ChartData", typeof(ChartData), typeof(ChartCanvas),
            new PropertyMetadata(OnChartDataChanged));

        public ChartData ChartData
        {
            get => (ChartData)GetValue(ChartDataProperty);
            set => SetValue(ChartDataProperty, value);
        }

        private static void OnChartDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ChartCanvas canvas)
                canvas.UpdateChart();
        }

        /// <summary>
        /// The labels share the data callback, so changing either label rebuilds the whole chart.
        /// </summary>
        public static readonly DependencyProperty YAxisLabelProperty =
            DependencyProperty.Register("YAxisLabel", typeof(string), typeof(ChartCanvas),
            new PropertyMetadata(OnChartDataChanged));

        public string YAxisLabel
        {
            get => (string)GetValue(YAxisLabelProperty);
            set => SetValue(YAxisLabelProperty, value);
        }

        public static readonly DependencyProperty XAxisLabelProperty =
            DependencyProperty.Register("XAxisLabel", typeof(string), typeof(ChartCanvas),
            new PropertyMetadata(OnChartDataChanged));

        public string XAxisLabel
        {
            get => (string)GetValue(XAxisLabelProperty);
            set => SetValue(XAxisLabelProperty, value);
        }

        public static readonly DependencyProperty IsPolarProperty =
            DependencyProperty.Register("IsPolar", typeof(bool), typeof(ChartCanvas),
                new PropertyMetadata(false, OnChartDataChanged));

        public bool IsPolar
        {
            get => (bool)GetValue(IsPolarProperty);
            set => SetValue(IsPolarProperty, value);
        }

        //--------------------------------------------------------------
        public ChartCanvas()
        {
            // TargetUpdated gives a second route to a rebuild, for bindings that raise target
            // updates.
            TargetUpdated += ChartCanvas_TargetUpdated;
            IsVisibleChanged += ChartCanvas_IsVisibleChanged;
        }

        //------------------------------------------------
        private void ChartCanvas_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This reads the control's own Visibility; rebuilding on becoming visible picks up
            // changes that UpdateChart skipped while hidden.
            if (Visibility == Visibility.Visible)
                UpdateChart();
        }

        //------------------------------------------------
        private void ChartCanvas_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Only updates to the ChartData target rebuild; other bound properties rely on their
            // own callbacks.
            if (e.Property.Name == "ChartData")
                UpdateChart();
        }

        //------------------------------------------------
        private void UpdateChart()
        {
            // Work is skipped while not visible to the user; the visibility handler catches up
            // later.
            if (!this.IsUserVisible())
                return;

            // A fresh controller replaces the old one on every call; Width and Height are
            // truncated, so 300.7 becomes 300.
            _chart = new ChartController(this, ChartData, IsPolar, (int)Width, (int)Height,
                0, -1, 1, 0, 0.01, Brushes.Black, Brushes.CornflowerBlue, 1, Brushes.White, 1, 2, YAxisLabel, XAxisLabel);
        }

        public double ConvertActualToX(double x)
        {
            // Returns 0 before any controller has been built.
            if (_chart != null)
                return _chart.ConvertActualToX(x);
            return 0;
        }

        public double ConvertActualToY(double y)
        {
            if (_chart != null)
                return _chart.ConvertActualToY(y);
            return 0;
        }

        public Point ConvertActualToData(Point ScreenPoint)
        {
            if (_chart != null)
                return _chart.ConvertActualToData(ScreenPoint);
            // Gives (0,0) before any controller has been built.
            return new Point();
        }
    }
}
