/*
 * Turns a SlopeTypes value into display text for one-way bindings only, because ConvertBack always
 * throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RtmsApp.LineDiff.Settings
{
	/// <summary>
	/// Label of a slope type, as the slope type picker lists it.
	/// </summary>
	public class SlopeTypesToLabelConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null value or one that is not a SlopeTypes returns Binding.DoNothing, which leaves
			// the target's current value in place.
			if (!(value is SlopeTypes slopeType))
				return Binding.DoNothing;
			switch (slopeType)
			{
				case SlopeTypes.LineSegments: return "Line segments";
				case SlopeTypes.ThroughOrigin: return "Through origin";
				case SlopeTypes.XAxis: return "From x-axis";
				case SlopeTypes.FromBasePoint: return "From base point";
				case SlopeTypes.CubicSpline: return "Cubic spline";
				case SlopeTypes.AlphaPlane: return "Alpha plane";
				// Any value not listed above falls back to ToString, which is the member name or,
				// for an undefined value, its number.
				default: return slopeType.ToString();
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
