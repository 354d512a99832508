/*
 * Maps one PassFailTypes value to a display brush: Red for Fail, Green for Pass, Blue for
 * Incomplete and Black for Empty.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace RtmsApp.LineDiff.Common
{
	[ValueConversion(typeof(PassFailTypes), typeof(System.Windows.Media.Brush))]
	public class PassFailColorConverter : IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter,CultureInfo culture)
		{

			// Black is also the result for any integer outside the four named states.
			Brush colors = Brushes.Black;
			// A null value throws on this unboxing cast.
			PassFailTypes passFailValue = (PassFailTypes)value;
			switch(passFailValue)
			{
				case PassFailTypes.Fail:
					colors = Brushes.Red;
					break;
				case PassFailTypes.Pass:
					colors  = Brushes.Green;
					break;
				case PassFailTypes.Empty:
					colors = Brushes.Black;
					break;
				case PassFailTypes.Incomplete:
					colors = Brushes.Blue;
					break;
			}
			return colors;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
