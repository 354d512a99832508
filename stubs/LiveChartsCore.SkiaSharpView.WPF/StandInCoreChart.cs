// Stands in for the chart core (LiveChartsCore.Chart) behind the WPF CartesianChart control of
// LiveChartsCore.SkiaSharpView.WPF; the real core has no public constructor.
using System.Windows;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    /// <summary>
    /// Chart core of the stand-in control: an update asks the control to render again.
    /// </summary>
    public class StandInCoreChart
    {
        private readonly UIElement _view;

        public StandInCoreChart(UIElement view)
        {
            _view = view;
        }

        public void Update()
        {
            _view.InvalidateVisual();
        }
    }
}
