/*
 * Main window that serves as the view for DfuPresenter. Control events go to the presenter, and
 * the presenter calls back through the IView methods to write the log, show labels, the device
 * picture and the device list, and switch the update controls. The callbacks that can come from
 * other threads check InvokeRequired and call themselves again on the UI thread through a matching
 * private delegate before they touch any control. The presenter is created only in Load, so
 * handlers that reach it depend on Load having run. The UI language is read from user settings at
 * construction and changed by the three flag buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace TALVALIO
{
    public partial class Form1 : Form, IView
    {

        private const int FILE_SOURCE = 1;
        private const int WEB_SOURCE = 0;

        /// <summary>
        /// Null until Form1_Load runs. The constructor must not reach it.
        /// </summary>
        private DfuPresenter presenter;

        public Form1()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the controls exist. The saved setting picks the
            // culture, then the localized texts replace the designer's Polish defaults.
            Set_app_language(Read_app_language());
        }

        private void deviceChooser_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Passes both the visible text and the index, so the presenter receives the name and
            // the position of the chosen device.
            presenter.VDeviceSelected(deviceChooser.Text, deviceChooser.SelectedIndex);
        }

        private void updateButton_Click(object sender, EventArgs e)
        {
            presenter.VStartUpdate(deviceChooser.Text);
        }

        private void fileUpdateCheck_CheckedChanged(object sender, EventArgs e)
        {
            presenter.VLocalFileSet(fileUpdateCheck.Checked);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            presenter = new DfuPresenter(this);
        }

        public void Print_message(string msg)
        {
            // From a worker thread the call is sent to the log box's UI thread with Invoke, which
            // blocks until the append is done. The repeated call then sees InvokeRequired as false
            // and appends.
            if (this.logBox.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(Print_message);
                this.logBox.Invoke(d, new object[] { msg });
                return;
            }
            // Exceptions from appending are swallowed, so logging never throws back into the
            // caller.
            try
            {
                logBox.AppendText(msg);
            }
            catch (Exception)
            {
            }
        }

        public void Show_device_info(string message, bool visible)
        {
            if (this.logBox.InvokeRequired)
            {
                SetDeviceInfoCallback d = new SetDeviceInfoCallback(Show_device_info);
                this.logBox.Invoke(d, new object[] { message, visible });
                return;
            }
            try
            {
                deviceInfoLabel.Text = message;
                deviceInfoLabel.Visible = visible;
            }
            catch (Exception)
            {
            }
        }

        public void Show_firmware_info(string message, bool visible, bool alert)
        {
            if (this.logBox.InvokeRequired)
            {
                SetFirmwareInfoCallback d = new SetFirmwareInfoCallback(Show_firmware_info);
                this.logBox.Invoke(d, new object[] { message, visible, alert });
                return;
            }
            try
            {
                firmwareInfoLabel.Text = message;
                firmwareInfoLabel.Visible = visible;

                // An alert turns the text red. Any other call restores the designer's DodgerBlue,
                // so a cleared alert does not leave the label red.
                if (alert)
                {
                    firmwareInfoLabel.ForeColor = Color.Red;
                }
                else 
                {
                    firmwareInfoLabel.ForeColor = Color.DodgerBlue;
                }
            }
            catch (Exception)
            {
            }
        }

        public void Set_update_button_enabled(bool enabled, string buttonLabel)
        {
            // It tests and invokes through the log box, not the controls it changes: a hidden
            // control may have no handle yet, and under Mono the form itself reports no need to
            // invoke until it is shown, while the log box has its handle from Load on.
            if (this.logBox.InvokeRequired)
            {
                SetButtonConfigCallback d = new SetButtonConfigCallback(Set_update_button_enabled);
                this.logBox.Invoke(d, new object[] { enabled, buttonLabel });
                return;
            }
            try
            {
                updateButton.Enabled = enabled;
                // The device list is switched together with the button, so both are enabled or
                // disabled as one.
                deviceChooser.Enabled = enabled;
                if (enabled)
                {
                    updateButton.FlatAppearance.BorderColor = Color.DodgerBlue;
                }
                else
                {
                    updateButton.FlatAppearance.BorderColor = Color.LightGray;
                }
                // The label is replaced on every call, so callers always pass the text they want
                // shown.
                updateButton.Text = buttonLabel;
            }
            catch (Exception)
            {
            }
        }

        public void Show_device_picture(int device)
        {
            if (this.devicePicture.InvokeRequired)
            {
                SetPictureCallback d = new SetPictureCallback(Show_device_picture);
                this.devicePicture.Invoke(d, new object[] { device });
                return;
            }
            try
            {
                // device is an index into devicePicturesList, whose designer keys are empty.png
                // (0), stark.png (1) and mark.png (2). An index outside the list throws, the
                // exception is swallowed, and the previous picture stays.
                devicePicture.Image = devicePicturesList.Images[device];
            }
            catch (Exception)
            {
            }
        }

        public void Add_device_to_choose_list(List<string> devices)
        {
            if (this.deviceChooser.InvokeRequired)
            {
                SetListCallback d = new SetListCallback(Add_device_to_choose_list);
                this.deviceChooser.Invoke(d, new object[] { devices });
                return;
            }

            // Clearing first makes each call replace the list instead of adding to it.
            deviceChooser.Items.Clear();

            if (devices.Count > 0)
            {
                foreach (var dev in devices)
                {
                    deviceChooser.Items.Add(dev);
                }
                // After Clear the index is -1. Setting it to 0 raises SelectedIndexChanged, so the
                // presenter is told about the first device at once.
                deviceChooser.SelectedIndex = 0;
            }
            else
            {
                deviceChooser.Text = "Nie znaleziono urządzenia";
            }
        }

        /// <summary>
        /// Shows the modal .bin dialog and returns the chosen path, or an empty string when the
        /// user does not press OK. Callers test for an empty string, not null.
        /// </summary>
        public string Get_firmware_file_from_dialog()
        {
            string path = "";
            if ( fileDialog.ShowDialog() == DialogResult.OK)
            {
                path = fileDialog.FileName;
            }
            return path;
        }

        public void Set_device_selection(int idx)
        {
            // Unlike the other view methods, this one does not marshal to the UI thread. A changed
            // index raises SelectedIndexChanged and so calls presenter.VDeviceSelected.
            deviceChooser.SelectedIndex = idx;
        }

        private string Read_app_language() 
        {
            return Properties.Settings.Default.Language;
        }

        private void Set_app_language(string lang)
        {
            // Any value other than en, pl or de leaves the UI culture as it is. Only the calling
            // thread's culture changes, so Messages lookups on other threads keep their own
            // culture.
            if (lang == "en") Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-GB");
            if (lang == "pl") Thread.CurrentThread.CurrentUICulture = new CultureInfo("pl-PL");
            if (lang == "de") Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");

            // Only these three texts are refreshed here. Other texts already on screen keep their
            // old language until they are set again.
            fileUpdateCheck.Text = Properties.Messages.Update_from_file;
            deviceInfoLabel.Text = Properties.Messages.Connect_the_device;
            updateButton.Text = Properties.Messages.Update;
        }

        /// <summary>
        /// The choice is saved before it is applied, so the next start reads it in
        /// Read_app_language. The same code is then passed to the presenter.
        /// </summary>
        private void pl_bt_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.Language = "pl";
            Properties.Settings.Default.Save();
            Set_app_language("pl");
            presenter.VSetLanguage("pl");
        }

        /// <summary>
        /// Same steps as pl_bt_Click, with en.
        /// </summary>
        private void en_bt_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.Language = "en";
            Properties.Settings.Default.Save();
            Set_app_language("en");
            presenter.VSetLanguage("en");
        }

        /// <summary>
        /// Same steps as pl_bt_Click, with de.
        /// </summary>
        private void de_bt_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.Language = "de";
            Properties.Settings.Default.Save();
            Set_app_language("de");
            presenter.VSetLanguage("de");
        }

        /// <summary>
        /// The button is hidden in the designer, so this runs only if the button is made visible.
        /// </summary>
        private void testButton_Click(object sender, EventArgs e)
        {
            presenter.Test();
        }

        /// <summary>
        /// Each delegate matches the signature of the view method that calls itself again through
        /// it on the UI thread.
        /// </summary>
        private delegate void SetButtonConfigCallback(bool enabled, string label);
        private delegate void SetEnabledCallback(bool e);
        private delegate void SetFirmwareInfoCallback(string text, bool visible, bool alert);
        private delegate void SetDeviceInfoCallback(string text, bool visible);
        private delegate void SetListCallback(List<string> devs);
        private delegate void SetPictureCallback(int device);
        private delegate void SetTextCallback(string text);
    }
}
