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
            int xCmd;
            try
            {
                xCmd = Convert.ToInt32(command,16);
            }
            catch (Exception)
            {
                xCmd = -1;
            }
            return xCmd;
        }
        public void SetCommandStatus(string cmd)
        {
            command = cmd;
        }
        public uint GetAddress()
        {
            uint xAdr;
            try
            {
                xAdr = Convert.ToUInt32(address,16);
            }
            catch (Exception)
            {
                xAdr = 0;
            }
            return xAdr;
        }
        public void SetAddress(string adr)
        {
            address = adr;
        }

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
            UInt16 xCrc;
            try
            {
                xCrc = Convert.ToUInt16(crc,16);
            }
            catch (Exception)
            {
                xCrc = 0;
            }
            return xCrc;
        }
        public void SetCrc(string crc)
        {
            this.crc = crc;
        }
    }
}
