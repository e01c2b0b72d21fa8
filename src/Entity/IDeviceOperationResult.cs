/*
 * Declares the callbacks a device link uses to report back: search start, progress and outcome,
 * connection outcome, received data, device changes and free-text status messages.
 */
using System.Collections.Generic;
using TALVALIO.Helpers;

namespace TALVALIO.Entity
{
    interface IDeviceOperationResult
    {
        void On_search_device_success(List<RenlabexSerialPortDevice> devices);
        void On_search_device_started();
        void On_new_device_discovered(string device);
        void On_search_device_fail();
        void On_connection_success();
        void On_connection_failed();
        void On_data_received(string data);
        void On_device_changes();
        void Report_result(string message);
    }
}
