/*
 * Hosts a LiveCharts cartesian chart that plots a characteristic curve, per-row min and max time
 * markers, per-fault-type test results and an arrow, all on two base-10 logarithmic axes. Bindable
 * dependency properties supply the data collections and the unit settings. Their change callbacks
 * move event subscriptions from the old object to the new one, point the series at the new data
 * and call UpdateAxesAndSeries, which adds or removes each series from ChartSeries according to
 * how many points it has to draw. Every series maps its values through GetMappingLogXLogY, which
 * reads the current multiple, pickup, current-unit and time-unit settings each time it runs, so a
 * unit change only needs UpdateChart to redraw. Timing rows are flattened into TimingFtResults,
 * one entry per fault-type result, for the result series. A pointer press is mapped back through
 * the inverse conversions and passed to ClickedPointCommand as a point in base units and seconds.
 */
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.WPF;
using Newtonsoft.Json;
using RtmsApp.ALLERIA.Models.Timing;
using static RtmsApp.ALLERIA.ViewModels.EZIVM;
using RtmsApp.Settings;
using RtmsApp.Tools;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RtmsApp.ALLERIA.Views
{
    /// <summary>
    /// Interaction logic for ALLERIAChartView.xaml
    /// </summary>
    public partial class ALLERIAChartView : UserControl, INotifyPropertyChanged
    {
        #region -- Constants / Static --
        /// <summary>
        /// Base of both logarithmic axes, of the log taken in GetMappingLogXLogY and of the power
        /// taken in HandlePointerDown to undo it.
        /// </summary>
        private static readonly int s_logBase = 10;
        /// <summary>
        /// Log-space value drawn for any x or y that is zero or negative, and the Y axis floor
        /// while no curve is shown; with base 10 it sits at 10^-3, which is 0.001.
        /// </summary>
        private static readonly int s_MinDrawVal = -3;
        /// <summary>
        /// Line width for the characteristic curve and the arrow shaft; the min/max markers use the
        /// thinner width below.
        /// </summary>
        private static readonly float s_CurveStrokeWidth = 2.0f;
        private static readonly float s_MinMaxStrokeWidth = 1.0f;
        #endregion

        #region - INotifyPropertyChanged Implementation -
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Stores value and raises PropertyChanged only when it differs under the default equality
        /// comparer. onChanged runs before the notification, and the return value says whether
        /// anything changed.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion


        #region -- Properties --
        /// <summary>
        /// Series the chart draws. UpdateSeries adds or removes the fixed series objects below, so
        /// membership in this collection, not recreation of the series, decides what is visible.
        /// </summary>
        public ObservableCollection<ISeries> ChartSeries
        {
            get => _ChartSeries;
            set => SetProperty(ref _ChartSeries, value);
        }
        private ObservableCollection<ISeries> _ChartSeries;

        public LineSeries<System.Windows.Point> CurveLineSeries
        {
            get => _CurveLineSeries;
            set => SetProperty(ref _CurveLineSeries, value);
        }
        private LineSeries<System.Windows.Point> _CurveLineSeries;

        /// <summary>
        /// Min-time markers, one per timing row at (Multiple, MinTimeS); this series and MaxSeries
        /// both take TimingRows as their values.
        /// </summary>
        public ScatterSeries<ALLERIATimingView.RowData, MinShape> MinSeries
        {
            get => _MinSeries;
            set => SetProperty(ref _MinSeries, value);
        }
        private ScatterSeries<ALLERIATimingView.RowData, MinShape> _MinSeries;

        public ScatterSeries<ALLERIATimingView.RowData, MaxShape> MaxSeries
        {
            get => _MaxSeries;
            set => SetProperty(ref _MaxSeries, value);
        }
        private ScatterSeries<ALLERIATimingView.RowData, MaxShape> _MaxSeries;

        /// <summary>
        /// One point per fault-type result of every row, taken from TimingFtResults; the colour and
        /// shape of each point are set in the constructor's OnPointMeasured handler.
        /// </summary>
        public ScatterSeries<ALLERIATimingFTRowData, VariableSVGPathGeometry> ResultSeries
        {
            get => _ResultSeries;
            set => SetProperty(ref _ResultSeries, value);
        }
        private ScatterSeries<ALLERIATimingFTRowData, VariableSVGPathGeometry> _ResultSeries;

        /// <summary>
        /// Arrow shaft as a two-point line from (FromX, FromY) to (ToX, ToY); Arrow_PropertyChanged
        /// replaces its values whenever a coordinate changes.
        /// </summary>
        public LineSeries<System.Windows.Point> ArrowShaftSeries
        {
            get => _ArrowShaftSeries;
            set => SetProperty(ref _ArrowShaftSeries, value);
        }
        private LineSeries<System.Windows.Point> _ArrowShaftSeries;

        /// <summary>
        /// Single point at the arrow's end, drawn with MinShape as the arrow head.
        /// </summary>
        public ScatterSeries<System.Windows.Point, MinShape> ArrowHeadSeries
        {
            get => _ArrowHeadSeries;
            set => SetProperty(ref _ArrowHeadSeries, value);
        }
        private ScatterSeries<System.Windows.Point, MinShape> _ArrowHeadSeries;

        /// <summary>
        /// Holds a single logarithmic axis built in the constructor; the rest of the code addresses
        /// it as YAxes[0], and XAxes the same way.
        /// </summary>
        public ObservableCollection<ICartesianAxis> YAxes
        {
            get => _YAxes;
            set => SetProperty(ref _YAxes, value);
        }
        private ObservableCollection<ICartesianAxis> _YAxes;

        public ObservableCollection<ICartesianAxis> XAxes
        {
            get => _XAxes;
            set => SetProperty(ref _XAxes, value);
        }
        private ObservableCollection<ICartesianAxis> _XAxes;

        /// <summary>
        /// Plot area frame whose fill follows the configured chart background colour.
        /// </summary>
        public DrawMarginFrame ChartMarginFrame
        {
            get => _ChartMarginFrame;
            set => SetProperty(ref _ChartMarginFrame, value);
        }
        private DrawMarginFrame _ChartMarginFrame;

        /// <summary>
        /// Built in the constructor around HandlePointerDown.
        /// </summary>
        public ICommand PointerDownCommand { get; }

        public Brush ChartBackground
        {
            get => (Brush)GetValue(ChartBackgroundProperty);
            set => SetValue(ChartBackgroundProperty, value);
        }
        public static readonly DependencyProperty ChartBackgroundProperty =
            DependencyProperty.Register("ChartBackground", typeof(Brush), typeof(ALLERIAChartView), new PropertyMetadata(Brushes.DarkGray));

        /// <summary>
        /// Raw curve points in base units and seconds; the line series maps them through
        /// GetMappingLogXLogY rather than storing converted copies.
        /// </summary>
        public ObservableCollection<System.Windows.Point> CurveValues
        {
            get => (ObservableCollection<System.Windows.Point>)GetValue(CurveValuesProperty);
            set => SetValue(CurveValuesProperty, value);
        }
        public static readonly DependencyProperty CurveValuesProperty =
            DependencyProperty.Register(nameof(CurveValues), typeof(ObservableCollection<System.Windows.Point>), typeof(ALLERIAChartView),
                                         new PropertyMetadata(new ObservableCollection<System.Windows.Point>(), OnCurveValuesPropertyChanged));
        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so
        /// in-place edits keep redrawing, then gives the line series the new collection. Relies on
        /// CurveLineSeries having been created in the constructor.
        /// </summary>
        private static void OnCurveValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                if (e.OldValue is ObservableCollection<System.Windows.Point> oldValue)
                {
                    oldValue.CollectionChanged -= owner.OnCurveValues_CollectionChanged;
                }

                if (e.NewValue is ObservableCollection<System.Windows.Point> newValue)
                {
                    newValue.CollectionChanged += owner.OnCurveValues_CollectionChanged;
                }

                owner.CurveLineSeries.Values = owner.CurveValues;
                owner.UpdateAxesAndSeries();
            }
        }
        /// <summary>
        /// Adding or removing curve points can move the point count between zero and nonzero, so
        /// series membership is refreshed before the redraw.
        /// </summary>
        private void OnCurveValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateAxesAndSeries();
            UpdateChart();
        }

        /// <summary>
        /// Timing rows drawn as min/max markers and, through TimingFtResults, as result points.
        /// </summary>
        public ObservableCollection<ALLERIATimingView.RowData> TimingRows
        {
            get => (ObservableCollection<ALLERIATimingView.RowData>)GetValue(TimingRowsProperty);
            set => SetValue(TimingRowsProperty, value);
        }
        public static readonly DependencyProperty TimingRowsProperty =
            DependencyProperty.Register(nameof(TimingRows), typeof(ObservableCollection<ALLERIATimingView.RowData>), typeof(ALLERIAChartView),
                                        new PropertyMetadata(new ObservableCollection<ALLERIATimingView.RowData>(), OnTimingRowsPropertyChanged));
        /// <summary>
        /// Unhooks the setting, result and per-fault-type result handlers of every old row, and the
        /// collection handler, then hooks the same on every new row so an edit to any of them
        /// redraws the chart. The min/max series take the new collection directly, while
        /// TimingFtResults is cleared and rebuilt from the new rows. ResultSeries is given that
        /// flattened list here rather than in the constructor. When the new value is null, the
        /// flattened list stays empty.
        /// </summary>
        private static void OnTimingRowsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                if (e.OldValue is ObservableCollection<ALLERIATimingView.RowData> oldValue)
                {
                    foreach (var item in oldValue)
                    {
                        item.Setting.PropertyChanged -= owner.TimingRowSetting_PropertyChanged;
                        item.Result.PropertyChanged -= owner.TimingRowResult_PropertyChanged;
                        // ForeachFtResult visits each fault-type result together with its fault
                        // type, and each result's PropertyChanged is tied to
                        // TimingRowFtResult_PropertyChanged.
                        item.Result.ForeachFtResult((res, ft) =>
                        {
                            res.PropertyChanged -= owner.TimingRowFtResult_PropertyChanged;
                        });
                    }

                    oldValue.CollectionChanged -= owner.TimingRows_CollectionChanged;
                }

                if (e.NewValue is ObservableCollection<ALLERIATimingView.RowData> newValue)
                {
                    foreach (var item in newValue)
                    {
                        item.Setting.PropertyChanged += owner.TimingRowSetting_PropertyChanged;
                        item.Result.PropertyChanged += owner.TimingRowResult_PropertyChanged;
                        item.Result.ForeachFtResult((res, ft) =>
                        {
                            res.PropertyChanged += owner.TimingRowFtResult_PropertyChanged;
                        });
                    }

                    newValue.CollectionChanged += owner.TimingRows_CollectionChanged;
                }

                owner.MaxSeries.Values = owner.TimingRows;
                owner.MinSeries.Values = owner.TimingRows;
                owner.TimingFtResults.Clear();
                owner.ResultSeries.Values = owner.TimingFtResults;

                if (owner.TimingRows != null)
                {
                    // Flattened entries are rebuilt only after the Clear above, so the list never
                    // mixes entries from the old rows with the new ones.
                    owner.AddRemoveTimingFTRows(owner.TimingRows, true);
                }

                owner.UpdateAxesAndSeries();
            }
        }

        #region -- Timing Row Collection/Row Handlers --
        /// <summary>
        /// Flattened view of TimingRows: one entry per row and fault-type result, carrying the
        /// row's Setting and Result. The same instance stays in use and is only cleared and
        /// refilled, so ResultSeries keeps pointing at it.
        /// </summary>
        private ObservableCollection<ALLERIATimingFTRowData> TimingFtResults = new ObservableCollection<ALLERIATimingFTRowData>();
        private void TimingRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no OldItems, so the handlers are removed through the flattened
            // entries, which hold the same Setting and Result objects as their rows, before the
            // list is cleared.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var item in TimingFtResults)
                {
                    item.Setting.PropertyChanged -= TimingRowSetting_PropertyChanged;
                    item.Result.PropertyChanged -= TimingRowResult_PropertyChanged;
                    item.Result.ForeachFtResult((res, ft) =>
                    {
                        res.PropertyChanged -= TimingRowFtResult_PropertyChanged;
                    });
                }

                TimingFtResults.Clear();
            }

            // Removed rows lose their handlers and every flattened entry whose Setting.Guid
            // matches; a Replace passes through both this block and the next.
            if (e.OldItems != null)
            {
                foreach (ALLERIATimingView.RowData row in e.OldItems)
                {
                    row.Setting.PropertyChanged -= TimingRowSetting_PropertyChanged;
                    row.Result.PropertyChanged -= TimingRowResult_PropertyChanged;
                    row.Result.ForeachFtResult((res, ft) =>
                    {
                        res.PropertyChanged -= TimingRowFtResult_PropertyChanged;
                    });

                    AddRemoveTimingFTRow(row, false);
                }
            }

            // Added rows get their handlers and one flattened entry per fault-type result.
            if (e.NewItems != null)
            {
                foreach (ALLERIATimingView.RowData row in e.NewItems)
                {
                    row.Setting.PropertyChanged += TimingRowSetting_PropertyChanged;
                    row.Result.PropertyChanged += TimingRowResult_PropertyChanged;
                    row.Result.ForeachFtResult((res, ft) =>
                    {
                        res.PropertyChanged += TimingRowFtResult_PropertyChanged;
                    });

                    AddRemoveTimingFTRow(row, true);
                }
            }

            // A change in row count can empty or fill the min/max and result series, so membership
            // and axis limits are rechecked.
            UpdateAxesAndSeries();
        }
        private void AddRemoveTimingFTRows(IList<ALLERIATimingView.RowData> rows, bool bAdd)
        {
            foreach (ALLERIATimingView.RowData row in rows)
            {
                AddRemoveTimingFTRow(row, bAdd);
            }
        }
        /// <summary>
        /// Adding appends one entry per fault-type result reported by ForeachFtResult. Removing
        /// matches on Setting.Guid, so every entry of that row goes, as would entries of any other
        /// row sharing that Guid. The matches are copied with ToList first, because removing items
        /// while enumerating the Where query would change the collection being enumerated.
        /// </summary>
        private void AddRemoveTimingFTRow(ALLERIATimingView.RowData row, bool bAdd)
        {
            if (bAdd)
            {
                row.Result.ForeachFtResult((res, ft) =>
                {
                    TimingFtResults.Add(new ALLERIATimingFTRowData { Setting = row.Setting, Result = row.Result, FaultType = ft, FtResult = res });
                });
            }
            else
            {
                foreach (var item in TimingFtResults.Where(x => x.Setting.Guid == row.Setting.Guid).ToList())
                {
                    TimingFtResults.Remove(item);
                }
            }
        }
        /// <summary>
        /// A setting edit, such as Multiple or a min/max time, changes mapped positions, so the
        /// chart is remapped and redrawn.
        /// </summary>
        private void TimingRowSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAxesAndSeries();
            UpdateChart();
        }
        private void TimingRowResult_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAxesAndSeries();
            UpdateChart();
        }
        /// <summary>
        /// A PassFail change on the result that is the arrow's current test point (compared with
        /// ==) recolours the shaft and head, unless the arrow is hidden. Any change on any
        /// fault-type result then rechecks series membership, since PassFail and TripStatus decide
        /// IsRowPointVisible, and redraws.
        /// </summary>
        private void TimingRowFtResult_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ALLERIATimingResultsRowFaultTypeModel ftResult)
            {
                if (e.PropertyName == nameof(ALLERIATimingResultsRowFaultTypeModel.PassFail))
                {
                    if (ftResult == Arrow.TestPoint)
                    {
                        if (!GetShouldHideArrow())
                        {
                            ArrowShaftSeries.Stroke = new SolidColorPaint(GetArrowColor(), s_CurveStrokeWidth);
                            ArrowHeadSeries.Stroke = new SolidColorPaint(GetArrowColor());
                        }
                    }
                }
            }

            UpdateAxesAndSeries();
            UpdateChart();
        }
        #endregion


        /// <summary>
        /// Which fault types' results are shown; IsRowPointVisible checks it for each result point.
        /// </summary>
        public EnabledFaultTypes EnabledFaultTypes
        {
            get => (EnabledFaultTypes)GetValue(EnabledFaultTypesProperty);
            set => SetValue(EnabledFaultTypesProperty, value);
        }
        public static readonly DependencyProperty EnabledFaultTypesProperty =
            DependencyProperty.Register(nameof(EnabledFaultTypes), typeof(EnabledFaultTypes), typeof(ALLERIAChartView),
                                        new PropertyMetadata(new EnabledFaultTypes(true), OnEnabledFaultTypesPropertyChanged));
        /// <summary>
        /// Moves the PropertyChanged subscription to the new instance, so toggling a single fault
        /// type redraws without the object being replaced.
        /// </summary>
        private static void OnEnabledFaultTypesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                if (e.OldValue is EnabledFaultTypes oldEnabledFaultTypes)
                {
                    oldEnabledFaultTypes.PropertyChanged -= owner.EnabledFaultTypes_PropertyChanged;
                }

                if (e.NewValue is EnabledFaultTypes newEnabledFaultTypes)
                {
                    newEnabledFaultTypes.PropertyChanged += owner.EnabledFaultTypes_PropertyChanged;
                }

                owner.UpdateAxesAndSeries();
            }
        }
        /// <summary>
        /// Toggling a fault type changes how many result points are visible, so both the membership
        /// check and the redraw run inside App.DispatchInvoke.
        /// </summary>
        void EnabledFaultTypes_PropertyChanged(object sender, PropertyChangedEventArgs e)
            => App.DispatchInvoke(() =>
            {
                UpdateAxesAndSeries();
                UpdateChart();
            });

        /// <summary>
        /// Arrow drawn from (FromX, FromY) to (ToX, ToY) and coloured by its TestPoint's pass/fail
        /// state.
        /// </summary>
        public ALLERIAArrow Arrow
        {
            get => (ALLERIAArrow)GetValue(ArrowProperty);
            set => SetValue(ArrowProperty, value);
        }
        public static readonly DependencyProperty ArrowProperty =
            DependencyProperty.Register(nameof(Arrow), typeof(ALLERIAArrow), typeof(ALLERIAChartView),
                                        new PropertyMetadata(new ALLERIAArrow(), OnArrowPropertyChanged));
        private static void OnArrowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                if (e.OldValue is ALLERIAArrow oldArrow)
                {
                    oldArrow.PropertyChanged -= owner.Arrow_PropertyChanged;
                }
                // Attaches to the new ALLERIAArrow so that its coordinate and test point changes reach
                // Arrow_PropertyChanged, then rebuilds the shaft, head and colors from it.
                if (e.NewValue is ALLERIAArrow newArrow)
                {
                    newArrow.PropertyChanged += owner.Arrow_PropertyChanged;
                    owner.Arrow_PropertyChanged(newArrow, new PropertyChangedEventArgs(nameof(ALLERIAArrow.TestPoint)));
                }

                owner.UpdateAxesAndSeries();
            }
        }
        /// <summary>
        /// Rebuilds only what a property change affects: From coordinates replace the shaft, To
        /// coordinates replace the shaft and head, and TestPoint replaces both and sets the colour.
        /// Other property names set no flag and do nothing. The colour is left alone when TestPoint
        /// is null, because GetShouldHideArrow then hides both series through their mappings. New
        /// collections are assigned rather than edited, and every handled change ends with a
        /// membership check and a redraw.
        /// </summary>
        void Arrow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ALLERIAArrow arrow)
            {
                bool bAltShaftVals = false;
                bool bAltHeadVals = false;
                bool bAltArrow = false;

                switch (e.PropertyName)
                {
                    case nameof(arrow.FromX):
                        bAltShaftVals = true;
                        bAltHeadVals = false;
                        break;

                    case nameof(arrow.FromY):
                        bAltShaftVals = true;
                        bAltHeadVals = false;
                        break;

                    case nameof(arrow.ToX):
                        bAltShaftVals = true;
                        bAltHeadVals = true;
                        break;

                    case nameof(arrow.ToY):
                        bAltShaftVals = true;
                        bAltHeadVals = true;
                        break;

                    case nameof(arrow.TestPoint):
                        bAltShaftVals = true;
                        bAltHeadVals = true;
                        bAltArrow = true;
                        break;
                }

                if (bAltShaftVals)
                {
                    ArrowShaftSeries.Values = new ObservableCollection<System.Windows.Point> { new System.Windows.Point(arrow.FromX, arrow.FromY), new System.Windows.Point(arrow.ToX, arrow.ToY) };
                }

                if (bAltHeadVals)
                {
                    ArrowHeadSeries.Values = new ObservableCollection<System.Windows.Point> { new System.Windows.Point(arrow.ToX, arrow.ToY) };
                }

                if (bAltArrow)
                {
                    if (arrow.TestPoint != null)
                    {
                        ArrowShaftSeries.Stroke = new SolidColorPaint(GetArrowColor(), s_CurveStrokeWidth);
                        ArrowHeadSeries.Stroke = new SolidColorPaint(GetArrowColor());
                    }
                }

                if (bAltShaftVals || bAltHeadVals)
                {
                    UpdateAxesAndSeries();
                    UpdateChart();
                }
            }
        }

        /// <summary>
        /// Receives the data-space point of a pointer press; HandlePointerDown does nothing while
        /// this is null.
        /// </summary>
        public ICommand ClickedPointCommand
        {
            get => (ICommand)GetValue(ClickedPointCommandProperty);
            set => SetValue(ClickedPointCommandProperty, value);
        }
        public static readonly DependencyProperty ClickedPointCommandProperty =
            DependencyProperty.Register(nameof(ClickedPointCommand), typeof(ICommand), typeof(ALLERIAChartView), new PropertyMetadata(null));

        /// <summary>
        /// When true, X is plotted as the raw multiple; when false, it is scaled by Pickup and
        /// converted to the selected current units. GetMappingLogXLogY and HandlePointerDown both
        /// branch on it.
        /// </summary>
        public bool IsPlotVsMultiple
        {
            get => (bool)GetValue(IsPlotVsMultipleProperty);
            set => SetValue(IsPlotVsMultipleProperty, value);
        }
        public static readonly DependencyProperty IsPlotVsMultipleProperty =
            DependencyProperty.Register(nameof(IsPlotVsMultiple), typeof(bool), typeof(ALLERIAChartView), new PropertyMetadata(false, OnIsPlotVsMultiplePropertyChanged));
        /// <summary>
        /// The mappings read this flag at draw time, so a redraw alone re-plots every series.
        /// </summary>
        private static void OnIsPlotVsMultiplePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                App.DispatchInvoke(() =>
                {
                    owner.UpdateChart();
                });
            }
        }

        /// <summary>
        /// Multiplier applied to X before unit conversion when not plotting against the multiple.
        /// HandlePointerDown divides by it, so a value of zero turns a clicked X into an infinity
        /// or NaN.
        /// </summary>
        public float Pickup
        {
            get => (float)GetValue(PickupProperty);
            set => SetValue(PickupProperty, value);
        }
        public static readonly DependencyProperty PickupProperty =
            DependencyProperty.Register(nameof(Pickup), typeof(float), typeof(ALLERIAChartView), new PropertyMetadata(1.0f, OnPickupPropertyChanged));
        private static void OnPickupPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                App.DispatchInvoke(() =>
                {
                    owner.UpdateChart();
                });
            }
        }

        /// <summary>
        /// Current units for the X conversion, passed together with ShowPrimary, SecondaryI and
        /// PrimaryI to ElectricalConverterCalcs in both directions.
        /// </summary>
        public ElectricalUnits IUnits
        {
            get => (ElectricalUnits)GetValue(IUnitsProperty);
            set => SetValue(IUnitsProperty, value);
        }
        public static readonly DependencyProperty IUnitsProperty =
            DependencyProperty.Register(nameof(IUnits), typeof(ElectricalUnits), typeof(ALLERIAChartView), new PropertyMetadata(ElectricalUnits.Base, OnIUnitsPropertyChanged));
        /// <summary>
        /// As with the other unit callbacks, only a redraw is needed, because the mappings read
        /// these values each time they run.
        /// </summary>
        private static void OnIUnitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                App.DispatchInvoke(() =>
                {
                    owner.UpdateChart();
                });
            }
        }

        public bool ShowPrimary
        {
            get => (bool)GetValue(ShowPrimaryProperty);
            set => SetValue(ShowPrimaryProperty, value);
        }
        public static readonly DependencyProperty ShowPrimaryProperty =
            DependencyProperty.Register(nameof(ShowPrimary), typeof(bool), typeof(ALLERIAChartView), new PropertyMetadata(false, OnShowPrimaryPropertyChanged));
        private static void OnShowPrimaryPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                App.DispatchInvoke(() =>
                {
                    owner.UpdateChart();
                });
            }
        }

        public float SecondaryI
        {
            get => (float)GetValue(SecondaryIProperty);
            set => SetValue(SecondaryIProperty, value);
        }
        public static readonly DependencyProperty SecondaryIProperty =
            DependencyProperty.Register(nameof(SecondaryI), typeof(float), typeof(ALLERIAChartView), new PropertyMetadata(1.0f, OnSecondaryIPropertyChanged));
        private static void OnSecondaryIPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                App.DispatchInvoke(() =>
                {
                    owner.UpdateChart();
                });
            }
        }

        public float PrimaryI
        {
            get => (float)GetValue(PrimaryIProperty);
            set => SetValue(PrimaryIProperty, value);
        }
        public static readonly DependencyProperty PrimaryIProperty =
            DependencyProperty.Register(nameof(PrimaryI), typeof(float), typeof(ALLERIAChartView), new PropertyMetadata(1.0f, OnPrimaryIPropertyChanged));
        private static void OnPrimaryIPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                App.DispatchInvoke(() =>
                {
                    owner.UpdateChart();
                });
            }
        }

        /// <summary>
        /// Display unit for the Y axis. Stored times are taken as seconds and are converted on
        /// mapping, in tooltips, and back again in HandlePointerDown.
        /// </summary>
        public TimeUnits TimeUnits
        {
            get => (TimeUnits)GetValue(TimeUnitsProperty);
            set => SetValue(TimeUnitsProperty, value);
        }
        public static readonly DependencyProperty TimeUnitsProperty =
            DependencyProperty.Register(nameof(TimeUnits), typeof(TimeUnits), typeof(ALLERIAChartView), new PropertyMetadata(TimeUnits.Seconds, OnTimeUnitsPropertyChanged));
        /// <summary>
        /// Also renames the Y axis, since its name carries the time unit.
        /// </summary>
        private static void OnTimeUnitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                App.DispatchInvoke(() =>
                {
                    owner.UpdateTimeLabel();
                    owner.UpdateChart();
                });
            }
        }

        /// <summary>
        /// System frequency passed to every time conversion alongside the source and target units.
        /// </summary>
        public float SystemFreq
        {
            get => (float)GetValue(SystemFreqProperty);
            set => SetValue(SystemFreqProperty, value);
        }
        public static readonly DependencyProperty SystemFreqProperty =
            DependencyProperty.Register(nameof(SystemFreq), typeof(float), typeof(ALLERIAChartView), new PropertyMetadata(60.0f, OnSystemFreqPropertyChanged));
        private static void OnSystemFreqPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ALLERIAChartView owner)
            {
                App.DispatchInvoke(() =>
                {
                    owner.UpdateChart();
                });
            }
        }

        public string PlotVsMultipleAddToScriptCmdKey
        {
            get => (string)GetValue(PlotVsMultipleAddToScriptCmdKeyProperty);
            set => SetValue(PlotVsMultipleAddToScriptCmdKeyProperty, value);
        }
        public static readonly DependencyProperty PlotVsMultipleAddToScriptCmdKeyProperty =
            DependencyProperty.Register(nameof(PlotVsMultipleAddToScriptCmdKey), typeof(string), typeof(ALLERIAChartView), new PropertyMetadata(null, OnPlotVsMultipleAddToScriptCmdKeyPropertyChanged));
        private static void OnPlotVsMultipleAddToScriptCmdKeyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region -- Initialization --
        /// <summary>
        /// Builds every series, axis and the margin frame once; later updates change their values,
        /// paints or membership rather than recreating them. The series pick up the dependency
        /// property values current at this point.
        /// </summary>
        public ALLERIAChartView()
        {
            InitializeComponent();

            // The curve is drawn as a plain polyline with no point markers; its mapping turns each
            // point into log-log space.
            CurveLineSeries = new LineSeries<System.Windows.Point>
            {
                Fill = null,
                GeometrySize = 0,
                LineSmoothness = 0,
                DataPadding = new LvcPoint(1.5f, 1.5f),
                Stroke = GetNewChartCharacteristicPaint(),
                Values = CurveValues,
                Mapping = (point, index) => GetMappingLogXLogY(point, index)
            };

            // Min and max markers read Multiple and the min or max time from each row's Setting.
            // Their tooltips convert the stored seconds to the selected unit using the system
            // frequency.
            MinSeries = new ScatterSeries<ALLERIATimingView.RowData, MinShape>
            {
                Fill = null,
                GeometrySize = 15,
                DataPadding = new LvcPoint(1.5f, 1.5f),
                Stroke = GetNewChartMinMaxPaint(),
                Values = TimingRows,
                Mapping = (row, index) => GetMappingLogXLogY(new System.Windows.Point(row.Setting.Multiple, row.Setting.MinTimeS), index),
                YToolTipLabelFormatter = (point) =>
                {
                    // A new converter is created for each tooltip; the null-conditional leaves the
                    // time null when the point has no model.
                    TimeUnitWithCyConverter cyConverter = new TimeUnitWithCyConverter();
                    var time = cyConverter.Convert(new object[] { point.Model?.Setting.MinTimeS, Settings.TimeUnits.Seconds, TimeUnits, SystemFreq }, typeof(string), null, CultureInfo.CurrentCulture);
                    return time.ToString();
                },
                ZIndex = 1
            };

            MaxSeries = new ScatterSeries<ALLERIATimingView.RowData, MaxShape>
            {
                Fill = null,
                GeometrySize = 15,
                DataPadding = new LvcPoint(1.5f, 1.5f),
                Stroke = GetNewChartMinMaxPaint(),
                Values = TimingRows,
                Mapping = (row, index) => GetMappingLogXLogY(new System.Windows.Point(row.Setting.Multiple, row.Setting.MaxTimeS), index),
                YToolTipLabelFormatter = (point) =>
                {
                    TimeUnitWithCyConverter cyConverter = new TimeUnitWithCyConverter();
                    var time = cyConverter.Convert(new object[] { point.Model?.Setting.MaxTimeS, Settings.TimeUnits.Seconds, TimeUnits, SystemFreq }, typeof(string), null, CultureInfo.CurrentCulture);
                    return time.ToString();
                },
                ZIndex = 1
            };

            // Hidden results map to Coordinate.Empty so they take no position, and
            // UpdateAxesAndSeries counts only the visible ones.
            ResultSeries = new ScatterSeries<ALLERIATimingFTRowData, VariableSVGPathGeometry>
            {
                Fill = new SolidColorPaint(SKColors.Cyan),
                GeometrySize = 10,
                DataPadding = new LvcPoint(1.5f, 1.5f),
                Stroke = new SolidColorPaint(SKColors.Cyan),
                
                GeometrySvg = SVGPoints.Circle,
                
                Mapping = (row, index) =>
                {
                    return IsRowPointVisible(row) ?
                        GetMappingLogXLogY(new System.Windows.Point(row.Setting.Multiple, row.FtResult.TimeSeconds), index) :
                     Coordinate.Empty;
                },
                YToolTipLabelFormatter = (point) =>
                {
                    TimeUnitWithCyConverter cyConverter = new TimeUnitWithCyConverter();
                    var time = cyConverter.Convert(new object[] { point.Model?.FtResult.TimeSeconds, Settings.TimeUnits.Seconds, TimeUnits, SystemFreq }, typeof(string), null, CultureInfo.CurrentCulture);
                    return time.ToString();
                },
                ZIndex = 2
            };
            // Runs for each measured point and picks a colour by fault type, with green for any
            // type not listed; AB shares A's red, BC shares B's yellow, and CA shares C's blue. A
            // pass draws a circle in that colour. A fail draws the fixed path below in red,
            // whatever the type. Other PassFail values leave the visual unchanged, although the
            // mapping already hides those points.
            ResultSeries.OnPointMeasured(point =>
            {
                SKColor color = SKColors.Green;

                switch (point.Model.FaultType)
                {
                    case FaultTypes.FT_A:
                        color = SKColors.Red; break;

                    case FaultTypes.FT_B:
                        color = SKColors.Yellow; break;

                    case FaultTypes.FT_C:
                        color = SKColors.Blue; break;

                    case FaultTypes.FT_N:
                        color = SKColors.Purple; break;

                    case FaultTypes.FT_AB:
                        color = SKColors.Red; break;

                    case FaultTypes.FT_BC:
                        color = SKColors.Yellow; break;

                    case FaultTypes.FT_CA:
                        color = SKColors.Blue; break;

                    case FaultTypes.FT_ABC:
                        color = SKColors.Lime; break;
                }

                if (point.Model.FtResult.PassFail == Settings.PassFailTypes.Pass)
                {
                    point.Visual.Stroke = new SolidColorPaint(color);
                    point.Visual.Fill = new SolidColorPaint(color);
                    point.Visual.Path = SKPath.ParseSvgPathData(SVGPoints.Circle);
                }
                else if (point.Model.FtResult.PassFail == Settings.PassFailTypes.Fail)
                {
                    point.Visual.Stroke = new SolidColorPaint(SKColors.Red);
                    point.Visual.Fill = new SolidColorPaint(SKColors.Red);
                    point.Visual.Path = SKPath.ParseSvgPathData("M0 14.545L1.455 16 8 9.455 14.545 16 16 14.545 9.455 8 16 1.455 14.545 0 8 6.545 1.455 0 0 1.455 6.545 8z");
                }
            });

            // The shaft and head map to Coordinate.Empty while GetShouldHideArrow is true, and
            // their ZIndex places them above the result points.
            ArrowShaftSeries = new LineSeries<System.Windows.Point>
            {
                Fill = null,
                GeometrySize = 0,
                LineSmoothness = 0,
                DataPadding = new LvcPoint(1.5f, 1.5f),
                Stroke = new SolidColorPaint(GetArrowColor(), s_CurveStrokeWidth),
                Values = new ObservableCollection<System.Windows.Point> { new System.Windows.Point(Arrow.FromX, Arrow.FromY), new System.Windows.Point(Arrow.ToX, Arrow.ToY) },
                Mapping = (point, index) => !GetShouldHideArrow() ? GetMappingLogXLogY(point, index) : Coordinate.Empty,
                ZIndex = 3
            };

            ArrowHeadSeries = new ScatterSeries<System.Windows.Point, MinShape>
            {
                Fill = new SolidColorPaint(GetArrowColor()),
                GeometrySize = 10,
                DataPadding = new LvcPoint(1.5f, 1.5f),
                Stroke = new SolidColorPaint(GetArrowColor()),
                Values = new ObservableCollection<System.Windows.Point> { new System.Windows.Point(Arrow.ToX, Arrow.ToY) },
                Mapping = (point, index) => !GetShouldHideArrow() ? GetMappingLogXLogY(point, index) : Coordinate.Empty,
                XToolTipLabelFormatter = null,
                YToolTipLabelFormatter = null,
                ZIndex = 4
            };

            // Starts empty; series join it through UpdateSeries as data arrives.
            ChartSeries = new ObservableCollection<ISeries>();

            // Both axes start with MaxLimit 2, which is 10^2 = 100 on the log scale, and
            // UpdateAxesAndSeries restores that limit whenever no series is shown.
            YAxes = new ObservableCollection<ICartesianAxis>
            {
                new LogarithmicAxis(s_logBase)
                {
                    NamePaint = GetNewChartLabelPaint(),
                    NamePadding = new Padding(0, 0),
                    Padding = new Padding(0,0,5,0),
                    SeparatorsPaint = GetNewSeparatorPaint(),
                    SubseparatorsPaint = GetNewSubSeparatorPaint(),
                    SubseparatorsCount = 9,
                    MaxLimit = 2,
                }
            };

            XAxes = new ObservableCollection<ICartesianAxis>
            {
                new LogarithmicAxis(s_logBase)
                {
                    NamePaint = GetNewChartLabelPaint(),
                    NamePadding = new Padding(0, 0),
                    Padding = new Padding(0,5,0,0),
                    SeparatorsPaint= GetNewSeparatorPaint(),
                    SubseparatorsPaint = GetNewSubSeparatorPaint(),
                    SubseparatorsCount = 9,
                    MaxLimit = 2
                }
            };

            UpdateTimeLabel();

            ChartMarginFrame = new DrawMarginFrame
            {
                Fill = GetNewChartBgPaint(),
            };

            PointerDownCommand = new RelayCommand<PointerCommandArgs>(HandlePointerDown);

            // A weak handler, so the global configuration does not keep every view ever made alive.
            PropertyChangedEventManager.AddHandler(App.RTMSCfg, RTMSCfg_PropertyChanged, string.Empty);
        }
        /// <summary>
        /// Each recognised colour change builds fresh paints from the configuration and redraws.
        /// The moving-trace colour and any other property return without a redraw, since nothing in
        /// this view uses them.
        /// </summary>
        private void RTMSCfg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is RTMSCfgModel rtmsCfg)
            {
                switch (e.PropertyName)
                {
                    case nameof(RTMSCfgModel.ChartBgColor):
                        ChartMarginFrame.Fill = GetNewChartBgPaint();
                        break;

                    case nameof(RTMSCfgModel.ChartGridColor):
                        YAxes[0].SeparatorsPaint = GetNewSeparatorPaint();
                        YAxes[0].SubseparatorsPaint = GetNewSubSeparatorPaint();

                        XAxes[0].SeparatorsPaint = GetNewSeparatorPaint();
                        XAxes[0].SubseparatorsPaint = GetNewSubSeparatorPaint();
                        break;

                    case nameof(RTMSCfgModel.ChartCharacteristicColor):
                        CurveLineSeries.Stroke = GetNewChartCharacteristicPaint();
                        break;

                    case nameof(RTMSCfgModel.ChartMovingTraceColor):
                        return;

                    case nameof(RTMSCfgModel.ChartMinMaxColor):
                        MinSeries.Stroke = GetNewChartMinMaxPaint();
                        MaxSeries.Stroke = GetNewChartMinMaxPaint();
                        break;

                    case nameof(RTMSCfgModel.ChartLabelColor):
                        YAxes[0].NamePaint = GetNewChartLabelPaint();
                        XAxes[0].NamePaint = GetNewChartLabelPaint();
                        break;

                    default:
                        return;
                }

                UpdateChart();
            }
        }

        /// <summary>
        /// Skips the redraw until the chart control is loaded.
        /// </summary>
        private void UpdateChart()
        {
            if (_chart.IsLoaded)
            {
                _chart.CoreChart.Update();
            }
        }

        /// <summary>
        /// Names the Y axis after the selected time unit through the label converter.
        /// </summary>
        private void UpdateTimeLabel()
        {
            TimeWithUnitsLabelConverter cvtr = new TimeWithUnitsLabelConverter();

            YAxes[0].Name = cvtr.Convert(TimeUnits, typeof(string), null, CultureInfo.CurrentCulture).ToString();
        }

        /// <summary>
        /// Converts a data point in base units and seconds to log-log chart coordinates. X stays
        /// the multiple when IsPlotVsMultiple is set; otherwise it is scaled by Pickup and
        /// converted to the selected current units. Y is converted from seconds to TimeUnits. Each
        /// value then becomes its base-10 log, with zero or negative values pinned to -3: a
        /// converted x of 100 maps to 2, 0.01 maps to -2, and 0 maps to -3.
        /// </summary>
        private Coordinate GetMappingLogXLogY(System.Windows.Point point, int index)
        {
            double x = point.X;
            double y = point.Y;
            if (!IsPlotVsMultiple)
            {
                x = x * Pickup;
                x = ElectricalConverterCalcs.ConvertFromBase((float)x, IUnits, false, ShowPrimary, SecondaryI, PrimaryI, 1f);
            }

            y = TimeUnitConverterCalcs.Convert((float)y, TimeUnits.Seconds, TimeUnits, SystemFreq);

            var logx = (x <= 0) ? s_MinDrawVal : Math.Log(x, s_logBase);
            var logy = (y <= 0) ? s_MinDrawVal : Math.Log(y, s_logBase);

            return new Coordinate(logx, logy);
        }

        /// <summary>
        /// Syncs series membership with the current data, then sets the axis limits. While any
        /// series is shown, the Y minimum is fixed at -3 (0.001) if there is no curve and left
        /// automatic if there is one, and both maxima are automatic. With nothing shown, the maxima
        /// fall back to 2 so an empty chart still has a range. The X minimum is never set here.
        /// </summary>
        private void UpdateAxesAndSeries()
        {
            UpdateSeries(CurveLineSeries, CurveValues == null ? 0 : CurveValues.Count);
            UpdateSeries(MaxSeries, TimingRows == null ? 0 : TimingRows.Count);
            UpdateSeries(MinSeries, TimingRows == null ? 0 : TimingRows.Count);
            UpdateSeries(ResultSeries, TimingFtResults == null ? 0 : TimingFtResults.Count(x => IsRowPointVisible(x)));

            bool bHideArrow = GetShouldHideArrow();
            UpdateSeries(ArrowShaftSeries, !bHideArrow ? 1 : 0);
            UpdateSeries(ArrowHeadSeries, !bHideArrow ? 1 : 0);

            if (ChartSeries.Count > 0)
            {
                if (CurveValues == null || (CurveValues != null && CurveValues.Count == 0))
                {
                    YAxes[0].MinLimit = s_MinDrawVal;
                }
                else
                {
                    YAxes[0].MinLimit = null;
                }

                XAxes[0].MaxLimit = null;
                YAxes[0].MaxLimit = null;
            }
            else
            {
                YAxes[0].MinLimit = null;
                XAxes[0].MaxLimit = 2;
                YAxes[0].MaxLimit = 2;
            }
        }

        /// <summary>
        /// Adds the series when it has something to draw and is missing, and removes it when it has
        /// nothing and is present; otherwise ChartSeries is left untouched, so repeated calls never
        /// add duplicates.
        /// </summary>
        private void UpdateSeries(ISeries ser, int count)
        {
            if (ChartSeries.Contains(ser))
            {
                if (count <= 0)
                {
                    ChartSeries.Remove(ser);
                }
            }
            else
            {
                if (count > 0)
                {
                    ChartSeries.Add(ser);
                }
            }
        }

        /// <summary>
        /// A result point shows only when its fault type is enabled, its PassFail is Pass or Fail,
        /// and its trip status is not TestInProgress; a null row counts as hidden.
        /// </summary>
        private bool IsRowPointVisible(ALLERIATimingFTRowData row)
        {
            if (row == null)
            {
                return false;
            }

            if (EnabledFaultTypes.IsFaultTypeEnabled(row.FaultType) &&
                ((row.FtResult.PassFail == Settings.PassFailTypes.Fail) ||
                (row.FtResult.PassFail == Settings.PassFailTypes.Pass)
                ))
            {
                if (row.FtResult.TripStatus == TripStatusTypes.TestInProgress)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Hidden when there is no test point or when both ends coincide, for example from (2, 0.5)
        /// to (2, 0.5).
        /// </summary>
        private bool GetShouldHideArrow()
        {
            return Arrow.TestPoint == null || (Arrow.FromX == Arrow.ToX && Arrow.FromY == Arrow.ToY);
        }
        
        /// <summary>
        /// Green only for a passing test point; red for a failing one, for any other PassFail
        /// value, or when there is no test point.
        /// </summary>
        private SKColor GetArrowColor()
        {
            if (Arrow.TestPoint == null)
            {
                return SKColors.Red;
            }

            return (Arrow.TestPoint.PassFail == Settings.PassFailTypes.Pass ? SKColors.Green : SKColors.Red);
        }

        /// <summary>
        /// Each paint helper builds a new SolidColorPaint from the current configuration colour, so
        /// each assignment in RTMSCfg_PropertyChanged gets a paint with the new colour.
        /// </summary>
        private SolidColorPaint GetNewChartBgPaint() => new SolidColorPaint((SKColor)App.RTMSCfg.ChartBgColor);

        private SolidColorPaint GetNewChartCharacteristicPaint() => new SolidColorPaint((SKColor)App.RTMSCfg.ChartCharacteristicColor, s_CurveStrokeWidth);

        private SolidColorPaint GetNewChartMinMaxPaint() => new SolidColorPaint((SKColor)App.RTMSCfg.ChartMinMaxColor, s_MinMaxStrokeWidth);

        private SolidColorPaint GetNewChartLabelPaint() => new SolidColorPaint((SKColor)App.RTMSCfg.ChartLabelColor);

        private SolidColorPaint GetNewSeparatorPaint() => new SolidColorPaint() { Color = (SKColor)App.RTMSCfg.ChartGridColor, StrokeThickness = 1 };

        private SolidColorPaint GetNewSubSeparatorPaint() => new SolidColorPaint() { Color = (SKColor)App.RTMSCfg.ChartGridColor, StrokeThickness = 0.5f };

        /// <summary>
        /// Reverses GetMappingLogXLogY for the pressed pixel. Pixels become log data, each value is
        /// raised to 10^, then, when not plotting against the multiple, X is converted back to base
        /// units and divided by Pickup, and Y is converted back to seconds. For example, a log Y of
        /// -1 becomes 0.1 in the displayed unit before the seconds conversion. The resulting point
        /// goes to ClickedPointCommand only if CanExecute allows it.
        /// </summary>
        private void HandlePointerDown(PointerCommandArgs args)
        {
            if (ClickedPointCommand == null)
            {
                return;
            }
            
            // ScalePixelsToData returns values in the axes' log space, hence the powers that
            // follow.
            LvcPointD loc = ((ICartesianChartView)args.Chart).ScalePixelsToData(args.PointerPosition);
            loc.Y = Math.Pow(s_logBase, loc.Y);
            loc.X = Math.Pow(s_logBase, loc.X);

            if (!IsPlotVsMultiple)
            {
                loc.X = ElectricalConverterCalcs.ConvertToBase((float)loc.X, IUnits, false, ShowPrimary, SecondaryI, PrimaryI, 1f);
                loc.X /= Pickup;
            }

            loc.Y = TimeUnitConverterCalcs.Convert((float)loc.Y, TimeUnits, Settings.TimeUnits.Seconds, SystemFreq);

            var point = new System.Windows.Point { X = loc.X, Y = loc.Y };
            if (ClickedPointCommand.CanExecute(point))
            {
                ClickedPointCommand.Execute(point);
            }
        }
        #endregion

        /// <summary>
        /// Toggles the plotting mode; the property's change callback performs the redraw.
        /// </summary>
        private void PlotVsMultiple_Button_Click(object sender, RoutedEventArgs e)
        {
            IsPlotVsMultiple = !IsPlotVsMultiple;
        }
    }
}
