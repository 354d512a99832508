/*
 * Routes calls from the host driver (App.Driver) to a single, lazily created line-diff window, and
 * reports results back to that driver. NPData, ResultData and DiffMath are static, so all
 * controller instances share them. LineDiff_ShowWindow creates and shows the window. HideWindow
 * saves and notifies the driver, and the window's IsVisibleChanged event routes a user close back
 * into HideWindow. Pass/fail for a view comes from that test's view model, given its settings and
 * results, and window-facing calls reach the view model through App.DispatchInvoke.
 */
using RtmsApp.Settings;
using RtmsApp.LineDiff.Common;
using RtmsApp.LineDiff.MainWindow;
using DallenoSpace;
using System;
using System.Collections.Generic;

namespace RtmsApp.LineDiff
{
	/// <summary>
	/// Driver class for controlling the LineDiff API interface in RTMS20
	/// </summary>
	public	class	LineDiffController
	{
		public static LineDiffNPData NPData								{ get; protected set; } = new LineDiffNPData();

		/// <summary>
		/// Built with result rows created (true), unlike the parameterless LineDiffResultData
		/// constructor, which passes false.
		/// </summary>
		public static LineDiffResultData ResultData						{ get; protected set; } = new LineDiffResultData(true);

		public static DiffMath DiffMath									{ get; protected set; }

		/// <summary>
		/// All of the sub-system windows onto which this class will be forwarding requests.
		/// </summary>
		private	static	MainWindow.LineDiffMainWindow	_lineDiffMainWnd							= null;

		public LineDiffController()
		{
			// Replaces the shared static DiffMath with one built on the current line-diff
			// settings, then calls CalcW1W2Current on it, so the newest controller's instance
			// wins.
			DiffMath = new DiffMath(NPData.LineDiffSettings);
			DiffMath.CalcW1W2Current();
		}

		public void DeleteMainWindow()
		{
			// Detaches the visibility handler before dropping the reference, so the old window no
			// longer calls HideWindow; the window itself is not hidden or closed here, and the
			// next show creates a new one.
			if (_lineDiffMainWnd != null)
				_lineDiffMainWnd.IsVisibleChanged -= _lineDiffMainWnd_IsVisibleChanged;

			_lineDiffMainWnd = null;
		}

		public void LineDiff_ShowWindow(string RetestMode, string TestType)
		{
			// Battery state is copied from the driver and default test names are reapplied on
			// every show, before the window is created or updated.
			NPData.LineDiffSettings.BatteryOn = App.Driver.BatteryOn;
			NPData.LineDiffSettings.BatteryVoltage = App.Driver.BatteryVoltage;
			NPData.SetDefaultTestNames();

			if (_lineDiffMainWnd == null)
			{
				_lineDiffMainWnd = new LineDiffMainWindow();
				_lineDiffMainWnd.IsVisibleChanged += _lineDiffMainWnd_IsVisibleChanged;
			}

			// A null or empty TestType keeps the current page; an unknown name is logged and also
			// keeps it, while e.g. "Slope" selects Views.Slope.
			if (!string.IsNullOrEmpty(TestType))
			{
				// Flip to the appropriate page
				if (Enum.TryParse<Views>(TestType, out Views vw))
					((LineDiffMainWindowViewModel)_lineDiffMainWnd.DataContext)?.SetView(vw);
				else
					App.Driver.LogMsg("Could not set view to " + TestType);
			}

			((LineDiffMainWindowViewModel)_lineDiffMainWnd.DataContext)?.EnsureEnabledView();

			// Setting Topmost around Show and clearing it afterwards brings the window to the
			// front without leaving it always on top.
			_lineDiffMainWnd.Topmost = true;
			_lineDiffMainWnd.Show();
			_lineDiffMainWnd.Topmost = false;

			TestService.HandleRetestFromRTMS(RetestMode, TestType);
		}

		/// <summary>
		/// The Line Diff window was closed, so handle hiding the data for RTMS as well
		/// </summary>
		private	void _lineDiffMainWnd_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// Only a change to hidden (NewValue false) takes the save-and-notify path; becoming
			// visible does nothing.
			if (!(bool)e.NewValue)
			{
				HideWindow();
			}
		}

		public static void HideWindow()
		{
			// Hiding a visible window calls back here through IsVisibleChanged, which tells the
			// driver once.
			if (_lineDiffMainWnd != null && _lineDiffMainWnd.IsVisible) { _lineDiffMainWnd.Hide(); return; }

			// Reached when there is no window or it is already hidden: reports an empty save (no
			// test type, Empty result), then tells the driver the window is hidden.
			App.Driver.LineDiff_SaveData("", PassFailTypes.Empty, "");
			_lineDiffMainWnd?.Hide();
			App.Driver.LineDiff_OnHideWindow();
		}

		/// <summary>
		/// RTMS is loading data for us
		/// </summary>
		public void LineDiff_LoadData(string InstanceID, string NPData, string ResultsData)
		{
			App.Driver.LineDiff_LoadData(InstanceID, NPData, ResultsData);
		}

