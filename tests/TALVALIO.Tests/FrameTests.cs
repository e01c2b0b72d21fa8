/*
 * Checks the frame coder: SetDataInBuffer wraps a "&key=value" string in a frame, and ParseTR
 * hands back its payload, or "" while no valid frame is complete. The last test reads device
 * record texts back through DeviceHelper.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using TALVALIO.Helpers;
using Xunit;

namespace TALVALIO.Tests
{
    public class FrameTests
    {
        const string Config = "&0001=1&0002=01&0003=STARK&0004=0102&000A=01&000B=3";

        static string Parse(byte[] data) => UniRenlabexManager.ParseTR(data);

        [Fact]
        public void A_frame_survives_a_round_trip_and_a_split_read()
        {
            byte[] frame = UniRenlabexManager.SetDataInBuffer(Config);
            // The header is 0x1F, 1, 1, then the payload length as one byte (51 for Config), then
            // 0.
            Assert.Equal(new byte[] { 0x1F, 1, 1, (byte)Config.Length, 0 }, frame.Take(5));
            Assert.Equal(Config, Parse(frame));

            // Getting "" for the first 20 bytes and Config for the rest only holds if ParseTR
            // keeps the unfinished part between calls.
            Assert.Equal("", Parse(frame.Take(20).ToArray()));
            Assert.Equal(Config, Parse(frame.Skip(20).ToArray()));
        }

        [Fact]
        public void A_frame_with_a_wrong_crc_is_dropped_and_the_next_one_is_read()
        {
            byte[] bad = UniRenlabexManager.SetDataInBuffer("&5001=0");
            bad[bad.Length - 1] ^= 0xFF;
            Assert.Equal("", Parse(bad));
            Assert.Equal("&5001=0", Parse(UniRenlabexManager.SetDataInBuffer("&5001=0")));
        }

        [Fact]
        public void A_frame_of_no_payload_or_longer_than_the_buffer_leaves_the_next_one_readable()
        {
            byte[] next = UniRenlabexManager.SetDataInBuffer("&5001=0");
            Assert.Equal("", Parse(UniRenlabexManager.SetDataInBuffer("")));
            Assert.Equal("&5001=0", Parse(next));
            // A header that claims 0xFF payload bytes must not swallow the frame behind it, so the
            // parser still finds "&5001=0".
            Assert.Equal("&5001=0", Parse(new byte[] { 0x1F, 1, 1, 0xFF, 0xFF }.Concat(next).ToArray()));
        }

        [Theory]
        [InlineData("01", "01", "Stark - Industrial Remote Control (RENLABEX System) v1.2 [COM3]", 1, 1)]
        [InlineData("07", "02", "Stark ALROLIA433 - Industrial Remote Control (ALROLIA) v1.2 [COM3]", 7, 2)]
        [InlineData("05", "09", "MiniMark - Industrial Receiver (The device comes from an unknown manufacturer) v1.2 [COM3]", 5, 0)]
        public void The_list_text_of_a_configuration_gives_back_its_type_and_maker(
            string type, string maker, string text, int typeId, int makerId)
        {
            // The record text is localized, so the UI culture is pinned to get the English strings
            // in the rows.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-GB");
            // Field 0003 is X in every row, yet the texts name different devices, so the shown
            // name comes from the type and maker values.
            string config = "&0001=1&0002=" + type + "&0003=X&0004=0102&000A=" + maker + "&000B=3";
            string record = new RenlabexSerialPortDevice(config, "COM3").ToString();

            Assert.Equal(text, record);
            Assert.Equal(typeId, DeviceHelper.GetDeviceTypeFromRecord(record));
            Assert.Equal(makerId, DeviceHelper.GetDeviceManufacturerFromRecord(record));
        }
    }
}
