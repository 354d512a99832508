using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RtmsApp.LineDiff.Common
{
    /// <summary>
    /// Runs LineDiff test commands off the GUI thread and serves the retest request from RTMS.
    /// </summary>
    public static class TestService
    {
        /// <summary>
        /// Starts a test action on a worker thread. The test view models marshal their GUI work
        /// through App.DispatchInvoke, which would block the GUI thread if the action ran on it.
        /// Nothing starts while a test is running.
        /// </summary>
        public static void DoPlayTestCmd(Action test)
        {
            if (App.Driver.IsTestRunning)
                return;

            Task.Run(() => RunTest(test));
        }

        private static void RunTest(Action test)
        {
            try
            {
                test();
            }
            catch (Exception e)
            {
                App.LogMsg("LineDiff test error: " + e);
            }
        }

        /// <summary>
        /// A retest from RTMS: "All" reruns every result, "FailedOrEmpty" those not passed. An
        /// empty TestType runs every enabled test view in turn. Afterwards RTMS gets its home
        /// screen back and the window hides, unless the run was aborted. An unknown RetestMode
        /// runs nothing and stays on the window.
        /// </summary>
        public static async void HandleRetestFromRTMS(string RetestMode, string TestType)
        {
            if (string.IsNullOrWhiteSpace(RetestMode) && string.IsNullOrWhiteSpace(TestType))
                return;

            var testViews = LineDiffController.EnabledTestViews;
            if (testViews == null)
                return;

            List<Views> viewsToRun;
            if (string.IsNullOrEmpty(TestType))
            {
                viewsToRun = testViews.Keys.ToList();
            }
            else if (Enum.TryParse(TestType, out Views testType) && testViews.ContainsKey(testType))
            {
                viewsToRun = new List<Views>() { testType };
            }
            else
            {
                return;
            }

            bool bDoneRetest = false;
            foreach (var view in viewsToRun)
            {
                IDiffTestView testView = testViews[view];
                Action retest;
                // These mode strings come from the host and must match exactly.
                switch (RetestMode)
                {
                    case "All": retest = testView.OnPlayAll; break;
                    case "FailedOrEmpty": retest = testView.OnPlayAllRemaining; break;
                    default: continue;
                }

                LineDiffController.SetView(view);
                await Task.Run(() => RunTest(retest));
                bDoneRetest = true;
            }

            if (bDoneRetest && !App.Driver.IsAborted)
            {
                App.Driver.OnRTMSHome();
                LineDiffController.HideWindow();
            }
        }
    }
}
