/*
 * Runs a serial firmware update from the user interface: it tracks device discovery, gets a
 * firmware file either from disk or by download, and then takes the connected device through a
 * sequence of commands while reading the file line by line. The view calls the public V-methods,
 * and the device communicator calls back through the IDeviceOperationResult methods. Both paths
 * share the fields below, mainly updateState, which moves from 0 to 1 or 2, then through 3, 4 and
 * 5, and back to 0. On_data_received handles each device answer: it sends the next command and
 * rearms timeoutTimer, and if no awaited answer arrives in time, Timer_Elapsed aborts and rescans.
 * Each label shown is also stored as a message id so that a language change can redraw it.
 */
using TALVALIO.Entity;
using TALVALIO.Helpers;
using TALVALIO.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Timers;

namespace TALVALIO
{
    /// <summary>
    /// Presenter between the view and the serial device layer. The three groups of integer
    /// constants are separate id spaces for the firmware label, the update button and the device
    /// label. Equal values, such as 1, therefore mean different messages depending on which Reload
    /// method reads them.
    /// </summary>
    class DfuPresenter : IDeviceOperationResult
    {
        // Message indexes definition
        // Update status info
        private const int UNABLE_TO_CREATE_DIRECTORY    = 1;
        private const int SELECT_THE_FIRMWARE_FILE      = 2;
        private const int FILE_LOADED                   = 3;
        private const int THIS_FILE_IS_NOT_INTENDED_FOR_THIS_DEVICE = 4;
        private const int THE_SPECIFIED_FILE_WAS_NOT_FOUND          = 5;
        private const int UPDATE_ERROR                  = 6;
        private const int INTERNAL_APPLICATION_ERROR    = 7;
        private const int FIRMWARE_VERSION_FOUND        = 8;
        private const int NO_SUITABLE_FIRMWARE_FOUND    = 9;
        private const int STARTING_THE_UPDATE           = 10;
        private const int FLASHING                      = 11;
        private const int UPDATE_COMPLETE               = 12;
        // Update button label
        private const int UPDATE                        = 1;
        private const int OPEN_THE_FILE                 = 2;
        private const int UPDATE_IN_PROGRESS            = 3;
        // Device info label
        private const int SELECT_THE_DEVICE_TO_UPDATE   = 1;
        private const int NO_DORMELIA_DEVICES_FOUND          = 2;
        private const int CONNECT_THE_DEVICE            = 3;

        /// <summary>
        /// Created in the constructor and registered with this presenter as the receiver of its
        /// connection, search and data callbacks.
        /// </summary>
        private IDeviceCommunicator deviceManager;

        private IView view;
        /// <summary>
        /// Built anew by StartUpdate for each update. It is null until the first update starts and
        /// is disposed when the device reports that the update is done.
        /// </summary>
        private System.Timers.Timer timeoutTimer;
        private RenlabexOnlineUpdateManager onlineUpdateManager;
        /// <summary>
        /// Opened by StartUpdate and moved forward one line per written record by UpdateRecord. It
        /// is closed at end of file, on a send or CRC error, on timeout, or when no device matches.
        /// </summary>
        private StreamReader fileReader;

