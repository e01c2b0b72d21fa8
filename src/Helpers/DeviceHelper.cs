/*
 * Maps a text record describing a device to numeric codes: a device type from the model names it
 * contains, and a manufacturer from the maker names it contains.
 */
using System;
using System.Linq;

namespace TALVALIO.Helpers
{
    class DeviceHelper
    {
        /// <summary>
        /// Contains is an ordinal, case-sensitive substring test, so longer names come before their
        /// prefixes. For example "Stark ALROLIA433" gives 7 rather than Stark's 1, and MiniMark is
        /// tested before Mark. A record with no match gives 0.
        /// </summary>
        static public int GetDeviceTypeFromRecord(string record) 
        {
            int type = 0;

            //Sprawdzamy w kolejnosci od najdluzszych do najkrotszych nazw
            if (record.Contains("Stark ALROLIA"))
            {
                type = 4;
            }

            // This chain decides the result. A record with "Stark ALROLIA" but neither suffix
            // reaches the Stark branch and ends as 1, replacing the 4 set above.
            if (record.Contains("Stark ALROLIA868"))
            {
                type = 4;
            }
            else if (record.Contains("Stark ALROLIA433"))
            {
                type = 7;
            }
            else if (record.Contains("Stark"))
            {
                type = 1;
            }
            else if (record.Contains("MiniMark"))
            {
                type = 5;
            }
            else if (record.Contains("Mark"))
            {
                type = 2;
            }

            return type;
        }

        /// <summary>
        /// Returns 0 for an unknown maker. A record naming both makers gives 1, because RENLABEX
        /// System is tested first.
        /// </summary>
        static public int GetDeviceManufacturerFromRecord(string record)
        {
            int manufacturer = 0;

            if (record.Contains("RENLABEX System"))
            {
                manufacturer = 1;
            }
            else if (record.Contains("ALROLIA"))
            {
                manufacturer = 2;
            }
            return manufacturer;
        }
    }
}
