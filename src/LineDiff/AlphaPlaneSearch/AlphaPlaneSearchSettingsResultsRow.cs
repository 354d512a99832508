/*
 * Presents one row of the alpha-plane search table by pairing a row's settings model with its
 * results model and exposing their values as its own properties, so a grid or chart can bind to a
 * single object. Change notices raised by either model are relayed under the matching row property
 * name, while AngleErrorPctStr, IsSelected and the two chart symbols live on the row itself.
 * Callers drive the computations: UpdateErrorPct fills the error fields and UpdatePassFail sets
 * PassFail from two boundary shapes. Nothing here reacts to those results automatically, so
 * UpdateResultSymbol and UpdateTestLineSymbol must be called afterwards to restyle and move the
 * plotted symbols.
 */
using RtmsApp.Controls;
using RtmsApp.LineDiff.Settings;
using RtmsApp.Settings;
using RtmsApp.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace RtmsApp.LineDiff.AlphaPlaneSearch
{
	public class AlphaPlaneSearchSettingsResultsRow : INotifyPropertyChanged
	{
		/// <summary>
		/// Used only by IsAngleTest, which asks the settings model whether this row is an angle
		/// test under the global settings.
		/// </summary>
		private readonly SettingsModel _globalSettings;
		private readonly AlphaPlaneSearchSettingsModel _testSettings;
		private readonly AlphaPlaneSearchRowSettingsModel _setting;
		private readonly AlphaPlaneSearchRowResultsModel _result;

		private string _angleErrorPctStr;
		private bool _isSelected;

		/// <summary>
		/// Starts without a marker; UpdateResultSymbol replaces its colours, marker type and
		/// position once a Pass or Fail result exists, and collapses it otherwise.
		/// </summary>
		private ChartDataSymbol _resultSymbol = new ChartDataSymbol() { FillColor = Brushes.Cyan, StrokeColor = Brushes.Cyan, SymbolType = ChartDataSymbolTypes.None, LineStrokeThickness = 1 };
		/// <summary>
		/// Drawn as a segment with a circle at each end; its two points are assigned only by
		/// UpdateTestLineSymbol.
		/// </summary>
		private ChartDataSymbol _testLineSymbol = new ChartDataSymbol() { FillColor = Brushes.Cyan, StrokeColor = Brushes.Cyan, SymbolType = ChartDataSymbolTypes.Circle, LineStrokeThickness = 1, IsSymbolOnBothEnds = true };

		public AlphaPlaneSearchSettingsResultsRow(SettingsModel GlobalSettings, AlphaPlaneSearchSettingsModel TestSettings, AlphaPlaneSearchRowSettingsModel Setting, AlphaPlaneSearchRowResultsModel Result)
		{
			_globalSettings = GlobalSettings;
			_testSettings = TestSettings;
			_setting = Setting;
			_result = Result;

			// The handlers below pass each model change on as a change of the same-named row
			// property, so bindings on the row refresh. The shared test settings hold the row
			// weakly, so a discarded row is not kept alive by them.
			PropertyChangedEventManager.AddHandler(_testSettings, _testSettings_PropertyChanged, string.Empty);
			_setting.PropertyChanged += _setting_PropertyChanged;
			_result.PropertyChanged += _result_PropertyChanged;

			// Gives the result symbol its look from any result already present when the row is
			// built; the test line symbol is not positioned here.
			UpdateResultSymbol();
		}

		public AlphaPlaneSearchRowSettingsModel Setting { get => _setting; }
		public AlphaPlaneSearchRowResultsModel Result { get => _result; }

		private void _testSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// These setters write straight into the settings model and raise nothing themselves;
		/// bindings hear of a change only if the model raises one, which _setting_PropertyChanged
		/// then relays.
		/// </summary>
		public Guid Guid { get => _setting.Guid; set => _setting.Guid = value; }

		public double ExpectedRatio { get => _setting.ExpectedRatio; set => _setting.ExpectedRatio = value; }
		public double ExpectedRatioAngle { get => _setting.ExpectedRatioAngle; set => _setting.ExpectedRatioAngle = value; }

		public double StartRatio { get => _setting.StartRatio; set => _setting.StartRatio = value; }
		public double EndRatio { get => _setting.EndRatio; set => _setting.EndRatio = value; }
		public double StartRatioAngle { get => _setting.StartRatioAngle; set => _setting.StartRatioAngle = value; }
		public double EndRatioAngle { get => _setting.EndRatioAngle; set => _setting.EndRatioAngle = value; }

		private void _setting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Unlisted property names are ignored, so the computed IsAngleTest and IsLineToOrigin
			// never receive a change notice from this row.
			switch(e.PropertyName)
			{
				case nameof(AlphaPlaneSearchRowSettingsModel.Guid):
					OnPropertyChanged(nameof(Guid));
					break;
				case nameof(AlphaPlaneSearchRowSettingsModel.ExpectedRatio):
					OnPropertyChanged(nameof(ExpectedRatio));
					break;
				case nameof(AlphaPlaneSearchRowSettingsModel.ExpectedRatioAngle):
					OnPropertyChanged(nameof(ExpectedRatioAngle));
					break;
				case nameof(AlphaPlaneSearchRowSettingsModel.StartRatio):
					OnPropertyChanged(nameof(StartRatio));
					break;
				case nameof(AlphaPlaneSearchRowSettingsModel.EndRatio):
					OnPropertyChanged(nameof(EndRatio));
					break;
				case nameof(AlphaPlaneSearchRowSettingsModel.StartRatioAngle):
					OnPropertyChanged(nameof(StartRatioAngle));
					break;
				case nameof(AlphaPlaneSearchRowSettingsModel.EndRatioAngle):
					OnPropertyChanged(nameof(EndRatioAngle));
					break;
			}
		}

		//--------------------

		public bool IsAngleTest { get => _setting.IsAngleTest(_globalSettings); }
		public bool IsLineToOrigin { get => _setting.IsLineToOrigin(); }

		//--------------------

		public FaultTypes FaultType { get => _result.FaultType; set => _result.FaultType = value; }

		public double ActualRatio { get => _result.ActualRatio; set => _result.ActualRatio = value; }
		public double ActualRatioAngle { get => _result.ActualRatioAngle; set => _result.ActualRatioAngle = value; }

		public double AngleError { get => _result.AngleError; set => _result.AngleError = value; }
		/// <summary>
		/// Unlike the other result values, this text is held only on the row, is not written by
		/// UpdateErrorPct, and must be set by the caller.
		/// </summary>
		public string AngleErrorPctStr { get => _angleErrorPctStr; set => SetProperty(ref _angleErrorPctStr, value); }
		public double RatioErrorPct { get => _result.RatioErrorPct; set => _result.RatioErrorPct = value; }
		public PassFailTypes PassFail { get => _result.PassFail; set => _result.PassFail = value; }

		private void _result_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
			{
				case nameof(AlphaPlaneSearchRowResultsModel.FaultType):
					OnPropertyChanged(nameof(FaultType));
					break;
				case nameof(AlphaPlaneSearchRowResultsModel.ActualRatio):
					OnPropertyChanged(nameof(ActualRatio));
					break;
				case nameof(AlphaPlaneSearchRowResultsModel.ActualRatioAngle):
					OnPropertyChanged(nameof(ActualRatioAngle));
					break;
				case nameof(AlphaPlaneSearchRowResultsModel.AngleError):
					OnPropertyChanged(nameof(AngleError));
					break;
				case nameof(AlphaPlaneSearchRowResultsModel.RatioErrorPct):
					OnPropertyChanged(nameof(RatioErrorPct));
					break;
				case nameof(AlphaPlaneSearchRowResultsModel.PassFail):
					OnPropertyChanged(nameof(PassFail));
					break;
			}
		}

		//--------------------

		public void UpdateResultSymbol()
		{
			// Only a settled Pass or Fail is drawn; any other PassFail value collapses the symbol.
			switch(PassFail)
			{
				case PassFailTypes.Pass:
				case PassFailTypes.Fail:
					{
						var conv = new PassFailColorConverter();
						// The converter maps the verdict to one brush, which serves as both fill
						// and stroke.
						ResultSymbol.FillColor = ResultSymbol.StrokeColor = (Brush)conv.Convert(PassFail, typeof(Brush), null, System.Globalization.CultureInfo.CurrentCulture);
						// The marker shape also encodes the verdict: a square for Pass, a bar for
						// Fail.
						ResultSymbol.SymbolType = PassFail == PassFailTypes.Pass ? ChartDataSymbolTypes.Square : ChartDataSymbolTypes.Bar;
						// Both anchor points sit on the measured point, so the symbol marks a
						// single location rather than a line.
						ResultSymbol.StartPoint = ResultSymbol.SymbolLocationPoint = GetActualPoint();
						ResultSymbol.Visibility = Visibility.Visible;
						break;
					}
				default:
					ResultSymbol.Visibility = Visibility.Collapsed;
					break;
			}
		}

		public void UpdateTestLineSymbol()
		{
			TestLineSymbol.StartPoint = GetStartPoint();
			TestLineSymbol.SymbolLocationPoint = GetEndPoint();
		}

		//--------------------

		public Point GetExpectedPoint() => MathExtensions.FromPolarDegrees(new Point(), ExpectedRatio, ExpectedRatioAngle);
		/// <summary>
		/// Each point is built from a polar pair around the origin, with the ratio as radius and
		/// the angle in degrees.
		/// </summary>
		public Point GetActualPoint() => MathExtensions.FromPolarDegrees(new Point(), ActualRatio, ActualRatioAngle);
		public Point GetStartPoint() => MathExtensions.FromPolarDegrees(new Point(), StartRatio, StartRatioAngle);
		public Point GetEndPoint() => MathExtensions.FromPolarDegrees(new Point(), EndRatio, EndRatioAngle);

		//--------------------

		public void UpdateErrorPct()
		{
			// The line-to-origin case is tested first, so a row that is both line-to-origin and an
			// angle test is scored on ratio, not angle.
			if(IsLineToOrigin == true)
			{
				AngleError = 0;
				// Signed percentage: actual 1.05 against expected 1.00 gives (0.05 / 1.00) * 100 =
				// 5. An ExpectedRatio of 0 yields infinity or NaN through double division rather
				// than an exception.
				RatioErrorPct = (ActualRatio - ExpectedRatio) / ExpectedRatio * 100;
			}
			else if(IsAngleTest == true)
			{
				RatioErrorPct = 0;
				var actPt = GetActualPoint();
				var expPt = GetExpectedPoint();
				var actVect = new Vector(actPt.X, actPt.Y);
				var expVect = new Vector(expPt.X, expPt.Y);
				// AngleBetween returns the signed angle in degrees turning from the actual vector
				// to the expected one, so the sign shows on which side of the expected angle the
				// measurement fell.
				AngleError = Vector.AngleBetween(actVect, expVect);
			}
			else
			{
				AngleError = 0;
				RatioErrorPct = (ActualRatio - ExpectedRatio) / ExpectedRatio * 100;
			}
		}

		public void UpdatePassFail(Geometry MinShape, Geometry MaxShape)
		{
			// Without both boundaries no verdict can be formed, so PassFail keeps its previous
			// value.
			if(MinShape == null || MaxShape == null) { return; }

			var actPt = GetActualPoint();

			// Each shape's filled area is tested with a 0.0001 absolute tolerance, so points lying
			// on an edge count as inside.
			var minContains = MinShape.FillContains(actPt, 0.0001, ToleranceType.Absolute);
			var maxContains = MaxShape.FillContains(actPt, 0.0001, ToleranceType.Absolute);

			// Pass only when the point lies in the band inside MaxShape but outside MinShape; a
			// point inside both, or outside MaxShape, fails.
			PassFail = !minContains && maxContains ? PassFailTypes.Pass : PassFailTypes.Fail;
		}

		//--------------------

		public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

		public ChartDataSymbol ResultSymbol { get => _resultSymbol; set => SetProperty(ref _resultSymbol, value); }
		public ChartDataSymbol TestLineSymbol { get => _testLineSymbol; set => SetProperty(ref _testLineSymbol, value); }

		#region INotifyPropertyChanged

		protected bool SetProperty<T>(ref T backingStore, T value, Action onChanged = null, [CallerMemberName]string propertyName = "")
		{
			// Equal values return false without raising PropertyChanged, so repeated assignments
			// cause no redundant binding updates.
			if(EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			// The optional callback runs after the field is stored and before listeners are
			// notified.
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);

			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		#endregion
	}
}
