using System.Linq;
using System.Windows.Forms;
using SerialEvents;
using TALVALIO.Properties;
using Xunit;
using static TALVALIO.Tests.Harness;

namespace TALVALIO.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void The_flags_relabel_the_window_and_the_device_list_and_save_the_choice()
        {
            using (new Device())
            using (Form1 form = new Form1())
            using (new SerialEventPump(() => new[] { form }))
            {
                form.Show();
                // A flag pressed before the first search has ended.
                Click(Field<Button>(form, "en_bt"));
                Label firmwareInfo = Field<Label>(form, "firmwareInfoLabel");
                ComboBox devices = Field<ComboBox>(form, "deviceChooser");
                // This text appears once the first search and the firmware check of the listed
                // device have both finished, still in English.
                PumpUntil(() => firmwareInfo.Text == "New firmware version found v1.3");
                try
                {
                    Click(Field<Button>(form, "de_bt"));
                    Assert.Equal("Aktualisierung aus Datei", Field<CheckBox>(form, "fileUpdateCheck").Text);
                    Assert.Equal("Firmware aktualisieren", Field<Button>(form, "updateButton").Text);
                    Assert.Equal("Wählen Sie das zu aktualisierende Gerät", Field<Label>(form, "deviceInfoLabel").Text);
                    Assert.Equal("Neue Firmware-Version gefunden v1.3", firmwareInfo.Text);
                    // The list entry is rebuilt in German while the selection stays on index 0.
                    Assert.Equal(new object[] { "Stark - Industrielle Fernsteuerung (RENLABEX System) v1.2 [/dev/ttyS0]" },
                        devices.Items.Cast<object>());
                    Assert.Equal(0, devices.SelectedIndex);
                    // Reload reads the stored settings back, so "de" here shows that the choice
                    // was saved and not just held in memory.
                    Settings.Default.Reload();
                    Assert.Equal("de", Settings.Default.Language);

                    // A flag pressed while a new search runs keeps the last list.
                    Click(Field<Button>(form, "testButton"));
                    Click(Field<Button>(form, "pl_bt"));
                    Assert.Equal("Aktualizacja z pliku", Field<CheckBox>(form, "fileUpdateCheck").Text);
                    Assert.Equal("Aktualizuj firmware", Field<Button>(form, "updateButton").Text);
                    Assert.Equal("Wybierz urządzenie do aktualizacji", Field<Label>(form, "deviceInfoLabel").Text);
                    Assert.Equal("Wykryto nową wersję oprogramowania dla tego urządzenia v1.3", firmwareInfo.Text);
                    Assert.Equal(0, devices.SelectedIndex);
                    // Waiting for the second search to end keeps it from running on past the
                    // form's disposal.
                    PumpUntil(() => Count(Field<TextBox>(form, "logBox").Text, "Searching done") == 2);
                }
                finally
                {
                    // Puts English back on disk, so the German or Polish choice is not carried
                    // into the tests that check English texts.
                    Settings.Default.Language = "en";
                    Settings.Default.Save();
                }
            }
        }
    }
}
