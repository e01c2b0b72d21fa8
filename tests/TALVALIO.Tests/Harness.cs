using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SerialEvents;
using Xunit;

// One /dev/ttyS0 and one stand-in device: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TALVALIO.Tests
{
    static class Harness
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "device.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        /// <summary>A copy of the test firmware (Stark, maker 01, v1.3) in a folder of its own.</summary>
        public static string Firmware(Func<string, string> edit = null)
        {
            string text = File.ReadAllText(Path.Combine(Root, "stubs", "www", "firmware", "LR2WS", "stark-1.3.bin"));
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "stark-1.3.bin");
            File.WriteAllText(path, edit == null ? text : edit(text));
            return path;
        }

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>Clicks a control as the user does, hidden ones too.</summary>
        public static void Click(Control control) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { EventArgs.Empty });

        /// <summary>Turns the message loop until done, as the program's own loop would.</summary>
        public static void PumpUntil(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static int Count(string text, string part) =>
            text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
    }

    /// <summary>The stand-in device (stubs/device.py) on /dev/ttyS0 while it lives.</summary>
    sealed class Device : IDisposable
    {
        private readonly Process process;
        private readonly List<string> requests = new List<string>();

        public Device(string args = "")
        {
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Harness.Root, "stubs", "device.py") + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Assert.Equal("ready", process.StandardOutput.ReadLine());
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                    lock (requests) requests.Add(line.Substring(2));
            }) { IsBackground = true }.Start();
        }

        /// <summary>The update commands it was sent, in order.</summary>
        public List<string> Commands
        {
            get { lock (requests) return requests.FindAll(r => r.StartsWith("&6001=")); }
        }

        /// <summary>Stops it as a device is unplugged: the port path is gone with it.</summary>
        public void Dispose()
        {
            if (process.HasExited)
                return;
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// A presenter over a RecordingView, with SerialEvents pumping over it, once its first search
    /// is done and, with a device listed, its first firmware check has answered.
    /// </summary>
    sealed class Session : IDisposable
    {
        public readonly RecordingView View = new RecordingView();
        private readonly SerialEventPump pump;

        public Session()
        {
            pump = new SerialEventPump(() => new[] { View.Presenter });
            Harness.PumpUntil(() => View.Log.Contains("Searching done") && (View.Devices.Count == 0 || View.FirmwareInfo != ""));
        }

        public DfuPresenter Presenter => View.Presenter;

        public void Dispose() => pump.Dispose();
    }

    /// <summary>
    /// Records what the presenter shows. Like Form1, it selects the first listed device, which
    /// reaches DfuPresenter.VDeviceSelected.
    /// </summary>
    sealed class RecordingView : IView
    {
        private readonly object gate = new object();
        private readonly StringBuilder log = new StringBuilder();
        private List<string> devices = new List<string>();
        private int selected = -1;

        public readonly DfuPresenter Presenter;
        public string FileToOpen = "";
        public volatile string DeviceInfo = "";
        public volatile string FirmwareInfo = "";
        private readonly List<string> firmwareShown = new List<string>();
        public volatile bool ButtonEnabled;
        public volatile string ButtonLabel = "";

        public RecordingView()
        {
            Presenter = new DfuPresenter(this);
        }

        public string Log { get { lock (gate) return log.ToString(); } }
        public List<string> Devices { get { lock (gate) return new List<string>(devices); } }

        public void Print_message(string msg) { lock (gate) log.Append(msg); }
        public void Show_device_info(string message, bool visible) { DeviceInfo = message; }
        public void Show_firmware_info(string message, bool visible, bool alert)
        {
            lock (gate) firmwareShown.Add(message);
            FirmwareInfo = message;
        }

        /// <summary>Every firmware label shown so far, in order.</summary>
        public List<string> FirmwareShown { get { lock (gate) return new List<string>(firmwareShown); } }
        public void Show_device_picture(int device) { }
        public string Get_firmware_file_from_dialog() => FileToOpen;

        public void Set_update_button_enabled(bool enabled, string buttonLabel)
        {
            ButtonEnabled = enabled;
            ButtonLabel = buttonLabel;
        }

        public void Add_device_to_choose_list(List<string> list)
        {
            lock (gate)
            {
                devices = new List<string>(list);
                selected = -1;
            }
            if (list.Count > 0)
                Set_device_selection(0);
        }

        public void Set_device_selection(int index)
        {
            string record;
            lock (gate)
            {
                if (index == selected)
                    return;
                selected = index;
                record = index >= 0 ? devices[index] : "";
            }
            while (Presenter == null)
                Thread.Sleep(1);
            Presenter.VDeviceSelected(record, index);
        }
    }
}
