using System;
using System.Reflection;
using System.Windows.Forms;
using TALVALIO.Entity;
using TALVALIO.Helpers;
using Xunit;
using static TALVALIO.Tests.Harness;

namespace TALVALIO.Tests
{
    public class DeviceChangeTests
    {
        const int WM_DEVICECHANGE = 0x0219;
        const int DBT_DEVNODES_CHANGED = 0x0007;
        const int DBT_DEVICEARRIVAL = 0x8000;
        const int DBT_DEVICEREMOVALCOMPLETE = 0x8004;

        /// <summary>What Windows does when a device comes or goes: a message to the monitor's window.</summary>
        static void Notify(DeviceMonitor monitor, int wParam)
        {
            Message m = Message.Create(monitor.Handle, WM_DEVICECHANGE, (IntPtr)wParam, IntPtr.Zero);
            object[] args = { m };
            // WndProc is protected, so it is called through reflection, in place of Windows
            // delivering the message to the monitor's window.
            typeof(DeviceMonitor).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(monitor, args);
        }

        [Fact]
        public void A_device_leaving_or_arriving_starts_a_new_search()
        {
            using (Device device = new Device())
            using (Session s = new Session())
            {
                RecordingView view = s.View;
                Assert.Single(view.Devices);
                DeviceMonitor monitor = Field<DeviceMonitor>(Field<SerialPortManager>(view.Presenter, "deviceManager"), "deviceMonitor");

                // A node-change event on its own must not be taken as a change; the removal and
                // arrival events below are.
                Notify(monitor, DBT_DEVNODES_CHANGED);
                Assert.DoesNotContain("Changes detected", view.Log);

                // The device is stopped before the message is sent, so the search it triggers
                // finds the port gone.
                device.Dispose();
                Notify(monitor, DBT_DEVICEREMOVALCOMPLETE);
                Assert.Contains("Changes detected", view.Log);
                // The Session's start-up search was the first, so a count of 2 marks the search
                // that the removal started.
                PumpUntil(() => Count(view.Log, "Searching done") == 2);
                Assert.Empty(view.Devices);
                Assert.Equal("No DORMELIA devices found", view.DeviceInfo);
                Assert.False(view.ButtonEnabled);

                using (new Device())
                {
                    Notify(monitor, DBT_DEVICEARRIVAL);
                    PumpUntil(() => Count(view.Log, "Searching done") == 3);
                    Assert.Equal(new[] { "Stark - Industrial Remote Control (RENLABEX System) v1.2 [/dev/ttyS0]" }, view.Devices);
                    Assert.Equal("Select the device to update", view.DeviceInfo);
                }
            }
        }
    }
}
