using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using RtmsApp.Controls;
using RtmsApp.Driver;
using RtmsApp.LineDiff.Common;
using RtmsApp.LineDiff.Settings;
using RtmsApp.Properties;
using RtmsApp.Settings;
using RtmsApp.Tools;

namespace RtmsApp.LineDiff.Slope
{
    /// <summary>
    /// View model for the slope (characteristic) test. A chart click adds a test bias; the
    /// expected differential current there is read off the characteristic. A test ramps IDiff
    /// at the bias across the ramp band around the expected value, stepped or bisecting, and
    /// records the IDiff at which the relay operates.
    /// </summary>
    class SlopeViewModel : IDiffTestView, INotifyPropertyChanged
    {
        #region --- class CallbackInfo ---------------------------------------------------------

        /// <summary>
        /// Ramp state of one row, in per unit IDiff at the row's bias. P1 and P2 are the bisect
        /// bounds: the last value that did not operate and the last value that did.
        /// </summary>
        class RampCallbackInfo
        {
            public SlopeSettingsResultsRow Row;
            public double Operate;
            public double RampStart;
            public double RampStop;
            public double Increment;
            public double P1;
            public double P2;
            public bool IsTripFound;
            public double TripIDiffPU;
        }

        #endregion

        #region --- Members --------------------------------------------------------------------

        private bool _ignoreAutoRowUpdates = false; // do not update the paged data set when auto row updates occur
        public PaginatedObservableCollection<SlopeSettingsResultsRow> PagedRows { get; } = new PaginatedObservableCollection<SlopeSettingsResultsRow>();

        public ChartData SlopeChartData { get; set; } = new ChartData();
        public ChartDataItem SlopeChartPoints { get; set; } = new ChartDataItem() { StrokeColor = Brushes.Yellow };
        public ChartDataSymbol MovingTestArrow { get; set; } = new ChartDataSymbol() { SymbolType = ChartDataSymbolTypes.Arrow, Visibility = Visibility.Collapsed, RotationDeg = 180, LineStrokeThickness = 2.5, Size = 8, SymbolStrokeThickness = 2 };

        #endregion

        #region --- Constructors ---------------------------------------------------------------

