// Stands in for the WPF CartesianChart control of LiveChartsCore.SkiaSharpView.WPF, which is not
// served here. It holds what the program binds to it and draws nothing.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    /// <summary>
    /// Stand-in for the WPF cartesian chart: the series, axes, draw margin frame and pointer
    /// command are kept as dependency properties; nothing is drawn and the pointer command is not
    /// raised, because its arguments need a measured chart to scale pixels to data.
    /// </summary>
    public class CartesianChart : UserControl
    {
        public CartesianChart()
        {
            CoreChart = new StandInCoreChart(this);
        }

        /// <summary>
        /// The chart core the program asks to redraw after its data changed.
        /// </summary>
        public StandInCoreChart CoreChart { get; }

        public IEnumerable<ISeries> Series
        {
            get => (IEnumerable<ISeries>)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart), new PropertyMetadata(null));

        public IEnumerable<ICartesianAxis> XAxes
        {
            get => (IEnumerable<ICartesianAxis>)GetValue(XAxesProperty);
            set => SetValue(XAxesProperty, value);
        }
        public static readonly DependencyProperty XAxesProperty =
            DependencyProperty.Register(nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart), new PropertyMetadata(null));

        public IEnumerable<ICartesianAxis> YAxes
        {
            get => (IEnumerable<ICartesianAxis>)GetValue(YAxesProperty);
            set => SetValue(YAxesProperty, value);
        }
        public static readonly DependencyProperty YAxesProperty =
            DependencyProperty.Register(nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart), new PropertyMetadata(null));

        public CoreDrawMarginFrame DrawMarginFrame
        {
            get => (CoreDrawMarginFrame)GetValue(DrawMarginFrameProperty);
            set => SetValue(DrawMarginFrameProperty, value);
        }
        public static readonly DependencyProperty DrawMarginFrameProperty =
            DependencyProperty.Register(nameof(DrawMarginFrame), typeof(CoreDrawMarginFrame), typeof(CartesianChart), new PropertyMetadata(null));

        public ICommand PointerPressedCommand
        {
            get => (ICommand)GetValue(PointerPressedCommandProperty);
            set => SetValue(PointerPressedCommandProperty, value);
        }
        public static readonly DependencyProperty PointerPressedCommandProperty =
            DependencyProperty.Register(nameof(PointerPressedCommand), typeof(ICommand), typeof(CartesianChart), new PropertyMetadata(null));
    }
}
