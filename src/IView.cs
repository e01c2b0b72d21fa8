/*
 * Declares the screen operations the program calls: device and firmware info, messages, device
 * pictures, update button state, the device choice list and a firmware file dialog.
 */
using System.Collections.Generic;

namespace TALVALIO
{
    interface IView
    {
        void Show_device_info(string message, bool visible);
        void Show_firmware_info(string message, bool visible, bool alert);

        void Print_message(string msg);

        void Set_update_button_enabled(bool enabled, string buttonLabel);

        void Show_device_picture(int device);

        void Add_device_to_choose_list(List<string> devices);
        string Get_firmware_file_from_dialog();
        void Set_device_selection(int index);
    }
}
