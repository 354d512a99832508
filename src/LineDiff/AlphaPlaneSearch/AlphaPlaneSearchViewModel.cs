/*
 * Holds the state and commands for an alpha-plane search test page, where each test line runs from
 * a point inside the slope characteristic to a point outside it, and the relay's operate point is
 * searched for along that line. Lines are added by two chart clicks or edited through dialogs;
 * each is stored as a setting row, result rows are matched to it by Guid and fault type, and
 * PagedRows joins them for the active fault type. PlayTests drives the driver through a ramp per
 * result row, using either a 20-step linear ramp or a bisection callback, and records the operate
 * point as ratio and angle. The result is then checked against the tolerance shapes around the
 * characteristic. _ignoreAutoRowUpdates suppresses the automatic table and chart rebuilds while
 * several collections change in one step. OnViewLoaded must run before the row events are hooked,
 * and OnViewUnloaded removes them again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LiveChartsCore.Geo;
using MeggerSpace;
using RtmsApp.Common;
using RtmsApp.Controls;
using RtmsApp.Driver;
using RtmsApp.LineDiff.Common;
using RtmsApp.LineDiff.Settings;
using RtmsApp.Properties;
using RtmsApp.Settings;
using RtmsApp.Tools;
using Vector = System.Windows.Vector;

namespace RtmsApp.LineDiff.AlphaPlaneSearch
{
    /// <summary>
    /// Implements the test page contract for the line differential screens and raises change
    /// notifications so the chart and table can rebind; every chart refresh is signalled by raising
    /// PropertyChanged for SlopeChartData.
    /// </summary>
    class AlphaPlaneSearchViewModel : IDiffTestView, INotifyPropertyChanged
    {
        #region --- class CallbackInfo ---------------------------------------------------------

        /// <summary>
        /// Per-row state for the linear ramp. The same instance is passed as CallbackData, mutated
        /// on every ramp callback and read back after the ramp, when PlayTests takes its Operate
        /// point as the measured result.
        /// </summary>
        class LinearRampCallbackInfo
        {
            public AlphaPlaneSearchSettingsResultsRow Row;
            /// <summary>
            /// Current test point in Cartesian alpha-plane coordinates; it starts at RampStart and
            /// moves toward RampStop one Increment at a time.
            /// </summary>
            public Point Operate;
            public Point RampStart;
            public Point RampStop;
            /// <summary>
            /// One twentieth of the test line, set in the Start state; for a line from (1,0) to
            /// (3,0) it is (0.1,0).
            /// </summary>
            public Vector Increment;
        }

        /// <summary>
        /// Per-row state for the bisection search. P1 and P2 bracket the operate boundary, and
        /// Operate is the point applied on the current shot.
        /// </summary>
        class BinarySearchCallbackInfo
        {
            public AlphaPlaneSearchSettingsResultsRow Row;
            public Point Operate;
            /// <summary>
            /// Last point tested without a trip: the no-operate side of the bracket.
            /// </summary>
            public Point P1;
            /// <summary>
            /// Last point tested with a trip: the operate side of the bracket, starting at Max.
            /// </summary>
            public Point P2;
            /// <summary>
            /// Set to the inside end of the test line, where BinarySearchCalcCallback reports an
            /// error if the relay operates.
            /// </summary>
            public Point Min; // start ratio, start angle
            /// <summary>
            /// Set to the outside end of the test line, where the relay is expected to operate.
            /// </summary>
            public Point Max; // end ratio, end angle
        }

        #endregion

        #region --- Members --------------------------------------------------------------------

        /// <summary>
        /// Set true while a method changes several row collections in a row, so the collection and
        /// result handlers do not rebuild the table and symbols after each change; the method then
        /// updates PagedRows itself.
        /// </summary>
        private bool _ignoreAutoRowUpdates = false; // do not update the paged data set when auto row updates occur
        /// <summary>
        /// Its DataSet is replaced in UpdatePagedDataSet and set to null in OnViewUnloaded, so code
        /// that walks it must allow for null.
        /// </summary>
        public PaginatedObservableCollection<AlphaPlaneSearchSettingsResultsRow> PagedRows { get; } = new PaginatedObservableCollection<AlphaPlaneSearchSettingsResultsRow>();

        /// <summary>
        /// Its three items are added in the constructor in the order characteristic, lower
        /// tolerance shape, upper tolerance shape; its symbols are rebuilt in
        /// UpdateSymbolsFromRows.
        /// </summary>
        public ChartData SlopeChartData { get; set; } = new ChartData();
        public ChartDataItem SlopeChartPoints { get; set; } = new ChartDataItem() { StrokeColor = Brushes.Yellow };
        public ChartDataItem SlopeMinChartPoints { get; set; } = new ChartDataItem() { StrokeColor = Brushes.Red, StrokeThickness = 0.5 };
        public ChartDataItem SlopeMaxChartPoints { get; set; } = new ChartDataItem() { StrokeColor = Brushes.Red, StrokeThickness = 0.5 };
        /// <summary>
        /// Shown at the point being applied during a ramp and coloured by the row's current pass or
        /// fail; it is hidden again after each row.
        /// </summary>
        public ChartDataSymbol MovingTestArrow { get; set; } = new ChartDataSymbol() { SymbolType = ChartDataSymbolTypes.Arrow, Visibility = Visibility.Collapsed, RotationDeg = 180, LineStrokeThickness = 2.5, Size = 8, SymbolStrokeThickness = 2 };
        /// <summary>
        /// Marks the first click of a test line that has not been completed yet.
        /// </summary>
        public ChartDataSymbol FirstClickPointSymbol { get; set; } = new ChartDataSymbol() { SymbolType = ChartDataSymbolTypes.Circle, Visibility = Visibility.Collapsed, LineStrokeThickness = 2.5, SymbolStrokeThickness = 2, FillColor = Brushes.Yellow, StrokeColor = Brushes.Yellow };

        /// <summary>
        /// Null while waiting for the first click of a line; holds the rounded first point until
        /// the second click ends the line or discards it.
        /// </summary>
        private Point? _firstClickPoint = null;

        #endregion

        #region --- Constructors ---------------------------------------------------------------

        /// <summary>
        /// Only the SettingsModel subscription is made here; the row collections are hooked in
        /// OnViewLoaded, so their changes are not tracked before the view loads.
        /// </summary>
        public AlphaPlaneSearchViewModel(SettingsModel SettingsModel, AlphaPlaneSearchSettingsModel TestSettings, AlphaPlaneSearchResultsModel TestResults, IDriver Driver)
        {
            this.SettingsModel = SettingsModel;
            TestSettingsModel = TestSettings;
            TestResultsModel = TestResults;
            this.Driver = Driver;

            // Unlike the row handlers, this subscription is not removed in OnViewUnloaded.
            SettingsModel.PropertyChanged += SettingsModel_PropertyChanged;
            // The name box and the toolbar show the test name as loaded or set by a script.
            TestSettingsModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TestName)) OnPropertyChanged(nameof(TestName)); };

            // The string argument of ShowOptionsCommand is passed through to HandleShowOptions,
            // which does not use it.
            ShowOptionsCommand = new RelayCommand<string>(HandleShowOptions);
            RowOptionsCommand = new RelayCommand<AlphaPlaneSearchSettingsResultsRow>(HandleRowOptions);

            // Added in this order: characteristic, lower tolerance shape, upper tolerance shape.
            SlopeChartData.Items.Add(SlopeChartPoints);
            SlopeChartData.Items.Add(SlopeMinChartPoints);
            SlopeChartData.Items.Add(SlopeMaxChartPoints);
        }

        /// <summary>
        /// The table pairs each setting with its result for the active fault type, so a change of
        /// fault type requires a rebuild of the rows and the symbols drawn from them. PlayTests
        /// sets ActiveFaultType while it runs, so the rebuild is routed through App.DispatchInvoke.
        /// </summary>
        private void SettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(RtmsApp.LineDiff.Settings.SettingsModel.ActiveFaultType):
                    App.DispatchInvoke(() => { UpdatePagedDataSet(); UpdateSymbolsFromRows(); });
                    break;
            }
        }

        /// <summary>
        /// Keeps the per-row PropertyChanged subscriptions in step with the collection. A replaced
        /// item is listed in both OldItems and NewItems, so it is unhooked and then hooked. A Reset
        /// event, raised by Clear, carries neither list, so only the rebuild below runs.
        /// </summary>
        private void SettingRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var x in e.OldItems)
                {
                    var item = x as AlphaPlaneSearchRowSettingsModel;
                    if (item != null)
                    {
                        item.PropertyChanged -= SettingRow_PropertyChanged;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var x in e.NewItems)
                {
                    var item = x as AlphaPlaneSearchRowSettingsModel;
                    if (item != null)
                    {
                        item.PropertyChanged += SettingRow_PropertyChanged;
                    }
                }
            }

            // While _ignoreAutoRowUpdates is set, the caller adds or removes the matching
            // PagedRows entry itself.
            if (!_ignoreAutoRowUpdates)
            {
                UpdatePagedDataSet();
                UpdateSymbolsFromRows();
            }
        }

        /// <summary>
        /// Takes no action beyond the type check; a changed test line reaches the chart through
        /// EditRow instead.
        /// </summary>
        private void SettingRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var SettingModel = sender as AlphaPlaneSearchRowSettingsModel;
            if (SettingModel == null) return;
        }
        /// <summary>
        /// Mirrors SettingRows_CollectionChanged for the result collection, so result rows added by
        /// AddFTRowForSetting or removed by RemoveRowsForSetting gain or lose the
        /// ResRow_PropertyChanged hook.
        /// </summary>
        private void ResultRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var x in e.OldItems)
                {
                    var item = x as AlphaPlaneSearchRowResultsModel;
                    if (item != null)
                    {
                        item.PropertyChanged -= ResRow_PropertyChanged;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var x in e.NewItems)
                {
                    var item = x as AlphaPlaneSearchRowResultsModel;
                    if (item != null)
                    {
                        item.PropertyChanged += ResRow_PropertyChanged;
                    }
                }
            }

            if (!_ignoreAutoRowUpdates)
            {
                UpdatePagedDataSet();
                UpdateSymbolsFromRows();
            }
        }

        /// <summary>
        /// Result changes only alter symbols, not which rows exist, so the table is not rebuilt.
        /// During a run the ramp callbacks and PlayTests redraw the chart themselves, so this
        /// handler does nothing then.
        /// </summary>
        private void ResRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_ignoreAutoRowUpdates == false)
            {
                if (!Driver.IsTestRunning)
                {
                    UpdateSymbolsFromRows(); // updates critical visuals including test result symbols for results done in test results screen.
                }
            }
        }

        /// <summary>
        /// Turns the row's polar start and end into Cartesian points, intersects that segment with
        /// the characteristic geometry, and stores the first intersection in polar form as the
        /// expected operate point. For example, with start ratio 1 at 0° and end ratio 3 at 0°, the
        /// segment runs from (1,0) to (3,0); if the boundary crosses at x = 2, the expected values
        /// become 2 at 0°. When there is no intersection, the previous expected values stay.
        /// </summary>
        private void UpdateRowMinMaxExpected(AlphaPlaneSearchRowSettingsModel Row)
        {
            if (SlopeChartPoints.Geometry == null) return; // no line loaded.
            var start = MathExtensions.FromPolarDegrees(new Point(), Row.StartRatio, Row.StartRatioAngle);
            var end = MathExtensions.FromPolarDegrees(new Point(), Row.EndRatio, Row.EndRatioAngle);
            var points = MathExtensions.GetIntersectionPoints(SlopeChartPoints.Geometry, new LineGeometry(start, end));
            if (points.Length > 0)
            {
                (Row.ExpectedRatio, Row.ExpectedRatioAngle) = MathExtensions.ToPolar(points[0]);
            }
        }


        #endregion

        #region --- Interface IDiffTestView Implementation
        /// <summary>
        /// Counts result rows of every fault type, not the paged rows, so it can be true while the
        /// table for the active fault type is empty.
        /// </summary>
        public bool HasRows => TestResultsModel.Rows.Count > 0;
        public SettingsModel SettingsModel { get; protected set; }
        public AlphaPlaneSearchSettingsModel TestSettingsModel { get; }
        private AlphaPlaneSearchResultsModel TestResultsModel { get; }
        public IDriver Driver { get; protected set; }
        /// <summary>
        /// Order matters here. The active fault type is made valid first, so the table joins on an
        /// enabled type. The handlers are hooked before the first rebuild. UpdateSymbolsFromRows
        /// runs last because it reads PagedRows.DataSet and the characteristic set by
        /// UpdateSlopeChartPoints.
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
            foreach (var row in TestSettingsModel.Rows)
            {
                row.PropertyChanged += SettingRow_PropertyChanged;
            }

            UpdatePagedDataSet();
            UpdateSlopeChartPoints();
            UpdateSymbolsFromRows();
            // A half-finished two-click line from an earlier visit is discarded.
            _firstClickPoint = null;
            FirstClickPointSymbol.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Builds a new collection rather than clearing the old one, so any view bound to DataSet
        /// sees a replacement. A setting with no result row for the active fault type gets no table
        /// row.
        /// </summary>
        private void UpdatePagedDataSet()
        {
            PagedRows.DataSet = new ObservableCollection<AlphaPlaneSearchSettingsResultsRow>();
            foreach (var set in TestSettingsModel.Rows)
            {
                AddPagedRow(set);
            }
            OnPropertyChanged(nameof(HasRows));
        }
        /// <summary>
        /// Adds nothing when the setting has no result for the active fault type, so the table can
        /// hold fewer rows than TestSettingsModel.Rows.
        /// </summary>
        private void AddPagedRow(AlphaPlaneSearchRowSettingsModel Set)
        {
            var res = GetResultRowForSetting(Set, SettingsModel.ActiveFaultType);
            if (res != null)
            {
                PagedRows.DataSet.Add(new AlphaPlaneSearchSettingsResultsRow(SettingsModel, TestSettingsModel, Set, res));
            }
        }

        /// <summary>
        /// Returns null when the setting behind a result has been removed; PlayTests then skips
        /// that result.
        /// </summary>
        private AlphaPlaneSearchRowSettingsModel GetSettingRowForResult(AlphaPlaneSearchRowResultsModel Res)
        {
            return TestSettingsModel.Rows.Where(set => (set.Guid == Res.SettingsGuid)).FirstOrDefault();
        }

        /// <summary>
        /// Matches on both Guid and fault type; when several rows match, only the first is used.
        /// </summary>
        private AlphaPlaneSearchRowResultsModel GetResultRowForSetting(AlphaPlaneSearchRowSettingsModel Set, FaultTypes Ft)
        {
            return TestResultsModel.Rows.Where(res => ((res.SettingsGuid == Set.Guid) && (res.FaultType == Ft))).FirstOrDefault();
        }

        /// <summary>
        /// Resets the results of this setting for every fault type, not just the active one,
        /// because a changed test line makes all of them stale.
        /// </summary>
        private void ClearResultsForSetting(AlphaPlaneSearchRowSettingsModel Setting)
        {
            TestResultsModel.Rows.Where(x => x.SettingsGuid == Setting.Guid).ToList().ForEach(res => res.Init());
        }

        /// <summary>
        /// A null DataSet makes UpdateSymbolsFromRows leave the symbol list empty. The handlers
        /// removed here are the ones hooked in OnViewLoaded.
        /// </summary>
        public void OnViewUnloaded()
        {
            PagedRows.DataSet = null;

            TestResultsModel.Rows.CollectionChanged -= ResultRows_CollectionChanged;
            TestSettingsModel.Rows.CollectionChanged -= SettingRows_CollectionChanged;
            foreach (var row in TestResultsModel.Rows)
            {
                row.PropertyChanged -= ResRow_PropertyChanged;
            }
            foreach (var row in TestSettingsModel.Rows)
            {
                row.PropertyChanged -= SettingRow_PropertyChanged;
            }
        }

        /// <summary>
        /// The tolerance band is a fixed distance from the characteristic: AlphaPlaneRadius times
        /// CurrentTolerancePct / 100. With a radius of 10 and 5 %, both tolerance shapes lie 0.5
        /// from the slope shape.
        /// </summary>
        public void UpdateSlopeChartPoints()
        {
            SlopeChartPoints.Geometry = LineDiffController.DiffMath.CalcSlope();
            var tolpct = SettingsModel.CurrentTolerancePct / 100.0;
            var tolMag = SettingsModel.AlphaPlaneRadius * tolpct;
            (SlopeMinChartPoints.Geometry, SlopeMaxChartPoints.Geometry) = MathExtensions.CreateMinMaxShapes(SlopeChartPoints.Geometry, tolMag);
            OnPropertyChanged(nameof(SlopeChartData));
        }

        /// <summary>
        /// A test line takes two clicks: the first must fall inside the characteristic and the
        /// second outside it. Points are rounded to one decimal first, so (1.234, -0.456) becomes
        /// (1.2, -0.5), and the inside test uses the rounded point. Nothing happens until the
        /// characteristic is loaded.
        /// </summary>
        public void AddRowFromClick(Point ChartPoint)
        {
            if (SlopeChartPoints.Geometry == null) return;
            ChartPoint.X = Math.Round(ChartPoint.X, 1);
            ChartPoint.Y = Math.Round(ChartPoint.Y, 1);

            if (!_firstClickPoint.HasValue) // first click - this is the first of two points of the line
            {
                if (SlopeChartPoints.Geometry.FillContains(ChartPoint, 0.0001, ToleranceType.Absolute))
                {
                    _firstClickPoint = ChartPoint;
                    FirstClickPointSymbol.StartPoint = ChartPoint;
                    FirstClickPointSymbol.SymbolLocationPoint = ChartPoint;
                    FirstClickPointSymbol.Visibility = Visibility.Visible;
                    OnPropertyChanged(nameof(SlopeChartData));
                }
                else
                {
                    // An outside first click only sets a status message; no point is kept.
                    App.LineDiffController.LineDiff_SetStatusText(Resources.AlphaPlane_FirstPointOfLineInside);
                }
            }
            else // second click
            {
                if (SlopeChartPoints.Geometry.FillContains(ChartPoint, 0.0001, ToleranceType.Absolute) == false)
                {
                    // Adding the setting and its result rows would each trigger a full table
                    // rebuild, so both are suppressed and the single new row is appended below.
                    _ignoreAutoRowUpdates = true;
                    var (startR, startA) = MathExtensions.ToPolar(_firstClickPoint.Value);
                    var (endR, endA) = MathExtensions.ToPolar(ChartPoint);

                    var newRow = new AlphaPlaneSearchRowSettingsModel() { StartRatio = startR, StartRatioAngle = startA, EndRatio = endR, EndRatioAngle = endA };
                    // The expected point is filled in before the row joins the collection, so the
                    // row already carries it when it is shown.
                    UpdateRowMinMaxExpected(newRow);
                    TestSettingsModel.Rows.Add(newRow);
                    TestResultsModel.AddFTRowForSetting(newRow);

                    _ignoreAutoRowUpdates = false;

                    // Appends only when a result exists for the active fault type, which is why
                    // the lookup below can return null.
                    AddPagedRow(newRow);
                    OnPropertyChanged(nameof(HasRows));
                    _firstClickPoint = null;
                    FirstClickPointSymbol.Visibility = Visibility.Collapsed;
                    UpdateSymbolsFromRows();

                    var row = PagedRows.DataSet.Where(x => x.Guid == newRow.Guid).FirstOrDefault();
                    if (row != null)
                    {
                        // The new row may land on a later page, so the pager is moved to it.
                        PagedRows.ChangePageToShowItem(row);
                    }
                }
                else
                {
                    // An inside second click discards the first point as well, so the user starts
                    // the line again.
                    App.LineDiffController.LineDiff_SetStatusText(Resources.AlphaPlane_SecondPointOfLineOutside);
                    _firstClickPoint = null;
                    FirstClickPointSymbol.Visibility = Visibility.Collapsed;
                    OnPropertyChanged(nameof(SlopeChartData));
                }
            }
        }

        /// <summary>
        /// Rebuilds the symbol list from the paged rows: a test line symbol and a result symbol for
        /// each row, followed by the moving arrow and the first-click marker. With a null DataSet
        /// the list stays empty, but the chart is still told to refresh.
        /// </summary>
        public void UpdateSymbolsFromRows() // updates all symbols plus slope chart
        {
            SlopeChartData.Symbols.Clear();
            if (PagedRows.DataSet != null)
            {
                foreach (var row in PagedRows.DataSet)
                {
                    row.UpdateTestLineSymbol();
                    SlopeChartData.Symbols.Add(row.TestLineSymbol);
                    row.UpdateResultSymbol();
                    SlopeChartData.Symbols.Add(row.ResultSymbol);
                }
                SlopeChartData.Symbols.Add(MovingTestArrow);
                SlopeChartData.Symbols.Add(FirstClickPointSymbol);
            }

            OnPropertyChanged(nameof(SlopeChartData));
        }

        public ICommand ShowOptionsCommand { get; }
        /// <summary>
        /// Changing options can disable the fault type that is currently shown, so it is checked
        /// again after the dialog is accepted.
        /// </summary>
        private void HandleShowOptions(string b)
        {
            var win = new AlphaPlaneSearchOptionsWindow(TestSettingsModel, SettingsModel);
            if (win.ShowDialog() == true)
            {
                SetActiveFaultTypeToFirstEnabled();
                UpdateSymbolsFromRows();
            }
        }

        /// <summary>
        /// Leaves ActiveFaultType alone when it is already enabled; otherwise the first enabled
        /// type replaces it, with the current value passed as the fallback.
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
        /// <summary>
        /// Each picker entry carries its action as RetVal, and the chosen one runs after the dialog
        /// closes. The run entries go through TestService.DoPlayTestCmd instead of calling
        /// PlayTests directly.
        /// </summary>
        private void HandleRowOptions(AlphaPlaneSearchSettingsResultsRow Row)
        {
            var x = new Picker();
            x.Items.Add(new PickerItem { Text = Resources.Edit, RetVal = new Action(() => EditRow(Row)), TextBrush = Brushes.Black });
            x.Items.Add(new PickerItem { Text = Resources.Run, RetVal = new Action(() => { TestService.DoPlayTestCmd(() => RunRow(Row)); }), TextBrush = Brushes.Black });
            x.Items.Add(new PickerItem { Text = Resources.RunRemaining, RetVal = new Action(() => TestService.DoPlayTestCmd(() => RunRowsStartingWithThis(Row))), TextBrush = Brushes.Black });
            x.Items.Add(new PickerItem { Text = Resources.Delete, RetVal = new Action(() => DeleteRow(Row)), TextBrush = Brushes.Red });
            x.Items.Add(new PickerItem { Text = Resources.DeleteAll, RetVal = new Action(() => DeleteAllRows()), TextBrush = Brushes.Red });
            if (x.ShowDialog() == true)
            {
                ((Action)x.RetVal)(); // executes the delegate above from the selected item
            }
        }

        /// <summary>
        /// Only a changed test line invalidates results. The expected point is recomputed against
        /// the current characteristic, the results of every fault type for that setting are reset,
        /// and only this row's symbols are refreshed.
        /// </summary>
        private void EditRow(AlphaPlaneSearchSettingsResultsRow Row)
        {
            var win = new AlphaPlaneSearchRowOptionsWindow(Row);
            if (win.ShowDialog() == true)
            {
                if (win.IsTestLineChanged)
                {
                    UpdateRowMinMaxExpected(Row.Setting);
                    ClearResultsForSetting(Row.Setting);
                    Row.UpdateTestLineSymbol();
                    Row.UpdateResultSymbol();
                    OnPropertyChanged(nameof(SlopeChartData));
                }
            }

        }
        /// <summary>
        /// Removes the setting and its result rows with the automatic rebuild suppressed, then
        /// removes just this table row and redraws the symbols.
        /// </summary>
        private void DeleteRow(AlphaPlaneSearchSettingsResultsRow Row)
        {
            var x = new Picker();
            x.Prompt = Resources.AreYouSure;
            x.Items.Add(new PickerItem { Text = Resources.YesDeleteThisTestPoint, RetVal = new Action(() => { _ignoreAutoRowUpdates = true; TestSettingsModel.Rows.Remove(Row.Setting); TestResultsModel.RemoveRowsForSetting(Row.Setting); _ignoreAutoRowUpdates = false; PagedRows.DataSet.Remove(Row); UpdateSymbolsFromRows(); }), TextBrush = Brushes.Black });
            if (x.ShowDialog() == true)
            {
                ((Action)x.RetVal)(); // executes the delegate above from the selected item
            }
        }

        /// <summary>
        /// The collections are cleared without suppression, so their Reset events rebuild the table
        /// before the explicit clear and symbol refresh run.
        /// </summary>
        private void DeleteAllRows()
        {
            var x = new Picker();
            x.Prompt = Resources.AreYouSure;
            x.Items.Add(new PickerItem { Text = Resources.YesDeleteAllTestPoints, RetVal = new Action(() => { TestSettingsModel.Rows.Clear(); TestResultsModel.Rows.Clear(); PagedRows.DataSet.Clear(); UpdateSymbolsFromRows(); }), TextBrush = Brushes.Black });
            if (x.ShowDialog() == true)
            {
                ((Action)x.RetVal)(); // executes the delegate above from the selected item
            }
        }

        /// <summary>
        /// Runs only the result joined into this table row, which is the one for the active fault
        /// type.
        /// </summary>
        private void RunRow(AlphaPlaneSearchSettingsResultsRow Row)
        {
            var FTRowsToRun = new List<AlphaPlaneSearchRowResultsModel>();
            FTRowsToRun.Add(Row.Result);
            PlayTests(FTRowsToRun);
        }

        /// <summary>
        /// Runs from this row to the end of the whole table, across all pages: with five rows and
        /// this one at index 2, rows 2, 3 and 4 run. If the row is not in DataSet, IndexOf returns
        /// -1 and Skip(-1) skips nothing, so every row runs.
        /// </summary>
        private void RunRowsStartingWithThis(AlphaPlaneSearchSettingsResultsRow Row)
        {
            var FTRowsToRun = PagedRows.DataSet.ToList().Skip(PagedRows.DataSet.IndexOf(Row)).ToList().Select(x => x.Result).ToList();
            PlayTests(FTRowsToRun);
        }

        public bool SupportsFinishButton => false;
        public bool SupportsFaultTypeButton => true;
        public string TestName { get => TestSettingsModel.TestName; set => TestSettingsModel.TestName = value; }
        public EnabledFaultTypes EnabledFaultTypes => TestSettingsModel.EnabledFaultTypes;
        public BinaryInputSettingsModel BinaryInput => TestSettingsModel.BinaryInput;

        /// <summary>
        /// Changed by TestExecUIUpdateCallback during a run to show countdowns, and reset when the
        /// fault stage starts.
        /// </summary>
        private string _abortButtonText = Resources.ABORT_Banner_Text; // default value
        public string AbortButtonText { get => _abortButtonText; set => SetProperty(ref _abortButtonText, value); }
        /// <summary>
        /// Runs only results for the active fault type, and nothing when there are none.
        /// </summary>
        public void OnPlayButton() // runs tests for active fault type
        {
            var FTRowsToRun = TestResultsModel.Rows.Where(x => x.FaultType == SettingsModel.ActiveFaultType).ToList();
            if (FTRowsToRun != null && FTRowsToRun.Count > 0)
            {
                PlayTests(FTRowsToRun);
            }
        }

        /// <summary>
        /// Sorting by fault type keeps each fault type's rows together, so ActiveFaultType changes
        /// only once per group during the run.
        /// </summary>
        public void OnPlayAll() // runs tests for all fault types
        {
            var FTRowsToRun = TestResultsModel.Rows.Where(x => TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType)).OrderBy(x => x.FaultType).ToList();
            PlayTests(FTRowsToRun);
        }

        /// <summary>
        /// Picks every enabled result that is not Pass, which includes rows never run or left
        /// Incomplete.
        /// </summary>
        public void OnPlayAllRemaining() // runs tests for all fault types that are not passing
        {
            var FTRowsToRun = TestResultsModel.Rows.Where(x => (x.PassFail != PassFailTypes.Pass) && TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType)).OrderBy(x => x.FaultType).ToList();
            PlayTests(FTRowsToRun);
        }

        public void OnFinishButton() { }

        public PassFailTypes GetOverallPassFailType()
        {
            return GetOverallPassFailType(TestSettingsModel, TestResultsModel);
        }

        /// <summary>
        /// Combines the pass or fail values of all result rows of one fault type through the same
        /// converter the screen uses for its overall status.
        /// </summary>
        public PassFailTypes GetPassFailForFaultType(FaultTypes FT)
        {
            var converter = new OverallPassFailConverter(); // static converter 
            var ftResults = TestResultsModel.Rows.Where(x => x.FaultType == FT).Select(ftr => (object)ftr.PassFail).ToArray();
            return (PassFailTypes)converter.Convert(ftResults, typeof(PassFailTypes), null, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Static, so an overall result can be computed from the models alone without a view model.
        /// Disabled fault types do not count.
        /// </summary>
        public static PassFailTypes GetOverallPassFailType(AlphaPlaneSearchSettingsModel Settings, AlphaPlaneSearchResultsModel Results)
        {
            var converter = new OverallPassFailConverter(); // static converter 
            var enabledFT = Results.Rows.Where(x => Settings.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType)).Select(ftr => (object)ftr.PassFail).ToArray(); // only those set to /TestResultsModel.Settings.EnabledFaultTypes/
            return (PassFailTypes)converter.Convert(enabledFT, typeof(PassFailTypes), null, System.Globalization.CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// RetVal for the first choice is a deferred LINQ query, so it is evaluated with the
        /// ActiveFaultType in force after the dialog closes. Init resets each chosen result row
        /// rather than removing it.
        /// </summary>
        public void DeleteActiveResults()
        {
            var x = new Picker();

            x.Items.Add(new PickerItem { Text = Resources.ActiveFaultTypeOnly, RetVal = TestResultsModel.Rows.Where(res => res.FaultType == SettingsModel.ActiveFaultType), TextBrush = Brushes.Black });
            x.Items.Add(new PickerItem { Text = Resources.AllFaultTypes, RetVal = TestResultsModel.Rows, TextBrush = Brushes.Black });
            if (x.ShowDialog() == true)
            {
                foreach (AlphaPlaneSearchRowResultsModel item in (IEnumerable<AlphaPlaneSearchRowResultsModel>)x.RetVal) { item.Init(); }
            }
        }

        /// <summary>
        /// Resets every result row of every fault type, including disabled ones, without a prompt.
        /// </summary>
        public void DeleteAllResults()
        {
            foreach (var item in TestResultsModel.Rows) { item.Init(); }
        }

        #endregion

        #region --- Play Tests -----------------------------------------------------------------

        // This is the main method that executes Alpha Plane Search tests.
        private void PlayTests(List<AlphaPlaneSearchRowResultsModel> FTRowsToRun)
        {
            // The characteristic is read afresh, so a run started before the page has loaded (a
            // retest) or after a script changed it tests against the current settings.
            App.DispatchInvoke(() => UpdateSlopeChartPoints());
            // The characteristic was just recalculated, so an empty characteristic stops the run
            // before the driver is started.
            if (SlopeChartPoints.Geometry == null || SlopeChartPoints.Geometry.IsEmpty())
            {
                MessageBox.Show(Resources.NothingToTest);
                return;
            }

            Driver.LineDiff_StartTest(Views.AlphaPlaneSearch.ToString());
            Driver.Configure(BinaryInput, 6);
            // The fault duration is calculated once and used for every row, both for validation
            // and for the ramp.
            var FaultDurationMs = LineDiffController.DiffMath.CalcTimingFaultDurationMs();

            foreach (AlphaPlaneSearchRowResultsModel row in FTRowsToRun)
            {
                // An abort ends the whole run, but LineDiff_EndTest below still reports the
                // overall result.
                if (Driver.IsAborted) break;

                Driver.IsSimulateContact = false;
                SettingsModel.ActiveFaultType = row.FaultType; // if we don't do this the results will not be displayed
                // The result is cleared and then marked Incomplete, so a row that is skipped or
                // stopped part-way does not keep an older pass or fail.
                row.Init();
                row.PassFail = PassFailTypes.Incomplete;
                AlphaPlaneSearchSettingsResultsRow tableRow = null;
                // A result whose setting has been deleted is skipped and stays Incomplete.
                var setMatch = GetSettingRowForResult(row);
                if (setMatch != null)
                {
                    if (PagedRows.DataSet != null)
                    {
                        // When the view is unloaded, DataSet is null, so a table row that is not
                        // bound to the page is built from the setting and result instead.
                        tableRow = PagedRows.DataSet.Where(x => x.Guid == row.SettingsGuid).First();
                    }
                    if (tableRow == null)
                    {
                        tableRow = new AlphaPlaneSearchSettingsResultsRow(SettingsModel, TestSettingsModel, setMatch, row);
                    }
                    // The ramp requires its start inside the characteristic and its end outside
                    // it. The check runs through App.DispatchInvoke, which returns the bool, and a
                    // failing row is cleared and skipped.
                    if (App.DispatchInvoke(() => (!SlopeChartPoints.Geometry.FillContains(tableRow.GetStartPoint(), 0.0001, ToleranceType.Absolute)) || (SlopeChartPoints.Geometry.FillContains(tableRow.GetEndPoint(), 0.0001, ToleranceType.Absolute))))
                    {
                        App.LineDiffController.LineDiff_SetStatusText(Resources.AlphaPlaneTestInsideToOutsideMsgBox);
                        row.Init();
                        continue;
                    }

                    // The prefault currents are always calculated for the three-phase fault type,
                    // whatever the row's own fault type is.
                    FaultTypes ft = FaultTypes.FT_ABC;

                    VectorArray prefaultSetA = new VectorArray(3);
                    VectorArray prefaultSetB = new VectorArray(3);
                    LineDiffController.DiffMath.CalcStabCurrents(ft, SettingsModel.PrefaultLevelPct, prefaultSetA, prefaultSetB);
                    // Layout used for current vectors here: test set A's three vectors, then set
                    // B's.
                    var prefaultCurrents = new VectorArray(0);
                    prefaultCurrents.Append(prefaultSetA, 0, 3);
                    prefaultCurrents.Append(prefaultSetB, 0, 3);

                    // The fault currents at both ends of the line must fit within the fault
                    // duration, and the prefault currents within the prefault time; otherwise the
                    // row is cleared and skipped.
                    if (!ValidateCurrentsForRow(tableRow, FaultDurationMs) || !Driver.ValidateCurrentVectors(prefaultCurrents, SettingsModel.PrefaultTimeMs))
                    {
                        App.LineDiffController.LineDiff_SetStatusText(Resources.Status_ErrorTestValuesExceedMaxCurrent);
                        row.Init();
                        continue;
                    }

                    // The characteristic may have changed since the row was created, so the
                    // expected point is recomputed before the run.
                    App.DispatchInvoke(() => UpdateRowMinMaxExpected(setMatch));
                    tableRow.UpdateResultSymbol();
                    tableRow.IsSelected = true;

                    Driver.IsSimulateContact = false;
                    App.DispatchInvoke(() => PagedRows.ChangePageToShowItem(tableRow));

                    Point rampStart = tableRow.GetStartPoint();
                    Point rampStop = tableRow.GetEndPoint();

                    // Both callback objects are built, but the RampType check below passes only
                    // one of them, and the matching cast after the ramp must use the same type.
                    var pulseCBInfo = new LinearRampCallbackInfo()
                    {
                        Row = tableRow,
                        RampStart = rampStart,
                        RampStop = rampStop
                    };
                    var binarySearchCBInfo = new BinarySearchCallbackInfo
                    {
                        Row = tableRow,
                        Min = rampStart,
                        Max = rampStop
                    };

                    VectorArray AllOff = new VectorArray(6);
                    AllOff.AllOnOff(false); // set all elements to false, same as index 0 through 5

                    DriverTestExecution dte = new DriverTestExecution(Driver);
                    // The post-fault currents reuse the prefault set. The callback and its data
                    // must agree on the ramp type, or the callback's type check stops the ramp at
                    // once.
                    DriverRampTestExecutionParams dp = new DriverRampTestExecutionParams()
                    {
                        PrefaultCurrents = prefaultCurrents,
                        PostFaultCurrents = prefaultCurrents,
                        PreTestPrefaultMs = SettingsModel.PrefaultTimeMs,
                        FaultMs = (int)FaultDurationMs,
                        OnRampIncrementCallback = (TestSettingsModel.RampType == RampTypes.Pulse) ? (RampCalcCallback)LinearRampCalcCallback : BinarySearchCalcCallback,
                        OnUIUpdateCallback = TestExecUIUpdateCallback,
                        CallbackData = (TestSettingsModel.RampType == RampTypes.Pulse) ? (object)pulseCBInfo : binarySearchCBInfo,
                        IsPhaseResetEnabled = TestSettingsModel.IsPhaseResetEnabled
                    };
                    // PlayTests treats result.TripValue as the callback object it passed in and
                    // reads the Operate point from it; each branch below does the same.
                    DriverRampTestExecutionResult result = dte.DoRamp(dp);


                    // If the state of the execution was aborted, clear the result.
                    if (Driver.IsAborted)
                    {
                        row.Init();
                    }
                    // Determine trip / no trip.
                    else if (Driver.IsSimulateContact)
                    {
                        Driver.IsSimulateContact = false;
                        var operatePoint = TestSettingsModel.RampType == RampTypes.Pulse ? ((LinearRampCallbackInfo)result.TripValue).Operate : ((BinarySearchCallbackInfo)result.TripValue).Operate;
                        (row.ActualRatio, row.ActualRatioAngle) = MathExtensions.ToPolar(operatePoint);

                    }
                    else if (result.IsContactClosed) // Trip
                    {
                        var operatePoint = TestSettingsModel.RampType == RampTypes.Pulse ? ((LinearRampCallbackInfo)result.TripValue).Operate : ((BinarySearchCallbackInfo)result.TripValue).Operate;
                        (row.ActualRatio, row.ActualRatioAngle) = MathExtensions.ToPolar(operatePoint);
                    }
                    else // no trip
                    {
                        var operatePoint = TestSettingsModel.RampType == RampTypes.Pulse ? ((LinearRampCallbackInfo)result.TripValue).Operate : ((BinarySearchCallbackInfo)result.TripValue).Operate;
                        (row.ActualRatio, row.ActualRatioAngle) = MathExtensions.ToPolar(operatePoint);
                    }

                    // An aborted run skips AllOff here.
                    if (!Driver.IsAborted)
                    {
                        Driver.AllOff();
                    }
                    // The row is deselected, the arrow hidden and the symbols redrawn, so the
                    // chart shows the final result symbol and not the last ramp position.
                    tableRow.IsSelected = false;
                    MovingTestArrow.Visibility = Visibility.Collapsed;
                    UpdateSymbolsFromRows(); // updates critical features
                }
            }
            // Reported once for the whole run, with the combined result of all enabled fault
            // types, not just the rows that ran.
            Driver.LineDiff_EndTest(Views.AlphaPlaneSearch.ToString(), this.GetOverallPassFailType(), this.TestName);
        }

        /// <summary>
        /// Updates the abort button text from the execution state. The IRIG wait is shown in
        /// seconds and the prefault wait in milliseconds; the fault and done states bring back the
        /// default banner.
        /// </summary>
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
                    break;
                case DriverTestExecutionState.Done:
                    AbortButtonText = Resources.ABORT_Banner_Text;
                    break;
            }
        }

        /// <summary>
        /// Returns six vectors, set A's three followed by set B's, in the same layout as the
        /// prefault currents in PlayTests. Ratio and angle are narrowed to float for the
        /// calculation.
        /// </summary>
        private VectorArray CalcFaultVectors(FaultTypes FaultType, double Ratio, double Angle)
        {
            VectorArray setA = new VectorArray(3);
            VectorArray setB = new VectorArray(3);
            LineDiffController.DiffMath.CalcAlphaPlaneCurrents(FaultType, (float)Ratio, (float)Angle, setA, setB);
            var ftCurrents = new VectorArray(0);
            ftCurrents.Append(setA, 0, 3);
            ftCurrents.Append(setB, 0, 3);
            return ftCurrents;
        }

        /// <summary>
        /// Pulse ramp along the test line. Start applies RampStart and fixes the step at a
        /// twentieth of the line. Each later call either stops, on a trip or once the end is
        /// reached, or moves one step toward the end. Every call then updates the row's actual
        /// values, pass or fail, and the arrow.
        /// </summary>
        private void LinearRampCalcCallback(RtmsApp.Driver.DriverRampTestIncrementCallbackInfo e)
        {
            var callbackInfo = e.CallbackData as LinearRampCallbackInfo;
            if (callbackInfo == null)
            {
                // Without the expected callback data there is nothing to apply, so the ramp is
                // told to stop.
                e.Continue = false; // break out of the loop
                return;
            }

            switch (e.State)
            {
                case DriverRampTestExecutionState.Start:
                    {
                        Point start = callbackInfo.Row.GetStartPoint();
                        Point end = callbackInfo.Row.GetEndPoint();
                        callbackInfo.Increment = Vector.Divide((end - start), 20);
                        callbackInfo.Operate = callbackInfo.RampStart;
                        (var ratio, var angle) = MathExtensions.ToPolar(callbackInfo.Operate);
                        e.FaultCurrents = CalcFaultVectors(callbackInfo.Row.FaultType, ratio, angle);
                    }
                    break;
                case DriverRampTestExecutionState.Increment:
                    {
                        // This exact comparison works because the step below lands on RampStop
                        // exactly rather than approaching it through additions.
                        if (callbackInfo.Operate == callbackInfo.RampStop)
                        {
                            e.Continue = false; // end of ramp test
                        }
                        else if (e.IsContactClosed)
                        {
                            // Operate keeps the point applied on the shot that tripped, and
                            // PlayTests reads it as the operate point.
                            e.Continue = false; // found trip point
                        }
                        else
                        {
                            var a = Vector.Add(callbackInfo.Increment, callbackInfo.Operate);
                            var b = callbackInfo.Row.GetEndPoint();
                            var A = a - callbackInfo.Operate;
                            var B = b - callbackInfo.Operate;

                            // Clamps the last step to the end point. From (1,0) to (3,0), with a
                            // step of (0.1,0), once the remaining distance to (3,0) is no more
                            // than one step, A.Length is not less than B.Length. Operate is then
                            // set to exactly (3,0), and the next call stops the ramp.
                            if (A.Length < B.Length)
                            {
                                callbackInfo.Operate = a;
                            }
                            else
                            {
                                callbackInfo.Operate = b;
                            }
                            (var ratio, var angle) = MathExtensions.ToPolar(callbackInfo.Operate);
                            e.FaultCurrents = CalcFaultVectors(callbackInfo.Row.FaultType, ratio, angle);
                        }
                    }
                    break;
            }

            (callbackInfo.Row.ActualRatio, callbackInfo.Row.ActualRatioAngle) = MathExtensions.ToPolar(callbackInfo.Operate);
            callbackInfo.Row.UpdateErrorPct();
            // Pass or fail is checked against the tolerance shapes on the UI thread through
            // App.DispatchInvoke.
            App.DispatchInvoke(() => { callbackInfo.Row.UpdatePassFail(SlopeMinChartPoints.Geometry, SlopeMaxChartPoints.Geometry); });
            MovingTestArrow.SymbolLocationPoint = callbackInfo.Operate;
            var ang = MathExtensions.ToPolar(callbackInfo.Operate).Angle;
            // The arrow's rotation follows the point's polar angle: a point at 90° gives 180, and
            // one at 0° gives 270.
            MovingTestArrow.RotationDeg = 270 - ang;
            MovingTestArrow.Visibility = Visibility.Visible;
            MovingTestArrow.FillColor = MovingTestArrow.StrokeColor = (callbackInfo.Row.PassFail == PassFailTypes.Pass) ? Brushes.Green : Brushes.Red;

            OnPropertyChanged(nameof(SlopeChartData));
        }

        /// <summary>
        /// Bisection along the test line. Start applies Min. Each later shot moves P2 to the point
        /// if it tripped, or P1 if it did not, and then applies the midpoint. The search ends once
        /// the bracket is shorter than the minimum step.
        /// </summary>
        private void BinarySearchCalcCallback(RtmsApp.Driver.DriverRampTestIncrementCallbackInfo e)
        {
            var info = e.CallbackData as BinarySearchCallbackInfo;
            if (info == null)
            {
                e.Continue = false; // break out of the loop
                return;
            }
            switch (e.State)
            {
                case DriverRampTestExecutionState.Start:
                    info.P1 = info.Min;
                    info.P2 = info.Max;
                    info.Operate = info.Min;
                    (var ratio1, var angle1) = MathExtensions.ToPolar(info.Operate);
                    e.FaultCurrents = CalcFaultVectors(info.Row.FaultType, ratio1, angle1);
                    break;
                case DriverRampTestExecutionState.Increment:
                    // The first Increment follows the shot at Min, so a trip there means the relay
                    // operated at the point expected not to operate, and the search stops with a
                    // status message.
                    if (e.IsContactClosed && info.Operate == info.Min)
                    {
                        e.Continue = false; // min point operated?!
                        App.LineDiffController.LineDiff_SetStatusText(Resources.BinarySearch_OperationOnNOPPoint);
                    }
                    else if (!e.IsContactClosed && info.Operate == info.Max) // no trip at max point?!
                    {
                        e.Continue = false; // max point did not operate?!
                        App.LineDiffController.LineDiff_SetStatusText(Resources.BinarySearch_NoOperationOnOperatePoint);
                    }
                    else
                    {
                        var A = info.P1 - info.P2;
                        // The minimum step is one hundredth of the alpha-plane radius, but no less
                        // than 0.001; a radius of 10 gives 0.1.
                        var minStep = Math.Max(SettingsModel.AlphaPlaneRadius / 100, 0.001);
                        // The bracket is measured before the latest shot's outcome narrows it, so
                        // when the search ends, Operate is the last point applied.
                        if (Math.Abs(A.Length) < minStep)
                        {
                            e.Continue = false; // binary search complete. smallest step size reached.
                        }
                        else
                        {
                            if (e.IsContactClosed)
                            {
                                info.P2 = info.Operate;
                                Driver.IsSimulateContact = false; // this is not handled by the common driver as a result of the trip signal because the quick search is considered a ramp test
                            }
                            else
                            {
                                info.P1 = info.Operate;
                            }
                            // From Min (1,0) and Max (3,0): no trip at (1,0) makes P1 (1,0) and
                            // the next point (2,0); a trip there makes P2 (2,0) and the next point
                            // (1.5,0); a miss makes P1 (1.5,0) and the next point (1.75,0); and so
                            // on.
                            info.Operate = info.P1 + (info.P2 - info.P1) / 2;
                            (double ratio, double angle) = MathExtensions.ToPolar(info.Operate);
                            e.FaultCurrents = CalcFaultVectors(info.Row.FaultType, ratio, angle);
                        }
                    }
                    break;
            }
            (info.Row.ActualRatio, info.Row.ActualRatioAngle) = MathExtensions.ToPolar(info.Operate);
            info.Row.UpdateErrorPct();
            App.DispatchInvoke(() => { info.Row.UpdatePassFail(SlopeMinChartPoints.Geometry, SlopeMaxChartPoints.Geometry); });
            MovingTestArrow.SymbolLocationPoint = info.Operate;
            var ang = MathExtensions.ToPolar(info.Operate).Angle;
            MovingTestArrow.RotationDeg = 270 - ang;
            MovingTestArrow.Visibility = Visibility.Visible;
            MovingTestArrow.FillColor = MovingTestArrow.StrokeColor = (info.Row.PassFail == PassFailTypes.Pass) ? Brushes.Green : Brushes.Red;

            OnPropertyChanged(nameof(SlopeChartData));
        }

        /// <summary>
        /// Only the two ends of the line are checked, with the fault currents for the row's fault
        /// type at its stored start and end ratio and angle. The non-short-circuit &amp;= calls the
        /// driver check for both ends even when the first fails.
        /// </summary>
        private bool ValidateCurrentsForRow(AlphaPlaneSearchSettingsResultsRow row, float FaultDurationMs)
        {
            bool retval = true;
            retval &= Driver.ValidateCurrentVectors(CalcFaultVectors(row.FaultType, row.StartRatio, row.StartRatioAngle), FaultDurationMs);
            retval &= Driver.ValidateCurrentVectors(CalcFaultVectors(row.FaultType, row.EndRatio, row.EndRatioAngle), FaultDurationMs);
            return retval;
        }


        #endregion

        #region --- Property Interface Implementations -----------------------------------------

        /// <summary>
        /// Returns false and raises nothing when the value is unchanged. Otherwise it stores the
        /// value, runs onChanged and then raises PropertyChanged under the caller's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers attached, nothing is raised.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
