/*
 * Describes one device found on a serial port, built either from explicit fields or from the
 * configuration text it returned during a search. Fields in that text are located by markers of
 * the form &XXXX= and read from the characters that follow. Each reader returns an empty string or
 * -1 when its marker is missing or malformed. ToString combines the type label, vendor name,
 * firmware version and port into display text, and SetDeviceRunMode edits Config in place.
 */
using TALVALIO.Properties;
using System;

namespace TALVALIO.Helpers
{
    class RenlabexSerialPortDevice 
    {
        public string Address { get; }
        public string DeviceName { get; }
        public string VendorId { get; }
        /// <summary>
        /// Settable because SetDeviceRunMode rewrites the run-mode digit inside it.
        /// </summary>
        public string Config { get; set; }

        public RenlabexSerialPortDevice(string com, string name, string vendor)
        {
            this.Address = com;
            this.DeviceName = name;
            this.VendorId = vendor;
            this.Config = "";
        }
        public RenlabexSerialPortDevice(string conf,string com)
        {
            // Config must be assigned before the name and vendor are read from it.
            this.Config = conf;
            this.Address = com;
            this.DeviceName = GetDeviceName();
            this.VendorId = GetVendor();
        }

        private string ConvertToVendorName(string id)
        {
            string manufacturer = "";
            switch (id)
            {
                case "01":
                    manufacturer = "RENLABEX System";
                    break;
                case "02":
                    manufacturer = "ALROLIA";
                    break;
                default:
                    manufacturer = Messages.Unknown_manufacturer;
                    break;
            }
            return manufacturer;
        }
        private string GetDeviceName()
        {
            string deviceName = "";

            if (Config != null)
            {
                try
                {
                    int ofset_s = Config.IndexOf("&0003=");
                    int ofset_e = Config.IndexOf("&0004=");

                    // Takes the text between the &0003= and &0004= markers, so
                    // "x&0003=ABC&0004=..." yields ABC; a start marker at index 0 is not accepted.
                    if (ofset_s > 0 && ofset_e > 0 && ofset_e > ofset_s)
                    {
                        deviceName = Config.Substring(ofset_s + 6, ofset_e - (ofset_s + 6));
                    }
                }
                catch (Exception)
                {
                }
            }
            return deviceName;
        }
        private string GetVendor()
        {
            string manufacturer = "";

            try
            {
                int ofset_vendor = Config.IndexOf("&000A=");
                if (ofset_vendor >= 0)
                {
                    // Reads two characters after the marker; if fewer than two remain, Substring
                    // throws and the vendor stays empty.
                    manufacturer = Config.Substring(ofset_vendor + 6, 2);
                }

            }
            catch (Exception)
            {
            }

            return manufacturer;
        }
        private int GetDeviceType()
        {
            int type = -1;
            try
            {
                int ofset_dt = Config.IndexOf("&0002=");
                if (ofset_dt >= 0)
                {
                    // Reads two hex digits after the marker, giving 0-255, or -1 when the marker
                    // is absent or the digits are not hex.
                    type = Convert.ToInt32(Config.Substring(ofset_dt + 6, 2), 16);
                }

            }
            catch (Exception)
            {
            }

            return type;
        }
        private string ConvertDeviceType(int deviceTypeId)
        {
            string deviceTypeText = "";

            // Type ids without a case, such as 3 or 6, show the localized unknown-device text.
            switch (deviceTypeId)
            {
                case 1:
                    deviceTypeText = "Stark - "+ Messages.Industrial_remote_control;
                    break;
                case 2:
                    deviceTypeText = "Mark - " + Messages.Industrial_receiver;
                    break;
                case 4:
                    deviceTypeText = "Stark ALROLIA868 - " + Messages.Industrial_remote_control;
                    break;
                case 5:
                    deviceTypeText = "MiniMark - "+Messages.Industrial_receiver;
                    break;
                case 7:
                    deviceTypeText = "Stark ALROLIA433 - " + Messages.Industrial_remote_control;
                    break;
                default:
                    deviceTypeText = Messages.Unknown_device;
                    break;
            }

            return deviceTypeText;
        }
        public int GetDeviceRunMode()
        {
            int mode = -1;

            try
            {
                int ofset = Config.IndexOf("&000B=");
                if (ofset >= 0)
                {
                    // Reads a single hex digit, so the result is 0-15 or -1.
                    mode = Convert.ToInt32(Config.Substring(ofset + 6, 1), 16);
                }
            }
            catch (Exception)
            {
            }

            return mode;
        }
        private int GetFirmwareVersion()
        {

            int version = -1;

            try
            {
                int ofset_vr = Config.IndexOf("&0004=");
                if (ofset_vr >= 0)
                {
                    // Reads four hex digits with the first pair as the high byte: 010A gives 266,
                    // which ToString prints as v1.10.
                    version = Convert.ToInt32(Config.Substring(ofset_vr + 6, 2) + Config.Substring(ofset_vr + 8, 2), 16);
                }
                
            }
            catch (Exception)
            {
            }
            
            return version;
        }
        public void SetDeviceRunMode(int mode)
        {
            // Unlike the readers this has no try block, so a null Config throws. The digit after
            // the marker is replaced by the uppercase hex of mode, e.g. 10 becomes A; the
            // replacement is one digit only for 0-15.
            int ofset = Config.IndexOf("&000B=");
            if (ofset >= 0)
            {
                Config = Config.Remove(ofset + 6, 1);
                Config = Config.Insert(ofset + 6, mode.ToString("X"));

            }
        }

        public override string ToString()
        {
            string value = ConvertDeviceType(GetDeviceType());
            value += " (" + ConvertToVendorName(GetVendor()) + ")";

            int version = GetFirmwareVersion();
            // Splits the version into high and low byte, so 266 prints as 1.10.
            value += " v" + (version >> 8).ToString() + "." + (version & 0xFF).ToString();

            value += " ["+Address+"]";

            return value;
        }
    }
}
