/*
 * Holds the fields parsed from one firmware update reply as raw strings and converts them to
 * numbers when read. Each getter parses hexadecimal and falls back on failure: status gives -1,
 * address and CRC give 0. A new, unfilled object therefore reports status -1.
 */
using System;
namespace TALVALIO.Helpers
{
    class UpdateFrameDataContentManager
    {
        // pola pod czytanie
        private string command;
        private string address;
        private string data;
        private string crc;
        // metody

        public UpdateFrameDataContentManager()
        {
            command = "";
            address = "";
            data = "";
            crc = "";
        }

        public int GetCommandStatus()
        {
            int commandStatus;
            try
            {
                // "1" gives 1; an empty or non-hex string throws and gives -1.
                commandStatus = Convert.ToInt32(command,16);
            }
            catch (Exception)
            {
                commandStatus = -1;
            }
            return commandStatus;
        }
        public void SetCommandStatus(string cmd)
        {
            command = cmd;
        }
        public uint GetAddress()
        {
            uint addressValue;
            try
            {
                // Eight hex characters such as 0000A000 give 40960.
                addressValue = Convert.ToUInt32(address,16);
            }
            catch (Exception)
            {
                addressValue = 0;
            }
            return addressValue;
        }
        public void SetAddress(string adr)
        {
            address = adr;
        }

        /// <summary>
        /// Returned as stored, without conversion.
        /// </summary>
        public string GetData()
        {
            return data;
        }
        public void SetData(string data)
        {
            this.data = data;
        }

        public UInt16 GetCrc()
        {
            UInt16 crcValue;
            try
            {
                crcValue = Convert.ToUInt16(crc,16);
            }
            catch (Exception)
            {
                crcValue = 0;
            }
            return crcValue;
        }
        public void SetCrc(string crc)
        {
            this.crc = crc;
        }
    }
}
