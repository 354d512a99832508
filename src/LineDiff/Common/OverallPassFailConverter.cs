/*
 * Defines four pass/fail states and a multi-binding converter that folds several states into one
 * overall result. Fail outranks Incomplete, which outranks Pass, which outranks Empty.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace RtmsApp.LineDiff.Common
{
	public enum PassFailTypes
	{
		Fail	= 0,
		Pass	= 1,
		Empty	= 2,
		Incomplete = 3
	}
	[ValueConversion(typeof(PassFailTypes), typeof(PassFailTypes))]
	public class OverallPassFailConverter : System.Windows.Data.IMultiValueConverter
	{

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			PassFailTypes new_value = PassFailTypes.Empty;
			bool failOccured = false;
			bool passOccured = false;
			bool emptyOccured = false;
			bool incompleteOccured = false;
			// The foreach casts every element to PassFailTypes, so each bound value must be a
			// boxed PassFailTypes or its underlying int.
			foreach(PassFailTypes value in values)
			{
				switch (value)
				{
					case PassFailTypes.Fail:
						failOccured = true;
						break;
					case PassFailTypes.Pass:
						passOccured = true;
						break;
					case PassFailTypes.Empty:
						emptyOccured = true;
						break;
					case PassFailTypes.Incomplete:
						incompleteOccured = true;
						break;
				}

			}

			// An empty values array sets no flag and ends as Empty.
			if(failOccured)
			{
				new_value = PassFailTypes.Fail;
			}
			
			else if (incompleteOccured || (passOccured && emptyOccured))
			{
				// Pass mixed with Empty counts as partly done: {Pass, Empty} gives Incomplete,
				// while {Pass, Pass} gives Pass.
				new_value = PassFailTypes.Incomplete;
			}
			else if (passOccured)
			{
				new_value = PassFailTypes.Pass;
			}
			else
				new_value = PassFailTypes.Empty;
			return new_value;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
