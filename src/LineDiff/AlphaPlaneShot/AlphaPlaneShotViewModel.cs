/*
 * Runs the alpha plane shot test page. It keeps a paged table that pairs each test point setting
 * with its result for the active fault type. It draws those points as symbols on a chart over the
 * restraint slope and its min/max tolerance outlines. It plays selected points through the driver
 * one shot at a time. OnViewLoaded must run before edits are tracked, because it attaches the
 * collection and row handlers that OnViewUnloaded removes. Settings and results are linked by the
 * setting's Guid, and a setting can have a result row per fault type.
 */
using RtmsApp.Settings;
using RtmsApp.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace RtmsApp.LineDiff.AlphaPlaneShot {

    /// <summary>
    /// Serves the shared diff test toolbar (play, fault type, abort banner) and raises
    /// PropertyChanged so the bound page refreshes.
    /// </summary>
    class AlphaPlaneShotViewModel : Common.IDiffTestView, INotifyPropertyChanged {

        /// <summary>
        /// While true, the collection and row handlers skip their rebuilds. Code that edits
        /// settings and results together sets it, so the table is not rebuilt mid-edit while a
        /// setting still lacks its result rows, and then patches the table itself.
        /// </summary>
        private bool _ignoreAutoRowUpdates;

        /// <summary>
        /// Table source holding one combined row per setting that has a result for the active fault
        /// type. UpdatePagedDataSet replaces its DataSet wholesale, and unloading sets it to
        /// default.
        /// </summary>
        public PaginatedObservableCollection<AlphaPlaneShotSettingsResultsRow> PagedRows { get; } = new PaginatedObservableCollection<AlphaPlaneShotSettingsResultsRow>();
        public Controls.ChartData ShotChartData { get; set; } = new Controls.ChartData();
        /// <summary>
        /// Slope outline, drawn in yellow; the two red, thinner items below are its min and max
        /// tolerance outlines, and UpdateShotChartPoints sets all three geometries.
        /// </summary>
        public Controls.ChartDataItem ShotChartPoints { get; set; } = new Controls.ChartDataItem { StrokeColor = System.Windows.Media.Brushes.Yellow };
        public Controls.ChartDataItem ShotMinChartPoints { get; set; } = new Controls.ChartDataItem { StrokeColor = System.Windows.Media.Brushes.Red, StrokeThickness = 0.5 };
        public Controls.ChartDataItem ShotMaxChartPoints { get; set; } = new Controls.ChartDataItem { StrokeColor = System.Windows.Media.Brushes.Red, StrokeThickness = 0.5 };
        /// <summary>
        /// Marker appended after the point symbols; it starts collapsed and is collapsed again
        /// after each shot.
        /// </summary>
        public Controls.ChartDataSymbol MovingTestArrow { get; set; } = new Controls.ChartDataSymbol { SymbolType = Controls.ChartDataSymbolTypes.Arrow, Visibility = Visibility.Collapsed, RotationDeg = 180, LineStrokeThickness = 2.5, Size = 8, SymbolStrokeThickness = 2 };

        /// <summary>
        /// Stores the models and driver and wires only the settings model and commands. Row
        /// handlers are attached later in OnViewLoaded, so row edits made before then do not touch
        /// the table.
        /// </summary>
        public AlphaPlaneShotViewModel(Settings.SettingsModel SettingsModel, AlphaPlaneShotSettingsModel TestSettings, AlphaPlaneShotResultsModel TestResults, Driver.IDriver Driver) {
            this.SettingsModel = SettingsModel;
            TestSettingsModel = TestSettings;
            TestResultsModel = TestResults;
            this.Driver = Driver;

            // A new active fault type selects a different result row per setting, so the table and
            // symbols are rebuilt through App.DispatchInvoke.
            this.SettingsModel.PropertyChanged += SettingsModel_PropertyChanged;
            // The name box and the toolbar show the test name as loaded or set by a script.
            TestSettingsModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TestName)) OnPropertyChanged(nameof(TestName)); };
            ShowOptionsCommand = new RelayCommand<string>(HandleShowOptions);
            RowOptionsCommand = new RelayCommand<AlphaPlaneShotSettingsResultsRow>(HandleRowOptions);

            // Item order is the drawing order: slope first, then the min and max outlines.
            ShotChartData.Items.Add(ShotChartPoints);
            ShotChartData.Items.Add(ShotMinChartPoints);
            ShotChartData.Items.Add(ShotMaxChartPoints);
        }

        private void SettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(SettingsModel.ActiveFaultType)) {
                App.DispatchInvoke(() => {
                    UpdatePagedDataSet();
                    UpdateSymbolsFromRows();
                });
            }
        }

        /// <summary>
        /// Keeps per-row subscriptions in step with the settings list: removed rows are unhooked
        /// and added rows hooked, so Ratio or Angle edits on any listed row reach
        /// SettingRow_PropertyChanged.
        /// </summary>
        private void SettingRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.OldItems != null) {
                foreach (var row in e.OldItems) {
                    if (row is AlphaPlaneShotRowSettingsModel s)
                        s.PropertyChanged -= SettingRow_PropertyChanged;
                }
            }
            if (e.NewItems != null) {
                foreach (var row in e.NewItems) {
                    if (row is AlphaPlaneShotRowSettingsModel s)
                        s.PropertyChanged += SettingRow_PropertyChanged;
                }
            }
            // Skipped during batch edits such as AddRowFromClick or DeleteRow, which update the
            // table themselves once both lists are consistent.
            if (!_ignoreAutoRowUpdates) {
                UpdatePagedDataSet();
                UpdateSymbolsFromRows();
            }
        }

        /// <summary>
        /// Moving a point invalidates what was measured there, so all its results are reset before
        /// the expected result is judged again at the new position.
        /// </summary>
        private void SettingRow_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (!(sender is AlphaPlaneShotRowSettingsModel row)) return;
            if (_ignoreAutoRowUpdates) return;
            // Any other property change on a setting, including its expected result, leaves
            // results and symbols untouched.
            switch (e.PropertyName) {
                case nameof(AlphaPlaneShotRowSettingsModel.Ratio):
                case nameof(AlphaPlaneShotRowSettingsModel.Angle):
                    ClearResultsForSetting(row);
                    UpdateExpectedResult(row);
                    UpdateSymbolsFromRows();
                    break;
            }
        }

        private void ResultRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.OldItems != null) {
                foreach (var row in e.OldItems) {
                    if (row is AlphaPlaneShotRowResultsModel res) {
                        res.PropertyChanged -= ResRow_PropertyChanged;
                    }
                }
            }
            if (e.NewItems != null) {
                foreach (var row in e.NewItems) {
                    if (row is AlphaPlaneShotRowResultsModel res) {
                        res.PropertyChanged += ResRow_PropertyChanged;
                    }
                }
            }
            if (!_ignoreAutoRowUpdates) {
                UpdatePagedDataSet();
                UpdateSymbolsFromRows();
            }
        }

        /// <summary>
        /// Redraws symbols only while no test is running; during a run PlayTests redraws after each
        /// shot.
        /// </summary>
        private void ResRow_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
            if (_ignoreAutoRowUpdates) return;
            if (!Driver.IsTestRunning)
                UpdateSymbolsFromRows();
        }

        /// <summary>
        /// Does nothing until UpdateShotChartPoints has built the slope geometry. Ratio is passed
        /// as the polar magnitude and Angle in degrees.
        /// </summary>
        private void UpdateExpectedResult(AlphaPlaneShotRowSettingsModel Set) {
            if (ShotChartPoints.Geometry is null) return;
            var chartPoint = default(Point).FromPolarDegrees(Set.Ratio, Set.Angle);
            // The slope geometry is the restraint region (as in the alpha plane search, whose test
            // lines start inside on a non-operate point), so a point outside it is expected to
            // trip. The hit test allows 0.0001 chart units of absolute tolerance.
            var isInside = ShotChartPoints.Geometry.FillContains(chartPoint, 0.0001, System.Windows.Media.ToleranceType.Absolute);
            Set.ExpectedResult = isInside ? TripStatusTypes.NoTrip : TripStatusTypes.Trip;
        }

        public AlphaPlaneShotSettingsModel TestSettingsModel { get; }
        private AlphaPlaneShotResultsModel TestResultsModel { get; }
        /// <summary>
        /// Counts result rows of every fault type, not just the active one; raised after table
        /// rebuilds and after a row is added.
        /// </summary>
        public bool HasRows {
            get => TestResultsModel.Rows.Count > 0;
        }
        public Settings.SettingsModel SettingsModel { get; protected set; }
        public Driver.IDriver Driver { get; protected set; }

        /// <summary>
        /// The active fault type is corrected first so the first rebuild uses an enabled one.
        /// Handlers then go onto both lists and their existing rows, and the table is built before
        /// the symbols, which are read from it.
        /// </summary>
        public void OnViewLoaded() {
            SetActiveFaultTypeToFirstEnabled();
            TestResultsModel.Rows.CollectionChanged += ResultRows_CollectionChanged;
            TestSettingsModel.Rows.CollectionChanged += SettingRows_CollectionChanged;
            foreach (var row in TestResultsModel.Rows) {
                row.PropertyChanged += ResRow_PropertyChanged;
            }
            foreach (var row in TestSettingsModel.Rows) {
                row.PropertyChanged += SettingRow_PropertyChanged;
            }
            UpdatePagedDataSet();
            UpdateShotChartPoints();
            UpdateSymbolsFromRows();
        }

        /// <summary>
        /// Fills a fresh collection in settings order instead of clearing the old one; a setting
        /// with no result row for the active fault type gets no table row.
        /// </summary>
        private void UpdatePagedDataSet() {
            PagedRows.DataSet = new ObservableCollection<AlphaPlaneShotSettingsResultsRow>();
            foreach (var set in TestSettingsModel.Rows) {
                AddPagedRow(set);
            }
            OnPropertyChanged(nameof(HasRows));
        }

        private void AddPagedRow(AlphaPlaneShotRowSettingsModel Set) {
            var ftRow = GetResultRowForSetting(Set, SettingsModel.ActiveFaultType);
            if (ftRow != null) {
                PagedRows.DataSet.Add(new AlphaPlaneShotSettingsResultsRow(Set, ftRow));
            }
        }

        /// <summary>
        /// Returns null when no setting carries the result's SettingsGuid.
        /// </summary>
        private AlphaPlaneShotRowSettingsModel GetSettingRowForResult(AlphaPlaneShotRowResultsModel Res) {
            return TestSettingsModel.Rows.Where(set => set.Guid == Res.SettingsGuid).FirstOrDefault();
        }

        /// <summary>
        /// Matches on both Guid and fault type and returns null when that pair has no result row.
        /// </summary>
        private AlphaPlaneShotRowResultsModel GetResultRowForSetting(AlphaPlaneShotRowSettingsModel Set, FaultTypes Ft) {
            return TestResultsModel.Rows.Where(res => res.SettingsGuid == Set.Guid && res.FaultType == Ft).FirstOrDefault();
        }

        /// <summary>
        /// Resets every result row of the setting across all fault types; ToList takes the matches
        /// before Init runs on them.
        /// </summary>
        private void ClearResultsForSetting(AlphaPlaneShotRowSettingsModel Setting) {
            TestResultsModel.Rows
                .Where(x => x.SettingsGuid == Setting.Guid)
                .ToList()
                .ForEach(res => res.Init());
        }

        /// <summary>
        /// Mirror of OnViewLoaded: drops the table and detaches every handler so the shared models
        /// stop calling into this view model.
        /// </summary>
        public void OnViewUnloaded() {
            PagedRows.DataSet = default;
            TestResultsModel.Rows.CollectionChanged -= ResultRows_CollectionChanged;
            TestSettingsModel.Rows.CollectionChanged -= SettingRows_CollectionChanged;
            foreach (var row in TestResultsModel.Rows) {
                row.PropertyChanged -= ResRow_PropertyChanged;
            }
            foreach (var row in TestSettingsModel.Rows) {
                row.PropertyChanged -= SettingRow_PropertyChanged;
            }
        }

        /// <summary>
        /// Rebuilds the slope from the current line differential math and derives the outline
        /// offset as a share of the alpha plane radius. For example, tolerance 5 % and radius 10
        /// give tolMag 0.5, passed to CreateMinMaxShapes.
        /// </summary>
        public void UpdateShotChartPoints() {
            ShotChartPoints.Geometry = LineDiffController.DiffMath.CalcSlope();
            var tolPct = SettingsModel.CurrentTolerancePct / 100.0;
            var tolMag = SettingsModel.AlphaPlaneRadius * tolPct;
            (ShotMinChartPoints.Geometry, ShotMaxChartPoints.Geometry) = ShotChartPoints.Geometry.CreateMinMaxShapes(tolMag);
            OnPropertyChanged(nameof(ShotChartData));
        }

        /// <summary>
        /// Adds a test point at a clicked chart position, ignored until the slope geometry exists
        /// to judge it against.
        /// </summary>
        public void AddRowFromClick(Point ChartPoint) {
            if (ShotChartPoints.Geometry is object) {

                // Muted so adding the setting, which comes before its result rows exist, does not
                // rebuild the table in between.
                _ignoreAutoRowUpdates = true;

                var newRow = new AlphaPlaneShotRowSettingsModel();
                (newRow.Ratio, newRow.Angle) = ChartPoint.ToPolar();
                // Both values are rounded to one decimal; a click at ratio 1.234 and angle 179.96
                // stores 1.2 and 180.0.
                newRow.Ratio = Math.Round(newRow.Ratio, 1);
                newRow.Angle = Math.Round(newRow.Angle, 1);
                ClearResultsForSetting(newRow);
                UpdateExpectedResult(newRow);
                TestSettingsModel.Rows.Add(newRow);
                // AddPagedRow below finds a table entry only if this created a result row for the
                // active fault type.
                TestResultsModel.AddFTRowForSetting(newRow);

                _ignoreAutoRowUpdates = false;

                AddPagedRow(newRow);
                OnPropertyChanged(nameof(HasRows));
                UpdateSymbolsFromRows();

                // Moves the pager to the page holding the new row so it comes into view.
                var setRow = PagedRows.DataSet.Where(x => x.Guid == newRow.Guid).FirstOrDefault();
                if (setRow != null) {
                    PagedRows.ChangePageToShowItem(setRow);
                }
            }
        }

        /// <summary>
        /// Rebuilds all symbols from the table, so only points of the active fault type are drawn.
        /// Each row refreshes its symbol first, and nothing is drawn while the data set is unset
        /// after unload.
        /// </summary>
        public void UpdateSymbolsFromRows() {
            ShotChartData.Symbols.Clear();
            if (PagedRows.DataSet is object) {
                foreach (AlphaPlaneShotSettingsResultsRow row in PagedRows.DataSet) {
                    row.UpdateSymbol();
                    ShotChartData.Symbols.Add(row.Symbol);
                }
                ShotChartData.Symbols.Add(MovingTestArrow);
            }
            OnPropertyChanged(nameof(ShotChartData));
        }

        public ICommand ShowOptionsCommand { get; }
        /// <summary>
        /// Once the options dialog is accepted, moves the active fault type off any type the dialog
        /// disabled.
        /// </summary>
        private void HandleShowOptions(string? b) {
            var dlg = new AlphaPlaneShotOptionsWindow(TestSettingsModel, SettingsModel); ;
            if (dlg.ShowDialog() == true) {
                SetActiveFaultTypeToFirstEnabled();
            }
        }

        /// <summary>
        /// Assigning ActiveFaultType raises SettingsModel_PropertyChanged, which rebuilds the table
        /// and symbols.
        /// </summary>
        private void SetActiveFaultTypeToFirstEnabled() {
            if (!TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(SettingsModel.ActiveFaultType)) {
                SettingsModel.ActiveFaultType = TestSettingsModel.EnabledFaultTypes.GetFirstEnabledOrDefault(SettingsModel.ActiveFaultType);
            }
        }

        public ICommand RowOptionsCommand { get; }
        /// <summary>
        /// Each picker item carries its action in RetVal, which runs only when the picker closes
        /// with true. Run actions are handed to TestService.DoPlayTestCmd rather than run directly.
        /// </summary>
        private void HandleRowOptions(AlphaPlaneShotSettingsResultsRow Row) {
            Controls.Picker picker = new();
            _ = picker.Items.Add(new Controls.PickerItem {
                Text = Properties.Resources.Run,
                RetVal = (Action)(() => {
                    Common.TestService.DoPlayTestCmd(() => { RunRow(Row); });
                }),
                TextBrush = System.Windows.Media.Brushes.Black,
            });
            _ = picker.Items.Add(new Controls.PickerItem {
                Text = Properties.Resources.RunRemaining,
                RetVal = (Action)(() => {
                    Common.TestService.DoPlayTestCmd(() => { RunRowsStartingWithThis(Row); });
                }),
                TextBrush = System.Windows.Media.Brushes.Black,
            });

            _ = picker.Items.Add(new Controls.PickerItem {
                Text = Properties.Resources.Delete,
                RetVal = (Action)(() => { DeleteRow(Row); }),
                TextBrush = System.Windows.Media.Brushes.Red,
            });
            _ = picker.Items.Add(new Controls.PickerItem {
                Text = Properties.Resources.DeleteAll,
                RetVal = (Action)(() => { DeleteAllRows(); }),
                TextBrush = System.Windows.Media.Brushes.Red,
            });
            if (picker.ShowDialog() == true) {
                ((Action)picker.RetVal)();
            }

        }
        /// <summary>
        /// After confirmation, removes the setting and its result rows with handlers muted, then
        /// takes just this row out of the table instead of rebuilding it.
        /// </summary>
        private void DeleteRow(AlphaPlaneShotSettingsResultsRow Row) {
            Controls.Picker picker = new Controls.Picker();
            picker.Prompt = Properties.Resources.AreYouSure;
            _ = picker.Items.Add(new Controls.PickerItem {
                Text = Properties.Resources.YesDeleteThisTestPoint,
                RetVal = (Action)(() => { 
                    _ignoreAutoRowUpdates = true;
                    TestSettingsModel.Rows.Remove(Row.Setting);
                    TestResultsModel.RemoveRowsForSetting(Row.Setting);
                    _ignoreAutoRowUpdates = false;
                    PagedRows.DataSet.Remove(Row);
                    UpdateSymbolsFromRows();
                }),
                TextBrush = System.Windows.Media.Brushes.Black,
            });
            if (picker.ShowDialog() == true) {
                ((Action)picker.RetVal)();
            }
        }

        /// <summary>
        /// After confirmation, empties settings, results and the table; unlike DeleteRow the
        /// handlers stay live, so the clears also trigger rebuilds.
        /// </summary>
        private void DeleteAllRows() {
            Controls.Picker picker = new Controls.Picker();
            picker.Prompt = Properties.Resources.AreYouSure;
            _ = picker.Items.Add(new Controls.PickerItem {
                Text = Properties.Resources.YesDeleteAllTestPoints,
                RetVal = (Action)(() => { 
                    TestSettingsModel.Rows.Clear();
                    TestResultsModel.Rows.Clear();
                    PagedRows.DataSet.Clear();
                    UpdateSymbolsFromRows();
                }),
                TextBrush = System.Windows.Media.Brushes.Black,
            });
            if (picker.ShowDialog() == true) {
                ((Action)picker.RetVal)();
            }
        }

        /// <summary>
        /// Plays only the result shown in this row, for the fault type active when the row was
        /// built.
        /// </summary>
        private void RunRow(AlphaPlaneShotSettingsResultsRow Row) {
            var lst = new List<AlphaPlaneShotRowResultsModel>();
            lst.Add(Row.Result);
            PlayTests(lst);
        }

        /// <summary>
        /// Plays this row and every later one in table order, across pages; with five rows and the
        /// third chosen, rows three to five run.
        /// </summary>
        private void RunRowsStartingWithThis(AlphaPlaneShotSettingsResultsRow Row) {
            var idx = PagedRows.DataSet.IndexOf(Row);
            var processed = PagedRows.DataSet.Skip(idx).ToList();
            var lst = processed.Select(x => (x.Result)).ToList();
            PlayTests(lst);
        }

        /// <summary>
        /// The shared toolbar hides its finish button and shows the fault type button for this
        /// test.
        /// </summary>
        public bool SupportsFinishButton => false;
        public bool SupportsFaultTypeButton => true;

        public string TestName { get => TestSettingsModel.TestName; set => TestSettingsModel.TestName = value; }
        public EnabledFaultTypes EnabledFaultTypes => TestSettingsModel.EnabledFaultTypes;
        public BinaryInputSettingsModel BinaryInput => TestSettingsModel.BinaryInput;

        /// <summary>
        /// Banner text that TestExecUIUpdateCallback replaces with countdowns during a shot and
        /// restores at the fault and done stages.
        /// </summary>
        private string _abortButtonText = Properties.Resources.ABORT_Banner_Text;
        public string AbortButtonText {
            get => _abortButtonText;
            set => SetProperty(ref _abortButtonText, value);
        }

        /// <summary>
        /// Plays the active fault type's results in result list order and does nothing when there
        /// are none.
        /// </summary>
        public void OnPlayButton() {
            var lst = TestResultsModel.Rows.Where(x => x.FaultType == SettingsModel.ActiveFaultType).ToList();
            if (lst is object && lst.Count > 0) {
                PlayTests(lst);
            }
        }

        /// <summary>
        /// Plays results of all enabled fault types, ordered by fault type.
        /// </summary>
        public void OnPlayAll() {
            var lst = TestResultsModel.Rows.Where(x => TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType)).OrderBy(x => x.FaultType).ToList();
            PlayTests(lst);
        }

        /// <summary>
        /// As OnPlayAll, but leaves out results that already passed.
        /// </summary>
        public void OnPlayAllRemaining() {
            var lst = TestResultsModel.Rows.Where(x => (x.PassFail != PassFailTypes.Pass) && TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType)).OrderBy(x => x.FaultType).ToList();
            PlayTests(lst);
        }

        public void OnFinishButton() {
        }

        public PassFailTypes GetOverallPassFailType() {
            return GetOverallPassFailType(TestSettingsModel, TestResultsModel);
        }

        /// <summary>
        /// Folds the PassFail values of one fault type's results into a single verdict through
        /// OverallPassFailConverter.
        /// </summary>
        public PassFailTypes GetPassFailForFaultType(FaultTypes FT) {
            OverallPassFailConverter converter = new();
            return (PassFailTypes)converter.Convert(TestResultsModel.Rows.Where(x => x.FaultType == FT).Select(ftr => (object)ftr.PassFail).ToArray(), typeof(PassFailTypes), default(object), System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Static so a verdict can be computed from the models alone; only results of enabled fault
        /// types count.
        /// </summary>
        public static PassFailTypes GetOverallPassFailType(AlphaPlaneShotSettingsModel Settings, AlphaPlaneShotResultsModel Results) {
            OverallPassFailConverter converter = new();
            return (PassFailTypes)converter.Convert(Results.Rows.Where(x => Settings.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType)).Select(ftr => (object)ftr.PassFail).ToArray(), typeof(PassFailTypes), default(object), System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Each item's RetVal is the set of results to reset. The first is a deferred query that is
        /// read when enumerated, after the picker closes; the second is the whole list.
        /// </summary>
        public void DeleteActiveResults() {
            Controls.Picker picker = new();
            _ = picker.Items.Add(new Controls.PickerItem {
                Text = Properties.Resources.ActiveFaultTypeOnly,
                RetVal = TestResultsModel.Rows.Where(x => x.FaultType == SettingsModel.ActiveFaultType),
                TextBrush = System.Windows.Media.Brushes.Black,
            });
            _ = picker.Items.Add(new Controls.PickerItem {
                Text = Properties.Resources.AllFaultTypes,
                RetVal = TestResultsModel.Rows,
                TextBrush = System.Windows.Media.Brushes.Black,
            });
            if (picker.ShowDialog() == true) {
                foreach (AlphaPlaneShotRowResultsModel Row in (IEnumerable<AlphaPlaneShotRowResultsModel>)picker.RetVal) {
                    Row.Init();
                }
            }
        }

        public void DeleteAllResults() {
            foreach (var r in TestResultsModel.Rows) {
                r.Init();
            }
        }

        /// <summary>
        /// Plays the listed results in order, one shot each, recording trip status and time. An
        /// abort stops the loop at the next row. Rows with zero ratio, or whose currents exceed the
        /// driver limits, are reset and skipped with a status message. LineDiff_EndTest then
        /// reports the overall verdict.
        /// </summary>
        private void PlayTests(List<AlphaPlaneShotRowResultsModel> FTRowsToRun) {
            // The characteristic is read afresh, so a run started before the page has loaded (a
            // retest) or after a script changed it judges the points against the current settings.
            App.DispatchInvoke(() => UpdateShotChartPoints());

            Driver.LineDiff_StartTest(nameof(Views.AlphaPlaneShot));
            Driver.Configure(BinaryInput, 6);
            // Fault duration is computed once and shared by every shot of this run.
            var faultDurationMs = LineDiffController.DiffMath.CalcTimingFaultDurationMs();

            foreach (var row in FTRowsToRun) {

                if (Driver.IsAborted)
                    break;

                Driver.IsSimulateContact = false;
                // Assigning the row's fault type rebuilds the table for it through
                // SettingsModel_PropertyChanged, so the lookup below can find this result's table
                // entry.
                SettingsModel.ActiveFaultType = row.FaultType;
                row.Init();

                // Prefers the table's own row so the visible entry updates live. Without one, a
                // detached row is built so the shot still runs. A result whose setting is gone is
                // skipped.
                AlphaPlaneShotSettingsResultsRow? tableRow = default;
                var setMatch = GetSettingRowForResult(row);
                if (setMatch != null) {
                    if (PagedRows.DataSet is object) {
                        tableRow = PagedRows.DataSet.Where(x => x.Guid == row.SettingsGuid).FirstOrDefault();
                    }
                    tableRow ??= new AlphaPlaneShotSettingsResultsRow(setMatch, row);
                    if (tableRow.Ratio == 0) {
                        App.LogMsg("Cannot run AlphaPlane test at 0 ratio");
                        App.LineDiffController.LineDiff_SetStatusText(Properties.Resources.Status_CannotTestAtZero);
                        row.Init();
                        continue;
                    }

                    // Prefault is a balanced three-phase (FT_ABC) load at the prefault level, with
                    // set A then set B appended into one array.
                    var prefaultSetA = new Driver.VectorArray(3);
                    var prefaultSetB = new Driver.VectorArray(3);
                    LineDiffController.DiffMath.CalcStabCurrents(FaultTypes.FT_ABC, SettingsModel.PrefaultLevelPct, prefaultSetA, prefaultSetB);
                    var preFaults = new Driver.VectorArray();
                    preFaults.Append(prefaultSetA, 0, 3, true);
                    preFaults.Append(prefaultSetB, 0, 3, true);

                    var faultVectors = CalcFaultVectors(tableRow.FaultType, tableRow.Ratio, tableRow.Angle);
                    // Both fault and prefault currents must pass the driver limits for their own
                    // durations before anything is output.
                    if (!Driver.ValidateCurrentVectors(faultVectors, faultDurationMs) || !Driver.ValidateCurrentVectors(preFaults, SettingsModel.PrefaultTimeMs)) {
                        App.LineDiffController.LineDiff_SetStatusText(Properties.Resources.Status_ErrorTestValuesExceedMaxCurrent);
                        row.Init();
                        continue;
                    }

                    // Judged again against the slope rebuilt at the start of the run.
                    App.DispatchInvoke(() => { UpdateExpectedResult(setMatch); });

                    tableRow.TripStatus = TripStatusTypes.TestInProgress;
                    tableRow.UpdateSymbol();
                    OnPropertyChanged(nameof(ShotChartData));

                    tableRow.IsSelected = true;

                    Driver.IsSimulateContact = false;
                    App.DispatchInvoke(() => { PagedRows.ChangePageToShowItem(tableRow); });
                    tableRow.ExpectedTripStatus = tableRow.ExpectedResult;
                    // The maximum trip time is the result row's expected time, plus that time
                    // scaled by TripTimeTolerancePct, plus TripTimeToleranceAbs converted from ms.
                    // With 0.030 s, 10 % and 5 ms that is 0.038 s.
                    if (tableRow.ExpectedTripStatus == TripStatusTypes.Trip) {
                        tableRow.ExpectedTripTimeS = SettingsModel.TripTimeMs / 1000.0f;
                        tableRow.MaximumTripTimeS = row.ExpectedTripTimeS + (row.ExpectedTripTimeS * (SettingsModel.TripTimeTolerancePct / 100.0f)) + (SettingsModel.TripTimeToleranceAbs / 1000.0f);
                    } else {
                        tableRow.ExpectedTripTimeS = 0;
                        tableRow.MaximumTripTimeS = 0;
                    }
                    tableRow.MeasuredTripTimeS = 0;

                    // Every output is off once the fault ends.
                    var afterFaultCurrents = new Driver.VectorArray(6);
                    afterFaultCurrents.AllOnOff(false);

                    var execTest = new Driver.DriverTestExecution(Driver);
                    // One call covers prefault, fault and post-fault. Progress goes to
                    // TestExecUIUpdateCallback with the table row as callback data.
                    var shotResult = execTest.DoShot(new() { PrefaultCurrents = preFaults, PreTestPrefaultMs = SettingsModel.PrefaultTimeMs, FaultMs = (int)faultDurationMs, FaultCurrents = faultVectors, PostFaultCurrents = afterFaultCurrents, OnUIUpdateCallback = TestExecUIUpdateCallback, CallbackData = tableRow, IsPhaseResetEnabled = TestSettingsModel.IsPhaseResetEnabled });
                    // Outcomes in priority order: an abort discards the shot, a closed contact
                    // records a trip with its time, a simulated contact counts as a trip without a
                    // time, and anything else is no trip with the reported time.
                    if (Driver.IsAborted) {
                        row.MeasuredTripTimeS = 0;
                        row.TripStatus = TripStatusTypes.NotDefinedOrTested;
                    } else if (shotResult.IsContactClosed) {
                        row.MeasuredTripTimeS = shotResult.TripTimeMs / 1000.0;
                        row.TripStatus = TripStatusTypes.Trip;
                    } else if (Driver.IsSimulateContact) {
                        Driver.IsSimulateContact = false;
                        row.TripStatus = TripStatusTypes.Trip;
                    } else {
                        row.MeasuredTripTimeS = shotResult.TripTimeMs / 1000.0;
                        row.TripStatus = TripStatusTypes.NoTrip;
                    }
                    // Outputs are switched off after a completed shot; this is skipped after an
                    // abort.
                    if (!Driver.IsAborted) {
                        Driver.AllOff();
                    }

                    tableRow.IsSelected = false;
                    MovingTestArrow.Visibility = Visibility.Collapsed;
                    UpdateSymbolsFromRows();
                }
            }

            Driver.LineDiff_EndTest(Views.AlphaPlaneShot.ToString(), GetOverallPassFailType(), TestName);

        }

        /// <summary>
        /// Updates the abort banner per stage: seconds left in the IRIG wait and milliseconds left
        /// in prefault. In the fault stage, elapsed time is copied into the table row's measured
        /// trip time so it counts up live.
        /// </summary>
        private void TestExecUIUpdateCallback(Driver.DriverShotTestExecutionCallbackInfo e) {
            switch (e.State) {
                case RtmsApp.Driver.DriverTestExecutionState.IRIG:
                    AbortButtonText = string.Format(Properties.Resources.Abort_IRIGCountDown_SecondsRemaining_Fmt, e.TimeRemainingOrElapsedMs / 1000);
                    break;
                case RtmsApp.Driver.DriverTestExecutionState.Prefault:
                    AbortButtonText = string.Format(Properties.Resources.Abort_PrefaultCountdown_MsRemaining_Fmt, e.TimeRemainingOrElapsedMs);
                    break;
                case RtmsApp.Driver.DriverTestExecutionState.Fault:
                    AbortButtonText = Properties.Resources.ABORT_Banner_Text;
                    if (e.CallbackData is AlphaPlaneShotSettingsResultsRow tableRow) {
                        tableRow.MeasuredTripTimeS = e.TimeRemainingOrElapsedMs / 1000.0;
                    }
                    break;
                case RtmsApp.Driver.DriverTestExecutionState.Done:
                    AbortButtonText = Properties.Resources.ABORT_Banner_Text;
                    break;
            }
        }

        /// <summary>
        /// Builds the fault currents for one point: set A and set B from the alpha plane math for
        /// the given ratio and angle, appended in the same order as the prefault.
        /// </summary>
        private Driver.VectorArray CalcFaultVectors(FaultTypes FaultType, double Ratio, double Angle) {
            var setA = new Driver.VectorArray(3);
            var setB = new Driver.VectorArray(3);
            LineDiffController.DiffMath.CalcAlphaPlaneCurrents(FaultType, (float)Ratio, (float)Angle, setA, setB);
            var faultVectors = new Driver.VectorArray();
            faultVectors.Append(setA, 0, 3, true);
            faultVectors.Append(setB, 0, 3, true);
            return faultVectors;
        }
        /// <summary>
        /// Assigns and raises PropertyChanged only when the value differs, running onChanged in
        /// between; returns whether it changed.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action? onChanged = null) {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
