using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RtmsApp.Common;
using RtmsApp.Controls;
using RtmsApp.LineDiff.AlphaPlaneSearch;
using RtmsApp.LineDiff.AlphaPlaneShot;
using RtmsApp.LineDiff.Common;
using RtmsApp.LineDiff.Pickup;
using RtmsApp.LineDiff.RTMSReport;
using RtmsApp.LineDiff.Settings;
using RtmsApp.LineDiff.Shot;
using RtmsApp.LineDiff.Slope;
using RtmsApp.LineDiff.Stabilization;
using RtmsApp.LineDiff.Timing;
using RtmsApp.Settings;
using RtmsApp.Tools;

namespace RtmsApp.LineDiff.MainWindow
{
    /// <summary>
    /// DataContext of the LineDiff main window: the page shown in its frame, the toolbar commands
    /// that act on the active test view, the status text, and the script requests from RTMS.
    /// </summary>
    public class LineDiffMainWindowViewModel : ObservableObject, IAddToScriptHandler
    {
        /// <summary>
        /// Built once from the controller data, like the test view models.
        /// </summary>
        private static readonly LineDiffRTMSTestScriptHandler _scriptHandler = new LineDiffRTMSTestScriptHandler(LineDiffController.NPData, LineDiffController.ResultData);

        /// <summary>
        /// One view model per test view, built once: they subscribe to the shared settings, so a
        /// new window must not build them again.
        /// </summary>
        private static Dictionary<Views, IDiffTestView> _testViews;

        /// <summary>
        /// Built with the test view models: it fills the slope table for the loaded slope type
        /// before any page shows, and serves every Settings page.
        /// </summary>
        private static SettingsViewModel _settingsViewModel;

        private Views _currentView = Views.Previous;
        private Views _viewBeforeSettings = Views.Previous;
        private Page _currentPage;
        private IDiffTestView _activeTestView;

        public LineDiffMainWindowViewModel()
        {
            if (_testViews == null)
            {
                var np = LineDiffController.NPData;
                var res = LineDiffController.ResultData;
                var sm = np.LineDiffSettings;
                _testViews = new Dictionary<Views, IDiffTestView>()
                {
                    { Views.Stabilization, new StabilizationViewModel(sm, np.StabSettings, res.StabResults, App.Driver) },
                    { Views.Timing_Local, new TimingViewModel(sm, np.TimSettings_Local, res.TimResults_Local, App.Driver) },
                    { Views.Timing_Remote, new TimingViewModel(sm, np.TimSettings_Remote, res.TimResults_Remote, App.Driver) },
                    { Views.Pickup_Local, new PickupViewModel(sm, np.PkpSettings_Local, res.PkpResults_Local, App.Driver) },
                    { Views.Pickup_Remote, new PickupViewModel(sm, np.PkpSettings_Remote, res.PkpResults_Remote, App.Driver) },
                    { Views.Slope, new SlopeViewModel(sm, np.SlopeSettings, res.SlopeResults, App.Driver) },
                    { Views.Shot, new ShotViewModel(sm, np.ShotSettings, res.ShotResults, App.Driver) },
                    { Views.AlphaPlaneSearch, new AlphaPlaneSearchViewModel(sm, np.AlphaPlaneSearchSettings, res.AlphaPlaneSearchResults, App.Driver) },
                    { Views.AlphaPlaneShot, new AlphaPlaneShotViewModel(sm, np.AlphaPlaneShotSettings, res.AlphaPlaneShotResults, App.Driver) },
                };
                _settingsViewModel = new SettingsViewModel(sm);
            }

            SetViewCommand = new RelayCommand<Views>(SetView);
            PlayCommand = new RelayCommand<string>((string b) => TestService.DoPlayTestCmd(ActiveTestView.OnPlayButton));
            PlayAllCommand = new RelayCommand<string>((string b) => TestService.DoPlayTestCmd(ActiveTestView.OnPlayAll));
            PlayRemainingCommand = new RelayCommand<string>((string b) => TestService.DoPlayTestCmd(ActiveTestView.OnPlayAllRemaining));
            FinishCommand = new RelayCommand<string>((string b) => ActiveTestView.OnFinishButton());
            AbortCommand = new RelayCommand<string>((string b) => App.Driver.Abort());
            SimulateCommand = new RelayCommand<string>((string b) => App.Driver.IsSimulateContact = true);
            DeleteActiveResultsCommand = new RelayCommand<string>((string b) => ActiveTestView.DeleteActiveResults());
            DeleteAllResultsCommand = new RelayCommand<string>((string b) => ActiveTestView.DeleteAllResults());
            FaultTypeCommand = new RelayCommand<string>(HandleFaultType);
            BinButtonCommand = new RelayCommand<string>((string b) => new BinaryInputView(ActiveTestView.BinaryInput).ShowDialog());

            // The toolbar lists the enabled test views, so it follows the test enable flags.
            LineDiffController.NPData.LineDiffSettings.EnabledViews.PropertyChanged += (s, e) => OnPropertyChanged(nameof(EnabledTestViews));
        }

        public StatusTextWithTimer StatusText { get; } = new StatusTextWithTimer();

        public Dictionary<Views, IDiffTestView> TestViews => _testViews;

        /// <summary>
        /// The test views whose enable flag is set, in view order.
        /// </summary>
        public Dictionary<Views, IDiffTestView> EnabledTestViews
            => _testViews.Where(x => LineDiffController.NPData.LineDiffSettings.EnabledViews.IsViewEnabled(x.Key)).ToDictionary(x => x.Key, x => x.Value);