		public bool LineDiff_SetSetting(string Cmd, string Arg1, string Arg2, string Arg3, string Arg4, string Arg5)
		{
			// Returns true without applying anything when no window exists or its DataContext is
			// not the main view model; otherwise the view model's own result is returned.
			if (_lineDiffMainWnd == null)
				return true;

			if (_lineDiffMainWnd.DataContext is LineDiffMainWindowViewModel vm)
				return vm.SetSetting(Cmd, Arg1, Arg2, Arg3, Arg4, Arg5);

			return true;
		}

		public void LineDiff_PostScriptSaveForRTMS(string TestType)
		{
			// sResults is always sent empty; the test type and pass/fail are filled only when
			// TestType names a view enabled in the settings, so a disabled or misspelled view
			// reports "" and Empty.
			string sTestType = "";
			string sResults = "";
			PassFailTypes eOverallPassFail = PassFailTypes.Empty;

			if (Enum.TryParse<Views>(TestType, out Views eView))
			{
				// Make sure this test type is enabled
				if (NPData.LineDiffSettings.EnabledViews.IsViewEnabled(eView))
				{
					sTestType = TestType;
					eOverallPassFail = GetOverallPassFailForView(eView);
				}
			}

			App.Driver.LineDiff_SaveData(sTestType, eOverallPassFail, sResults);
		}

		public PassFailTypes GetOverallPassFailForView(Views Vw)
		{
			PassFailTypes	eResult = PassFailTypes.Empty;

			// Previous, Settings and Connections always count as Pass; each test view uses its
			// view model's static rule with its own settings and results, and any view not listed
			// stays Empty.
			switch (Vw)
			{
				case Views.Previous:		eResult = PassFailTypes.Pass; break;
				case Views.Settings:		eResult = PassFailTypes.Pass; break;
				case Views.Connections:		eResult = PassFailTypes.Pass; break;
				case Views.Stabilization:	eResult = Stabilization.StabilizationViewModel.GetOverallPassFailType(NPData.StabSettings, ResultData.StabResults); break;
				case Views.Timing_Local:	eResult = Timing.TimingViewModel.GetOverallPassFailType(NPData.TimSettings_Local, ResultData.TimResults_Local); break;
				case Views.Timing_Remote:	eResult = Timing.TimingViewModel.GetOverallPassFailType(NPData.TimSettings_Remote, ResultData.TimResults_Remote); break;
				case Views.Pickup_Local:	eResult = Pickup.PickupViewModel.GetOverallPassFailType(NPData.PkpSettings_Local, ResultData.PkpResults_Local); break;
				case Views.Pickup_Remote:	eResult = Pickup.PickupViewModel.GetOverallPassFailType(NPData.PkpSettings_Remote, ResultData.PkpResults_Remote); break;
				case Views.Slope:			eResult = Slope.SlopeViewModel.GetOverallPassFailType(NPData.SlopeSettings, ResultData.SlopeResults); break;
				case Views.Shot:			eResult = Shot.ShotViewModel.GetOverallPassFailType(NPData.ShotSettings, ResultData.ShotResults); break;
				case Views.AlphaPlaneSearch:eResult = AlphaPlaneSearch.AlphaPlaneSearchViewModel.GetOverallPassFailType(NPData.AlphaPlaneSearchSettings, ResultData.AlphaPlaneSearchResults); break;
				case Views.AlphaPlaneShot:	eResult = AlphaPlaneShot.AlphaPlaneShotViewModel.GetOverallPassFailType(NPData.AlphaPlaneShotSettings, ResultData.AlphaPlaneShotResults); break;
			}

			return eResult;
		}

		public void LineDiff_SetStatusText(string Text)
		{
			// Runs the update through App.DispatchInvoke; if the window's DataContext is null,
			// nothing is set.
			App.DispatchInvoke(() =>
			{
				((LineDiffMainWindowViewModel)_lineDiffMainWnd.DataContext)?.SetStatusText(Text);
			});
		}

		public static void SetView(Views eView)
		{
			App.DispatchInvoke(() =>
			{
				((LineDiffMainWindowViewModel)_lineDiffMainWnd.DataContext)?.SetView(eView);
			});
		}

		/// <summary>
		/// Both view dictionaries are read from the window's view model through App.DispatchInvoke
		/// and are null when its DataContext is null.
		/// </summary>
		public static Dictionary<Views, IDiffTestView> TestViews
		{
			get
			{
				return App.DispatchInvoke(() =>
				{
					return ((LineDiffMainWindowViewModel)_lineDiffMainWnd.DataContext)?.TestViews;
				});
			}
		}

		public static Dictionary<Views, IDiffTestView> EnabledTestViews
		{
			get
			{
				return App.DispatchInvoke(() =>
				{
					return ((LineDiffMainWindowViewModel)_lineDiffMainWnd.DataContext)?.EnabledTestViews;
				});
			}
		}
	}
}
