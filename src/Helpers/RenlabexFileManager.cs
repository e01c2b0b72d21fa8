/*
 * Static helpers for local firmware files. They create the relative firmware folder, open a file,
 * and read hex fields from a file's first line to check manufacturer and device type and to get
 * the firmware version. They can also count a file's lines. Every reader except OpenFirmwareFile
 * swallows errors and returns a fallback instead: an empty path, false, -1 or the line count
 * reached so far.
 */
using System;
using System.IO;

namespace TALVALIO.Helpers
{
    class RenlabexFileManager
    {
        public static string CreateFirmwareDirectory()
        {
            // Stays empty when the folder cannot be created, so callers get an empty string
            // instead of an exception. The path is relative to the current working directory and
            // ends with a separator.
            string directoryPath = "";

            DirectoryInfo df = new DirectoryInfo("firmware" + Path.DirectorySeparatorChar);

            if (!df.Exists)
            {
                try
                {
                    df.Create();
                    directoryPath = "firmware" + Path.DirectorySeparatorChar;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                directoryPath = "firmware" + Path.DirectorySeparatorChar;
            }

            return directoryPath;
        }

        public static StreamReader OpenFirmwareFile(string filePath)
        {
            return File.OpenText(filePath);
        }
        public static bool CheckFileCompatibility(string filePath, int manufacturerId, int deviceTypeId)
        {
            bool compatible = false;
            int deviceManufacturer = -1;
            int deviceType = -1;

            try
            {
                StreamReader file = File.OpenText(filePath);
                string fRecord = file.ReadLine();
                file.Close();

                // Characters 9-10 and 11-12 of the first line are hex bytes, so a line with 01 and
                // 02 there matches manufacturer 1 and device type 2. A missing file, an empty file
                // or a short line ends in the catch and yields false.
                deviceManufacturer = Convert.ToInt32(fRecord.Substring(9, 2), 16);
                deviceType = Convert.ToInt32(fRecord.Substring(11, 2), 16);

                if (deviceManufacturer == manufacturerId && deviceType == deviceTypeId)
                {
                    compatible = true;
                }
            }
            catch (Exception)
            {
            }

            return compatible;
        }
        public static int GetFileFirmwareVersion(string filePath)
        {
            int firmwareVersion = -1;

            try
            {
                StreamReader sReader = File.OpenText(filePath);
                string headerRecord = sReader.ReadLine();
                sReader.Close();
                // Characters 13-14 are the high byte and 15-16 the low byte, so 01 then 0A gives
                // 1*256+10 = 266.
                firmwareVersion = Convert.ToInt32(headerRecord.Substring(13, 2), 16) * 256 + Convert.ToInt32(headerRecord.Substring(15, 2), 16);
            }
            catch (Exception)
            {
            }

            return firmwareVersion;
        }
        public static int GetFileRecordsCount(string filePath)
        {
            int recordsCount = 0;

            try
            {
                StreamReader file = File.OpenText(filePath);
                // Counts every line, blank ones included; a read error returns the count reached
                // so far.
                while (file.ReadLine() != null)
                {
                    recordsCount++;
                }
                file.Close();
            }
            catch (Exception)
            {
            }

            return recordsCount;
        }
        public static bool CheckIfFileExist(string filePath)
        {
            return File.Exists(filePath);
        }


    }
}
