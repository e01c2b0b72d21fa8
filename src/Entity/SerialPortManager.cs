/*
 * Adapts the serial port watcher to the device link interface by turning watcher events into calls
 * on one registered result receiver. A search clears the collected list, sends a query frame to
 * every port and gathers each answering device. When the watcher reports that the search stopped,
 * that same list is handed to the receiver. The searchingInProgress flag is set and cleared by the
 * watcher's events; it blocks a second search and drops outgoing data while a scan runs. Every
 * callback is skipped while no receiver is registered.
 */
using System.Collections.Generic;
using TALVALIO.Helpers;

namespace TALVALIO.Entity
{
    class SerialPortManager : IDeviceCommunicator
    {
        private RenlabexSerialPortWatcher mWatcher;
        private DeviceMonitor deviceMonitor;

        private List<RenlabexSerialPortDevice> detectedDevices;
        private IDeviceOperationResult owner;
        private bool searchingInProgress;

        public SerialPortManager()
        {
            detectedDevices = new List<RenlabexSerialPortDevice>();
            mWatcher = new RenlabexSerialPortWatcher();

            mWatcher.NewDeviceFound += device =>
            {
                detectedDevices.Add(device);
            };

            mWatcher.SearchStarted += () =>
            {
                searchingInProgress = true;
                if (owner != null)
                {
                    this.owner.On_search_device_started();
                }
            };

            mWatcher.DataReceived += data =>
            {
                if (owner != null)
                {
                    this.owner.On_data_received(data);
                }
            };

            mWatcher.SearchStopped += () =>
            {
                searchingInProgress = false;
                if (owner != null)
                {
                    // The list instance itself is passed, so the next Search_for_device call
                    // clears what the receiver was given. With no COM ports the watcher raises
                    // this without a prior start event, so the receiver gets an error message and
                    // an empty list.
                    this.owner.On_search_device_success(detectedDevices);
                }
            };
            
            mWatcher.DataReceivedError += mess =>
            {
                if (owner != null)
                {
                    this.owner.Report_result("Data received error (" + mess + ")\r\n");
                }
            };

            mWatcher.SendDataFailed += () =>
            {
                if (owner != null)
                {
                    this.owner.Report_result("Sending data fail !!!!!!!\r\n");
                }
            };
        }

        public void Set_communication_result_owner(IDeviceOperationResult resultOwner){
            owner = resultOwner;
        }
        public void Search_for_device() {

            if(!searchingInProgress){
                detectedDevices.Clear();
                mWatcher.StartSearchingDevices(UniRenlabexManager.SetDataInBuffer(@"&5001=0"),"&0001=");
            }
        }
        public void Connect_with_device(string id){
            // Stopping the search raises the stopped event, so the receiver gets the device list
            // before the success call. No port is opened here; the first send opens it.
            mWatcher.StopSearchingDevices();
            if (owner != null)
                owner.On_connection_success();
        }
        public void Disconnect_device(){
            mWatcher.ClosePort();
        }
        public void Send_data_to_device(string id, byte[] data){
            if (!searchingInProgress)
                mWatcher.SendDataToDevice(data, id);
        }
        public void Start_device_changes_monitoring(){
            // Disposes any earlier monitor before creating and subscribing a new one, so repeated
            // calls keep a single monitor in this field.
            if(deviceMonitor!= null)
                deviceMonitor.Dispose();

            deviceMonitor = new DeviceMonitor();
            deviceMonitor.DeviceChangeDetected += () =>
            {
                if (owner != null)
                    owner.On_device_changes();
            };
        }
        public void SetLanguage(string language){
            mWatcher.SetLang(language);
        }
    }
}
