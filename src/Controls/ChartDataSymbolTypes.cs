namespace RtmsApp.Controls
{
    /// <summary>
    /// Enumerates marker shapes used for chart data points.
    /// </summary>
    public enum ChartDataSymbolTypes
    {
        None = 0,
        Circle,
        Square,
        Triangle,
        OffsetTriangle,
        Arrow,
        X,
        Bar,
        Star4
    }
}
