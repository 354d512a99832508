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
using RtmsApp.LineDiff.Slope;
using RtmsApp.Properties;
using RtmsApp.Settings;
using RtmsApp.Tools;

namespace RtmsApp.LineDiff.Shot
{
    /// <summary>
    /// View model for the shot test. Chart clicks add shot points of the bias/differential plane;
    /// a point above the characteristic is expected to trip. It keeps the settings rows, the result
    /// rows per fault type, the paged table and the chart symbols in step, and runs the shots
    /// through the driver.
    /// </summary>
    class ShotViewModel : IDiffTestView, INotifyPropertyChanged
    {
        #region --- Members --------------------------------------------------------------------

        private bool _ignoreAutoRowUpdates = false; // do not update the paged data set when auto row updates occur
        public PaginatedObservableCollection<ShotSettingsResultsRow> PagedRows { get; } = new PaginatedObservableCollection<ShotSettingsResultsRow>();

        public ChartData ShotChartData { get; set; } = new ChartData();
        public ChartDataItem ShotChartPoints { get; set; } = new ChartDataItem() { StrokeColor = Brushes.Yellow };

        #endregion

        #region --- Constructors ---------------------------------------------------------------

        public ShotViewModel(SettingsModel SettingsModel, ShotSettingsModel ShotSettingsModel, ShotResultsModel ShotResultsModel, IDriver Driver)
        {
            this.SettingsModel = SettingsModel;
            TestSettingsModel = ShotSettingsModel;
            TestResultsModel = ShotResultsModel;
            this.Driver = Driver;

            SettingsModel.PropertyChanged += SettingsModel_PropertyChanged;
            // The name box and the toolbar show the test name as loaded or set by a script.
            TestSettingsModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TestName)) OnPropertyChanged(nameof(TestName)); };

            ShowOptionsCommand = new RelayCommand<string>(HandleShowOptions);
            RowOptionsCommand = new RelayCommand<ShotSettingsResultsRow>(HandleRowOptions);

            ShotChartData.Items.Add(ShotChartPoints);
        }

        private void SettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(RtmsApp.LineDiff.Settings.SettingsModel.ActiveFaultType):
                    // The paged rows hold only the active fault type. PlayTests sets it from the
                    // test thread, so the rebuild goes through App.DispatchInvoke.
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
                foreach (var item in e.OldItems.OfType<ShotRowResultsModel>())
                    item.PropertyChanged -= ResRow_PropertyChanged;
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<ShotRowResultsModel>())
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
            // While a test runs, PlayTests redraws the symbols itself after each shot.
            if (!_ignoreAutoRowUpdates && !Driver.IsTestRunning)
                UpdateSymbolsFromRows();
        }

        /// <summary>
        /// A point above the characteristic is expected to trip, one below it not. Returns false,
        /// leaving ExpectedResult as it was, where the characteristic does not reach the point's
        /// bias.
        /// </summary>
        private bool UpdateExpectedResult(ShotRowSettingsModel Set)
        {
            var iDiffOnSlope = SlopeViewModel.GetIDiffOnSlope(ShotChartPoints.Geometry, Set.IBiasPU);
            if (!iDiffOnSlope.HasValue)
                return false;
            Set.ExpectedResult = (Set.IDiffPU >= iDiffOnSlope.Value) ? TripStatusTypes.Trip : TripStatusTypes.NoTrip;
            return true;
        }

        #endregion

        #region --- Interface IDiffTestView Implementation

        public SettingsModel SettingsModel { get; protected set; }
        public ShotSettingsModel TestSettingsModel { get; }
        private ShotResultsModel TestResultsModel { get; }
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
            UpdateShotChartPoints();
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
            PagedRows.DataSet = new ObservableCollection<ShotSettingsResultsRow>();
            foreach (var set in TestSettingsModel.Rows)
            {
                AddPagedRow(set);
            }
        }

        private void AddPagedRow(ShotRowSettingsModel Set)
        {
            var res = GetResultRowForSetting(Set, SettingsModel.ActiveFaultType);
            if (res != null)
            {
                PagedRows.DataSet.Add(new ShotSettingsResultsRow(Set, res));
            }
        }

        private ShotRowSettingsModel GetSettingRowForResult(ShotRowResultsModel Res)
        {
            return TestSettingsModel.Rows.Where(set => (set.Guid == Res.SettingsGuid)).FirstOrDefault();
        }

        private ShotRowResultsModel GetResultRowForSetting(ShotRowSettingsModel Set, FaultTypes Ft)
        {
            return TestResultsModel.Rows.Where(res => ((res.SettingsGuid == Set.Guid) && (res.FaultType == Ft))).FirstOrDefault();
        }

        public void UpdateShotChartPoints()
        {
            ShotChartPoints.Geometry = LineDiffController.DiffMath.CalcSlope();
            OnPropertyChanged(nameof(ShotChartData));
        }

        public void AddRowFromClick(Point ChartPoint)
        {
            if (ShotChartPoints.Geometry == null) return;

            // Click points are kept to two decimals of per unit. For example, 1.234 becomes 1.23.
            var newRow = new ShotRowSettingsModel() { IBiasPU = Math.Round(ChartPoint.X, 2), IDiffPU = Math.Round(ChartPoint.Y, 2) };
            // A point beyond the end of the characteristic has no expected result and is not added.
            if (!UpdateExpectedResult(newRow)) return;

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

        public void UpdateSymbolsFromRows()
        {
            ShotChartData.Symbols.Clear();
            if (PagedRows.DataSet != null)
            {
                foreach (var row in PagedRows.DataSet)
                {
                    row.UpdateSymbol();
                    ShotChartData.Symbols.Add(row.Symbol);
                }
            }
            OnPropertyChanged(nameof(ShotChartData));
        }

        public ICommand ShowOptionsCommand { get; }
        private void HandleShowOptions(string b)
        {
            var win = new FaultTypeOptionsWindow(TestSettingsModel, SettingsModel, FaultTypes.FT_A, FaultTypes.FT_B, FaultTypes.FT_C, FaultTypes.FT_AB, FaultTypes.FT_BC, FaultTypes.FT_CA, FaultTypes.FT_ABC);
            if (win.ShowDialog() == true)
            {
                SetActiveFaultTypeToFirstEnabled();
                UpdateSymbolsFromRows();
            }
        }

        /// <summary>
        /// Ensure the active fault type is an enabled fault type - use the first enabled if the
        /// active type is disabled.
        /// </summary>
        private void SetActiveFaultTypeToFirstEnabled()
        {
            if (TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(SettingsModel.ActiveFaultType) == false)
            {
                SettingsModel.ActiveFaultType = TestSettingsModel.EnabledFaultTypes.GetFirstEnabledOrDefault(SettingsModel.ActiveFaultType);
            }
        }

        public ICommand RowOptionsCommand { get; }
        private void HandleRowOptions(ShotSettingsResultsRow Row)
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

        private void DeleteRow(ShotSettingsResultsRow Row)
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

        private void RunRow(ShotSettingsResultsRow Row)
        {
            PlayTests(new List<ShotRowResultsModel>() { Row.Result });
        }

        private void RunRowsStartingWithThis(ShotSettingsResultsRow Row)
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

        private string _abortButtonText = Resources.ABORT_Banner_Text;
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
        public static PassFailTypes GetOverallPassFailType(ShotSettingsModel Settings, ShotResultsModel Results)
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
                foreach (ShotRowResultsModel item in (IEnumerable<ShotRowResultsModel>)x.RetVal) { item.Init(); }
            }
        }

        public void DeleteAllResults()
        {
            foreach (var item in TestResultsModel.Rows) { item.Init(); }
        }

        #endregion

        #region --- Play Tests -----------------------------------------------------------------

        // This is the main method that executes the shot tests.
        private void PlayTests(List<ShotRowResultsModel> FTRowsToRun)
        {
            // The characteristic is read afresh, so a run started before the page has loaded (a
            // retest) judges the points against the current settings.
            App.DispatchInvoke(() => UpdateShotChartPoints());

            Driver.LineDiff_StartTest(Views.Shot.ToString());
            Driver.Configure(BinaryInput, 6);
            var faultDurationMs = LineDiffController.DiffMath.CalcTimingFaultDurationMs();

            foreach (var row in FTRowsToRun)
            {
                // An abort stops before the next shot; rows not yet run keep their earlier results.
                if (Driver.IsAborted) break;

                Driver.IsSimulateContact = false;
                // Rebuilds the paged set for this row's fault type, so the table row is looked up
                // only after this line.
                SettingsModel.ActiveFaultType = row.FaultType;
                row.Init();

                var setMatch = GetSettingRowForResult(row);
                if (setMatch == null) continue;

                var tableRow = PagedRows.DataSet?.Where(x => x.Guid == row.SettingsGuid).FirstOrDefault();
                // A row missing from the paged set still gets a detached wrapper that carries the
                // shot state.
                tableRow = tableRow ?? new ShotSettingsResultsRow(setMatch, row);

                // No current flows at the origin, so it cannot be run as a shot.
                if (tableRow.IBiasPU == 0 && tableRow.IDiffPU == 0)
                {
                    App.LineDiffController.LineDiff_SetStatusText(Resources.Status_CannotTestAtZero);
                    continue;
                }

                // Prefault is always balanced three-phase (FT_ABC) at PrefaultLevelPct, whatever
                // fault type the row has: test set A's three vectors, then set B's.
                var prefaultSetA = new VectorArray(3);
                var prefaultSetB = new VectorArray(3);
                LineDiffController.DiffMath.CalcStabCurrents(FaultTypes.FT_ABC, SettingsModel.PrefaultLevelPct, prefaultSetA, prefaultSetB);
                var prefaultCurrents = new VectorArray(0);
                prefaultCurrents.Append(prefaultSetA, 0, 3);
                prefaultCurrents.Append(prefaultSetB, 0, 3);

                var (faultCurrents, localAmps, remoteAmps) = CalcFaultVectors(row.FaultType, tableRow.IBiasPU, tableRow.IDiffPU);
                if (!Driver.ValidateCurrentVectors(faultCurrents, faultDurationMs) || !Driver.ValidateCurrentVectors(prefaultCurrents, SettingsModel.PrefaultTimeMs))
                {
                    App.LineDiffController.LineDiff_SetStatusText(Resources.Status_ErrorTestValuesExceedMaxCurrent);
                    continue;
                }

                // The expected result is recomputed in case the characteristic changed after the
                // point was placed.
                App.DispatchInvoke(() => { UpdateExpectedResult(setMatch); });

                row.W1Amps = localAmps;
                row.W2Amps = remoteAmps;
                row.TripStatus = TripStatusTypes.TestInProgress;
                // The in-progress marker is drawn before the expected status is set, since a shot
                // in progress counts as a match and would show the row as passed.
                tableRow.UpdateSymbol();
                OnPropertyChanged(nameof(ShotChartData));
                tableRow.IsSelected = true;
                App.DispatchInvoke(() => { PagedRows.ChangePageToShowItem(tableRow); });
                row.ExpectedTripStatus = setMatch.ExpectedResult;
                if (row.ExpectedTripStatus == TripStatusTypes.Trip)
                {
                    // TripTimeMs is in ms, so 30 gives 0.030 s. The maximum adds
                    // TripTimeTolerancePct of the expected time and then TripTimeToleranceAbs in
                    // ms: 0.030 s with 10 % and 5 ms gives 0.038 s.
                    row.ExpectedTripTimeS = SettingsModel.TripTimeMs / 1000.0;
                    row.MaximumTripTimeS = row.ExpectedTripTimeS + (row.ExpectedTripTimeS * (SettingsModel.TripTimeTolerancePct / 100.0)) + (SettingsModel.TripTimeToleranceAbs / 1000.0);
                }
                row.MeasuredTripTimeS = 0;

                var afterFaultCurrents = new VectorArray(6);
                afterFaultCurrents.AllOnOff(false);

                var execTest = new DriverTestExecution(Driver);
                var result = execTest.DoShot(new DriverShotTestExecutionParams()
                {
                    PrefaultCurrents = prefaultCurrents,
                    PreTestPrefaultMs = SettingsModel.PrefaultTimeMs,
                    FaultMs = (int)faultDurationMs,
                    FaultCurrents = faultCurrents,
                    PostFaultCurrents = afterFaultCurrents,
                    OnUIUpdateCallback = TestExecUIUpdateCallback,
                    CallbackData = row,
                    IsPhaseResetEnabled = TestSettingsModel.IsPhaseResetEnabled
                });
                // An abort discards the shot, a real contact closure records its time, and a
                // simulated contact counts as a trip with the time shown during the fault.
                // Anything else is a no-trip.
                if (Driver.IsAborted)
                {
                    row.MeasuredTripTimeS = 0;
                    row.TripStatus = TripStatusTypes.NotDefinedOrTested;
                }
                else if (result.IsContactClosed)
                {
                    row.MeasuredTripTimeS = result.TripTimeMs / 1000.0;
                    row.TripStatus = TripStatusTypes.Trip;
                }
                else if (Driver.IsSimulateContact)
                {
                    Driver.IsSimulateContact = false;
                    row.TripStatus = TripStatusTypes.Trip;
                }
                else
                {
                    row.MeasuredTripTimeS = result.TripTimeMs / 1000.0;
                    row.TripStatus = TripStatusTypes.NoTrip;
                }

                if (!Driver.IsAborted)
                {
                    Driver.AllOff();
                }
                tableRow.IsSelected = false;
                UpdateSymbolsFromRows();
            }

            // Called even when the loop ended early on abort.
            Driver.LineDiff_EndTest(Views.Shot.ToString(), GetOverallPassFailType(), TestName);
        }

        private void TestExecUIUpdateCallback(DriverShotTestExecutionCallbackInfo e)
        {
            switch (e.State)
            {
                case DriverTestExecutionState.IRIG:
                    AbortButtonText = string.Format(Resources.Abort_IRIGCountDown_SecondsRemaining_Fmt, (e.TimeRemainingOrElapsedMs / 1000));
                    break;
                case DriverTestExecutionState.Prefault:
                    AbortButtonText = string.Format(Resources.Abort_PrefaultCountdown_MsRemaining_Fmt, e.TimeRemainingOrElapsedMs);
                    break;
                case DriverTestExecutionState.Fault:
                    AbortButtonText = Resources.ABORT_Banner_Text;
                    // Elapsed fault time is shown live as the measured trip time.
                    if (e.CallbackData is ShotRowResultsModel row)
                    {
                        row.MeasuredTripTimeS = e.TimeRemainingOrElapsedMs / 1000.0;
                    }
                    break;
                case DriverTestExecutionState.Done:
                    AbortButtonText = Resources.ABORT_Banner_Text;
                    break;
            }
        }

        /// <summary>
        /// Six fault vectors, test set A's three then set B's, for the point; with the local and
        /// remote end amps CalcSlopeCurrents gives for it.
        /// </summary>
        private (VectorArray, float, float) CalcFaultVectors(FaultTypes FaultType, double IBiasPU, double IDiffPU)
        {
            var setA = new VectorArray(3);
            var setB = new VectorArray(3);
            var (localAmps, remoteAmps) = LineDiffController.DiffMath.CalcSlopeCurrents(FaultType, (float)IDiffPU, (float)IBiasPU, setA, setB);
            var faultCurrents = new VectorArray(0);
            faultCurrents.Append(setA, 0, 3);
            faultCurrents.Append(setB, 0, 3);
            return (faultCurrents, localAmps, remoteAmps);
        }

        #endregion

        #region --- Property Interface Implementations -----------------------------------------

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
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
