/*
 * Runs shots and ramps end to end on the no-test-set driver and watches them through their
 * callbacks. A shot is ended by setting IsSimulateContact from inside a callback at a chosen
 * moment. A ramp is ended by the increment callback's Continue flag or by Abort. The tests then
 * check the result fields and the states reported.
 */
using System.Collections.Generic;
using System.Diagnostics;
using RtmsApp.Driver;
using Xunit;

namespace RtmsApp.Tests.Driver
{
    /// <summary>
    /// Shots and ramps run through the no-test-set driver, with null vectors (a Vector needs the
    /// WPF App, which Mono cannot load). Its queue holds the shot's prefault and fault waits, so a
    /// shot lasts that long unless a simulated contact ends it.
    /// </summary>
    public class DriverTestExecutionTests
    {
        [Fact]
        public void DoShot_SimulatedContactLateInFault_Trips()
        {
            var driver = new NoRTMSDriver();
            var states = new List<DriverTestExecutionState>();
            // With no prefault time set, the shot starts straight in Fault. The callback fires
            // many times, so states keeps each state once, in the order first seen.
            var shot = new DriverShotTestExecutionParams
            {
                FaultMs = 2000,
                OnUIUpdateCallback = info =>
                {
                    if (!states.Contains(info.State))
                        states.Add(info.State);
                    // The contact is simulated once 400 ms of the 2000 ms fault have run, so the
                    // trip time cannot be below 400.
                    if (info.State == DriverTestExecutionState.Fault && info.TimeRemainingOrElapsedMs >= 400)
                        driver.IsSimulateContact = true;
                }
            };

            DriverShotTestExecutionResult result = new DriverTestExecution(driver).DoShot(shot);

            Assert.True(result.IsContactClosed);
            Assert.True(result.TripTimeMs >= 400);
            Assert.Equal(new[] { DriverTestExecutionState.Fault, DriverTestExecutionState.Done }, states.ToArray());
        }

        [Fact]
        public void DoShot_NoContact_LastsPrefaultAndFaultWithoutTrip()
        {
            var driver = new NoRTMSDriver { IsSimulateContact = true };
            var states = new List<DriverTestExecutionState>();
            var shot = new DriverShotTestExecutionParams
            {
                PreTestPrefaultMs = 300,
                FaultMs = 500,
                OnUIUpdateCallback = info => { if (!states.Contains(info.State)) states.Add(info.State); }
            };
            // 300 ms of prefault plus 500 ms of fault gives the 800 ms lower bound.
            var clock = Stopwatch.StartNew();

            DriverShotTestExecutionResult result = new DriverTestExecution(driver).DoShot(shot);

            // The contact left from before is cleared when the shot starts.
            Assert.True(clock.ElapsedMilliseconds >= 800);
            Assert.False(driver.IsSimulateContact);
            Assert.False(result.IsContactClosed);
            Assert.Equal(0, result.TripTimeMs);
            Assert.Equal(new[] { DriverTestExecutionState.Prefault, DriverTestExecutionState.Fault, DriverTestExecutionState.Done }, states.ToArray());
        }

        [Fact]
        public void DoRamp_StopsOnTripOrAbort()
        {
            var driver = new NoRTMSDriver();
            int shots = 0;
            // Each increment runs a 100 ms fault, and CallbackData comes back as TripValue when
            // the ramp trips.
            var ramp = new DriverRampTestExecutionParams
            {
                FaultMs = 100,
                CallbackData = "trip value",
                OnUIUpdateCallback = info => { if (shots == 2) driver.IsSimulateContact = true; },
                OnRampIncrementCallback = info =>
                {
                    // Only Increment states count as shots. Continue stays true while the contact
                    // is open, so a trip ends the ramp.
                    if (info.State == DriverRampTestExecutionState.Increment)
                        shots++;
                    info.Continue = !info.IsContactClosed;
                }
            };

            // After two counted increments, the UI callback closes the contact during the next
            // shot, and the ramp stops with the count at 3.
            DriverRampTestExecutionResult tripped = new DriverTestExecution(driver).DoRamp(ramp);

            Assert.Equal(3, shots);
            Assert.True(tripped.IsContactClosed);
            Assert.Equal("trip value", tripped.TripValue);

            // Abort: the ramp would go on forever without a trip.
            shots = 0;
            // The UI callback is cleared so nothing closes the contact, and Continue is forced to
            // true, so Abort at the third call is the only way out.
            ramp.OnUIUpdateCallback = null;
            ramp.OnRampIncrementCallback = info =>
            {
                info.Continue = true;
                if (++shots == 3)
                    driver.Abort();
            };

            DriverRampTestExecutionResult aborted = new DriverTestExecution(driver).DoRamp(ramp);

            Assert.Equal(3, shots);
            // An aborted ramp reports no contact.
            Assert.False(aborted.IsContactClosed);
        }
    }
}