        // Application variables
        private List<RenlabexSerialPortDevice> availableDevices = new List<RenlabexSerialPortDevice>();
        /// <summary>
        /// Full path of the file picked in the dialog or downloaded in online mode.
        /// ReloadFirmwareInfoLabelMessage also reads it to show the file name again.
        /// </summary>
        private string firmwareFilePath = "";
        private string firmwareFileMainDirectory = "";
        /// <summary>
        /// True for a file picked from disk, false for online mode. Only VLocalFileSet assigns it,
        /// and only while updateState is 0.
        /// </summary>
        private bool localFileFirmware;
        private bool fileIsLoaded = false;
        /// <summary>
        /// Device type that the loaded file was checked against. In local mode, selecting a device
        /// of a different type clears the loaded file.
        /// </summary>
        private int deviceTypeOfLoadedFile = -1;        // for local file only
        private int choosenDeviceType = -1;
        private int choosenManufacturerId = -1;
        /// <summary>
        /// Run mode taken from the matched device entry. StartUpdate treats 3 as needing a switch
        /// to the bootloader first, and On_data_received sets the entry to 1 after capture and back
        /// to 3 after completion.
        /// </summary>
        private int deviceRunMode = -1;
        /// <summary>
        /// Index into availableDevices of the device being updated. A rescan replaces that list,
        /// which is why On_device_changes searches only while updateState is 0.
        /// </summary>
        private int deviceIndex = -1;
        /// <summary>
        /// The three MessageId fields remember which text each label shows, so that VSetLanguage
        /// can redraw it in the new language. The value -1 matches no case and leaves the label as
        /// it is.
        /// </summary>
        private int devLabelMessageId = -1;
        private int firmwareLabelMessageId = -1;
        private int updateButtonMessageId = -1;
        private string internalErrorId = "";
        /// <summary>
        /// Version from the online check, packed as major times 256 plus minor, kept so that the
        /// found-version label can be redrawn.
        /// </summary>
        private int fVersion = -1;                      // for online mode
        private int selectedDeviceIndex = -1;
        /// <summary>
        /// Record count of the file, used as the divisor of the flashing percentage; readedLines
        /// counts the records sent so far.
        /// </summary>
        private int firmwareFileRecordsNumber = 0;
        private int fileFirmwareVersion = 0;
        private int readedLines = 0;
        /// <summary>
        /// Update state machine: 0 idle, 1 waiting for the acknowledgment of the bootloader switch,
        /// 2 waiting for the capture acknowledgment, 3 waiting for erase done, 4 writing records, 5
        /// waiting for the final done status. VLocalFileSet and VStartUpdate act only at 0.
        /// </summary>
        private int updateState = 0;
        /// <summary>
        /// Port address of the matched device and the target of every Send_ call. If it is still
        /// empty after the search loop in StartUpdate, no device matched.
        /// </summary>
        private string workingComName = "";
        private UpdateFrameDataContentManager frameData;
        private bool updateButtonActive;
        /// <summary>
        /// True only during VSetLanguage, so that any selection the view reports while the list is
        /// refilled does not rerun the work in VDeviceSelected.
        /// </summary>
        private bool languageChangeReload;
        private bool trap;

        /// <summary>
        /// Order matters here: the presenter is registered as callback owner before monitoring and
        /// the first search start, so their results reach this class. An empty path from
        /// CreateFirmwareDirectory is treated as failure and disables the update button. The saved
        /// language is applied to this thread and passed to the device layer.
        /// </summary>
        public DfuPresenter(IView view)
        {
            this.view = view;
            deviceManager = new SerialPortManager();
            deviceManager.Set_communication_result_owner(this);
            deviceManager.Start_device_changes_monitoring();
            deviceManager.Search_for_device();

            firmwareFileMainDirectory = RenlabexFileManager.CreateFirmwareDirectory();

            if(firmwareFileMainDirectory.Equals(""))
            {
                view.Print_message("Unable to create directory\r\n");
                view.Show_firmware_info(Messages.Unable_to_create_directory_for_firmware_file, true, true);
                firmwareLabelMessageId = UNABLE_TO_CREATE_DIRECTORY;

                view.Set_update_button_enabled(false, Messages.Update);
                updateButtonMessageId = UPDATE;
                updateButtonActive = false;
            }

            onlineUpdateManager = new RenlabexOnlineUpdateManager("http://firmware.example/firmware/LR2WS/lr2ws.txt");
            Set_app_language(Read_app_language());
            deviceManager.SetLanguage(Read_app_language());
        }

        /// <summary>
        /// Records the type and manufacturer of the chosen device, which later gate the
        /// compatibility checks. In local mode, a loaded file is kept only if it was checked
        /// against the same device type; otherwise the button goes back to opening a file. In
        /// online mode the method awaits the server check for this manufacturer and type and shows
        /// the result.
        /// </summary>
        public async void VDeviceSelected(string deviceRecord, int listIndex)
        {
            if(!languageChangeReload)
            {
                selectedDeviceIndex = listIndex;
                choosenDeviceType = DeviceHelper.GetDeviceTypeFromRecord(deviceRecord);
                view.Show_device_picture(choosenDeviceType);
                choosenManufacturerId = DeviceHelper.GetDeviceManufacturerFromRecord(deviceRecord);

                if (localFileFirmware)
                {
                    if (fileIsLoaded)
                    {
                        if (choosenDeviceType != deviceTypeOfLoadedFile)
                        {
                            deviceTypeOfLoadedFile = -1;
                            fileIsLoaded = false;
                            view.Show_firmware_info(Messages.Select_the_firmware_file, true, false);
                            firmwareLabelMessageId = SELECT_THE_FIRMWARE_FILE;

                            view.Set_update_button_enabled(true, Messages.Open_the_file);
                            updateButtonMessageId = OPEN_THE_FILE;
                        }
                    }
                    else
                    {
                        view.Show_firmware_info(Messages.Select_the_firmware_file, true, false);
                        firmwareLabelMessageId = SELECT_THE_FIRMWARE_FILE;
                        view.Set_update_button_enabled(true, Messages.Open_the_file);
                        updateButtonMessageId = OPEN_THE_FILE;
                    }
                }
                else
                {
                    // online mode
                    int devFwVersion = await onlineUpdateManager.CheckConfigFileAsync(
                        choosenManufacturerId, choosenDeviceType);
                    Set_online_availability_info(devFwVersion);
                }
            }
        }

