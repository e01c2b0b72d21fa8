/*
 * Scans every COM port for devices and then exchanges framed data with one of them, using a single
 * SerialPort object that is renamed and reopened for each port. A scan writes a query frame to
 * each port in turn and listens briefly, and the receive handler decodes replies with ParseTR.
 * While the searching flag is set, replies containing the response pattern become devices;
 * otherwise decoded text is raised as DataReceived. The flag is set when a scan starts and cleared
 * only by SendDataToDevice, so stopping a scan does not by itself switch to data mode. Results and
 * errors leave through events raised on the serial event thread or the scanning thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using TALVALIO.Properties;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace TALVALIO.Helpers
{
    class RenlabexSerialPortWatcher
    {

        /// <summary>
        /// Keyed by port name, so a second reply from the same port replaces the first device.
        /// </summary>
        private readonly Dictionary<string, RenlabexSerialPortDevice> mDiscoveredDevices =
            new Dictionary<string, RenlabexSerialPortDevice>();

        public IReadOnlyCollection<RenlabexSerialPortDevice> DiscoveredDevices
        {
            get
            {
                return mDiscoveredDevices.Values.ToList().AsReadOnly();
            }
        }

        private readonly object mThreadLock = new object();
        // Events
        public event Action<RenlabexSerialPortDevice> NewDeviceFound = device => { return; };
        /// <summary>
        /// This event and the others here start with an empty handler, so raising one with no
        /// subscribers does not throw.
        /// </summary>
        public event Action SearchStarted = () => { return; };
        public event Action SearchStopped = () => { return; };
        public event Action<string> DataReceived = data => { return; };
        public event Action SendDataFailed = () => { return; };
        public event Action<string> DataReceivedError = mess => { return; };

        // Zmienne
        private string[] availablePorts;
        private int portIndex;
        /// <summary>
        /// Discovery state: 0 sends the query to the next port, and 1 waits for replies before
        /// closing it.
        /// </summary>
        private int smDiscover;
        private string responsePattern;
        private SerialPort serialPort;
        private bool trap;
        private BackgroundWorker worker;
        private bool searching;

        /// <summary>
        /// Konstruktor, konfiguracja portu szeregowego
        /// </summary>
        public RenlabexSerialPortWatcher()
        {
            // Uses 115200 baud, 8 data bits, no parity and one stop bit for every port; the name
            // is replaced before each open.
            serialPort = new SerialPort("COM1", 115200, Parity.None, 8, StopBits.One);

            serialPort.DataReceived += delegate
            {
                // Sets the UI culture on the serial event thread so that localized text created
                // here follows the saved language.
                SetLang(Properties.Settings.Default.Language);

                // Reads only the bytes available now. A frame split across several events is still
                // joined, because ParseTR keeps its state between calls.
                int num = serialPort.BytesToRead;
                byte[] rxByteBuffer = new byte[num];
                try
                {
                    serialPort.Read(rxByteBuffer, 0, num);

                    if (searching)
                    {
                        trap = true;
                    }
                    if(serialPort.PortName=="COM24") // trap
                    {
                        trap = true;
                    }
                    
                    string strOut = UniRenlabexManager.ParseTR(rxByteBuffer);

                    if (searching)
                    {
                        // Only frames containing the response pattern count as devices, and the
                        // decoded text becomes the device's Config.
                        if (strOut.Contains(responsePattern))
                        {
                            RenlabexSerialPortDevice device = new RenlabexSerialPortDevice(strOut, serialPort.PortName);
                            mDiscoveredDevices[serialPort.PortName] = device;
                            NewDeviceFound(device);
                        }
                    }
                    else
                    {
                        if (strOut.Length > 0)
                        {
                            DataReceived(strOut);
                        }
                    }

                    trap = false;
                }
                catch (Exception e)
                {
                    // Read and decode failures, and exceptions from event handlers, are reported
                    // as text instead of escaping the handler.
                    DataReceivedError(e.Message);
                }



            };
            serialPort.ErrorReceived += delegate
            {
                DataReceivedError("Event");
            };
        }

        private string Read_app_language()
        {
            return Properties.Settings.Default.Language;
        }

        /// <summary>
        /// Languages other than en, pl and de leave the thread's UI culture unchanged.
        /// </summary>
        private void Set_app_language(string lang)
        {
            if (lang == "en") { Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-GB"); }
            if (lang == "pl") { Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pl-PL"); }
            if (lang == "de") { Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE"); }
        }

        #region Search for all devices
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so the culture is set here for the SearchStarted and
            // SearchStopped handlers that ExaminePorts raises on this thread.
            Set_app_language(Read_app_language());
            ExaminePorts((byte[])e.Argument);
        }

        private void ExaminePorts(byte[] queryData)
        {
            ulong ticks = 0;
            bool searchingPorts = true;
            SearchStarted();

            // Each loop pass sleeps 100 ms and counts one tick. The loop ends when the port list
            // is used up or the worker asks to cancel.
            while (searchingPorts && (worker == null || !worker.CancellationPending))
            {
                switch (smDiscover)
                {
                    case 0:
                        if (portIndex < availablePorts.Length)
                        {
                            // Closing only on a name change lets the same port stay open; PortName
                            // can only be changed while the port is closed.
                            if (!serialPort.PortName.Equals(availablePorts[portIndex]))
                            {
                                serialPort.Close();
                            }
                            
                            serialPort.PortName = availablePorts[portIndex];
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                                serialPort.DiscardOutBuffer();
                                serialPort.WriteTimeout = 500;
                                // The query is written with a 500 ms timeout and input already
                                // buffered is then discarded. Any failure on this port is ignored
                                // and the scan moves on.
                                serialPort.Write(queryData, 0, queryData.Length);
                                serialPort.DiscardInBuffer();
                            }
                            catch (Exception)
                            {
                            }
                            
                            portIndex++;
                            smDiscover = 1;
                            ticks = 0;
                        }
                        else
                        {
                            searchingPorts = false;
                        }
                        break;
                    case 1:
                        // ticks is reset to 0 when the query is sent and reaches 2 after two
                        // sleeps. Each port therefore stays open about 200 ms, and a scan takes
                        // roughly 300 ms per port, e.g. about 1.2 s for four ports.
                        if (ticks >= 2)
                        {
                            smDiscover = 0;
                            try
                            {
                                if (serialPort.IsOpen)
                                {
                                    serialPort.Close();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        break;
                }

                System.Threading.Thread.Sleep(100);
                ticks++;
            }

            SearchStopped();
        }

        /// <summary>
        /// Asynchronous method with callback function
        /// </summary>
        /// <param name="queryData"></param>
        /// <param name="responsePattern"></param>
         
        public void StartSearchingDevices(byte[] queryData, string responsePattern)
        {
            // The pattern is stored before the worker starts because the receive handler compares
            // every decoded reply against it.
            this.responsePattern = responsePattern;
            lock (mThreadLock)
            {
                mDiscoveredDevices.Clear();
                availablePorts = SerialPort.GetPortNames();
                portIndex = 0;
                searching = true;
            }

            // With no ports, the error and SearchStopped are raised at once on the caller's
            // thread, and SearchStarted never fires.
            if(availablePorts.Length > 0)
            {
                if (worker != null)
                {
                    worker.Dispose();
                }
                
                worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += Worker_DoWork;
                worker.RunWorkerAsync(queryData);
            }else
            {
                DataReceivedError("There is no COM port found");
                SearchStopped();
            }
        }

        /// <summary>
        /// Asynchronous method with Task 
        /// </summary>
        /// <param name="queryData"></param>
        /// <param name="responsePattern"></param>

        public async Task<IReadOnlyCollection<RenlabexSerialPortDevice>> StartSearchingDevicesAsync(byte[] queryData, string responsePattern)
        {
            // Runs the same scan on the thread pool without a worker and returns the devices found
            // once it finishes.
            this.responsePattern =responsePattern;
            mDiscoveredDevices.Clear();
            await Task.Run(() =>
            {
                lock (mThreadLock)
                {
                    availablePorts = SerialPort.GetPortNames();
                    portIndex = 0;
                    searching = true;
                }
                ExaminePorts(queryData);
            });

            return DiscoveredDevices;
        }
        public void StopSearchingDevices()
        {
            if (worker != null)
            {
                // Cancellation is noticed only at the scan loop's next pass, within about 100 ms.
                // SearchStopped is raised here at once, and a running loop raises it again when it
                // exits.
                worker.CancelAsync();
            }
            SearchStopped();
        }

        #endregion

        /// <summary>
        /// Wysyłanie danych do urządzenia
        /// </summary>
        /// <param name="dataToSend"></param>
        /// <param name="comPort"></param>

        public void SendDataToDevice(byte[] dataToSend, string comPort)
        {
            // Leaving search mode here is what routes later replies to DataReceived.
            searching = false;
            try
            {
                if (!serialPort.PortName.Equals(comPort))
                {
                    serialPort.Close();
                }
                if (!serialPort.IsOpen)
                {
                    serialPort.PortName = comPort;
                    serialPort.Open();
                }

                // Both buffers are cleared so leftover bytes do not mix with the reply. A port
                // that cannot be opened, or a failed write, raises SendDataFailed.
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                serialPort.Write(dataToSend, 0, dataToSend.Length);
                
            }
            catch (Exception)
            {
                SendDataFailed();
            }
        }
        /// <summary>
        /// Zamykanie portu
        /// </summary>
       
        public void ClosePort()
        {
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }

        public void SetLang(string lang)
        {
            if (lang == "en") { Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-GB"); }
            if (lang == "pl") { Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pl-PL"); }
            if (lang == "de") { Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE"); }
        }
    }
}
