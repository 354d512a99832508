using System.Collections.ObjectModel;
using RtmsApp.Tools;

namespace RtmsApp.LineDiff.Settings
{
	public static class SlopeTypesHelpers
	{
		/// <summary>
		/// Rows offered for a line-segment characteristic. DiffMath.CalcSlope ends the segments at
		/// the first row whose bias is not above zero, so unused rows keep the -1 of a new row.
		/// </summary>
		private const int LineSegmentsRowCount = 5;

		/// <summary>
		/// Sizes and labels the slope table for the slope type, as DiffMath.CalcSlope reads it:
		/// line segments use every row, alpha plane none, the other types rows 1 and 2. Rows that
		/// stay keep their values; new rows start at -1. A slope through the origin has no bias for
		/// its first row, so that bias is disabled and read-only.
		/// </summary>
		public static void UpdateSlopeTableItems(SlopeTypes SlopeType, ObservableCollection<SlopeTableItem> Items)
		{
			int count;
			switch (SlopeType)
			{
				case SlopeTypes.LineSegments: count = LineSegmentsRowCount; break;
				case SlopeTypes.AlphaPlane: count = 0; break;
				default: count = 2; break;
			}
			Items.ResizeList(count, () => new SlopeTableItem());

			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].RowName = (i + 1).ToString();
				Items[i].DisableBias = SlopeType == SlopeTypes.ThroughOrigin && i == 0;
				Items[i].ReadOnlyBias = Items[i].DisableBias;
				Items[i].ReadOnlyGradient = false;
			}
		}
	}
}