        /// <summary>
        /// Changing the source is ignored while an update runs. Choosing local mode drops any
        /// loaded file. Choosing online mode queries the server with the current choice, which is
        /// -1 for both ids if no device was selected yet.
        /// </summary>
        public async void VLocalFileSet(bool isLocal)
        {
            if (updateState == 0)
            {
                localFileFirmware = isLocal;

                if (isLocal)
                {
                    deviceTypeOfLoadedFile = -1;
                    fileIsLoaded = false;
                    view.Show_firmware_info(Messages.Select_the_firmware_file, true, false);
                    firmwareLabelMessageId = SELECT_THE_FIRMWARE_FILE;
                    view.Set_update_button_enabled(true, Messages.Open_the_file);
                    updateButtonMessageId = OPEN_THE_FILE;
                }
                else
                {
                    // online mode
                    int devFwVersion = await onlineUpdateManager.CheckConfigFileAsync(
                        choosenManufacturerId, choosenDeviceType);
                    Set_online_availability_info(devFwVersion);
                }
            }
        }
        
        /// <summary>
        /// In local mode one button drives two steps: the first press opens the file dialog, and
        /// only after a compatible file is loaded does the next press start the update. An empty
        /// path from the dialog leaves everything unchanged. In online mode each press downloads
        /// the file into the firmware directory and checks it against the chosen device before
        /// starting.
        /// </summary>
        public async void VStartUpdate(string record)
        {
            if (updateState == 0)
            {
                #region Local mode
                if (localFileFirmware)
                {
                    if (!fileIsLoaded)
                    {
                        firmwareFilePath = view.Get_firmware_file_from_dialog();
                        if (firmwareFilePath.Length > 0)
                        {
                            if (RenlabexFileManager.CheckFileCompatibility(firmwareFilePath, choosenManufacturerId, choosenDeviceType))
                            {
                                fileIsLoaded = true;
                                deviceTypeOfLoadedFile = choosenDeviceType;
                                // The shown name is taken from the last directory separator
                                // onward, so it begins with that separator: for example,
                                // C:\fw\dev.txt is shown as \dev.txt.
                                view.Show_firmware_info(
                                Messages.File_loaded + " " +
                                    firmwareFilePath.Substring(firmwareFilePath.LastIndexOf(Path.DirectorySeparatorChar)),
                                true,
                                false);
                                firmwareLabelMessageId = FILE_LOADED;
                                view.Set_update_button_enabled(true, Messages.Update);
                                updateButtonMessageId = UPDATE;
                                updateButtonActive = true;
                            }
                            else
                            {
                                view.Show_firmware_info(Messages.This_file_is_not_intended_for_this_device, true, true);
                                firmwareLabelMessageId = THIS_FILE_IS_NOT_INTENDED_FOR_THIS_DEVICE;
                            }
                        }
                    }
                    else
                    {
                        // The file may have been moved or deleted since it was loaded, so its
                        // existence is checked again before each start.
                        if (RenlabexFileManager.CheckIfFileExist(firmwareFilePath))
                        {
                            // start update
                            deviceIndex = StartUpdate(record);
                        }
                        else
                        {
                            view.Show_firmware_info(Messages.The_specified_file_was_not_found, true, true);
                            firmwareLabelMessageId = THE_SPECIFIED_FILE_WAS_NOT_FOUND;
                        }
                    }
                }
                #endregion
                #region Online mode
                else
                {
                    // The download lands in the firmware directory created by the constructor. The
                    // result must still pass the same compatibility check as a local file, or the
                    // file-not-found message is shown.
                    firmwareFilePath = await onlineUpdateManager.GetFirmwareFileFromWeb(firmwareFileMainDirectory);
                    if (RenlabexFileManager.CheckFileCompatibility(firmwareFilePath, choosenManufacturerId, choosenDeviceType))
                    {
                        fileIsLoaded = true;
                        // start update
                        deviceIndex = StartUpdate(record);
                    }
                    else
                    {
                        view.Show_firmware_info(Messages.The_specified_file_was_not_found, true, true);
                        firmwareLabelMessageId = THE_SPECIFIED_FILE_WAS_NOT_FOUND;
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Redraws each label from its stored message id after the culture change, then rebuilds
        /// the device list from availableDevices and restores the previous selection. The flag is
        /// set first and cleared last, so rebuilding the list does not reset the file state or
        /// query the server again.
        /// </summary>
        public void VSetLanguage(string lang)
        {
            languageChangeReload = true;
            Set_app_language(lang);
            // reload main form labels and buttons
            // Update status info
            ReloadFirmwareInfoLabelMessage(firmwareLabelMessageId);
            // update button label
            ReloadUpdateButtonMessage(updateButtonMessageId, updateButtonActive);
            // device label
            ReloadDeviceLabelMessage(devLabelMessageId);
            // device list
            List<string> deviceList = new List<string>();
            foreach (RenlabexSerialPortDevice dev in availableDevices)
            {
                deviceList.Add(dev.ToString());
            }
            view.Add_device_to_choose_list(deviceList);
            // selected item
            view.Set_device_selection(selectedDeviceIndex);
            deviceManager.SetLanguage(lang);
            languageChangeReload = false;
        }
        
        /// <summary>
        /// Starts a new device search on demand; the results arrive through the search callbacks
        /// below.
        /// </summary>
        public void Test()
        {
            deviceManager.Search_for_device();
        }

        #region Means of notification - implementation of IDeviceOperationResult interface
        public void On_connection_failed()
        {
        }

        public void On_connection_success()
        {
        }

        /// <summary>
        /// Handles each answer from the device. A payload that ParseAPP turns into null is ignored,
        /// and the timer keeps running. Otherwise the timer is stopped, and the state decides which
        /// status is awaited: 1 in states 1 and 2, 4 in state 3, 3 for each record in state 4, and
        /// 5 in state 5. The awaited status sends the next command and rearms the timer for that
        /// step: 1000 ms, then 5000 ms for erasing, then 500 ms per record.
        /// </summary>
        public void On_data_received(string appLayerPayload)
        {
            if (updateState < 4)
            {
                view.Print_message("Data confirmed\r\n");
                Thread.Sleep(50);           // some delay for received data
                                            // 50ms = 9600 bps (rx and tx time)
                                            // 20ms = 115200 bps (rx and tx time)
            }
                
            frameData = UniRenlabexManager.ParseAPP(appLayerPayload);

            if (frameData != null)
            {
                timeoutTimer.Stop();
                
                switch (updateState)
                {
                    case 1:
                        if(frameData.GetCommandStatus() == 1)      // if Ack received
                        {
                            updateState = 2;
                            Send_cCaptureTarget();
                            timeoutTimer.Interval = 1000;
                            timeoutTimer.Start();
                        }
                        break;
                    
                    case 2:
                        if(frameData.GetCommandStatus() == 1)      // if Ack received
                        {
                            // Capture was acknowledged: the device entry is marked as run mode 1,
                            // and erasing gets the longest timeout.
                            availableDevices[deviceIndex].SetDeviceRunMode(1);
                            updateState = 3;
                            Send_cErase();
                            timeoutTimer.Interval = 5000;
                            timeoutTimer.Start();
                        }
                        break;

                    case 3:
                        if(frameData.GetCommandStatus() == 4)      // if erasing done
                        {
                            view.Print_message("Flashing memory...\r\n");
                            updateState = 4;
                            // Erasing is done, so the first record is written. From here on, each
                            // write acknowledgment triggers the next record.
                            UpdateRecord();
                            timeoutTimer.Interval = 500;
                            timeoutTimer.Start();
                        }
                        break;

                    case 4:
                        if(frameData.GetCommandStatus() == 3)      // if flashing Ok
                        {
                            // UpdateRecord either writes the next line or, at end of file, sends
                            // cSuccess and moves to state 5. The same 500 ms wait therefore also
                            // covers the final answer.
                            UpdateRecord();
                            timeoutTimer.Interval = 500;
                            timeoutTimer.Start();
                        }
                        break;

                    case 5:
                        if(frameData.GetCommandStatus() == 5)      // if update done
                        {
                            // The update is done: the entry goes back to run mode 3, the port is
                            // released and a rescan refreshes the list. The timer is disposed
                            // here, and the next StartUpdate creates a new one. Because
                            // updateState is now 0, the restart check below is skipped.
                            view.Set_update_button_enabled(true, Messages.Update);
                            updateButtonMessageId = UPDATE;
                            updateButtonActive = true;
                            availableDevices[deviceIndex].SetDeviceRunMode(3);
                            updateState = 0;
                            deviceManager.Disconnect_device();
                            deviceManager.Search_for_device();
                            timeoutTimer.Dispose();
                        }
                        break;

                    default:
                        break;
                }
                // For System.Timers.Timer, Stop followed by Start begins a full new interval, so a
                // parsed but unexpected answer extends the wait.
                if (updateState > 0 && !timeoutTimer.Enabled)
                    timeoutTimer.Start();       // not the awaited answer: the timeout still runs
            }
        }

        public void On_new_device_discovered(string device)
        {
            view.Print_message("New device discovered\r\n");
        }

        public void On_search_device_fail()
        {
            view.Print_message("Searching fail\r\n");
        }

        public void On_search_device_started()
        {
            view.Print_message("Searching started. Please wait...\r\n");
        }


        /// <summary>
        /// Keeps its own copy of the found list, which deviceIndex and StartUpdate index into. Each
        /// entry is shown by its ToString, and StartUpdate later matches the record from the view
        /// against the same strings. With no devices, the firmware label is hidden and the picture
        /// is reset to 0. The button then offers opening a file in local mode and is disabled in
        /// online mode.
        /// </summary>
        public void On_search_device_success(List<RenlabexSerialPortDevice> devices)
        {
            availableDevices = new List<RenlabexSerialPortDevice>(devices);

            List<string> deviceList = new List<string>();
            foreach(RenlabexSerialPortDevice dev in devices)
            {
                deviceList.Add(dev.ToString());
            }
            view.Add_device_to_choose_list(deviceList);
            if(devices.Count > 0)
            {
                view.Show_device_info(Messages.Select_the_device_to_update, true);
                devLabelMessageId = SELECT_THE_DEVICE_TO_UPDATE;
            }
            else
            {
                view.Show_device_info(Messages.No_DORMELIA_devices_found, true);
                devLabelMessageId = NO_DORMELIA_DEVICES_FOUND;
                view.Show_firmware_info("", false, false);

                if (localFileFirmware)
                {
                    view.Set_update_button_enabled(true, Messages.Open_the_file);
                    updateButtonMessageId = OPEN_THE_FILE;
                }
                else
                {
                    view.Set_update_button_enabled(false, Messages.Update);
                    updateButtonMessageId = UPDATE;
                    updateButtonActive = false;
                }
                
                view.Show_device_picture(0);
                
            }
            view.Print_message("Searching done\r\n");
        }

        /// <summary>
        /// A hardware change triggers a rescan only while idle, so during an update the list that
        /// deviceIndex points into stays unchanged.
        /// </summary>
        public void On_device_changes()
        {
            view.Print_message("Changes detected\r\n");
            if (updateState == 0)
                deviceManager.Search_for_device();
        }

        public void Report_result(string message)
        {
            view.Print_message(message + "\r\n");
        }
        #endregion

        /// <summary>
        /// Reads the next file line, which is expected to hold three space-separated fields:
        /// address hex, data hex and CRC. The first 20 bytes of address plus data are checked with
        /// Calculate_modbus_crc_v2 against the record CRC before the line is sent with cWrite. A
        /// CRC mismatch or a failed send closes the file, disconnects and resets the state to 0. A
        /// null read means end of file. Exceptions are only printed.
        /// </summary>
        private void UpdateRecord()
        {
            try
            {
                FirmwareRecord currentRecord = new FirmwareRecord();
                string rec = fileReader.ReadLine();
                if(rec != null)
                {
                    string[] recSplitted = rec.Split(' ');
                    if(recSplitted.Length == 3)
                    {
                        currentRecord.Set_address(recSplitted[0]);
                        currentRecord.Set_data(recSplitted[1]);
                        // Only the first four characters of the CRC field are kept, which drops
                        // anything after them, such as a trailing carriage return. A field shorter
                        // than four characters throws, and the exception is caught below.
                        currentRecord.Set_crc(recSplitted[2].Substring(0,4));

                        string tempStr = currentRecord.Get_address() + currentRecord.Get_data();
                        byte[] tempBytes = new byte[20];
                        // The concatenated hex text must hold at least 40 digits; for example, a
                        // string starting 0A1B decodes to bytes 0x0A and 0x1B. Digits beyond the
                        // 40th are not covered by the check, and a shorter string throws into the
                        // catch.
                        for(int index = 0; index < 20; index++)
                        {
                            tempBytes[index] = Convert.ToByte(tempStr.Substring(index*2, 2), 16);
                        }

                        UInt16 dataCrc = UniRenlabexManager.Calculate_modbus_crc_v2(tempBytes, 20);
                        UInt16 recordCrc = currentRecord.Get_crc();
                        // Get_crc returns 0 for a CRC field it cannot parse, so such a line is
                        // rejected unless the computed CRC is also 0.
                        if(dataCrc == recordCrc)
                        {
                            if (Send_cWrite(currentRecord.Get_address(), currentRecord.Get_data()) == false)
                            {
                                view.Print_message("Error while sending data.\r\n");
                                fileReader.Close();
                                deviceManager.Disconnect_device();
                                updateState = 0;
                            }
                        }
                        else
                        {
                            view.Print_message("Błąd danych w pliku ERR:0002");
                            fileReader.Close();
                            deviceManager.Disconnect_device();
                            updateState = 0;
                        }
                    }
                    else
                    {
                        // A line without exactly three fields is only reported and nothing is
                        // sent, so no answer arrives and the running timeout ends the update.
                        view.Print_message("Błąd danych w pliku ERR:0003.\r\n");
                    }
                }
                else
                {
                    // End of file: the closing command carries the file version, and state 5 then
                    // waits for the device's done status.
                    Send_cSuccess();
                    fileReader.Close();
                    updateState = 5;
                }
            }
            catch (Exception ex)
            {
                view.Print_message(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the firmware label for a stored id with the texts of the current culture. The
        /// version and file-name variants are rebuilt from fVersion and firmwareFilePath, and the
        /// internal error appends internalErrorId. The flashing text is redrawn without its
        /// percentage, which comes back with the next cWrite.
        /// </summary>
        private void ReloadFirmwareInfoLabelMessage(int id)
        {
            switch (id)
            {
                case UNABLE_TO_CREATE_DIRECTORY:
                    view.Show_firmware_info(Messages.Unable_to_create_directory_for_firmware_file, true, true);
                    break;

                case SELECT_THE_FIRMWARE_FILE:
                    view.Show_firmware_info(Messages.Select_the_firmware_file, true, false);
                    break;

                case FILE_LOADED:
                    view.Show_firmware_info(Messages.File_loaded + " " +
                                    firmwareFilePath.Substring(firmwareFilePath.LastIndexOf(Path.DirectorySeparatorChar)),
                                    true,
                                    false);
                    break;

                case THIS_FILE_IS_NOT_INTENDED_FOR_THIS_DEVICE:
                    view.Show_firmware_info(Messages.This_file_is_not_intended_for_this_device, true, true);
                    break;

                case THE_SPECIFIED_FILE_WAS_NOT_FOUND:
                    view.Show_firmware_info(Messages.The_specified_file_was_not_found, true, true);
                    break;

                case UPDATE_ERROR:
                    view.Show_firmware_info(Messages.Update_error, true, true);
                    break;

                case INTERNAL_APPLICATION_ERROR:
                    view.Show_firmware_info(Messages.Internal_application_error + internalErrorId, true, true);
                    break;

                case FIRMWARE_VERSION_FOUND:
                    // The high byte is the major number and the low byte the minor: for example,
                    // 515 (0x0203) is shown as v2.3.
                    view.Show_firmware_info(Messages.Firmware_version_found + " v" + (fVersion/256).ToString() + "." + (fVersion%256).ToString(), true, false);
                    break;

                case NO_SUITABLE_FIRMWARE_FOUND:
                    view.Show_firmware_info(Messages.No_suitable_firmware_found, true, true);
                    break;

                case STARTING_THE_UPDATE:
                    view.Show_firmware_info(Messages.Starting_the_update, true, false);
                    break;

                case FLASHING:
                    view.Show_firmware_info(Messages.Flashing, true, false);
                    break;

                case UPDATE_COMPLETE:
                    view.Show_firmware_info(Messages.Update_complete, true, false);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only the UPDATE label uses the stored active flag. Opening a file is always shown
        /// enabled and an update in progress always disabled, as those labels are set elsewhere.
        /// </summary>
        private void ReloadUpdateButtonMessage(int id, bool isActive)
        {
            switch (id)
            {
                case UPDATE:
                    view.Set_update_button_enabled(isActive, Messages.Update);
                    break;

                case OPEN_THE_FILE:
                    view.Set_update_button_enabled(true, Messages.Open_the_file);
                    break;

                case UPDATE_IN_PROGRESS:
                    view.Set_update_button_enabled(false, Messages.Update_in_progress);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only the two device-label ids are redrawn; any other id leaves the label unchanged.
        /// </summary>
        private void ReloadDeviceLabelMessage(int id)
        {
            switch (id)
            {
                case SELECT_THE_DEVICE_TO_UPDATE:
                    view.Show_device_info(Messages.Select_the_device_to_update, true);
                    break;

                case NO_DORMELIA_DEVICES_FOUND:
                    view.Show_device_info(Messages.No_DORMELIA_devices_found, true);
                    break;

                default:
                    break;
            }
        }

        private string Read_app_language()
        {
            return Settings.Default.Language;
        }

        /// <summary>
        /// Sets the UI culture of the calling thread only, so other threads, such as the timer's,
        /// need their own call. Codes other than en, pl and de leave the culture unchanged.
        /// </summary>
        private void Set_app_language(string lang)
        {
            if (lang == "en")
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-GB");
            if (lang == "pl")
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pl-PL");
            if (lang == "de")
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
        }

        /// <summary>
        /// Fires when an awaited answer does not arrive within the interval set for the current
        /// step. It closes the file, resets the state to 0, shows the update error and re-enables
        /// the button. It then releases the port and searches for devices again.
        /// </summary>
        private void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            // A timer thread of its own: its messages follow the saved language, as in the
            // search and receive threads.
            Set_app_language(Read_app_language());
            timeoutTimer.Stop();
            fileReader.Close();
            view.Print_message("Timeout time elapsed!!!\r\n");
            updateState = 0;
            view.Show_firmware_info(Messages.Update_error, true, true);
            firmwareLabelMessageId = UPDATE_ERROR;
            view.Set_update_button_enabled(true, Messages.Update);
            updateButtonMessageId = UPDATE;
            updateButtonActive = true;
            deviceManager.Disconnect_device();
            deviceManager.Search_for_device();
        }

        /// <summary>
        /// Prepares the file and starts the command sequence. The version and record count are read
        /// first; then the file is opened and its first line is read and discarded, so UpdateRecord
        /// begins at the first record. A device in run mode 3 first gets cSwitchToBootloader in
        /// state 1, while any other mode goes straight to cCaptureTarget in state 2. Returns the
        /// matched index, or -1 after closing the file when nothing matches.
        /// </summary>
        private int StartUpdate(string rec)
        {
            int tempDeviceIndex = -1;
            view.Print_message("Start updating...\r\n");
            fileFirmwareVersion = RenlabexFileManager.GetFileFirmwareVersion(firmwareFilePath);
            firmwareFileRecordsNumber = RenlabexFileManager.GetFileRecordsCount(firmwareFilePath);
            fileReader = RenlabexFileManager.OpenFirmwareFile(firmwareFilePath);
            fileReader.ReadLine();
            workingComName = "";
            deviceRunMode = -1;
            // The state stays 0 until a device matches, so the public actions remain available
            // after a failed match.
            updateState = 0;
            // Each entry's ToString is compared with the record string from the view. If several
            // entries match, the last one wins, because the loop does not stop at the first match.
            foreach (RenlabexSerialPortDevice dev in availableDevices)
            {
                if (dev.ToString().Equals(rec))
                {
                    workingComName = dev.Address;
                    deviceRunMode = dev.GetDeviceRunMode();
                    tempDeviceIndex = availableDevices.IndexOf(dev);
                }
            }
            if (workingComName.Length > 0)
            {
                view.Set_update_button_enabled(false, Messages.Update_in_progress);
                updateButtonMessageId = UPDATE_IN_PROGRESS;
                updateButtonActive = false;

                if (deviceRunMode == 3)
                {
                    updateState = 1;
                    Send_cSwitchToBootloader();
                }
                else
                {
                    updateState = 2;
                    Send_cCaptureTarget();
                }
                // The timer is created after the first command is sent and starts with 1000 ms,
                // the wait for the first acknowledgment.
                timeoutTimer = new System.Timers.Timer(1000);
                timeoutTimer.Elapsed += Timer_Elapsed;
                timeoutTimer.Interval = 1000;
                timeoutTimer.Start();
            }
            else
            {
                fileReader.Close();
                view.Show_firmware_info(Messages.Internal_application_error + " ERR:0001", true, true);
                firmwareLabelMessageId = INTERNAL_APPLICATION_ERROR;
                internalErrorId = " ERR:0001";
            }
            return tempDeviceIndex;
        }

        /// <summary>
        /// A version above 0 means the server has firmware for the chosen device. It is shown as
        /// major.minor and the button is enabled, while fileIsLoaded stays false because the file
        /// is downloaded only on start. A value of 0 or below shows no suitable firmware and
        /// disables the button.
        /// </summary>
        private void Set_online_availability_info(int version)
        {
            if (version > 0)
            {
                deviceTypeOfLoadedFile = choosenDeviceType;
                fileIsLoaded = false;
                view.Show_firmware_info(Messages.Firmware_version_found + " v" + (version / 256).ToString() + "." + (version % 256).ToString(), true, false);
                firmwareLabelMessageId = FIRMWARE_VERSION_FOUND;
                fVersion = version;
                view.Set_update_button_enabled(true, Messages.Update);
                updateButtonMessageId = UPDATE;
                updateButtonActive = true;
            }
            else
            {
                deviceTypeOfLoadedFile = -1;
                fileIsLoaded = false;
                view.Show_firmware_info(Messages.No_suitable_firmware_found, true, true);
                firmwareLabelMessageId = NO_SUITABLE_FIRMWARE_FOUND;
                view.Set_update_button_enabled(false, Messages.Update);
                updateButtonMessageId = UPDATE;
                updateButtonActive = false;
            }
        }

        #region Command to device
        /// <summary>
        /// Each Send_ method builds the payload with SetDataInBuffer and sends it to
        /// workingComName; an exception is printed and reported as false. Only the result of cWrite
        /// is checked by its caller.
        /// </summary>
        private bool Send_cSwitchToBootloader()
        {
            try
            {
                byte[] app = UniRenlabexManager.SetDataInBuffer("&6001=0");
                deviceManager.Send_data_to_device(workingComName, app);
                view.Print_message("Set device into bootloader mode (cSwitchToBootloader)\r\n");
                return true;
            }
            catch (Exception ex)
            {
                view.Print_message(ex.Message + "\r\n");
                return false;
            }
        }

        /// <summary>
        /// Also resets readedLines, so the flashing percentage starts from 0 on each update. Both
        /// start paths pass through this command.
        /// </summary>
        private bool Send_cCaptureTarget()
        {
            try
            {
                byte[] app = UniRenlabexManager.SetDataInBuffer("&6001=1");
                readedLines = 0;
                deviceManager.Send_data_to_device(workingComName, app);
                view.Print_message("Set device into bootloader mode (cCaptureTarget)\r\n");
                view.Show_firmware_info(Messages.Starting_the_update, true, false);
                firmwareLabelMessageId = STARTING_THE_UPDATE;
                return true;
            }
            catch (Exception ex)
            {
                view.Print_message(ex.Message + "\r\n");
                return false;
            }
        }

        private bool Send_cErase()
        {
            try
            {
                byte[] app = UniRenlabexManager.SetDataInBuffer("&6001=4");
                deviceManager.Send_data_to_device(workingComName, app);
                view.Print_message("Erase memory (cErase)\r\n");
                return true;
            }
            catch (Exception ex)
            {
                view.Print_message(ex.Message + "\r\n");
                return false;
            }
        }

        /// <summary>
        /// Sends the address and data of one record and raises the progress: for example, 50 of 200
        /// records shows 25.0%. The counter rises only after the send returned without an
        /// exception. A record count of 0 gives an infinite float value, not an exception.
        /// </summary>
        private bool Send_cWrite(string dataAddress, string data)
        {
            try
            {
                byte[] app = UniRenlabexManager.SetDataInBuffer("&6001=3" +
                                        "&6002=" + dataAddress +
                                        "&6003=" + data);

                deviceManager.Send_data_to_device(workingComName, app);
                readedLines++;
                float percentage = ((float)readedLines / firmwareFileRecordsNumber) * 100;

                view.Show_firmware_info(Messages.Flashing + " ( " + percentage.ToString("F1") + "% )", true, false);
                firmwareLabelMessageId = FLASHING;
                return true;
            }
            catch (Exception ex)
            {
                view.Print_message(ex.Message + "\r\n");
                return false;
            }
        }

        private bool Send_cSuccess()
        {
            try
            {
                // The two low bytes of the version are swapped and written with at least four
                // decimal digits: for example, 258 (0x0102) becomes 0x0201, which is 513 and is
                // sent as 0513.
                int swappedVersion = ((fileFirmwareVersion >> 8) & 255) + ((fileFirmwareVersion << 8) & 65280);
                byte[] app = UniRenlabexManager.SetDataInBuffer("&6001=5" + "&6005=" + swappedVersion.ToString("D4"));
                deviceManager.Send_data_to_device(workingComName, app);

                view.Print_message("Update success! (cSuccess)\r\nDevice switched to normal mode\r\n\r\n");
                view.Show_firmware_info(Messages.Update_complete, true, false);
                firmwareLabelMessageId = UPDATE_COMPLETE;
                return true;
            }
            catch (Exception ex)
            {
                view.Print_message(ex.Message + "\r\n");
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds the three hex fields of one file line as text; only the CRC is parsed, by Get_crc.
    /// </summary>
    class FirmwareRecord
    {
        private string address;
        private string data;
        private string crc;

        public FirmwareRecord()
        {
            address = "";
            data = "";
            crc = "";
        }

        public void Set_address(string adr)
        {
            address = adr;
        }

        public string Get_address()
        {
            return address;
        }

        public void Set_data(string dat)
        {
            data = dat;
        }

        public string Get_data()
        {
            return data;
        }

        public void Set_crc(string cr)
        {
            crc = cr;
        }

        /// <summary>
        /// Parses the CRC as hex; any parse failure or overflow yields 0.
        /// </summary>
        public UInt16 Get_crc()
        {
            try
            {
                return Convert.ToUInt16(crc, 16);
            }
            catch (Exception) { }
            return 0;
        }
    }
}
