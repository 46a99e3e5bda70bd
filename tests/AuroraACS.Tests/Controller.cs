using System;
using System.Diagnostics;
using System.Threading;
using ACS.SPiiPlusNET;
using Xunit;

namespace AuroraACS.Tests
{
    /// <summary>Starts devices as the host does, on the controller stand-in.</summary>
    internal static class Controller
    {
        /// <summary>An activated controller; Ethernet mode unless simulation is asked for.</summary>
        public static ACSDevice Connect(bool simulation = false)
        {
            var acs = new ACSDevice(simulation) { DeviceId = "ACS", Config = new ACSDeviceConfig() };
            Assert.Equal(0, acs.Activate());
            return acs;
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs = 3000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
                Thread.Sleep(5);
            }
        }

        public static bool IsMoving(this ACSDevice acs, Axis axis) => (acs.GetMotorState(axis) & MotorStates.ACSC_MST_MOVE) != 0;
    }
}
