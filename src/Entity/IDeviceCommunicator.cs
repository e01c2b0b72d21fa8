/*
 * Declares what a device link offers its callers: searching, connecting, sending data,
 * disconnecting, watching device changes, choosing a language and registering a result receiver.
 */
namespace TALVALIO.Entity
{
    interface IDeviceCommunicator
    {
        void Set_communication_result_owner(IDeviceOperationResult resultOwner);
        void Search_for_device();
        void Connect_with_device(string id);
        void Disconnect_device();
        void Send_data_to_device(string id, byte[] data);
        void Start_device_changes_monitoring();
        void SetLanguage(string lang);
    }
}
