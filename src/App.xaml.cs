namespace RtmsApp
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    using MeggerSpace;
    using RtmsApp.Common;
    using RtmsApp.Controls;
    using RtmsApp.Driver;
    using RtmsApp.ALLERIA;
    using RtmsApp.LineDiff;
    using RtmsApp.PdbTableEditor;
    using RtmsApp.RelaySettings;
    using RtmsApp.Settings;
    using RtmsApp.TemplateLibrary;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public partial class App : Application, IRtmsAppInterface
    {
        /// <summary>
        /// Service host for this instance
        /// </summary>
        private static ServiceHost _serviceHost;

        /// <summary>
        /// Task to check if driver application is alive or not
        /// </summary>
        private Task<bool> IsAliveTask;

        /// <summary>
        /// Cancellation token source to cancel IsAliveTask
        /// </summary>
        private CancellationTokenSource IsAliveCancelSource = new CancellationTokenSource();

        /// <summary>
        /// User default frequency (either 50 or 60 Hz)
        /// If a driver is specified on the command line, this is set once when the driver is instantiated
        /// If no driver is specified, it is set every time a dialog is opened and stays fixed after that.
        /// </summary>
        public static float DefaultFreqHz { get; protected set; } = 60.0f;

        /// <summary>
        /// RTMS configuration settings from the Driver
        /// </summary>
        public static RTMSCfgModel RTMSCfg { get; protected set; } = new RTMSCfgModel();

        /// <summary>
        /// Driver instance, to be used for talking to then RTMS driver app.
        /// </summary>
        public static IDriver Driver { get; protected set; } = new NoRTMSDriver();

        /// <summary>
        /// Singleton instance of the LineDiffController (we only allow one LineDiff window at a time!).
        /// </summary>
        public static LineDiffController LineDiffController { get; protected set; } = new LineDiffController();

        /// <summary>
        /// Singleton instance of the RelaySettingsController (we only allow one RelaySettings window at a time!).
        /// </summary>
        public static RelaySettingsController RelaySettingsController { get; protected set; } = new RelaySettingsController();

        /// <summary>
        /// Singleton instance of the TemplateLibraryController (we only allow one TemplateLibrary window at a time!).
        /// </summary>
        public static TemplateLibraryController TemplateLibraryController { get; protected set; } = new TemplateLibraryController();

        /// <summary>
        /// Singleton instance of the PdbTableEditorController (we only allow one PDB Table Editor window at a time!).
        /// </summary>
        public static PdbTableEditorController PdbTableEditorController { get; protected set; } = new PdbTableEditorController();

        /// <summary>
        /// Singleton instance of the ALLERIAController. 
        /// </summary>
        public static ALLERIAController ALLERIAController { get; protected set; } = new ALLERIAController();

        /// <summary>
        /// List of Bin names in the RTMS configuration file.
        /// </summary>
        public static List<string> RTMSBinNames = new List<string>();

        /// <summary>
        /// Number of fixed test board bin names
        /// </summary>
        public static int NumTestSetBins = 10;

        /// <summary>
        /// User's setting for Phase Angle mode
        /// </summary>
        public static PhaseAngleModeTypes UserPhaseAngleMode = PhaseAngleModeTypes.Lag;

        /// <summary>
        /// Backing field for TouchMode. Set it only through the property, so the value also reaches
        /// mg.m_bTouchMode.
        /// </summary>
        private static bool _touchMode = false;

        /// <summary>
        /// Application constructor - empty for now since almost all work should be done between OnStartup and OnExit
        /// </summary>
        public App()
        {
        }

        /// <summary>
        /// Exactly one command-line argument is taken as the driver name. No arguments, or two or
        /// more, leave NoRTMSDriver in place and open the ALLERIA window on its own.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string RtmsDriverName = (e.Args.Length == 1) ? e.Args[0] : null;
            if (!string.IsNullOrEmpty(RtmsDriverName))
            {
                // set UpdateService property and create the UpdateClient for client comm
                Driver = new RTMSDriver(RtmsDriverName);
                // Host this app's service here, on the GUI thread, so the driver's calls run on the
                // dispatcher, and hand its address to the driver for those calls.
                ((RTMSDriver)Driver).CreateCallbackInterface(CreateServiceHost());
                // Read once here so the value is in place before the driver opens any dialog.
                DefaultFreqHz = Driver.GetDefaultFreq();

                // If a RtmsDriver is specified, create a Task that will keep checking if the driver
                // is still alive.  If not, it will shut down this App.
                IsAliveTask = new Task<bool>(CheckDriverAlive, IsAliveCancelSource.Token);
                // The watcher runs on a pool thread. Its 5 s polling and the cancellation from
                // ShutdownApp are what end the app when a driver is given.
                IsAliveTask.Start();

                // Make sure we stay alive for queries from the driver
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }

            LogMsg("**** APP STARTED ****");

            // Without a driver the default shutdown mode applies, so closing the ALLERIA window ends
            // the app.
            if (!(Driver is RTMSDriver))
            {
                // If there is no driver, open the ALLERIA window
                ALLERIA_ShowWindow("", "");
            }
        }

        /// <summary>
        /// This also runs after CheckDriverAlive has closed the host. CloseServiceHost can
        /// therefore run twice.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Make sure we close the client channels & shut down the ServiceHost gracefully
            CloseRTMSClient();
            CloseServiceHost();
        }

        /// <summary>
        /// Close fails with CommunicationException when the host is faulted, and with
        /// TimeoutException when a driver call is still running. Abort then tears it down without
        /// the graceful handshake.
        /// </summary>
        private void CloseServiceHost()
        {
            try
            {
                _serviceHost?.Close();
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
            {
                try
                {
                    _serviceHost?.Abort();
                }
                catch (Exception)
                {
                    // Not much to do ...
                }
            }
        }

        /// <summary>
        /// Create a WCF ServiceHost for this singleton Service, with automatically generated ID.
        /// Called at startup when a driver is given; the address goes to the driver.
        /// </summary>
        /// <returns>Created ID for this service instance, which must be used by the client to send comm requests.</returns>
        public string CreateServiceHost()
        {
            // A new GUID per call gives each app instance its own pipe address, so several
            // instances can run side by side.
            Uri uri = new Uri($"net.pipe://localhost/RtmsApp/{Guid.NewGuid().ToString()}");
            // Hosting this existing object requires InstanceContextMode.Single on the class.
            // ConcurrencyMode.Single lets only one driver call run at a time.
            _serviceHost = new ServiceHost(this);
            // A call or idle session longer than 10 minutes times out on either side; messages and
            // strings of any size pass (saved data and report scripts run far past the defaults).
            _serviceHost.AddServiceEndpoint(typeof(IRtmsAppInterface), new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.FromMinutes(10), SendTimeout = TimeSpan.FromMinutes(10), MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max }, uri);
            _serviceHost.Open();
            // The driver must use this exact string to connect.
            return uri.ToString();
        }

        /// <summary>
        /// Shut down the app.
        /// Called from the driver when we are sure that program is no longer running.
        /// This shuts down the main window of the app. 
        /// </summary>
        public void ShutdownApp()
        {
            // This only signals the watcher. The actual shutdown happens on its thread, after its
            // wait wakes early. If no driver was given, the watcher was never started, and this
            // call has no effect.
            IsAliveCancelSource.Cancel();
        }

        /// <summary>
        /// Close the TRMSDriverClient
        /// </summary>
        public void CloseRTMSClient()
        {
            // Logged before Close, while the driver channel can still carry the message.
            LogMsg("**** APP CLOSING ****");
            Driver?.Close();
        }

        /// <summary>
        /// Check if this app is alive.  Called from the the driver.
        /// </summary>
        /// <returns>True if this app is alive.</returns>
        public bool IsAlive()
        {
            // Answering at all is the signal. The driver learns the host is up and not blocked.
            return true;
        }

        /// <summary>
        /// Check if driver is still alive; shut down our application if it is not.  Note this
        /// is different from the Driver.IsAlive method, which checks if the driver is alive
        /// by attempting a Ping on the WCF communications channel.
        /// </summary>
        /// <returns>False if the driver is not alive.</returns>
        private bool CheckDriverAlive()
        {
            // Polls every 5 s until the driver stops answering or ShutdownApp cancels.
            while (!IsAliveCancelSource.IsCancellationRequested)
            {
                if (!Driver.IsAlive)
                    break;
                // The wait handle is signalled on cancellation, so ShutdownApp takes effect
                // without waiting out the 5 s.
                IsAliveCancelSource.Token.WaitHandle.WaitOne(5000);
            }

            // The 500 ms pause happens only on a requested shutdown. A dead driver leads to
            // immediate shutdown.
            if (IsAliveCancelSource.IsCancellationRequested)
            {
                // Pause half a second to allow any last minute activity on this thread wind down
                Thread.Sleep(500);
            }

            // Shutdown must run on the GUI thread. This pool thread blocks until it is done. With
            // OnExplicitShutdown, closing windows does not end the app, and this call does.
            DispatchInvoke(() =>
            {
                // The host is closed before Shutdown so no further driver calls are accepted while
                // windows close.
                CloseServiceHost();
                Current.Shutdown();
            });

            // Stop the task 
            return false;
        }

        /// <summary>
        /// Set the CultureInfo object for our application & XAML LanguageProperty
        /// </summary>
        /// <param name="CI">CultureInfo object to set </param>
        public void SetAppCultureInfo(CultureInfo CI)
        {
            // close these windows since they need the culture info on initialization
            LineDiffController.DeleteMainWindow();
            // These windows read the culture only when built. Deleting them makes the next
            // show rebuild them in the new culture.
            RelaySettingsController.DeleteMainWindow();
            ALLERIAController.DeleteMainWindow();

            // This affects only the calling thread. Call it on the GUI thread for windows to pick
            // it up.
            Thread.CurrentThread.CurrentCulture = CI;
            Thread.CurrentThread.CurrentUICulture = CI;
            // Resource lookups in MeggerSpace use this culture, regardless of the thread culture.
            MeggerSpace.Properties.Resources.Culture = CI;

            // For example, a CI of de-DE gives the tag "de-DE".
            var xmlLang = XmlLanguage.GetLanguage(CI.IetfLanguageTag);

            // Work around for internationalization
            // Can't use Thread.CurrentThread directly to set the CultureInfo property
            // This is a current framework bug that was won't be fixed.
            // Information is here in this forum post (first answer) at https://stackoverflow.com/questions/1339838/wpf-does-not-use-the-current-culture
            // To update the language properties for the dialogs we need this call to OverrideMetadata.
            try
            {
                // OverrideMetadata for a type can be applied only once per process. The empty
                // catch absorbs the exception from any later call; later cultures are then given
                // by _CoerceCurrentXmlLang, which follows the current UI culture.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(xmlLang, null, _CoerceCurrentXmlLang));
            }
            catch { }
        }

        /// <summary>
        /// Coerce callback returning the XmlLanguage that matches the current UI culture.
        /// </summary>
        /// <param name="d">Dependency object (not used)</param>
        /// <param name="baseValue">Value passed by the resource manager/binder</param>
        /// <returns>Correct XmlLanguage property to set by the resource manager/binder</returns>
        private static object _CoerceCurrentXmlLang(DependencyObject d, object baseValue)
        {
            XmlLanguage lang = baseValue as XmlLanguage;
            CultureInfo culture = CultureInfo.CurrentUICulture;
            if (lang == null || !lang.IetfLanguageTag.Equals(culture.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                return XmlLanguage.GetLanguage(culture.Name);
            }

            return lang;
        }

        // Kept for backwards compatibility.  It now just calls SetAppCultureInfo.
        public static void SetCultureInfo(CultureInfo CI)
        {
            ((App)Application.Current).SetAppCultureInfo(CI);
        }

        /// <summary>
        /// In touch mode, NumericTextBoxes never take keyboard focus. A click opens the Keypad
        /// instead, and the focus-loss validation popup is skipped.
        /// </summary>
        public static bool TouchMode
        {
            get => _touchMode;
            set
            {
                _touchMode = value;
                // Kept in step with _touchMode so both flags always agree.
                mg.m_bTouchMode = value;
            }
        }

        /// <summary>
        /// Create and show the LineDiff window. Called from the driver.
        /// RetestMode and TestType strings can each be either "One" or "All".
        /// </summary>
        /// <param name="RetestMode">String indicating if we are on retest mode One or All</param>
        /// <param name="TestType">String indicating if we are performing Standard or AllWinding testing</param>
        public void LineDiff_ShowWindow(string RetestMode, string TestType)
        {
            // Read default freq now
            DefaultFreqHz = Driver.GetDefaultFreq();

            // DefaultFreqHz is re-read on every show, so a frequency change on the driver side is
            // used the next time the window opens.
            LineDiffController.LineDiff_ShowWindow(RetestMode, TestType);
        }

        // Called from the driver to give us the actual script data
        // The NPData is the Name-Pin assignment data in JSON format, and the ResultsData are the actual results at the current pin
        public void LineDiff_LoadData(string InstanceID, string NPData, string ResultsData)
        {
            // Update RTMSCfg from the Driver since the cfg file may be modified from the string we received from the driver
            Driver.UpdateGlobalsFromRTMS();
            // The refresh must come before the controller call so the loaded data is interpreted
            // against current settings.
            LineDiffController.LineDiff_LoadData(InstanceID, NPData, ResultsData);
        }

        // Called from the driver to set a setting on this screen.
        // This command is only called in response to a command with matching Cmd that was sent from this app to the driver.
        // The Arg1 and Arg2 are the arguments in JSON format.
        public bool LineDiff_SetSetting(string Cmd, string Arg1, string Arg2, string Arg3, string Arg4, string Arg5)
        {
            // The result goes back to the driver over the pipe as the handled flag.
            return LineDiffController.LineDiff_SetSetting(Cmd, Arg1, Arg2, Arg3, Arg4, Arg5);
        }

        // Called from the driver to tell this app that the LineDiff window should post a save script event
        public void LineDiff_PostScriptSaveForRTMS(string TestType)
        {
            LineDiffController.LineDiff_PostScriptSaveForRTMS(TestType);
        }

        // Called from the driver to set the status text box to the given string
        public void LineDiff_SetStatusText(string Text)
        {
            LineDiffController.LineDiff_SetStatusText(Text);
        }

        /// <summary>
        /// Create and show the Relay Settings window. Called from the driver
        /// </summary>
        /// <param name="CsvFileName">Relay Settings definition CSV file name</param>
        public void RelaySettings_ShowWindow(string CsvFileName)
        {
            // Update RTMSCfg from the Driver since the cfg file may be modified from the string we received from the driver
            Driver.UpdateGlobalsFromRTMS();
            RelaySettingsController.RelaySettings_ShowWindow(CsvFileName);
        }

        /// <summary>
        /// Create and show the TemplateLibrary window. Called from the driver
        /// </summary>
        /// <param name="InstalledPath">Full path to installed template library .xml file.</param>
        /// <param name="UserPath">Full path to the user template library xml file in the user's Documents folder.</param>
        public void TemplateLibrary_ShowWindow(string InstalledPath, string UserPath)
        {
            // Update RTMSCfg from the Driver since the cfg file may be modified from the string we received from the driver
            Driver.UpdateGlobalsFromRTMS();
            TemplateLibraryController.ShowWindow(InstalledPath, UserPath);
        }

        /// <summary>
        /// Clear the Template Library window list box and template details display.  Called from the driver.
        /// </summary>
        public void TemplateLibrary_ClearLists()
        {
            TemplateLibraryController.ClearLists();
        }

        /// <summary>
        /// Create and show the ALLERIA window.  Called from the driver or from the app command line.       
        /// </summary>
        /// <param name="RetestMode">String indicating if we are on retest mode One or All</param>
        /// <param name="TestType">String indicating if we are performing Standard or AllWinding testing</param>
        public void ALLERIA_ShowWindow(string RetestMode, string TestType)
        {
            // Read default freq now
            DefaultFreqHz = Driver.GetDefaultFreq();

            ALLERIAController.ALLERIA_ShowWindow(RetestMode, TestType);
        }

        /// <summary>
        /// Called from the driver to give us the actual script data.
        /// </summary>
        /// <param name="InstanceID">ID of the ALLERIA screen to which this data is applicable.</param>
        /// <param name="NPData">The Name-Pin assignment data in JSON format.</param>
        /// <param name="ResultsData">The actual results at the current pin in JSON format.</param>
        public void ALLERIA_LoadData(string InstanceID, string NPData, string ResultsData)
        {
            // Update RTMSCfg from the Driver since the cfg file may be modified from the string we received from the driver
            Driver.UpdateGlobalsFromRTMS();
            ALLERIAController.ALLERIA_LoadData(InstanceID, NPData, ResultsData);
        }

        /// <summary>
        /// Called from the driver to set a setting on this screen.
        /// This command is only called in response to a command with matching Cmd that was sent from this app to the driver.
        /// </summary>
        /// <param name="Cmd">Setting name/command.</param>
        /// <param name="Arg1">Argument data in JSON format.</param>
        /// <param name="Arg2">Argument data in JSON format.</param>
        /// <param name="Arg3">Argument data in JSON format.</param>
        /// <param name="Arg4">Argument data in JSON format.</param>
        /// <param name="Arg5">Argument data in JSON format.</param>
        /// <returns>True if handled.</returns>
        public bool ALLERIA_SetSetting(string Cmd, string Arg1, string Arg2, string Arg3, string Arg4, string Arg5)
        {
            return ALLERIAController.ALLERIA_SetSetting(Cmd, Arg1, Arg2, Arg3, Arg4, Arg5);
        }

        /// <summary>
        /// Called from the driver to tell this app that the ALLERIA window should post a save script event.
        /// </summary>
        /// <param name="TestType">String indicating if we are performing Standard or ALL_WINDING testing.</param>
        public void ALLERIA_PostScriptSaveForRTMS(string TestType)
        {
            ALLERIAController.ALLERIA_PostScriptSaveForRTMS(TestType);
        }

        /// <summary>
        /// Called from the driver to set the status text box on the ALLERIA window to the given string
        /// </summary>
        public void ALLERIA_SetStatusText(string Text)
        {
            ALLERIAController.ALLERIA_SetStatusText(Text);
        }

        /// <summary>
        /// Create and show the PdbTableEditor window. Called from the driver.
        /// </summary>
        /// <param name="Script">RtmsScript definition JSON serialized string.</param>
        public void PdbTableEditor_ShowWindow(string Script)
        {
            // Update RTMSCfg from the Driver since the cfg file may be modified from the string we received from the driver
            Driver.UpdateGlobalsFromRTMS();
            PdbTableEditorController.ShowWindow(Script);
        }

        /// <summary>
        /// Allow the caller to dispatch code to take place synchronously on the GUI thread.
        /// Use this when you want to access the GUI from threads other than the GUI thread.
        /// </summary>
        /// <typeparam name="TResult">Return type of the func object.</typeparam>
        /// <param name="action">Func or Action object representing the code to run</param>
        /// <returns>The Func<> object result</returns>
        public static TResult DispatchInvoke<TResult>(Func<TResult> action)
        {
            // On the GUI thread the action runs inline. Otherwise Invoke blocks the caller until
            // it completes, and exceptions from the action surface in the caller.
            if (Application.Current.Dispatcher.CheckAccess())
                return action();
            else
                return Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Allow the caller to dispatch code to take place synchronously on the GUI thread.
        /// Use this when you want to access the GUI from threads other than the GUI thread.
        /// </summary>
        /// <param name="action">Func or Action object representing the code to be run</param>
        public static void DispatchInvoke(Action action)
        {
            if (Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// WPF message loop is ready
        /// </summary>
        /// <param name="e">Argument</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Set before the base startup raises Startup, so every window opens with touch mode
            // off.
            TouchMode = false;                  // turn off touch mode on all windows

            // Registering a ClassHandler for a TextBox so that all TextBoxes will call SelectAll when they get focus.
            // NumericTextBox and KeypadTextBox controls are ignored by that handler and get their own handling below.
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotFocusEvent, new RoutedEventHandler(TextBox_GotFocus));
            // In touch mode this handler marks the preview handled. That cancels the focus change,
            // so a NumericTextBox never takes keyboard focus.
            EventManager.RegisterClassHandler(typeof(NumericTextBox), UIElement.PreviewGotKeyboardFocusEvent, new RoutedEventHandler(NumericTextBox_PreviewGotKeyboardFocus));
            EventManager.RegisterClassHandler(typeof(NumericTextBox), UIElement.GotFocusEvent, new RoutedEventHandler(NumericTextBox_GotFocus));
            // Marking this preview handled keeps focus in the box, which holds the user on a field
            // with a validation error.
            EventManager.RegisterClassHandler(typeof(NumericTextBox), UIElement.PreviewLostKeyboardFocusEvent, new RoutedEventHandler(NumericTextBox_PreviewLostKeyboardFocus));
            EventManager.RegisterClassHandler(typeof(NumericTextBox), UIElement.MouseLeftButtonUpEvent, new RoutedEventHandler(NumericTextBox_MouseLeftButtonUp));
            // Registered on every FrameworkElement as a tunnelling handler. The outermost element
            // on the route with a command key handles it first, and the handled flag then stops
            // the inner elements' class handlers.
            EventManager.RegisterClassHandler(typeof(FrameworkElement), UIElement.PreviewMouseRightButtonUpEvent, new RoutedEventHandler(FrameworkElement_PreviewMouseRightButtonUp));

            // This raises Startup, so Application_Startup runs only after the handlers and touch
            // mode are set.
            base.OnStartup(e);
        }

        private void NumericTextBox_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            // A PriorityBinding or an unbound Text leaves validations null, and the Keypad then
            // gets no rules.
            BindingExpressionBase TextBinding = GetTextBoxTextBinding(tb);
            Collection<ValidationRule> validations = null;
            if (TextBinding != null)
            {
                var binding = TextBinding as BindingExpression;
                if (binding != null)
                {
                    validations = binding.ParentBinding.ValidationRules;
                }
                else
                {
                    var multiBinding = TextBinding as MultiBindingExpression;
                    if (multiBinding != null)
                        validations = multiBinding.ParentMultiBinding.ValidationRules;
                }
            }

            if (TouchMode)
            {
                // The Keypad gets the binding's own rules, so tapped values are checked like typed
                // ones.
                Keypad kp = new Keypad { KeypadValue = tb.Text, ValidationRules = validations };
                if (kp.ShowDialog() == true)
                {
                    tb.Text = kp.KeypadValue;
                    // The box never gets or loses focus in touch mode, so a LostFocus-triggered
                    // binding would not push the value without this call.
                    if (TextBinding != null)
                        TextBinding.UpdateSource();
                }
                // The click is handled even when the Keypad is cancelled.
                e.Handled = true;
            }
        }

        private void FrameworkElement_PreviewMouseRightButtonUp(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement fe))
                return;

            // Only allow this function if there is an AddToScriptCmdKeyProperty property set on this object
            if (string.IsNullOrEmpty((string)fe.GetValue(AddToScriptProperties.AddToScriptCmdKeyProperty)))
                return;

            if (TouchMode)
            {
                if (sender is NumericTextBox)
                    e.Handled = true;
            }

            // The localized header text also serves as the key for finding an item added earlier.
            string AddToScriptMenuItemName = RtmsApp.Properties.Resources.MenuItem_AddToScript;
            bool AddMenuItem = true;

            ContextMenu Menu;
            // An element without its own menu gets a fresh, unassigned menu on every right-click.
            if (fe.ContextMenu == null)
            {
                Menu = new ContextMenu();
            }
            else
            {
                Menu = fe.ContextMenu;
                foreach (object existingitem in Menu.Items)
                {
                    // Matching by header means repeated right-clicks reuse the one existing item
                    // and add no duplicate.
                    if ((existingitem as MenuItem)?.Header?.ToString() == AddToScriptMenuItemName)
                    {
                        AddMenuItem = false;
                        break;
                    }
                }
            }

            if (AddMenuItem)
            {
                MenuItem item = new MenuItem() { Header = AddToScriptMenuItemName };
                // Tag carries the source element so the click handler can read its command key.
                item.Tag = fe;
                item.Click += AddToScriptMenuItem_Click;
                Menu.Items.Add(item);
            }

            Menu.PlacementTarget = fe;
            Menu.IsOpen = true;
            // Marking handled stops the bubbling right-button-up, so the element's own
            // context-menu handling does not open a menu again.
            e.Handled = true;
        }

        private void AddToScriptMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem item))
                return;
            
            if (item.Tag == null)
                return;
            
            if (!(item.Tag is FrameworkElement fe))
                return;

            string CmdKey = (string)fe.GetValue(AddToScriptProperties.AddToScriptCmdKeyProperty);
            if (string.IsNullOrEmpty(CmdKey))
                return;

            // The handler is the DataContext of the element's own window. A window whose
            // DataContext is no IAddToScriptHandler just returns.
            IAddToScriptHandler Control = Window.GetWindow(fe)?.DataContext as IAddToScriptHandler;
            if (Control == null)
                return;

            Control.AddToScript(CmdKey);
            e.Handled = true;
        }

        /// <summary>
        /// Returns null when Text has no binding, so callers can use ?. on the result.
        /// </summary>
        private BindingExpressionBase GetTextBoxTextBinding(TextBox tb)
        {
            if (tb == null)
                return null;

            return BindingOperations.GetBindingExpressionBase(tb, TextBox.TextProperty);
        }

        /// <summary>
        /// Class handlers registered for TextBox also fire for derived boxes. That is why these
        /// subtypes are excluded here.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // ignore the [NumericTextBox]
            if (sender is NumericTextBox)
                return;

            // ignore the [KeypadTextBox]
            if (sender is KeypadTextBox)
                return;

            // For TextBox, we want to update the backing model before doing SelectAll
            TextBox tb = sender as TextBox;
            // This does nothing when Text is not bound.
            GetTextBoxTextBinding(tb)?.UpdateSource();

            tb?.SelectAll();
        }

        private void NumericTextBox_PreviewGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            var textBinding = GetTextBoxTextBinding(tb);
            if (TouchMode)
            {
                e.Handled = true;
                return;
            }

            textBinding?.UpdateSource();
            
            tb?.SelectAll();
        }
        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            if (TouchMode)
            {
                // Marking handled keeps later GotFocus handlers that ignore handled events from
                // running in touch mode.
                e.Handled = true;
            }
        }

        private void NumericTextBox_PreviewLostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // In touch mode the box never holds focus, so there is nothing to validate here.
            if (TouchMode)
                return;

            // ignore the [KeypadTextBox]
            if (sender is KeypadTextBox)
                return;

            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            var TextBinding = GetTextBoxTextBinding(tb);

            if (tb != null && TextBinding!=null && TextBinding.HasValidationError)
            {

                // If there was any validation error, pop up a message and stop focus shift (prevent the activation of the 
                // content of tb).
                MessageBox.Show(TextBinding.ValidationError.ErrorContent.ToString());
                // The source is pushed again after the message so the error state is re-evaluated.
                // The text is then selected for retyping.
                TextBinding?.UpdateSource();
                tb.SelectAll();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Print the given message to the RTMS log file if the driver is valid
        /// </summary>
        /// <param name="Msg">Message to print</param>
        public static void LogMsg(string Msg)
        {
            // Until a driver name is processed, messages go to NoRTMSDriver, so this is callable
            // from startup on.
            Driver.LogMsg(Msg);
        }
    }

    /// <summary>
    /// Exposes the channel publicly, because ClientBase keeps Channel protected.
    /// </summary>
    public class DriverClient : ClientBase<IRtmsDriverInterface> 
    {
        public DriverClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) 
        { }

        public IRtmsDriverInterface Ch
        {
            get { return this.Channel; }
        }
    }
}
