// Stand-in for the test-set driver program that starts and drives RtmsApp (not available here).
// It hosts IRtmsDriverInterface on net.pipe://localhost/<name>, starts "RtmsApp.exe <name>", and
// makes the app's IRtmsAppInterface calls from lines typed at its prompt ("help" lists them).
// Windows only: named pipes and the app's WPF windows don't run under Mono.
namespace RtmsDriver
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Text.RegularExpressions;
    using RtmsApp;

    public static class Program
    {
        private class Command
        {
            public string Usage;
            public Action<DriverService, string[]> Run;
        }

        /// <summary>
        /// Prompt commands; arguments are split at spaces, "quoted text" is one argument, and
        /// missing arguments are empty strings.
        /// </summary>
        private static readonly Dictionary<string, Command> Commands = new Dictionary<string, Command>
        {
            ["ld-show"] = new Command { Usage = "ld-show [RetestMode] [TestType]   LineDiff window (RetestMode All/FailedOrEmpty, TestType e.g. Slope)", Run = (d, a) => d.App.LineDiff_ShowWindow(a[0], a[1]) },
            ["ld-load"] = new Command { Usage = "ld-load                           LineDiff: load the data it last saved", Run = (d, a) => d.App.LineDiff_LoadData(d.LineDiff.InstanceID, d.LineDiff.NPData, d.LineDiff.ResultsData) },
            ["ld-set"] = new Command { Usage = "ld-set Cmd [Arg1..Arg5]           LineDiff: set a setting", Run = (d, a) => Console.WriteLine("handled: " + d.App.LineDiff_SetSetting(a[0], a[1], a[2], a[3], a[4], a[5])) },
            ["ld-save"] = new Command { Usage = "ld-save TestType                  LineDiff: post-script save", Run = (d, a) => d.App.LineDiff_PostScriptSaveForRTMS(a[0]) },
            ["ld-status"] = new Command { Usage = "ld-status \"text\"                  LineDiff: status text", Run = (d, a) => d.App.LineDiff_SetStatusText(a[0]) },
            ["ez-show"] = new Command { Usage = "ez-show [RetestMode] [TestType]   ALLERIA window (RetestMode All/FailedOrEmpty, TestType Settings/Pickup/Timing/Inst/TSI)", Run = (d, a) => d.App.ALLERIA_ShowWindow(a[0], a[1]) },
            ["ez-load"] = new Command { Usage = "ez-load                           ALLERIA: load the data it last saved", Run = (d, a) => d.App.ALLERIA_LoadData(d.ALLERIA.InstanceID, d.ALLERIA.NPData, d.ALLERIA.ResultsData) },
            ["ez-set"] = new Command { Usage = "ez-set Cmd [Arg1..Arg5]           ALLERIA: set a setting", Run = (d, a) => Console.WriteLine("handled: " + d.App.ALLERIA_SetSetting(a[0], a[1], a[2], a[3], a[4], a[5])) },
            ["ez-save"] = new Command { Usage = "ez-save TestType                  ALLERIA: post-script save", Run = (d, a) => d.App.ALLERIA_PostScriptSaveForRTMS(a[0]) },
            ["ez-status"] = new Command { Usage = "ez-status \"text\"                  ALLERIA: status text", Run = (d, a) => d.App.ALLERIA_SetStatusText(a[0]) },
            ["relay"] = new Command { Usage = "relay file.csv                    RelaySettings window", Run = (d, a) => d.App.RelaySettings_ShowWindow(a[0]) },
            ["templates"] = new Command { Usage = "templates installed.xml user.xml  TemplateLibrary window", Run = (d, a) => d.App.TemplateLibrary_ShowWindow(a[0], a[1]) },
            ["templates-clear"] = new Command { Usage = "templates-clear                   TemplateLibrary: clear lists", Run = (d, a) => d.App.TemplateLibrary_ClearLists() },
            ["pdb"] = new Command { Usage = "pdb script.txt                    PdbTableEditor window with the file's script", Run = (d, a) => d.App.PdbTableEditor_ShowWindow(File.ReadAllText(a[0])) },
            ["alive"] = new Command { Usage = "alive                             ask the app IsAlive", Run = (d, a) => Console.WriteLine("alive: " + d.App.IsAlive()) },
            ["close-client"] = new Command { Usage = "close-client                      app: CloseRTMSClient", Run = (d, a) => d.App.CloseRTMSClient() },
            ["shutdown"] = new Command { Usage = "shutdown                          app: ShutdownApp", Run = (d, a) => d.App.ShutdownApp() },
            ["scripts"] = new Command { Usage = "scripts ld|ez                     print the report scripts last saved", Run = (d, a) => { var s = a[0] == "ez" ? d.ALLERIA : d.LineDiff; Console.WriteLine(s.NPScript + s.ResScript); } },
            ["var"] = new Command { Usage = "var [tag value]                   set a driver variable, or list them all", Run = (d, a) => { if (a[0] != "") d.Vars[a[0]] = a[1]; foreach (var v in d.Vars) Console.WriteLine(v.Key + " = " + v.Value); } },
            ["contact"] = new Command { Usage = "contact on [seconds]|off          close (with trip time) or open the monitor", Run = (d, a) => { d.MonitorClosed = a[0] == "on"; d.TripSeconds = float.TryParse(a[1], out float s) ? s : 0f; } },
            ["simulate"] = new Command { Usage = "simulate                          simulate a contact", Run = (d, a) => d.SimulateContact() },
            ["abort"] = new Command { Usage = "abort                             abort the running test", Run = (d, a) => d.Abort() },
        };

        /// <param name="args">[driver name (default RtmsDriver)] [path of RtmsApp.exe (default: the
        /// repository's src\bin\Debug\net48\RtmsApp.exe)]</param>
        public static int Main(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "RtmsDriver";
            string appExe = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\..\..\src\bin\Debug\net48\RtmsApp.exe"));

            var service = new DriverService();
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(IRtmsDriverInterface), new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.FromMinutes(10), SendTimeout = TimeSpan.FromMinutes(10), MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max }, "net.pipe://localhost/" + name);
            host.Open();
            Console.WriteLine($"Driver '{name}' listening on net.pipe://localhost/{name}; starting {appExe}");

            Process app = Process.Start(new ProcessStartInfo(appExe, "\"" + name + "\"") { UseShellExecute = false });
            app.EnableRaisingEvents = true;
            app.Exited += (s, e) => Console.WriteLine("RtmsApp has exited; type quit to end.");
            Console.WriteLine("Type help for the commands.");

            string line;
            while ((line = Prompt()) != null && line.Trim() != "quit")
            {
                string[] words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
                if (words.Length == 0)
                    continue;
                if (!Commands.TryGetValue(words[0], out Command command))
                {
                    foreach (Command c in Commands.Values)
                        Console.WriteLine("  " + c.Usage);
                    Console.WriteLine("  quit                              shut the app down and end");
                    continue;
                }
                try
                {
                    command.Run(service, words.Skip(1).Concat(Enumerable.Repeat("", 6)).ToArray());
                }
                catch (Exception e)
                {
                    Console.WriteLine(service.App == null ? "The app has not connected yet." : e.GetType().Name + ": " + e.Message);
                }
            }

            if (!app.HasExited && service.App != null)
            {
                try { service.App.ShutdownApp(); } catch (CommunicationException) { }
                app.WaitForExit(10000);
            }
            host.Close();
            return 0;
        }

        private static string Prompt()
        {
            Console.Write("driver> ");
            return Console.ReadLine();
        }
    }
}
