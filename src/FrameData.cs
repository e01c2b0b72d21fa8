/*
 * Holds one frame's command, address, data and CRC as hex text strings, and reads them back as
 * numbers. Each numeric getter parses base 16 and swallows failures, returning -1 for the command
 * and 0 for the address and CRC.
 */
using System;

namespace TALVALIO
{
    class FrameData
    {
        private string command;
        private string address;
        private string data;
        private string crc;

        public FrameData() 
        {
            this.command = "";
            this.address = "";
            this.data = "";
            this.crc = "";
        }

        public int Get_command_status()
        {
            int status = -1;

            try
            {
                // Base-16 parsing: "1A" gives 26, while "" or "zz" throws and leaves -1. The input
                // "FFFFFFFF" also gives -1, as two's complement.
                status = Convert.ToInt32(command, 16);
            }
            catch (Exception){}

            return status;            
        }

        public void Set_command_status(String cmd)
        {
            this.command = cmd;
        }

        public uint Get_address()
        {
            uint addr = 0;

            try
            {
                addr = Convert.ToUInt32(address, 16);
            }
            catch (Exception){}

            return addr;
        }

        public void Set_address(string adr)
        {
            this.address = adr;
        }

        public string Get_data()
        {
            return this.data;
        }

        public void Set_data(string data)
        {
            this.data = data;
        }

        public UInt16 Get_crc()
        {
            UInt16 crc_val = 0;

            try
            {
                // Values above FFFF overflow and fall back to 0, just like an unparsable string.
                crc_val = Convert.ToUInt16(crc, 16);
            }
            catch (Exception){}

            return crc_val;
        }

        public void Set_crc(string crc)
        {
            this.crc = crc;
        }

    }
}
