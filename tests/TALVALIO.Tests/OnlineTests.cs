using System;
using System.IO;
using System.Linq;
using Xunit;
using static TALVALIO.Tests.Harness;

namespace TALVALIO.Tests
{
    public class OnlineTests
    {
        [Fact]
        public void The_list_offers_firmware_for_a_listed_device_type_only_and_unticking_the_file_checks_again()
        {
            using (new Device())
            using (Session s = new Session())
            {
                Assert.Equal("New firmware version found v1.3", s.View.FirmwareInfo);
                Assert.True(s.View.ButtonEnabled);

                s.Presenter.VLocalFileSet(true);
                // Unticking the file option must run the online check again, so the v1.3 label is
                // shown a second time.
                s.Presenter.VLocalFileSet(false);
                PumpUntil(() => s.View.FirmwareShown.Count(m => m == "New firmware version found v1.3") == 2);
                Assert.True(s.View.ButtonEnabled);
            }
            using (new Device("--type 02"))
            using (Session s = new Session())
            {
                Assert.Equal("No suitable firmware found", s.View.FirmwareInfo);
                Assert.False(s.View.ButtonEnabled);
            }
        }

        [Fact]
        public void Online_update_downloads_the_listed_file_and_flashes_it()
        {
            string kept = Path.Combine(Environment.CurrentDirectory, "firmware", "stark-1.3.bin");
            // Removing any earlier download makes the comparison below prove that this run wrote
            // the file.
            File.Delete(kept);
            using (Device device = new Device())
            using (Session s = new Session())
            {
                s.Presenter.VStartUpdate(s.View.Devices[0]);
                PumpUntil(() => Count(s.View.Log, "Searching done") == 2);

                // Firmware() returns a fresh copy of the stub's own file, which the downloaded
                // copy must match.
                Assert.Equal(File.ReadAllText(Firmware()), File.ReadAllText(kept));
                Assert.Contains("Update complete", s.View.FirmwareShown);
                Assert.Equal("&6001=5&6005=0769", device.Commands.Last());
                Assert.Equal(new[] { "Stark - Industrial Remote Control (RENLABEX System) v1.3 [/dev/ttyS0]" }, s.View.Devices);
            }
        }
    }
}
