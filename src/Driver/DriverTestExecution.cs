using System;

namespace RtmsApp.Driver
{
    /// <summary>
    /// Represents the current state of a shot test execution.
    /// </summary>
    public class DriverShotTestExecutionCallbackInfo
    {
        /// <summary>
        /// Gets or sets the current state of the shot test execution.
        /// </summary>
        public DriverTestExecutionState State;

        /// <summary>
        /// Time remaining (in milliseconds) or elapsed time (in milliseconds, as a negative value) for the current state of the shot test execution.
        /// </summary>
        public int TimeRemainingOrElapsedMs;

        /// <summary>
        ///  Generic object that the caller may attach to this callback inside of DriverShotTestExecutionParams.
        /// </summary>
        public object CallbackData;
    }

    /// <summary>
    /// Represents the end result of a shot test execution.
    /// </summary>
    public class DriverShotTestExecutionResult
    {
        /// <summary>
        /// True if the TT R contact closed (or simulate contact)
        /// </summary>
        public bool IsContactClosed;

        /// <summary>
        /// Recorded TripTime the in milliseconds, as returned by the TT R.
        /// This is zero if IsContactClosed is false, or if IsSimulateContact is true.
        /// </summary>
        public int TripTimeMs;
    }

    /// <summary>
    /// Represents the parameters for a shot test execution.
    /// </summary>
    public class DriverShotTestExecutionParams
    {
        /// <summary>
        /// The prefault currents to use in methods that query for IRIG lock.  If null, FaultCurrents is used instead.
        /// </summary>
        public VectorArray PreIRIGCurrents;
        /// <summary>
        /// The prefault voltages to use in methods that query for IRIG lock. If null, PrefaultVoltages is used instead.
        /// </summary>
        public VectorArray PreIRIGVoltages;
        /// <summary>
        /// The currents to output when the fault contact is open.
        /// </summary>
        public VectorArray PrefaultCurrents;
        /// <summary>
        /// The voltages to output when the fault contact is open.
        /// </summary>
        public VectorArray PrefaultVoltages;
        /// <summary>
        /// The time (in milliseconds) to ramp to the prefault currents and voltages; this allows the protection device to reset before initiating the fault.
        /// </summary>
        public int PreTestPrefaultMs;
        /// <summary>
        /// The maximum time to wait for the protection device to trip before ending the test.
        /// </summary>
        public int FaultMs;
        /// <summary>
        /// The currents to output when the fault contact is closed.
        /// </summary>
        public VectorArray FaultCurrents;
        /// <summary>
        /// The voltages to output when the fault contact is closed.
        /// </summary>
        public VectorArray FaultVoltages;
        /// <summary>
        /// The currents to output after the fault contact has closed or the test has timed out.
        /// </summary>
        public VectorArray PostFaultCurrents;
        /// <summary>
        /// The voltages to output after the fault contact has closed or the test has timed out.
        /// </summary>
        public VectorArray PostFaultVoltages;
        /// <summary>
        /// Set this to control if IRIG should be enabled for this particular test.
        /// </summary>
        public bool IsIRIGEnabledForTest = true;
        /// <summary>
        /// Callback to periodically update the host UI with information about the test execution.
        /// </summary>
        public UIUpdateCallback OnUIUpdateCallback;
        /// <summary>
        /// Generic object which will be included in the OnUIUpdateCallback.
        /// </summary>
        public object CallbackData;
        /// <summary>
        /// Set to true if phase reset should be sent before beginning test output.
        /// </summary>
        public bool IsPhaseResetEnabled;
    }

