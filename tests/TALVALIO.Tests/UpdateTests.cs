using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static TALVALIO.Tests.Harness;

namespace TALVALIO.Tests
{
    public class UpdateTests
    {
        const string Stark12 = "Stark - Industrial Remote Control (RENLABEX System) v1.2 [/dev/ttyS0]";

        /// <summary>
        /// The file's first line is skipped; each other line gives one expected write from its
        /// first two space-separated fields, so a line "A B" becomes
        /// "&amp;6001=3&amp;6002=A&amp;6003=B".
        /// </summary>
        static List<string> Writes(string file) =>
            File.ReadAllLines(file).Skip(1).Select(l => l.Split(' '))
                .Select(r => "&6001=3&6002=" + r[0] + "&6003=" + r[1]).ToList();

        /// <summary>Ticks "Update from file", opens the file through the dialog, presses Update.</summary>
        static void Flash(Session s, string file)
        {
            s.Presenter.VLocalFileSet(true);
            Assert.Equal("Select the firmware file.", s.View.FirmwareInfo);
            Assert.Equal("Open the file", s.View.ButtonLabel);
            s.View.FileToOpen = file;
            // With the file option ticked but no file loaded yet, pressing Update opens the
            // dialog, which hands back FileToOpen, instead of flashing.
            s.Presenter.VStartUpdate(s.View.Devices[0]);
            Assert.Equal("File loaded " + Path.DirectorySeparatorChar + "stark-1.3.bin", s.View.FirmwareInfo);
            Assert.Equal("Update firmware", s.View.ButtonLabel);
            s.Presenter.VStartUpdate(s.View.Devices[0]);
            // The Session's start-up search was the first, so a count of 2 means the flash has
            // ended and the list has been searched again.
            PumpUntil(() => Count(s.View.Log, "Searching done") == 2);
        }

        [Fact]
        public void Local_update_flashes_every_record_and_the_device_comes_back_with_the_new_version()
        {
            string file = Firmware();
            using (Device device = new Device())
            using (Session s = new Session())
            {
                Flash(s, file);

                Assert.Equal("Update complete", s.View.FirmwareInfo);
                Assert.Equal(new[] { "Stark - Industrial Remote Control (RENLABEX System) v1.3 [/dev/ttyS0]" }, s.View.Devices);
                // The expected stream is three opening commands, then one write per file record in
                // file order, then the closing command, with nothing skipped or repeated.
                Assert.Equal(new[] { "&6001=0", "&6001=1", "&6001=4" }.Concat(Writes(file)).Concat(new[] { "&6001=5&6005=0769" }),
                    device.Commands);
            }
        }

        [Fact]
        public void A_device_not_in_run_mode_3_is_captured_without_the_bootloader_switch()
        {
            string file = Firmware();
            using (Device device = new Device("--mode 1"))
            using (Session s = new Session())
            {
                Flash(s, file);

                Assert.Equal("Update complete", s.View.FirmwareInfo);
                // In mode 1 the stream begins with &6001=1, so the &6001=0 sent to a device in the
                // default mode is left out.
                Assert.Equal(new[] { "&6001=1", "&6001=4" }, device.Commands.Take(2));
            }
        }

        [Fact]
        public void A_file_for_another_device_type_is_refused_and_another_device_asks_for_a_file_again()
        {
            using (new Device())
            using (Session s = new Session())
            {
                s.Presenter.VLocalFileSet(true);
                s.View.FileToOpen = Firmware();
                s.Presenter.VStartUpdate(Stark12);
                Assert.StartsWith("File loaded", s.View.FirmwareInfo);

                // Choosing a device of another type in the list.
                const string mark = "Mark - Industrial Receiver (RENLABEX System) v1.0 [/dev/ttyS1]";
                // Selecting another device drops the loaded file and asks for one again.
                s.Presenter.VDeviceSelected(mark, 0);
                Assert.Equal("Select the firmware file.", s.View.FirmwareInfo);
                Assert.Equal("Open the file", s.View.ButtonLabel);

                // FileToOpen still names the Stark file, so this press opens it again for the Mark
                // device and the type check refuses it.
                s.Presenter.VStartUpdate(mark);
                Assert.Equal("This file is not intended for this device", s.View.FirmwareInfo);
            }
        }

        [Fact]
        public void A_device_that_stops_answering_ends_in_update_failed_and_a_new_search()
        {
            string file = Firmware();
            using (Device device = new Device("--stop-after 2"))
            using (Session s = new Session())
            {
                Flash(s, file);

                Assert.Contains("Timeout time elapsed", s.View.Log);
                Assert.Contains("Update failed", s.View.FirmwareShown);
                // Exactly two writes follow the three opening commands before the device goes
                // quiet.
                Assert.Equal(Writes(file).Take(2), device.Commands.Skip(3));
                // The search after the failure finds nothing, since the device no longer answers.
                Assert.Empty(s.View.Devices);
                Assert.True(s.View.ButtonEnabled);
            }
        }

        [Fact]
        public void A_device_that_refuses_a_step_ends_in_update_failed_and_a_new_search()
        {
            using (Device device = new Device("--refuse 0"))
            using (Session s = new Session())
            {
                Flash(s, Firmware());

                Assert.Equal(new[] { "&6001=0" }, device.Commands);
                Assert.Equal("Update failed", s.View.FirmwareInfo);
                Assert.True(s.View.ButtonEnabled);
            }
        }

        [Fact]
        public void A_record_with_a_bad_crc_is_not_sent_and_the_update_stops()
        {
            // The edit changes one field in the file text, and Writes reads the edited file too,
            // so the expected write matches what was actually sent.
            string file = Firmware(text => text.Replace(" F945", " F946"));
            using (Device device = new Device())
            using (Session s = new Session())
            {
                Flash(s, file);

                Assert.Contains("ERR:0002", s.View.Log);
                Assert.Equal(Writes(file).Take(1), device.Commands.Skip(3));
                Assert.Equal("Update failed", s.View.FirmwareInfo);
                Assert.Equal(new[] { Stark12 }, s.View.Devices);
            }
        }

        [Fact]
        public void A_loaded_file_deleted_before_update_is_reported_missing()
        {
            string file = Firmware();
            using (Device device = new Device())
            using (Session s = new Session())
            {
                s.Presenter.VLocalFileSet(true);
                s.View.FileToOpen = file;
                s.Presenter.VStartUpdate(Stark12);
                // The file is loaded by the first press and deleted before the second, so the
                // missing file is caught at flash time, before any command is sent.
                File.Delete(file);
                s.Presenter.VStartUpdate(Stark12);

                Assert.Equal("The specified file was not found", s.View.FirmwareInfo);
                Assert.Empty(device.Commands);
            }
        }
    }
}