        public SlopeViewModel(SettingsModel SettingsModel, SlopeSettingsModel SlpSettingsModel, SlopeResultsModel SlpResultsModel, IDriver Driver)
        {
            this.SettingsModel = SettingsModel;
            TestSettingsModel = SlpSettingsModel;
            TestResultsModel = SlpResultsModel;
            this.Driver = Driver;

            SettingsModel.PropertyChanged += SettingsModel_PropertyChanged;
            // The name box and the toolbar show the test name as loaded or set by a script.
            TestSettingsModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TestName)) OnPropertyChanged(nameof(TestName)); };

            ShowOptionsCommand = new RelayCommand<string>(HandleShowOptions);
            RowOptionsCommand = new RelayCommand<SlopeSettingsResultsRow>(HandleRowOptions);

            SlopeChartData.Items.Add(SlopeChartPoints);
        }

        private void SettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(RtmsApp.LineDiff.Settings.SettingsModel.ActiveFaultType):
                    // ActiveFaultType is also set from inside PlayTests, so the rebuild goes
                    // through App.DispatchInvoke.
                    App.DispatchInvoke(() => { UpdatePagedDataSet(); UpdateSymbolsFromRows(); });
                    break;
            }
        }

        private void SettingRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_ignoreAutoRowUpdates)
            {
                UpdatePagedDataSet();
                UpdateSymbolsFromRows();
            }
        }

        private void ResultRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<SlopeRowResultsModel>())
                    item.PropertyChanged -= ResRow_PropertyChanged;
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<SlopeRowResultsModel>())
                    item.PropertyChanged += ResRow_PropertyChanged;
            }

            if (!_ignoreAutoRowUpdates)
            {
                UpdatePagedDataSet();
                UpdateSymbolsFromRows();
            }
        }

        private void ResRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While a test runs, PlayTests refreshes the symbols itself after each row.
            if (!_ignoreAutoRowUpdates && !Driver.IsTestRunning)
                UpdateSymbolsFromRows();
        }

        /// <summary>
        /// Differential current of the characteristic at a bias: the lowest point where a
        /// vertical line at IBiasPU crosses it. Null where the characteristic does not reach that
        /// bias, or when there is none.
        /// </summary>
        internal static double? GetIDiffOnSlope(Geometry Slope, double IBiasPU)
        {
            if (Slope == null || Slope.IsEmpty()) return null;
            var bounds = Slope.Bounds;
            var points = MathExtensions.GetIntersectionPoints(Slope, new LineGeometry(new Point(IBiasPU, bounds.Top - 1), new Point(IBiasPU, bounds.Bottom + 1)));
            return (points.Length > 0) ? points[0].Y : (double?)null;
        }

        /// <summary>
        /// The expected IDiff is read off the characteristic at the row's bias; the pass band is
        /// ±CurrentTolerancePct of it. Returns false, leaving the row as it was, where the
        /// characteristic does not reach the bias.
        /// </summary>
        private bool UpdateRowExpected(SlopeRowSettingsModel Row)
        {
            var expected = GetIDiffOnSlope(SlopeChartPoints.Geometry, Row.IBiasPU);
            if (!expected.HasValue) return false;
            var tol = SettingsModel.CurrentTolerancePct / 100.0;
            Row.IDiffPUExpected = expected.Value;
            Row.IDiffPUMin = expected.Value * (1.0 - tol);
            Row.IDiffPUMax = expected.Value * (1.0 + tol);
            return true;
        }

        #endregion

        #region --- Interface IDiffTestView Implementation

        public SettingsModel SettingsModel { get; protected set; }
        public SlopeSettingsModel TestSettingsModel { get; }
        private SlopeResultsModel TestResultsModel { get; }
        public IDriver Driver { get; protected set; }

        /// <summary>
        /// Each subscription made here is undone in OnViewUnloaded.
        /// </summary>
        public void OnViewLoaded()
        {
            SetActiveFaultTypeToFirstEnabled();

            TestResultsModel.Rows.CollectionChanged += ResultRows_CollectionChanged;
            TestSettingsModel.Rows.CollectionChanged += SettingRows_CollectionChanged;
            foreach (var row in TestResultsModel.Rows)
            {
                row.PropertyChanged += ResRow_PropertyChanged;
            }

            UpdatePagedDataSet();
            UpdateSlopeChartPoints();
            UpdateSymbolsFromRows();
        }

        public void OnViewUnloaded()
        {
            // With no data set, UpdateSymbolsFromRows only clears the chart symbols.
            PagedRows.DataSet = null;

            TestResultsModel.Rows.CollectionChanged -= ResultRows_CollectionChanged;
            TestSettingsModel.Rows.CollectionChanged -= SettingRows_CollectionChanged;
            foreach (var row in TestResultsModel.Rows)
            {
                row.PropertyChanged -= ResRow_PropertyChanged;
            }
        }

        private void UpdatePagedDataSet()
        {
            // One table row per setting that has a result for the active fault type.
            PagedRows.DataSet = new ObservableCollection<SlopeSettingsResultsRow>();
            foreach (var set in TestSettingsModel.Rows)
            {
                AddPagedRow(set);
            }
        }

        private void AddPagedRow(SlopeRowSettingsModel Set)
        {
            var res = GetResultRowForSetting(Set, SettingsModel.ActiveFaultType);
            if (res != null)
            {
                PagedRows.DataSet.Add(new SlopeSettingsResultsRow(TestSettingsModel, Set, res));
            }
        }

        private SlopeRowSettingsModel GetSettingRowForResult(SlopeRowResultsModel Res)
        {
            return TestSettingsModel.Rows.Where(set => (set.Guid == Res.SettingsGuid)).FirstOrDefault();
        }

        private SlopeRowResultsModel GetResultRowForSetting(SlopeRowSettingsModel Set, FaultTypes Ft)
        {
            return TestResultsModel.Rows.Where(res => ((res.SettingsGuid == Set.Guid) && (res.FaultType == Ft))).FirstOrDefault();
        }

        public void UpdateSlopeChartPoints()
        {
            SlopeChartPoints.Geometry = LineDiffController.DiffMath.CalcSlope();
            OnPropertyChanged(nameof(SlopeChartData));
        }

        public void AddRowFromClick(Point ChartPoint)
        {
            if (SlopeChartPoints.Geometry == null) return;

            // Only the bias of the click is used, kept to two decimals of per unit.
            var newRow = new SlopeRowSettingsModel() { IBiasPU = Math.Round(ChartPoint.X, 2) };
            // A bias beyond the end of the characteristic has no expected value and is not added.
            if (!UpdateRowExpected(newRow)) return;

            // Suppresses the collection handlers while the setting and its result rows are added,
            // so the paged set is not rebuilt before a result row exists for the setting.
            _ignoreAutoRowUpdates = true;
            TestSettingsModel.Rows.Add(newRow);
            TestResultsModel.AddFTRowForSetting(newRow);
            _ignoreAutoRowUpdates = false;

            AddPagedRow(newRow);
            UpdateSymbolsFromRows();

            var row = PagedRows.DataSet.Where(x => x.Guid == newRow.Guid).FirstOrDefault();
            if (row != null)
            {
                PagedRows.ChangePageToShowItem(row);
            }
        }

        public void UpdateSymbolsFromRows() // updates all symbols plus slope chart
        {
            SlopeChartData.Symbols.Clear();
            // The moving arrow is added after the row symbols, and only while a paged data set
            // exists.
            if (PagedRows.DataSet != null)
            {
                foreach (var row in PagedRows.DataSet)
                {
                    row.UpdateSymbol();
                    SlopeChartData.Symbols.Add(row.Symbol);
                }
                SlopeChartData.Symbols.Add(MovingTestArrow);
            }

            OnPropertyChanged(nameof(SlopeChartData));
        }

        public ICommand ShowOptionsCommand { get; }
        private void HandleShowOptions(string b)
        {
            var win = new SlopeOptionsWindow(TestSettingsModel, SettingsModel);
            if (win.ShowDialog() == true)
            {
                SetActiveFaultTypeToFirstEnabled();
                UpdateSymbolsFromRows();
            }
        }

        /// <summary>
        /// Also runs after the options dialog, since that dialog can disable the active fault type.
        /// </summary>
        private void SetActiveFaultTypeToFirstEnabled()
        {
            // Ensure the active fault type is an enabled fault type - use the first enabled if active type is disabled.
            if (TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(SettingsModel.ActiveFaultType) == false)
            {
                SettingsModel.ActiveFaultType = TestSettingsModel.EnabledFaultTypes.GetFirstEnabledOrDefault(SettingsModel.ActiveFaultType);
            }
        }

        public ICommand RowOptionsCommand { get; }
        private void HandleRowOptions(SlopeSettingsResultsRow Row)
        {
            var x = new Picker();
            x.Items.Add(new PickerItem { Text = Resources.Run, RetVal = new Action(() => TestService.DoPlayTestCmd(() => RunRow(Row))), TextBrush = Brushes.Black });
            x.Items.Add(new PickerItem { Text = Resources.RunRemaining, RetVal = new Action(() => TestService.DoPlayTestCmd(() => RunRowsStartingWithThis(Row))), TextBrush = Brushes.Black });
            x.Items.Add(new PickerItem { Text = Resources.Delete, RetVal = new Action(() => DeleteRow(Row)), TextBrush = Brushes.Red });
            x.Items.Add(new PickerItem { Text = Resources.DeleteAll, RetVal = new Action(() => DeleteAllRows()), TextBrush = Brushes.Red });
            if (x.ShowDialog() == true)
            {
                ((Action)x.RetVal)(); // executes the delegate above from the selected item
            }
        }

        private void DeleteRow(SlopeSettingsResultsRow Row)
        {
            var x = new Picker();
            x.Prompt = Resources.AreYouSure;
            // Only this one table row is removed from the paged set, without a rebuild.
            x.Items.Add(new PickerItem { Text = Resources.YesDeleteThisTestPoint, RetVal = new Action(() => { _ignoreAutoRowUpdates = true; TestSettingsModel.Rows.Remove(Row.Setting); TestResultsModel.RemoveRowsForSetting(Row.Setting); _ignoreAutoRowUpdates = false; PagedRows.DataSet.Remove(Row); UpdateSymbolsFromRows(); }), TextBrush = Brushes.Black });
            if (x.ShowDialog() == true)
            {
                ((Action)x.RetVal)();
            }
        }

        private void DeleteAllRows()
        {
            var x = new Picker();
            x.Prompt = Resources.AreYouSure;
            x.Items.Add(new PickerItem { Text = Resources.YesDeleteAllTestPoints, RetVal = new Action(() => { TestSettingsModel.Rows.Clear(); TestResultsModel.Rows.Clear(); PagedRows.DataSet.Clear(); UpdateSymbolsFromRows(); }), TextBrush = Brushes.Black });
            if (x.ShowDialog() == true)
            {
                ((Action)x.RetVal)();
            }
        }

        private void RunRow(SlopeSettingsResultsRow Row)
        {
            PlayTests(new List<SlopeRowResultsModel>() { Row.Result });
        }

        private void RunRowsStartingWithThis(SlopeSettingsResultsRow Row)
        {
            // Runs from this row to the end of the paged set, which holds only the active fault
            // type.
            var FTRowsToRun = PagedRows.DataSet.Skip(PagedRows.DataSet.IndexOf(Row)).Select(x => x.Result).ToList();
            PlayTests(FTRowsToRun);
        }

        public bool SupportsFinishButton => false;
        public bool SupportsFaultTypeButton => true;
        public string TestName { get => TestSettingsModel.TestName; set => TestSettingsModel.TestName = value; }
        public EnabledFaultTypes EnabledFaultTypes => TestSettingsModel.EnabledFaultTypes;
        public BinaryInputSettingsModel BinaryInput => TestSettingsModel.BinaryInput;

        private string _abortButtonText = Resources.ABORT_Banner_Text; // default value
        public string AbortButtonText { get => _abortButtonText; set => SetProperty(ref _abortButtonText, value); }

        public void OnPlayButton() // runs tests for active fault type
        {
            var FTRowsToRun = TestResultsModel.Rows.Where(x => x.FaultType == SettingsModel.ActiveFaultType).ToList();
            if (FTRowsToRun.Count > 0)
            {
                PlayTests(FTRowsToRun);
            }
        }

        public void OnPlayAll() // runs tests for all enabled fault types
        {
            // OrderBy is stable: rows are grouped by fault type and keep their table order.
            var FTRowsToRun = TestResultsModel.Rows.Where(x => TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType)).OrderBy(x => x.FaultType).ToList();
            PlayTests(FTRowsToRun);
        }

        public void OnPlayAllRemaining() // runs tests for all enabled fault types that are not passing
        {
            var FTRowsToRun = TestResultsModel.Rows.Where(x => (x.PassFail != PassFailTypes.Pass) && TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType)).OrderBy(x => x.FaultType).ToList();
            PlayTests(FTRowsToRun);
        }

        public void OnFinishButton() { }

        public PassFailTypes GetOverallPassFailType()
        {
            return GetOverallPassFailType(TestSettingsModel, TestResultsModel);
        }

        public PassFailTypes GetPassFailForFaultType(FaultTypes FT)
        {
            var converter = new OverallPassFailConverter();
            var ftResults = TestResultsModel.Rows.Where(x => x.FaultType == FT).Select(ftr => (object)ftr.PassFail).ToArray();
            return (PassFailTypes)converter.Convert(ftResults, typeof(PassFailTypes), null, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Only enabled fault types count toward the overall result.
        /// </summary>
        public static PassFailTypes GetOverallPassFailType(SlopeSettingsModel Settings, SlopeResultsModel Results)
        {
            var converter = new OverallPassFailConverter();
            var enabledFT = Results.Rows.Where(x => Settings.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType)).Select(ftr => (object)ftr.PassFail).ToArray();
            return (PassFailTypes)converter.Convert(enabledFT, typeof(PassFailTypes), null, System.Globalization.CultureInfo.CurrentCulture);
        }

        public void DeleteActiveResults()
        {
            var x = new Picker();
            x.Items.Add(new PickerItem { Text = Resources.ActiveFaultTypeOnly, RetVal = TestResultsModel.Rows.Where(res => res.FaultType == SettingsModel.ActiveFaultType), TextBrush = Brushes.Black });
            x.Items.Add(new PickerItem { Text = Resources.AllFaultTypes, RetVal = TestResultsModel.Rows, TextBrush = Brushes.Black });
            if (x.ShowDialog() == true)
            {
                foreach (SlopeRowResultsModel item in (IEnumerable<SlopeRowResultsModel>)x.RetVal) { item.Init(); }
            }
        }

        public void DeleteAllResults()
        {
            foreach (var item in TestResultsModel.Rows) { item.Init(); }
        }

        #endregion

        #region --- Play Tests -----------------------------------------------------------------

        // This is the main method that executes the slope tests.
        private void PlayTests(List<SlopeRowResultsModel> FTRowsToRun)
        {
            // The characteristic is read afresh, so a run started before the page has loaded (a
            // retest) tests against the current settings.
            App.DispatchInvoke(() => UpdateSlopeChartPoints());
            if (SlopeChartPoints.Geometry == null || SlopeChartPoints.Geometry.IsEmpty())
            {
                App.DispatchInvoke(() => MessageBox.Show(Resources.NothingToTest));
                return;
            }

            Driver.LineDiff_StartTest(Views.Slope.ToString());
            Driver.Configure(BinaryInput, 6);
            var FaultDurationMs = LineDiffController.DiffMath.CalcTimingFaultDurationMs();

            foreach (SlopeRowResultsModel row in FTRowsToRun)
            {
                if (Driver.IsAborted) break;

                Driver.IsSimulateContact = false;
                // Rebuilds the paged set for this row's fault type, so the table row is looked up
                // only after this line.
                SettingsModel.ActiveFaultType = row.FaultType;
                row.Init();

                var setMatch = GetSettingRowForResult(row);
                if (setMatch == null) continue;

                var tableRow = PagedRows.DataSet?.Where(x => x.Guid == row.SettingsGuid).FirstOrDefault();
                // Fallback table row used when no paged set is loaded, so the run can still update
                // the result.
                tableRow = tableRow ?? new SlopeSettingsResultsRow(TestSettingsModel, setMatch, row);

                // Recomputes the expected value against the current characteristic before the
                // ramp band is taken from it.
                App.DispatchInvoke(() => UpdateRowExpected(setMatch));
                var (rampStart, rampStop) = TestSettingsModel.GetMinMaxOfExpected(tableRow.IDiffPUExpected);

                // Prefault currents are always the three-phase balanced set at the prefault level,
                // whatever the row's fault type: test set A's three vectors, then set B's.
                VectorArray prefaultSetA = new VectorArray(3);
                VectorArray prefaultSetB = new VectorArray(3);
                LineDiffController.DiffMath.CalcStabCurrents(FaultTypes.FT_ABC, SettingsModel.PrefaultLevelPct, prefaultSetA, prefaultSetB);
                var prefaultCurrents = new VectorArray(0);
                prefaultCurrents.Append(prefaultSetA, 0, 3);
                prefaultCurrents.Append(prefaultSetB, 0, 3);

                // Both ends of the ramp are checked against the fault duration, and the prefault
                // set against the prefault time, before anything is output.
                if (!Driver.ValidateCurrentVectors(CalcFaultVectors(row.FaultType, tableRow.IBiasPU, rampStart).Vectors, FaultDurationMs)
                    || !Driver.ValidateCurrentVectors(CalcFaultVectors(row.FaultType, tableRow.IBiasPU, rampStop).Vectors, FaultDurationMs)
                    || !Driver.ValidateCurrentVectors(prefaultCurrents, SettingsModel.PrefaultTimeMs))
                {
                    App.LineDiffController.LineDiff_SetStatusText(Resources.Status_ErrorTestValuesExceedMaxCurrent);
                    continue;
                }

                row.PassFail = PassFailTypes.Incomplete;
                tableRow.IsSelected = true;
                App.DispatchInvoke(() => PagedRows.ChangePageToShowItem(tableRow));

                // The pulse ramp steps through the band in 20 equal steps; the bisection stops
                // once its bounds are closer than 1 % of the expected value (at least 0.001 pu).
                var cbInfo = new RampCallbackInfo()
                {
                    Row = tableRow,
                    RampStart = rampStart,
                    RampStop = rampStop,
                    Increment = (TestSettingsModel.RampType == RampTypes.Pulse) ? (rampStop - rampStart) / 20 : Math.Max(tableRow.IDiffPUExpected / 100, 0.001)
                };

                DriverTestExecution dte = new DriverTestExecution(Driver);
                DriverRampTestExecutionParams dp = new DriverRampTestExecutionParams()
                {
                    PrefaultCurrents = prefaultCurrents,
                    PostFaultCurrents = prefaultCurrents,
                    PreTestPrefaultMs = SettingsModel.PrefaultTimeMs,
                    FaultMs = (int)FaultDurationMs,
                    OnRampIncrementCallback = (TestSettingsModel.RampType == RampTypes.Pulse) ? (RampCalcCallback)LinearRampCalcCallback : BinarySearchCalcCallback,
                    OnUIUpdateCallback = TestExecUIUpdateCallback,
                    CallbackData = cbInfo,
                    IsPhaseResetEnabled = TestSettingsModel.IsPhaseResetEnabled
                };
                dte.DoRamp(dp);

                // An aborted ramp leaves no result.
                if (Driver.IsAborted)
                {
                    row.Init();
                }
                else
                {
                    Driver.IsSimulateContact = false;
                    // The operate value is the one that tripped; with no trip in the band the
                    // last value tested is kept and the row fails.
                    SetRowResult(tableRow, cbInfo.IsTripFound ? cbInfo.TripIDiffPU : cbInfo.Operate);
                    if (!cbInfo.IsTripFound)
                    {
                        row.PassFail = PassFailTypes.Fail;
                    }
                    Driver.AllOff();
                }
                tableRow.IsSelected = false;
                MovingTestArrow.Visibility = Visibility.Collapsed;
                UpdateSymbolsFromRows();
            }
            // Called even when the loop ended early on abort.
            Driver.LineDiff_EndTest(Views.Slope.ToString(), this.GetOverallPassFailType(), this.TestName);
        }

        /// <summary>
        /// Writes the operate value with the end currents it takes, its error and its verdict.
        /// </summary>
        private void SetRowResult(SlopeSettingsResultsRow Row, double IDiffPU)
        {
            var (_, localAmps, remoteAmps) = CalcFaultVectors(Row.FaultType, Row.IBiasPU, IDiffPU);
            Row.IDiffPU = IDiffPU;
            Row.W1Amps = localAmps;
            Row.W2Amps = remoteAmps;
            Row.UpdateErrorPct();
            Row.UpdatePassFail();
        }

        private void TestExecUIUpdateCallback(DriverShotTestExecutionCallbackInfo e)
        {
            switch (e.State)
            {
                case DriverTestExecutionState.IRIG:
                    // The remaining time is reported in milliseconds and shown here in seconds.
                    AbortButtonText = string.Format(Resources.Abort_IRIGCountDown_SecondsRemaining_Fmt, (e.TimeRemainingOrElapsedMs / 1000));
                    break;
                case DriverTestExecutionState.Prefault:
                    AbortButtonText = string.Format(Resources.Abort_PrefaultCountdown_MsRemaining_Fmt, e.TimeRemainingOrElapsedMs);
                    break;
                case DriverTestExecutionState.Fault:
                    AbortButtonText = Resources.ABORT_Banner_Text;
                    break;
                case DriverTestExecutionState.Done:
                    AbortButtonText = Resources.ABORT_Banner_Text;
                    break;
            }
        }

        /// <summary>
        /// Six fault vectors, test set A's three then set B's, for IDiff at the bias; with the
        /// local and remote end amps CalcSlopeCurrents gives for them.
        /// </summary>
        private (VectorArray Vectors, float LocalAmps, float RemoteAmps) CalcFaultVectors(FaultTypes FaultType, double IBiasPU, double IDiffPU)
        {
            VectorArray setA = new VectorArray(3);
            VectorArray setB = new VectorArray(3);
            var (localAmps, remoteAmps) = LineDiffController.DiffMath.CalcSlopeCurrents(FaultType, (float)IDiffPU, (float)IBiasPU, setA, setB);
            var faultCurrents = new VectorArray(0);
            faultCurrents.Append(setA, 0, 3);
            faultCurrents.Append(setB, 0, 3);
            return (faultCurrents, localAmps, remoteAmps);
        }

        /// <summary>
        /// Steps IDiff from RampStart toward RampStop. Each step is clamped to RampStop so it lands
        /// on it exactly, which lets the equality test end the ramp after the shot at RampStop. A
        /// contact closure ends it at the tripping value.
        /// </summary>
        private void LinearRampCalcCallback(DriverRampTestIncrementCallbackInfo e)
        {
            var info = e.CallbackData as RampCallbackInfo;
            if (info == null)
            {
                e.Continue = false; // break out of the loop
                return;
            }

            switch (e.State)
            {
                case DriverRampTestExecutionState.Start:
                    info.Operate = info.RampStart;
                    e.FaultCurrents = CalcFaultVectors(info.Row.FaultType, info.Row.IBiasPU, info.Operate).Vectors;
                    break;
                case DriverRampTestExecutionState.Increment:
                    if (e.IsContactClosed)
                    {
                        e.Continue = false; // found trip point
                        info.IsTripFound = true;
                        info.TripIDiffPU = info.Operate;
                    }
                    else if (info.Operate == info.RampStop)
                    {
                        e.Continue = false; // end of ramp test
                    }
                    else
                    {
                        info.Operate = Math.Min(info.Operate + info.Increment, info.RampStop);
                        e.FaultCurrents = CalcFaultVectors(info.Row.FaultType, info.Row.IBiasPU, info.Operate).Vectors;
                    }
                    break;
            }
            ShowOperate(info);
        }

        /// <summary>
        /// Bisects the band for the operate value. The first shot is at RampStart, and a trip
        /// there ends the search at once. With no trip, the next shot is at RampStop, and no trip
        /// there ends it without a trip. Otherwise P1 holds the highest value known not to trip,
        /// P2 the lowest known to trip, and each shot halves the gap until it is below Increment.
        /// </summary>
        private void BinarySearchCalcCallback(DriverRampTestIncrementCallbackInfo e)
        {
            var info = e.CallbackData as RampCallbackInfo;
            if (info == null)
            {
                e.Continue = false; // break out of the loop
                return;
            }
            switch (e.State)
            {
                case DriverRampTestExecutionState.Start:
                    info.P1 = info.RampStart;
                    info.P2 = info.RampStop;
                    info.Operate = info.RampStart;
                    e.FaultCurrents = CalcFaultVectors(info.Row.FaultType, info.Row.IBiasPU, info.Operate).Vectors;
                    break;
                case DriverRampTestExecutionState.Increment:
                    if (e.IsContactClosed)
                    {
                        info.IsTripFound = true;
                        info.TripIDiffPU = info.Operate;
                        // A simulated contact counts once; the next shots are judged by the relay.
                        Driver.IsSimulateContact = false;
                    }

                    if (e.IsContactClosed && info.Operate == info.RampStart)
                    {
                        e.Continue = false; // min point operated?!
                        App.LineDiffController.LineDiff_SetStatusText(Resources.BinarySearch_OperationOnNOPPoint);
                    }
                    else if (!e.IsContactClosed && info.Operate == info.RampStart)
                    {
                        e.Continue = true; // no trip at the min point: try the max point
                        info.Operate = info.RampStop;
                        e.FaultCurrents = CalcFaultVectors(info.Row.FaultType, info.Row.IBiasPU, info.Operate).Vectors;
                    }
                    else if (!e.IsContactClosed && info.Operate == info.RampStop)
                    {
                        e.Continue = false; // max point did not operate?!
                        App.LineDiffController.LineDiff_SetStatusText(Resources.BinarySearch_NoOperationOnOperatePoint);
                    }
                    else
                    {
                        if (e.IsContactClosed)
                            info.P2 = info.Operate;
                        else
                            info.P1 = info.Operate;

                        if (Math.Abs(info.P2 - info.P1) < info.Increment)
                        {
                            e.Continue = false; // binary search complete. smallest step size reached.
                        }
                        else
                        {
                            // Midpoint of the bracket. For example, P1 0.8 and P2 1.2 give 1.0.
                            e.Continue = true;
                            info.Operate = info.P1 + (info.P2 - info.P1) / 2;
                            e.FaultCurrents = CalcFaultVectors(info.Row.FaultType, info.Row.IBiasPU, info.Operate).Vectors;
                        }
                    }
                    break;
            }
            ShowOperate(info);
        }

        /// <summary>
        /// Shows the value under test in the table and as the arrow rising from the ramp start.
        /// </summary>
        private void ShowOperate(RampCallbackInfo info)
        {
            info.Row.IDiffPU = info.Operate;
            MovingTestArrow.StartPoint = new Point(info.Row.IBiasPU, info.RampStart);
            MovingTestArrow.SymbolLocationPoint = new Point(info.Row.IBiasPU, info.Operate);
            MovingTestArrow.FillColor = MovingTestArrow.StrokeColor = (info.Operate >= info.Row.IDiffPUMin && info.Operate <= info.Row.IDiffPUMax) ? Brushes.Green : Brushes.Red;
            MovingTestArrow.Visibility = Visibility.Visible;

            OnPropertyChanged(nameof(SlopeChartData));
        }

        #endregion

        #region --- Property Interface Implementations -----------------------------------------

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // Equal values neither assign nor raise PropertyChanged, and the method returns false.
            if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