    /// <summary>
    /// Represents the current state of a ramp test execution.
    /// </summary>
    public class DriverRampTestIncrementCallbackInfo
    {
        /// <summary>
        /// The current state of the ramp test execution.
        /// </summary>
        public DriverRampTestExecutionState State;
        /// <summary>
        /// Generic object which will be included in this callback and the shot callbacks.
        /// </summary>
        public object CallbackData;
        /// <summary>
        /// Set to the fault currents for the next shot.
        /// </summary>
        public VectorArray FaultCurrents;
        /// <summary>
        /// Set to the fault voltages for the next shot.
        /// </summary>
        public VectorArray FaultVoltages;
        /// <summary>
        /// Set to false to stop the execution of the ramp test (and thus return a result).  To start the ramp test, use the OnRampIncrementCallback (state=Increment)
        /// </summary>
        public bool Continue = true;
        /// <summary>
        /// Set by DriverTestExecution to true if the TT R contact closed (or simulate contact)
        /// </summary>
        public bool IsContactClosed;
        /// <summary>
        /// Set by DriverTestExecution to the trip time in milliseconds, as returned by the TT R. This is zero if IsContactClosed is false, or if IsSimulateContact is true, 
        /// or if there is no TT R attached. Note that the ramp OnRampIncrementCallback parameter has valid values for state=DriverRampTestExecutionState.Done where the
        /// state=DriverRampTestExecutionState.DoneNoTrip, indicating a trip did not occur.
        /// </summary>
        public int TripTimeMs;
    }

    /// <summary>
    /// Represents the end result of a ramp test execution.
    /// </summary>
    public class DriverRampTestExecutionResult
    {
        /// <summary>
        /// True if the TT R contact closed (or simulate contact)
        /// </summary>
        public bool IsContactClosed;

        /// <summary>
        /// Recorded TripTime the in milliseconds, as returned by the TT R.
        /// This is zero if IsContactClosed is false, or if IsSimulateContact is true.
        /// </summary>
        public int TripTimeMs;

        /// <summary>
        /// Generic object that DoRamp sets to the callback data of the ramp test execution.
        /// </summary>
        public object TripValue;
    }

    /// <summary>
    /// Represents the parameters for a ramp test execution.
    /// </summary>
    public class DriverRampTestExecutionParams
    {
        /// <summary>
        /// The currents to output when the fault contact is open.
        /// </summary>
        public VectorArray PrefaultCurrents;
        /// <summary>
        /// The voltages to output when the fault contact is open.
        /// </summary>
        public VectorArray PrefaultVoltages;
        /// <summary>
        /// The currents to output after the fault contact has closed or the test has timed out.
        /// </summary>
        public VectorArray PostFaultCurrents;
        /// <summary>
        /// The voltages to output after the fault contact has closed or the test has timed out.
        /// </summary>
        public VectorArray PostFaultVoltages;
        /// <summary>
        /// The time (in milliseconds) to ramp to the prefault currents and voltages; this allows the protection device to reset before initiating the fault.
        /// </summary>
        public int PreTestPrefaultMs;
        /// <summary>
        /// The maximum time to wait for the protection device to trip before ending the test.
        /// </summary>
        public int FaultMs;
        /// <summary>
        /// Callback to periodically update the host UI with information about the test execution.
        /// </summary>
        public UIUpdateCallback OnUIUpdateCallback;
        /// <summary>
        /// Callback to compute the next increment of a ramp test execution.
        /// </summary>
        public RampCalcCallback OnRampIncrementCallback;
        /// <summary>
        /// Generic object which will be included in the above callbacks.
        /// </summary>
        public object CallbackData;
        /// <summary>
        /// Set to true if phase reset should be sent before beginning test output.
        /// </summary>
        public bool IsPhaseResetEnabled;
    }

    /// <summary>
    /// Implements common methods for initiating test execution, which gather results.
    /// </summary>
    public class DriverTestExecution
    {
        private readonly IDriver _driver;

        /// <summary>
        /// Constructor should be provided the Driver instance that should be operated by this execution instance.
        /// </summary>
        /// <param name="Driver">The Driver instance that should be operated by this execution instance.</param>
        public DriverTestExecution(IDriver Driver)
        {
            _driver = Driver;
        }

