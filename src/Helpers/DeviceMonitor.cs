/*
 * Form whose window registers with Windows for device-interface notices of one interface class and
 * raises DeviceChangeDetected on arrival or complete removal. The constructor builds the filter in
 * unmanaged memory, registers this window's handle, then frees that memory. WndProc picks the
 * matching WM_DEVICECHANGE messages. Subscribers run on the thread that pumps this window's
 * messages, and the event starts with an empty delegate, so raising it with no subscribers is
 * harmless.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TALVALIO.Helpers
{
    class DeviceMonitor :Form
    {

        private Guid InterfaceClassGuid = new Guid(0x4D1E55B2, 0xF16F, 0x11CF, 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, uint Flags);

        internal const uint DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;
        internal const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVALCOMPLETE = 0x8004;
        private const int DBT_DEVTYP_VOLUME = 0x00000002;

        internal struct DEV_BROADCAST_DEVICEINTERFACE
        {
            internal uint dbcc_size;
            internal uint dbcc_devicetype;
            internal uint dbcc_reserved;
            internal Guid dbcc_classguid;
            internal char[] dbcc_name;
        }

        public event Action DeviceChangeDetected = delegate { };

        public DeviceMonitor() 
        {
            DEV_BROADCAST_DEVICEINTERFACE devIface = new DEV_BROADCAST_DEVICEINTERFACE();
            devIface.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            devIface.dbcc_size = (uint)Marshal.SizeOf(devIface);
            devIface.dbcc_reserved = 0;
            devIface.dbcc_classguid = InterfaceClassGuid;

            // The filter is copied to unmanaged memory because the API takes a raw pointer.
            IntPtr devIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(devIface));
            Marshal.StructureToPtr(devIface, devIntPtr, false);

            // Reading Handle creates the window if needed. With DEVICE_NOTIFY_WINDOW_HANDLE
            // notices arrive as window messages.
            RegisterDeviceNotification(Handle, devIntPtr, DEVICE_NOTIFY_WINDOW_HANDLE);
            Marshal.FreeHGlobal(devIntPtr);     // the filter is read during the call only
        }

        protected override void WndProc(ref Message m)
        {
            try
            {
                if (m.Msg == WM_DEVICECHANGE)
                {
                    // Only arrival and complete removal raise the event; other device-change codes
                    // pass through. The event carries no arguments, so subscribers cannot tell
                    // which of the two happened.
                    if (m.WParam.ToInt32() == DBT_DEVICEARRIVAL || m.WParam.ToInt32() == DBT_DEVICEREMOVALCOMPLETE)
                        DeviceChangeDetected();
                }
                // If a subscriber throws, base.WndProc is skipped for that message and the
                // exception is swallowed, so the message loop keeps running.
                base.WndProc(ref m);
            }
            catch (Exception)
            {
            }
        }

    }
}