        /// <summary>
        /// Shown by the window's frame; every view gets a new page with its view model as
        /// DataContext (the Settings page the one SettingsViewModel). Connections has no page, and the frame keeps what it shows.
        /// </summary>
        public Page CurrentPage { get => _currentPage; protected set => SetProperty(ref _currentPage, value); }

        /// <summary>
        /// The view model of the test page shown, which the toolbar commands act on; null on the
        /// settings page.
        /// </summary>
        public IDiffTestView ActiveTestView { get => _activeTestView; protected set => SetProperty(ref _activeTestView, value, onChanged: () => OnPropertyChanged(nameof(IsTestView))); }

        public bool IsTestView => ActiveTestView != null;

        public ICommand SetViewCommand { get; }
        public ICommand PlayCommand { get; }
        public ICommand PlayAllCommand { get; }
        public ICommand PlayRemainingCommand { get; }
        public ICommand FinishCommand { get; }
        public ICommand AbortCommand { get; }
        public ICommand SimulateCommand { get; }
        public ICommand DeleteActiveResultsCommand { get; }
        public ICommand DeleteAllResultsCommand { get; }
        public ICommand FaultTypeCommand { get; }
        public ICommand BinButtonCommand { get; }

        /// <summary>
        /// Picks the active fault type among those the active test view has enabled, each in the
        /// colour of its result; the views that support it show that fault type's rows.
        /// </summary>
        private void HandleFaultType(string b)
        {
            var picker = new Picker();
            var ftConverter = new FaultTypesToLabelConverter();
            var passFailConverter = new PassFailColorConverter();
            ActiveTestView.EnabledFaultTypes.ForeachEnabledFt(ft => picker.Items.Add(new PickerItem()
            {
                Text = ftConverter.Convert(new object[] { ft, ActiveTestView.SettingsModel.FaultLabelType }, typeof(string), null, CultureInfo.CurrentCulture).ToString(),
                RetVal = ft,
                TextBrush = passFailConverter.Convert(ActiveTestView.GetPassFailForFaultType(ft), typeof(Brush), null, CultureInfo.CurrentCulture) as Brush
            }));
            if (picker.ShowDialog() == true)
            {
                ActiveTestView.SettingsModel.ActiveFaultType = (FaultTypes)picker.RetVal;
            }
        }

        /// <summary>
        /// Previous goes back from the settings page to the view shown before it; a view that has
        /// been disabled meanwhile gives way to the first enabled test view.
        /// </summary>
        public void SetView(Views View)
        {
            // The page shown stays; a new one would load before the old one unloads.
            if (View == _currentView && CurrentPage != null)
                return;

            if (View == Views.Previous)
            {
                View = IsEnabledTestView(_viewBeforeSettings) ? _viewBeforeSettings : LineDiffController.NPData.LineDiffSettings.EnabledViews.GetFirstEnabledOrDefault(Views.Settings);
            }
            else if (View == Views.Settings && _currentView != Views.Settings)
            {
                _viewBeforeSettings = _currentView;
            }

            _currentView = View;
            ActiveTestView = _testViews.TryGetValue(View, out IDiffTestView testView) ? testView : null;
            CurrentPage = CreatePage(View, testView);
        }

        /// <summary>
        /// A test view that is disabled, or no view yet, gives way to the first enabled test view,
        /// or to the settings page when none is enabled. The settings page stays.
        /// </summary>
        public void EnsureEnabledView()
        {
            if (_currentView == Views.Settings || IsEnabledTestView(_currentView))
                return;
            SetView(LineDiffController.NPData.LineDiffSettings.EnabledViews.GetFirstEnabledOrDefault(Views.Settings));
        }

        private bool IsEnabledTestView(Views View)
        {
            return _testViews.ContainsKey(View) && LineDiffController.NPData.LineDiffSettings.EnabledViews.IsViewEnabled(View);
        }

        private static Page CreatePage(Views View, IDiffTestView TestView)
        {
            switch (View)
            {
                case Views.Settings: return new SettingsView() { DataContext = _settingsViewModel };
                case Views.Stabilization: return new StabilizationView() { DataContext = TestView };
                case Views.Timing_Local:
                case Views.Timing_Remote: return new TimingView() { DataContext = TestView };
                case Views.Pickup_Local:
                case Views.Pickup_Remote: return new PickupView() { DataContext = TestView };
                case Views.Slope: return new SlopeView() { DataContext = TestView };
                case Views.Shot: return new ShotView() { DataContext = TestView };
                case Views.AlphaPlaneSearch: return new AlphaPlaneSearchView() { DataContext = TestView };
                case Views.AlphaPlaneShot: return new AlphaPlaneShotView() { DataContext = TestView };
                default: return null;
            }
        }

        public bool SetSetting(string Cmd, string Arg1, string Arg2, string Arg3, string Arg4, string Arg5)
        {
            return _scriptHandler.SetSetting(Cmd, Arg1, Arg2, Arg3, Arg4, Arg5);
        }

        public void SetStatusText(string Text)
        {
            StatusText.StatusText = Text;
        }

        public void AddToScript(string AddToScriptCmdKey)
        {
            string script = _scriptHandler.GetAddToScript(AddToScriptCmdKey);
            if (string.IsNullOrEmpty(script))
                return;

            if (App.Driver.LineDiff_AddToScript(_currentView.ToString(), script))
            {
                SetStatusText(script);
            }
        }
    }
}