        /// <summary>
        /// Initiates a shot test execution. This method returns when the shot test execution completes.
        /// Gets the results, including the TT R trip time if a TT R is attached.
        /// One may provide a callback which is called periodically to give UI updates on the execution of the shot test.
        /// </summary>
        /// <param name="Params">A DriverShotTestExecutionParams instance describing the parameters of the shot test execution.</param>
        /// <returns>A DriverShotTestExecutionResult instance containing the results of the shot test execution.</returns>
        public DriverShotTestExecutionResult DoShot(DriverShotTestExecutionParams Params)
        {
            DriverShotTestExecutionResult rval = new DriverShotTestExecutionResult();

            bool bIrigEnabled = false;
            // All commands below are built inside the driver's locked action, so the whole shot is
            // queued as one sequence. Nothing is queued once the driver is aborted, and the result
            // then keeps its defaults (no contact, zero trip time).
            _driver.ExecuteLockedAction(
                delegate ()
                {
                    if (_driver.IsAborted == false)
                    {
                        // This clears any simulated contact left over from an earlier shot.
                        // Without it the monitoring loop below would exit at once and report a
                        // trip.
                        _driver.IsSimulateContact = false;

                        // Writes are concatenated from here until ConcatWriteData(false), so
                        // prefault, fault and postfault go out as one block.
                        _driver.ConcatWriteData(true);

                        // disable queued reset here in order to queue the PhaseReset at the end of these commmands.
                        bool savedUseQueuedTimerReset = _driver.GetUseQueuedTimerReset();
                        // Queued reset is switched off only for this call, so the timer resets
                        // immediately. The caller's setting is then restored for later commands.
                        _driver.SetUseQueuedTimerReset(false);
                        _driver.ResetTimer();
                        _driver.SetUseQueuedTimerReset(savedUseQueuedTimerReset);

                        // These are deep copies with a fill value of 0, so the caller's arrays are
                        // not touched by the pre-IRIG output.
                        VectorArray faultCurWork = VectorArray.MakeDeepCopy(Params.FaultCurrents, 0f);
                        VectorArray prefaultVolWork = VectorArray.MakeDeepCopy(Params.PrefaultVoltages, 0f);

                        // Pre-IRIG outputs are used only when the caller sets them. DoRamp sets
                        // them to the postfault values for every shot after the first.
                        _driver.InitCurrentVectors(Params.PreIRIGCurrents != null ? Params.PreIRIGCurrents : faultCurWork);
                        _driver.InitVoltageVectors(Params.PreIRIGVoltages != null ? Params.PreIRIGVoltages : prefaultVolWork);

                        // IRIG is pushed only when the test allows it. The returned flag decides
                        // whether the loop reads IrigMsRemaining or wall-clock elapsed time.
                        bIrigEnabled = (Params.IsIRIGEnabledForTest ? _driver.PushIrigIfEnabled() : false);

                        if (Params.IsPhaseResetEnabled)
                        {
                            _driver.SendPhaseReset();
                        }

                        // With no prefault time, the prefault vectors are skipped entirely and the
                        // fault follows the pre-IRIG output directly.
                        if (Params.PreTestPrefaultMs > 0)
                        {
                            _driver.InitCurrentVectors(Params.PrefaultCurrents);
                            _driver.InitVoltageVectors(Params.PrefaultVoltages);

                            _driver.PushWaitMs(Params.PreTestPrefaultMs);
                        }
                        else
                        {
                            // A negative prefault time becomes 0, so the state arithmetic in the
                            // loop treats it like "no prefault". This writes back into the
                            // caller's Params object.
                            Params.PreTestPrefaultMs = 0;
                        }

                        _driver.InitCurrentVectors(Params.FaultCurrents);
                        _driver.InitVoltageVectors(Params.FaultVoltages);

                        // The trip timer starts when the fault vectors are applied.
                        // PushWaitContact then waits up to FaultMs for the contact.
                        _driver.StartTimerOnApply(true);
                        _driver.PushWaitContact(Params.FaultMs);

                        // stop the timer here, in case PushWaitContact exits on its own.
                        _driver.StopTimerOnApply(true);

                        // The postfault values are queued after the wait, so they are applied
                        // whether the relay tripped or the wait timed out.
                        _driver.InitCurrentVectors(Params.PostFaultCurrents);
                        _driver.InitVoltageVectors(Params.PostFaultVoltages);

                        _driver.ApplyVectorsEx(true);
                        _driver.ConcatWriteData(false);
                    }
                }
            );

            // Elapsed time is measured from the end of queuing, not from the hardware start, so
            // the reported times are approximate.
            DateTime startTimestamp = DateTime.Now;
            DateTime callbackTimestamp = DateTime.Now;
            
            // The first queue-empty check waits 200 ms, which gives the queued sequence time to
            // start. Later checks run every 50 ms.
            int callbackDelayMs = 200;

            DriverShotTestExecutionCallbackInfo info = new DriverShotTestExecutionCallbackInfo();
            info.CallbackData = Params.CallbackData;

            int nTimeRemainingOrElapsedMs = 0;

            // The loop ends on abort, on a simulated contact, or when the vector queue is found
            // empty.
            while (_driver.IsAborted == false && _driver.IsSimulateContact == false)
            {
                DriverTestExecutionState eState;

                if (bIrigEnabled)
                {
                    nTimeRemainingOrElapsedMs = _driver.IrigMsRemaining;
                }
                else
                {
                    // Without IRIG the value is the negative elapsed time. For example, 200 ms
                    // elapsed gives -200.
                    nTimeRemainingOrElapsedMs = -(int)(DateTime.Now - startTimestamp).TotalMilliseconds;
                }

                // Once IRIG time has run out, the remaining-or-elapsed value is interpreted the
                // same way as elapsed time.
                if (bIrigEnabled && nTimeRemainingOrElapsedMs > 0)
                {
                    eState = DriverTestExecutionState.IRIG;
                }
                else
                {
                    if (Params.PreTestPrefaultMs > 0)
                    {
                        // With 500 ms of prefault and 200 ms elapsed (-200), this gives 300 ms of
                        // prefault remaining.
                        int nTimeToPrefault = Params.PreTestPrefaultMs + nTimeRemainingOrElapsedMs;

                        if (nTimeToPrefault > 0)
                        {
                            nTimeRemainingOrElapsedMs = nTimeToPrefault;
                            eState = DriverTestExecutionState.Prefault;
                        }
                        else
                        {
                            // This is the elapsed time in the fault state, as a positive value.
                            // For example, 700 ms elapsed with 500 ms of prefault gives 200.
                            nTimeRemainingOrElapsedMs = -nTimeRemainingOrElapsedMs - Params.PreTestPrefaultMs;
                            eState = DriverTestExecutionState.Fault;
                        }
                    }
                    else
                    {
                        nTimeRemainingOrElapsedMs = -nTimeRemainingOrElapsedMs - Params.PreTestPrefaultMs;
                        eState = DriverTestExecutionState.Fault;
                    }
                }
                
                
                info.State = eState;
                info.TimeRemainingOrElapsedMs = nTimeRemainingOrElapsedMs;

                if (Params.OnUIUpdateCallback != null)
                {
                  // The callback runs on this thread for every loop pass, with no delay between
                  // passes. A slow callback slows the queue-empty polling.
                  Params.OnUIUpdateCallback(info);
                }

                // check to see if the queue is most likely complete (empty) to try to stop this loop when needed

                if ((DateTime.Now - callbackTimestamp).TotalMilliseconds > callbackDelayMs)
                {
                    callbackTimestamp = DateTime.Now;
                    callbackDelayMs = 50;

                    // An empty queue means the whole shot sequence, including postfault, has been
                    // sent.
                    if (_driver.IsVectorQueueEmpty())
                    {
                        break;
                    }
                }
            }

            // A final Done update is always sent, even after an abort.
            info.State = DriverTestExecutionState.Done;
            info.TimeRemainingOrElapsedMs = 0;

            if (Params.OnUIUpdateCallback != null)
            {
              Params.OnUIUpdateCallback(info);
            }

            if (_driver.IsAborted == false)
            {
                // we are done, capture the result of the test

                if (_driver.IsSimulateContact)
                {
                    rval.IsContactClosed = true;
                    rval.TripTimeMs = nTimeRemainingOrElapsedMs;
                }
                else
                {
                    rval.IsContactClosed = _driver.QuickGetMonitor();
                    // GetTimeSeconds is in seconds. For example, 0.125 s becomes a TripTimeMs of
                    // 125.
                    rval.TripTimeMs = (int)(_driver.GetTimeSeconds() * 1000.0f);
                    _driver.DoGetPresentValues();
                }
            }

            return rval;
        }

