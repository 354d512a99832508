using MeggerSpace;
using RtmsApp.ALLERIA.Models;
using RtmsApp.ALLERIA.ViewModels;
using RtmsApp.Settings;
using RtmsApp.Tools;
using System.Collections.Generic;
using System.Windows;

namespace RtmsApp.ALLERIA
{
    public class ALLERIAController : ObservableObject
    {
        public static EZINPDataModel NPData { get; protected set; } = new EZINPDataModel();
        public static ALLERIAResultDataModel ResultData { get; protected set; } = new ALLERIAResultDataModel(true);

        public static List<ThreeColumnPickerRecord> CurveList = new List<ThreeColumnPickerRecord>();
        public static ALLERIACurvePointDataModel CurvePointData = new ALLERIACurvePointDataModel();

        private static EZIVM _alleriaVM = new EZIVM();

        private static ALLERIAWindow _alleriaMainWindow = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public ALLERIAController() { }

        public void DeleteMainWindow()
        {
            if (_alleriaMainWindow != null)
            {
                // Unhook the handler before dropping the reference, otherwise the old window would
                // keep calling HideWindow when it is hidden.
                _alleriaMainWindow.IsVisibleChanged -= _alleriaMainWindow_IsVisibleChanged;
            }
            _alleriaMainWindow = null;
        }

        /// <summary>
        /// Show the main ALLERIA Window
        /// </summary>
        /// <param name="RetestMode">Retest Mode</param>
        /// <param name="TestType">What test was we retesting</param>
        public void ALLERIA_ShowWindow(string RetestMode, string TestType)
        {
            // Curves are loaded only when the list is null or empty, so they are loaded once and
            // reused on later shows.
            if (CurveList == null || CurveList.Count == 0) { App.Driver.ALLERIA_LoadCurves(ref CurveList); }
            NPData.SetDefaultTestNames();
            if (_alleriaVM == null) { _alleriaVM = new EZIVM(); }
            // The view model loaded the curve when it was built, from the driver in place then:
            // reload it from the current driver (nothing is reloaded when nothing changed).
            CurvePointData.UpdateCurvePoints(NPData.ALLERIASettings, App.Driver);
            _alleriaVM.UpdateAllTimFromCurve();

            if (_alleriaMainWindow == null)
            {
                _alleriaMainWindow = new ALLERIAWindow();
                _alleriaMainWindow.DataContext = _alleriaVM;
                _alleriaMainWindow.IsVisibleChanged += _alleriaMainWindow_IsVisibleChanged;
            }

            if (!string.IsNullOrEmpty(TestType))
            {
                EZIVM.ALLERIAViews viewToDisplay;
                // A test type that does not match an ALLERIAViews name keeps the current view and is
                // only logged.
                if (System.Enum.TryParse(TestType, out viewToDisplay))
                {
                    _alleriaVM.ViewType = viewToDisplay;
                }
                else { App.Driver.LogMsg("Could not set view to " + TestType); }
            }
            // Setting Topmost before Show and clearing it afterwards brings the window to the
            // front once without keeping it above other windows.
            _alleriaMainWindow.Topmost = true;
            _alleriaMainWindow.Show();
            _alleriaMainWindow.Topmost = false;

            // Runs on every call, even when the window already existed, so a repeated show request
            // still passes the retest mode and test type to the view model.
            _alleriaVM.HandleRetestFromRTMS(RetestMode, TestType);
        }

        /// <summary>
        /// Called when the main ALLERIA window change visiblity
        /// </summary>
        private void _alleriaMainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to hidden matters; becoming visible needs no action here.
            if (!((bool)e.NewValue))
            {
                HideWindow();
            }
        }

        /// <summary>
        /// Hide the ALLERIA Window
        /// </summary>
        public static void HideWindow()
        {
            // Hiding a visible window calls back here through IsVisibleChanged, which tells the
            // driver once.
            if (_alleriaMainWindow != null && _alleriaMainWindow.IsVisible) { _alleriaMainWindow.Hide(); return; }

            // Reseting Last GUI test
            App.Driver.ALLERIA_SaveData("", PassFailTypes.Empty, "");

            // The window may not have been created yet.
            _alleriaMainWindow?.Hide();
            App.Driver.ALLERIA_OnHideWindow();
        }

        /// <summary>
        /// Load ALLERIA data
        /// </summary>
        public void ALLERIA_LoadData(string InstanceID, string NPData, string ResultsData)
        {
            App.Driver.ALLERIA_LoadData(InstanceID, NPData, ResultsData);
        }

        /// <summary>
        /// Handle requests to set ALLERIA settings
        /// Returns True if the setting was set, False if not.
        /// </summary>
        public bool ALLERIA_SetSetting(string Cmd, string Arg1, string Arg2, string Arg3, string Arg4, string Arg5)
        {
            // With no window there is no view model to apply the setting to, and the request is
            // still reported as handled.
            if (_alleriaMainWindow == null) { return true; }

            EZIVM VM = _alleriaMainWindow.DataContext as EZIVM;
            return (VM == null) ? true : VM.SetSetting(Cmd, Arg1, Arg2, Arg3, Arg4, Arg5);
        }

        /// <summary>
        /// Get and save post script results for the given test type. Will only save results if the test has been saved in the GUI.
        /// </summary>
        /// <param name="TestType">The type of test that was just completed by RTMS</param>
        public void ALLERIA_PostScriptSaveForRTMS(string TestType)
        {
            string TestID = "";
            string Results = "";
            PassFailTypes ResultState = PassFailTypes.Empty;

            EZIVM.ALLERIAViews ResultType;
            // Results are saved only for a test type that names a view and whose view is enabled.
            // Any other type still calls ALLERIA_SaveData with an empty ID and PassFailTypes.Empty,
            // which clears the last result.
            if(System.Enum.TryParse(TestType, out ResultType) && _alleriaVM.IsViewEnabled(ResultType))
            {
                TestID = TestType;
                ResultState = _alleriaVM.GetOverallPassFailForView(ResultType);
            }
            
            App.Driver.ALLERIA_SaveData(TestID, ResultState, Results);
        }

        /// <summary>
        /// Set the ALLERIA status bar text
        /// </summary>
        public void ALLERIA_SetStatusText(string Text)
        {
            // The status text can be set from a non-UI thread, so the update is dispatched.
            App.DispatchInvoke(delegate
            {
                _alleriaVM.SetStatusText(Text);
            });
        }
    }
}
