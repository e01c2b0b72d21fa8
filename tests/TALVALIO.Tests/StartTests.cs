using System.Linq;
using System.Windows.Forms;
using SerialEvents;
using TALVALIO.Entity;
using Xunit;
using static TALVALIO.Tests.Harness;

namespace TALVALIO.Tests
{
    public class StartTests
    {
        const string Stark = "Stark - Industrial Remote Control (RENLABEX System) v1.2 [/dev/ttyS0]";

        [Fact]
        public void Start_lists_the_device_and_the_test_button_searches_again()
        {
            using (new Device())
            using (Form1 form = new Form1())
            using (new SerialEventPump(() => new[] { form }))
            {
                form.Show();
                TextBox log = Field<TextBox>(form, "logBox");
                ComboBox devices = Field<ComboBox>(form, "deviceChooser");
                Label deviceInfo = Field<Label>(form, "deviceInfoLabel");
                // The form starts its search by itself, so the test only shows it and waits for
                // the log.
                PumpUntil(() => log.Text.Contains("Searching done"));

                Assert.Equal("DORMELIA Update v1.2", form.Text);
                Assert.StartsWith("Searching started. Please wait...", log.Text);
                Assert.Equal("Update from file", Field<CheckBox>(form, "fileUpdateCheck").Text);
                Assert.Equal(new object[] { Stark }, devices.Items.Cast<object>());
                Assert.Equal(0, devices.SelectedIndex);
                Assert.Equal("Select the device to update", deviceInfo.Text);
                // The label was first shown from the search thread; it must have been made on
                // this one, or the next search's marshalling re-enters itself without end.
                Assert.False(deviceInfo.InvokeRequired);

                Click(Field<Button>(form, "testButton"));
                PumpUntil(() => Count(log.Text, "Searching done") == 2);
                Assert.Equal(new object[] { Stark }, devices.Items.Cast<object>());
                Assert.Equal(0, devices.SelectedIndex);
            }
        }

        [Fact]
        public void Stopping_the_search_after_it_has_ended_reports_it_stopped()
        {
            using (Session s = new Session())
            {
                Field<SerialPortManager>(s.Presenter, "deviceManager").Connect_with_device("/dev/ttyS0");
                // The count is read straight after the call, without pumping, so the second
                // "Searching done" must already be logged when Connect_with_device returns.
                Assert.Equal(2, Count(s.View.Log, "Searching done"));
            }
        }
    }
}