        /// <summary>
        /// Initiates a ramp test execution. This method returns when the ramp test execution completes.
        /// Gets the results, including the trip time in the TripTimeMs property if a TT R is attached and the device tripped, the IsContactClosed property will also be set when the device tripped.
        /// Futhermore, the TripValue property will be set to the callback data passed in the parameters.
        /// One must provide a callback which will be called to determine the next increment (fault currents and voltages) of the ramp test.
        /// Additionally, one may also  provide a callback which is called periodically to give UI updates on the execution of the ramp test.
        /// </summary>
        /// <param name="Params">A DriverRampTestExecutionParams instance describing the parameters of the ramp test execution.</param>
        /// <returns>A DriverRampTestExecutionResult instance containing the results of the ramp test execution.</returns>
        public DriverRampTestExecutionResult DoRamp(DriverRampTestExecutionParams Params)
        {
            DriverRampTestExecutionResult rval = new DriverRampTestExecutionResult();
            // TripValue is the caller's CallbackData object itself. The callbacks can update that
            // object so that it describes the value at which the relay tripped.
            rval.TripValue = Params.CallbackData;

            DriverRampTestIncrementCallbackInfo info = new DriverRampTestIncrementCallbackInfo();
            info.CallbackData = Params.CallbackData;

            info.State = DriverRampTestExecutionState.Start;
            // The Start callback is called directly, so OnRampIncrementCallback must be non-null.
            // It must also set FaultCurrents and FaultVoltages before the first shot.
            Params.OnRampIncrementCallback(info);
            info.State = DriverRampTestExecutionState.Increment;

            DriverShotTestExecutionParams doShotParams = new DriverShotTestExecutionParams();

            doShotParams.PrefaultCurrents = Params.PrefaultCurrents;
            doShotParams.PrefaultVoltages = Params.PrefaultVoltages;
            doShotParams.PreTestPrefaultMs = Params.PreTestPrefaultMs;
            doShotParams.FaultMs = Params.FaultMs;
            doShotParams.FaultCurrents = info.FaultCurrents;
            doShotParams.FaultVoltages = info.FaultVoltages;
            doShotParams.PostFaultCurrents = Params.PostFaultCurrents;
            doShotParams.PostFaultVoltages = Params.PostFaultVoltages;
            doShotParams.OnUIUpdateCallback = Params.OnUIUpdateCallback;
            doShotParams.CallbackData = Params.CallbackData;
            doShotParams.IsPhaseResetEnabled = Params.IsPhaseResetEnabled;
            // Ramp shots always allow IRIG. Whether it is actually used still depends on
            // PushIrigIfEnabled.
            doShotParams.IsIRIGEnabledForTest = true;

            // Only the first shot uses the prefault ramp, so the relay can reset before the ramp
            // begins.
            DriverShotTestExecutionResult shotResult = DoShot(doShotParams);

            if (shotResult.IsContactClosed)
            {
                rval.IsContactClosed = true;
                rval.TripTimeMs = shotResult.TripTimeMs;
            }

            // Later shots start from the postfault output instead of the prefault values.
            doShotParams.PreIRIGCurrents = Params.PostFaultCurrents;
            doShotParams.PreIRIGVoltages = Params.PostFaultVoltages;

            // The same params object is reused for every later shot, with only the fault vectors
            // changed per shot.
            doShotParams.PreTestPrefaultMs = 0; // set no prefault from here on out

            info.IsContactClosed = shotResult.IsContactClosed;
            info.TripTimeMs = shotResult.TripTimeMs;
            // The default is to stop after a trip. The increment callback can still override
            // Continue, and it must set the next fault vectors when continuing.
            info.Continue = !info.IsContactClosed;
            Params.OnRampIncrementCallback(info);

            // The ramp ends when the callback clears Continue or the driver is aborted. Nothing
            // else limits the number of shots.
            while (info.Continue && (_driver.IsAborted == false))
            {
                doShotParams.FaultCurrents = info.FaultCurrents;
                doShotParams.FaultVoltages = info.FaultVoltages;

                shotResult = DoShot(doShotParams);

                info.IsContactClosed = shotResult.IsContactClosed;
                info.TripTimeMs = shotResult.TripTimeMs;

                // After every shot the callback receives the contact state and trip time, and
                // decides whether to continue.
                Params.OnRampIncrementCallback(info);
            }

            // The result reflects the last shot executed, whether that shot tripped or not.
            rval.IsContactClosed = info.IsContactClosed;
            rval.TripTimeMs = info.TripTimeMs;

            return rval;
        }
    }
}
