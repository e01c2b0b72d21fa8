using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TALVALIO.Tests
{
    public class StartTests
    {
        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        static void PumpUntil(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        static int Count(string text, string part) => text.Split(new[] { part }, StringSplitOptions.None).Length - 1;

        [Fact]
        public void Start_shows_english_labels_and_searches_twice()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                TextBox log = Field<TextBox>(form, "testBox");
                PumpUntil(() => log.Text.Contains("Searching done"));

                Assert.Equal("DORMELIA Update v1.2", form.Text);
                Assert.StartsWith("Searching started. Please wait...", log.Text);
                Assert.Equal("Update from file", Field<CheckBox>(form, "fileUpdateCheck").Text);
                Label deviceInfo = Field<Label>(form, "deviceInfoLabel");
                Assert.Equal("No DORMELIA devices found", deviceInfo.Text);
                // The label was first shown from the search thread; it must have been made on
                // this one, or the next search's marshalling re-enters itself without end.
                Assert.False(deviceInfo.InvokeRequired);
                Assert.False(Field<Button>(form, "updateButton").Enabled);

                Button test = Field<Button>(form, "testButton");
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(test, new object[] { EventArgs.Empty });
                PumpUntil(() => Count(log.Text, "Searching done") == 2);
                Assert.Equal("No DORMELIA devices found", deviceInfo.Text);
            }
        }
    }
}
