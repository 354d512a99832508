using System.Collections.Generic;
using RtmsApp.Driver;
using Xunit;

namespace RtmsApp.Tests.Driver
{
    /// <summary>
    /// Shots and ramps run through the no-test-set driver, with null vectors (a Vector needs the
    /// WPF App, which Mono cannot load). Its queue is always empty, so a shot ends after 200 ms.
    /// </summary>
    public class DriverTestExecutionTests
    {
        [Fact]
        public void DoShot_SimulatedContactInFault_Trips()
        {
            var driver = new NoRTMSDriver();
            var states = new List<DriverTestExecutionState>();
            var shot = new DriverShotTestExecutionParams
            {
                FaultMs = 1000,
                OnUIUpdateCallback = info =>
                {
                    states.Add(info.State);
                    if (info.State == DriverTestExecutionState.Fault)
                        driver.IsSimulateContact = true;
                }
            };

            DriverShotTestExecutionResult result = new DriverTestExecution(driver).DoShot(shot);

            Assert.True(result.IsContactClosed);
            Assert.True(result.TripTimeMs >= 0);
            Assert.Equal(new[] { DriverTestExecutionState.Fault, DriverTestExecutionState.Done }, states.ToArray());
        }

        [Fact]
        public void DoShot_NoContact_EndsOnEmptyQueueWithoutTrip()
        {
            var driver = new NoRTMSDriver { IsSimulateContact = true };

            DriverShotTestExecutionResult result = new DriverTestExecution(driver).DoShot(new DriverShotTestExecutionParams { FaultMs = 1000 });

            // The contact left from before is cleared when the shot starts.
            Assert.False(driver.IsSimulateContact);
            Assert.False(result.IsContactClosed);
            Assert.Equal(0, result.TripTimeMs);
        }

        [Fact]
        public void DoRamp_StopsOnTripOrAbort()
        {
            var driver = new NoRTMSDriver();
            int shots = 0;
            var ramp = new DriverRampTestExecutionParams
            {
                FaultMs = 1000,
                CallbackData = "trip value",
                OnUIUpdateCallback = info => { if (shots == 2) driver.IsSimulateContact = true; },
                OnRampIncrementCallback = info =>
                {
                    if (info.State == DriverRampTestExecutionState.Increment)
                        shots++;
                    info.Continue = !info.IsContactClosed;
                }
            };

            DriverRampTestExecutionResult tripped = new DriverTestExecution(driver).DoRamp(ramp);

            Assert.Equal(3, shots);
            Assert.True(tripped.IsContactClosed);
            Assert.Equal("trip value", tripped.TripValue);

            // Abort: the ramp would go on forever without a trip.
            shots = 0;
            ramp.OnUIUpdateCallback = null;
            ramp.OnRampIncrementCallback = info =>
            {
                info.Continue = true;
                if (++shots == 3)
                    driver.Abort();
            };

            DriverRampTestExecutionResult aborted = new DriverTestExecution(driver).DoRamp(ramp);

            Assert.Equal(3, shots);
            Assert.False(aborted.IsContactClosed);
        }

        [Fact]
        public void RTMSDriver_NotAliveWhenNoDriverAnswers()
        {
            // The app's watcher shuts the app down on this answer. (Under Mono no named-pipe
            // channel can be made at all; that failure, too, must read as "not alive".)
            Assert.False(new RTMSDriver("RtmsAppTests_NoSuchDriver").IsAlive);
        }
    }
}
