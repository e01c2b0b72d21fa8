/*
 * Checks a remote text list for available firmware and downloads the matching file into a local
 * folder. CheckConfigFileAsync fetches the list, picks the first record matching the manufacturer
 * and device type, and stores its file name in firmwareFileName. GetFirmwareFileFromWeb needs that
 * name, so it must run after a successful check; otherwise it returns an empty path. Files are
 * fetched from the folder that holds the list. Both methods run their blocking network work on the
 * thread pool and turn any failure into a fallback result.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace TALVALIO.Helpers
{
    class RenlabexOnlineUpdateManager
    {
        private string configFileAddress = "";
        private string firmwareFileName = "";
        private string baseAddress = "";

        public RenlabexOnlineUpdateManager(string configFileAddress)
        {
            this.configFileAddress = configFileAddress;
            // Keeps everything before the last slash, so "a/b/list.txt" gives "a/b"; an address
            // without a slash makes Substring throw here.
            this.baseAddress = configFileAddress.Substring(0, configFileAddress.LastIndexOf('/'));
        }

        public async Task<int> CheckConfigFileAsync (int manufacturerId, int deviceTypeId)
        {
            int webManufacturer = -1;
            int webDeviceType = -1;
            int webFirmwareVersion = -1;
            int availableFirmwareVersion = -1;
            // Cleared first so that a failed or unmatched check leaves GetFirmwareFileFromWeb with
            // nothing to download.
            firmwareFileName = "";

            try
            {
                await Task.Run(() =>
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(this.configFileAddress);
                    webRequest.Method = "GET";
                    webRequest.Timeout = 5000;

                    HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                    Stream responseStream = response.GetResponseStream();
                    byte[] buffer = new byte[512];

                    String strIn = "";
                    int count = 0;
                    do
                    {
                        // Reads one byte per call and appends it as ASCII until the stream ends.
                        count = responseStream.Read(buffer, 0, 1);
                        if (count > 0)
                        {
                            strIn += Encoding.ASCII.GetString(buffer, 0, count);
                        }

                    } while (count > 0);

                    responseStream.Close();
                    response.Close();

                    string[] records = strIn.Split('\n');

                    foreach(string record in records)
                    {
                        webManufacturer = Convert.ToInt32(record.Substring(0, 2), 16);
                        webDeviceType = Convert.ToInt32(record.Substring(2, 2), 16);
                        // Here the first byte pair is the low byte, so 0A then 01 gives 10 + 1*256
                        // = 266, the reverse of the local file header's order.
                        webFirmwareVersion = Convert.ToInt32(record.Substring(4, 2), 16) + Convert.ToInt32(record.Substring(6, 2), 16) * 256;

                        if (webManufacturer == manufacturerId && webDeviceType == deviceTypeId)
                        {
                            // The file name is everything after the first colon. A record too
                            // short to parse throws and ends the scan, so only records before it
                            // can match; no match leaves -1.
                            firmwareFileName = record.Substring(record.IndexOf(':') + 1);
                            availableFirmwareVersion = webFirmwareVersion;
                            break;
                        }
                    }
                });
            }
            catch (Exception)
            {
            }

            return availableFirmwareVersion;
        }
        public async Task<string> GetFirmwareFileFromWeb(string localDirectory)
        {
            string localFilePath = "";

            string firmwareFileAddress = this.baseAddress + "/";

            if (firmwareFileName.Length > 0)
            {
                try
                {
                    await Task.Run(() =>
                    {
                        // localDirectory is joined by plain concatenation, so it must end with a
                        // separator. A name such as ../x that resolves outside the folder ends the
                        // task with an empty result.
                        if (!IsInsideFolder(localDirectory, localDirectory + firmwareFileName))
                        {
                            return;
                        }

                        // A file already present locally is reused without downloading, and an
                        // empty download writes nothing.
                        if (!File.Exists(localDirectory + firmwareFileName))
                        {
                            WebClient client = new WebClient();
                            client.BaseAddress = firmwareFileAddress;

                            var fileContent = client.DownloadData(firmwareFileAddress + firmwareFileName);

                            if (fileContent.Length > 0)
                            {
                                File.WriteAllBytes(localDirectory + firmwareFileName, fileContent);
                                localFilePath = localDirectory + firmwareFileName;
                            }
                        }
                        else
                        {
                            localFilePath = localDirectory + firmwareFileName;
                        }
                    });
                }
                catch (Exception)
                {
                }
            }

            return localFilePath;
        }

        private static bool IsInsideFolder(string folderPath, string filePath)
        {
            // Both paths are made absolute and the folder gets a trailing separator, so a sibling
            // folder named firmware2 does not count as inside firmware. The comparison ignores
            // case.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? Path.Combine(".", filePath) : filePath);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
