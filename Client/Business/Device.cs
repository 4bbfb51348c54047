/*
 * Drives a serial-attached device through discovery, information and history queries, a chunked
 * firmware flash and a reset, all as request/reply commands over one CommanderCOM connection.
 * FindDevice polls Windows management data for a matching port and sets Port plus two flags. Those
 * flags later choose the baud rate, the info address, and whether history counting and speed
 * switching apply. Each query opens the port on demand, treats a zero first reply byte as success
 * and retries after a pause. FlashDevice runs initialize, send data and start in that order, then
 * finds the device again and fills DeviceInfoAfter.
 */
using BRADEDEX.Communication;
using Client.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;

namespace Client.Business
{
    /// <summary>
    /// Device class for BRADEDEX devices
    /// </summary>
    public class Device : Base
    {
        /// <summary>
        /// Device found flag
        /// </summary>
        private bool _found;
        private bool _shouldReset;
        /// <summary>
        /// Windows port name such as "COM5"; Connect strips the "COM" prefix to get the port
        /// number.
        /// </summary>
        private string _port;
        private bool _connected;
        /// <summary>
        /// Replaced on each Connect call; the query methods close it in finally, so every attempt
        /// opens a fresh connection.
        /// </summary>
        private CommanderCOM commanderCOM;
        private string _firmwarePath;
        private string _firmwareComment;
        /// <summary>
        /// Filled by FirmwareUpdateInitialize from the file at FirmwarePath; its length and
        /// checksum go into the initialize command, and its bytes are sent in 128-byte chunks.
        /// </summary>
        private byte[] _firmwareData;
        private ushort _firmwareCrc;
        /// <summary>
        /// Percentage that FirmwareUpdateSendData only ever raises, never lowers, while chunks are
        /// acknowledged.
        /// </summary>
        private int _firmwareFlashingProgress;
        /// <summary>
        /// Read before flashing; supplies the device type and address that every flash command is
        /// built from.
        /// </summary>
        private DeviceInfo _deviceInfoBefore;
        /// <summary>
        /// Filled by GetDeviceInfo(false) once the device has been found again after the flash.
        /// </summary>
        private DeviceInfo _deviceInfoAfter;
        /// <summary>
        /// Set by FindDevice when the PnP list matches on vendor and product id. Selects 9600 baud,
        /// enables the temporary 460800-baud transfer for the club system types, and skips history
        /// counting.
        /// </summary>
        private bool _clubSystemDefaultConnectionFound = false;
        /// <summary>
        /// Set by FindDevice for a LIVE or SH4 port match; routes GetDeviceInfo to address 79 and
        /// skips history counting.
        /// </summary>
        private bool _smarthubFound = false;

        private int _deviceHistoryEntries;

        /// <summary>
        /// Factory reset needed flag
        /// </summary>
        private bool _needsFactoryReset;

        /// <summary>
        /// Gets a value indicating whether the device is found
        /// </summary>
        /// <value>
        /// true if device is found; otherwise, false
        /// </value>
        public bool Found
        {
            get { return this._found; }
            set
            {
                this._found = value;
                NotifyPropertyChanged("Found");
            }
        }

        public bool ClubSystemDefaultConnectionFound
        {
            get => _clubSystemDefaultConnectionFound;
            set
            {
                _clubSystemDefaultConnectionFound = value;
                NotifyPropertyChanged("ClubSystemDefaultConnectionFound");
            }
        }

        public bool ShouldReset
        {
            get { return _shouldReset; }
            set
            {
                _shouldReset = value;
            }
        }

        public string Port
        {
            get { return _port; }
            set
            {
                _port = value;
                NotifyPropertyChanged("Port");
            }
        }

        public bool Connected
        {
            get { return _connected; }
            set
            {
                _connected = value;
                NotifyPropertyChanged("Connected");
            }
        }

        public string FirmwarePath
        {
            get { return _firmwarePath; }
            set
            {
                _firmwarePath = value;
                NotifyPropertyChanged("FirmwarePath");
            }
        }

        public string FirmwareComment
        {
            get { return _firmwareComment; }
            set
            {
                _firmwareComment = value;
                NotifyPropertyChanged("FirmwareComment");
            }
        }

        public string FirmwarePackagePath
        {
            get
            {
                // The enum name picks both the folder (lowercased) and the file prefix
                // (uppercased). Of several matches, the first that Directory.GetFiles returns is
                // used; an empty string means none matched, and a missing folder throws.
                string deviceType = Enum.GetName(typeof(DeviceType), _deviceInfoBefore.DeviceType);
                string[] files = Directory.GetFiles(Helper.GetFirmwareDir(deviceType.ToLower()), deviceType.ToUpper() + "*");
                if (files.Length > 0)
                {
                    return files[0];
                }
                return string.Empty;
            }
        }

        public int FirmwareFlashingProgress
        {
            get { return this._firmwareFlashingProgress; }
            set
            {
                _firmwareFlashingProgress = value;
                NotifyPropertyChanged("FirmwareFlashingProgress");
            }
        }

        public byte[] FirmwareData
        {
            get { return this._firmwareData; }
            set
            {
                _firmwareData = value;
                NotifyPropertyChanged("FirmwareData");
            }
        }

        public ushort FirmwareCrc
        {
            get { return this._firmwareCrc; }
            set
            {
                _firmwareCrc = value;
                NotifyPropertyChanged("FirmwareCrc");
            }
        }

        public DeviceInfo DeviceInfoBefore
        {
            get { return this._deviceInfoBefore; }
            set
            {
                _deviceInfoBefore = value;
                NotifyPropertyChanged("DeviceInfoBefore");
            }
        }

        public DeviceInfo DeviceInfoAfter
        {
            get { return this._deviceInfoAfter; }
            set
            {
                _deviceInfoAfter = value;
                NotifyPropertyChanged("DeviceInfoAfter");
            }
        }

        public int DeviceHistoryEntries
        {
            get { return this._deviceHistoryEntries; }
            set
            {
                _deviceHistoryEntries = value;
                NotifyPropertyChanged("DeviceHistoryEntries");
            }
        }

        /// <summary>
        /// Gets or sets the credentials.
        /// </summary>
        /// <value>
        /// The credentials.
        /// </value>
        public Credentials Credentials { get; set; }

        public bool InternalSoftware
        {
            get { return Helper.CheckIntern(); }
        }

        public bool NeedsFactoryReset
        {
            get { return _needsFactoryReset; }
            set
            {
                _needsFactoryReset = value;
                NotifyPropertyChanged("NeedsFactoryReset");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Device" /> class.
        /// </summary>
        public Device()
        {
            // Fresh objects keep DeviceInfoBefore, DeviceInfoAfter and Credentials non-null before
            // any device has been read.
            this.DeviceInfoBefore = new DeviceInfo();
            this.DeviceInfoAfter = new DeviceInfo();
            this.Credentials = new Credentials();
        }

        /// <summary>
        /// Connects to the BRADEDEX device
        /// </summary>
        /// <exception cref="System.Exception">Could not connect to device</exception>
        private void Connect()
        {
            try
            {
                // 115200 is the default rate; the club system default connection found through the
                // vendor/product id match starts at 9600 instead.
                int BAUDRATE = 115200;
                if (_clubSystemDefaultConnectionFound)
                {
                    BAUDRATE = 9600;
                }
                // "COM12" becomes "12" and then byte 12; Port must already be set by FindDevice,
                // because a null Port fails at Replace.
                this.commanderCOM = new CommanderCOM((byte)Convert.ToInt16(this._port.Replace("COM", "")), BAUDRATE);
                // A failed open is turned into an exception, so callers handle it the same way as
                // a failed command.
                if (!this.commanderCOM.Open())
                {
                    throw new Exception("Error: Could not connect to BRADEDEX device");
                }

                this.Connected = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Closes device connection
        /// </summary>
        /// <exception cref="System.Exception">Could not close device connection</exception>
        private void Close()
        {
            try
            {
                // The null check lets Close run before any Connect; errors while closing are
                // written to the console rather than rethrown, so callers' finally blocks
                // continue.
                if (this.commanderCOM != null)
                {
                    this.commanderCOM.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Initializes the firmware update.
        /// </summary>
        /// <exception cref="Exception">Error: Firmware Update Initialize</exception>
        private void FirmwareUpdateInitialize()
        {
            // Opens a connection only when none is open, so initialize and send data share one
            // connection within a flash.
            if (this.commanderCOM == null || !this.commanderCOM.IsOpen)
            {
                this.Connect();
            }

            // Addressed to the device address read into DeviceInfoBefore; the two SMARTHUB types
            // use their own command code.
            var updateInitializeCommand = new Command
            {
                StartDelemiter = Command.StartDelemiters.LOCO,
                CommandAddress = this._deviceInfoBefore.address,
                CommandCode = 2,
            };

            if (_deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB5 || _deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB4)
            {
                updateInitializeCommand.CommandCode = 82;
            }

            // The whole file is loaded into memory; an unreadable FirmwarePath makes
            // File.ReadAllBytes throw before anything is sent.
            this.FirmwareData = File.ReadAllBytes(this.FirmwarePath);
            // The checksum routine depends on type. The two LIVE_CLUBSYSTEM types and SMARTHUB5
            // use the 16-bit routine; all other types, SMARTHUB4 included, use the other one.
            if (_deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_LIVE_CLUBSYSTEM || _deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_LIVE_CLUBSYSTEM_BE || _deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB5)
            {
                this.FirmwareCrc = Helper.CalculateCrc16FromByteArray(this.FirmwareData);
            }
            else
            {
                this.FirmwareCrc = Helper.CalculateCrcFromByteArray(this.FirmwareData);
            }

            if (_deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB5 || _deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB4)
            {
                // SMARTHUB types take the length, then the checksum, most significant byte first:
                // length 0x00012345 and checksum 0xABCD give 00 01 23 45 AB CD.
                updateInitializeCommand.CommandData = new byte[] { (byte)(this.FirmwareData.Length >> 24 & 0xff), (byte)(this.FirmwareData.Length >> 16 & 0xff), (byte)(this.FirmwareData.Length >> 8 & 0xff), (byte)(this.FirmwareData.Length & 0xff), (byte)(this.FirmwareCrc >> 8 & 0xff), (byte)(this.FirmwareCrc & 0xff) };
            }
            else
            {
                // Other types take the same fields least significant byte first, so the same
                // values give 45 23 01 00 CD AB.
                updateInitializeCommand.CommandData = new byte[] { (byte)(this.FirmwareData.Length & 0xFF), (byte)(this.FirmwareData.Length >> 8 & 0xFF), (byte)(this.FirmwareData.Length >> 16 & 0xFF), (byte)(this.FirmwareData.Length >> 24 & 0xFF), (byte)(this.FirmwareCrc & 0xFF), (byte)(this.FirmwareCrc >> 8 & 0xFF) };
            }
            // Only a zero first reply byte counts as accepted; a failed send, a missing reply or
            // any other status end in the same exception.
            if (this.commanderCOM.SendCommand(updateInitializeCommand))
            {
                var receivedInitUpdate = this.commanderCOM.ReceiveCommand();

                if (receivedInitUpdate == null || receivedInitUpdate.CommandData[0] != 0)
                {
                    throw new Exception("Error: Firmware Update Initialize");
                }
            }
            else
            {
                throw new Exception("Error: Firmware Update Initialize");
            }
        }

        /// <summary>
        /// Do  the sending command.
        /// </summary>
        private void FirmwareUpdateSendData()
        {
            if (this.commanderCOM == null || !this.commanderCOM.IsOpen)
            {
                this.Connect();
            }

            // Only a club system on the default connection is asked to raise its speed. The local
            // rate switches to 460800 only after the device acknowledges, so both sides change
            // together; a refused request leaves the transfer at the current rate.
            if (_clubSystemDefaultConnectionFound && (this._deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_LIVE_CLUBSYSTEM || _deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_LIVE_CLUBSYSTEM_BE))
            {
                var setSpeed = new Command
                {
                    StartDelemiter = Command.StartDelemiters.LOCO,
                    CommandAddress = this._deviceInfoBefore.address,
                    CommandCode = 9,
                    CommandData = new byte[] { 1, 0 },
                };

                if (this.commanderCOM.SendCommand(setSpeed))
                {
                    var receivedSetSpeed = this.commanderCOM.ReceiveCommand();

                    if (receivedSetSpeed != null && receivedSetSpeed.CommandData[0] == 0)
                    {
                        this.commanderCOM.Baudrate = 460800;
                    }
                }
            }
            // Times the transfer for the console message at the end.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var flashFirmwarePartCommand = new Command
            {
                StartDelemiter = Command.StartDelemiters.LOCO,
                CommandAddress = this._deviceInfoBefore.address,
                CommandCode = 3
            };

            if (_deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB5 || _deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB4)
            {
                flashFirmwarePartCommand.CommandCode = 83;
            }

            // i is the byte offset into the firmware and chunkCounter the chunk index sent before
            // each chunk; both advance together, one step per 128 bytes.
            int i = 0;
            bool result = true;
            uint chunkCounter = 0;
            while (result && i < this.FirmwareData.Length)
            {
                int remaining = this.FirmwareData.Length - i;
                if (_deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB5 || _deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB4)
                {
                    // SMARTHUB chunks carry a 2-byte index, most significant byte first, before up
                    // to 128 data bytes; index 300 (0x012C) is sent as 01 2C.
                    flashFirmwarePartCommand.CommandData = new byte[] { (byte)(chunkCounter >> 8 & 0xFF), (byte)(chunkCounter & 0xFF) }.Concat(Helper.SubArray(FirmwareData, i, Math.Min(remaining, 128))).ToArray();
                }
                else
                {
                    // Other types carry a 4-byte index, least significant byte first, so index 300
                    // is sent as 2C 01 00 00. When the length is not a multiple of 128 the last
                    // chunk is shorter: 1300 bytes end with 20 bytes at offset 1280.
                    flashFirmwarePartCommand.CommandData = new byte[] { (byte)(chunkCounter & 0xFF), (byte)(chunkCounter >> 8 & 0xFF), (byte)(chunkCounter >> 16 & 0xFF), (byte)(chunkCounter >> 24 & 0xFF) }.Concat(Helper.SubArray(FirmwareData, i, Math.Min(remaining, 128))).ToArray();
                }

                // Each chunk is tried up to three times, with a 1 ms pause after each failure; a
                // success leaves the retry loop at once.
                int tries = 0;
                do
                {
                    if (this.commanderCOM.SendCommand(flashFirmwarePartCommand))
                    {
                        var receivedFlashFirmware = this.commanderCOM.ReceiveCommand();

                        if (receivedFlashFirmware != null && receivedFlashFirmware.CommandData[0] == 0)
                        {
                            // Progress is the share of bytes before this chunk: for 1280 bytes,
                            // index 9 gives 128/1280 × 9 × 100 = 90. The comparison below keeps
                            // the displayed value from going down.
                            int percent = Convert.ToInt32(Math.Round((128 / (double)this.FirmwareData.Length) * chunkCounter * 100));

                            if (percent > this.FirmwareFlashingProgress)
                            {
                                FirmwareFlashingProgress = percent;
                            }
                            result = true;
                            break;
                        }
                        else
                        {
                            Thread.Sleep(1);
                            result = false;
                        }
                    }
                    else
                    {
                        Thread.Sleep(1);
                        result = false;
                    }
                    tries++;
                }
                while (tries < 3);

                // Offset and index still advance after three failures, but result is then false
                // and the loop condition ends the transfer.
                i += 128;
                chunkCounter++;
            }

            // The speed is set back before the result is checked, so a failed transfer also tries
            // to return the device and the port to 9600.
            if (commanderCOM.Baudrate == 460800)
            {
                var setSpeed = new Command
                {
                    StartDelemiter = Command.StartDelemiters.LOCO,
                    CommandAddress = this._deviceInfoBefore.address,
                    CommandCode = 9,
                    CommandData = new byte[2],
                };

                if (this.commanderCOM.SendCommand(setSpeed))
                {
                    var receivedSetSpeed = this.commanderCOM.ReceiveCommand();

                    if (receivedSetSpeed != null && receivedSetSpeed.CommandData[0] == 0)
                    {
                        this.commanderCOM.Baudrate = 9600;
                    }
                }
            }
            if (!result)
            {
                throw new Exception("Error: Firmware Update Send Data");
            }
            Console.WriteLine("Flashed in " + stopwatch.Elapsed.ToString());
        }

        /// <summary>
        /// Starts the firmware update.
        /// </summary>
        private void FirmwareUpdateStart()
        {
            if (this.commanderCOM == null || !this.commanderCOM.IsOpen)
            {
                this.Connect();
            }

            // Sent with two zero data bytes; the two SMARTHUB types again use their own command
            // code.
            var startFirmwareUpdateCommand = new Command
            {
                StartDelemiter = Command.StartDelemiters.LOCO,
                CommandAddress = this._deviceInfoBefore.address,
                CommandCode = 4,
                CommandData = new byte[2]
            };

            if (_deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB5 || _deviceInfoBefore.DeviceType == DeviceType.BRADEDEX_SMARTHUB4)
            {
                startFirmwareUpdateCommand.CommandCode = 84;
            }

            if (this.commanderCOM.SendCommand(startFirmwareUpdateCommand))
            {
                var receivedStartFirmwareUpdate = this.commanderCOM.ReceiveCommand();
                if (receivedStartFirmwareUpdate == null || receivedStartFirmwareUpdate.CommandData[0] != 0)
                {
                    throw new Exception("Error: Firmware Update Start");
                }
            }
            else
            {
                throw new Exception("Error: Firmware Update Start");
            }

            // The port is closed once the start is acknowledged; FlashDevice then searches for the
            // device again before reading its information.
            this.commanderCOM.Close();
        }

        /// <summary>
        /// Finds the Device.
        /// </summary>
        public void FindDevice()
        {
            // Returns at once when Found is already true, which is why FlashDevice clears Found
            // first. With no matching device it keeps polling once per second without limit.
            while (!this.Found)
            {
                // Serial ports are matched by substrings of their PNPDeviceID against settings;
                // the first matching port wins and its branch decides the two flags.
                using var searcher = new ManagementObjectSearcher("Select * from WIN32_SerialPort");
                using var serialPorts = searcher.Get();

                foreach (ManagementObject item in serialPorts)
                {
                    // The default device id and the club system id both clear the flags; they
                    // differ only in which setting matches.
                    if (item.GetPropertyValue("PNPDeviceID").ToString().Contains(Settings.Default.PNPDeviceID))
                    {
                        this._clubSystemDefaultConnectionFound = false;
                        this._smarthubFound = false;
                        this.Port = item.GetPropertyValue("DeviceID").ToString();
                        this.Found = true;
                        break;
                    }
                    else if (item.GetPropertyValue("PNPDeviceID").ToString().Contains(Settings.Default.PNPClubsystemID))
                    {
                        this._clubSystemDefaultConnectionFound = false;
                        this._smarthubFound = false;
                        this.Port = item.GetPropertyValue("DeviceID").ToString();
                        this.Found = true;
                        break;
                    }
                    else if (item.GetPropertyValue("PNPDeviceID").ToString().Contains(Settings.Default.PNPLIVEID) || item.GetPropertyValue("PNPDeviceID").ToString().Contains(Settings.Default.PNPSH4ID))
                    {
                        // The LIVE and SH4 ids mark a SmartHub, which changes the info address and
                        // skips history counting.
                        this._clubSystemDefaultConnectionFound = false;
                        this._smarthubFound = true;
                        this.Port = item.GetPropertyValue("DeviceID").ToString();
                        this.Found = true;
                        break;
                    }
                }
                // This query runs even when a serial port already matched, so a vendor/product id
                // match here overrides Port and the flags set above.
                using (var searcher2 = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%)'"))
                {
                    using var pnpEntities = searcher2.Get();

                    foreach (ManagementObject device in pnpEntities)
                    {
                        var pnpDeviceId = device["PNPDeviceID"]?.ToString();
                        var name = device["Name"]?.ToString();

                        if (pnpDeviceId != null && pnpDeviceId.Contains(Settings.Default.targetVid) && pnpDeviceId.Contains(Settings.Default.targetPid))
                        {
                            // The port is taken from the device name: "USB Serial Device (COM7)"
                            // yields "(COM7)", which becomes "COM7" after the parentheses are
                            // trimmed.
                            var match = Regex.Match(name, @"\(COM\d+\)");
                            if (match.Success)
                            {
                                this._smarthubFound = false;
                                this._clubSystemDefaultConnectionFound = true;
                                this.Port = match.Value.Trim('(', ')');
                                this.Found = true;
                                break;
                            }
                        }
                    }
                }
                // The pause also runs after a successful match, so any call that has to search
                // takes at least a second.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Gets the device history entries count.
        /// </summary>
        /// <exception cref="Exception">
        /// Error: Could not send command to BRADEDEX device
        /// or
        /// Error: Could not send command to BRADEDEX device
        /// or
        /// Error: Could not send command to BRADEDEX device
        /// </exception>
        public void GetDeviceHistoryEntriesCount()
        {
            // History is not read over the club system default connection or from a SmartHub; the
            // count is set to 0 instead.
            if (this._clubSystemDefaultConnectionFound || this._smarthubFound)
            {
                this.DeviceHistoryEntries = 0;
                return;
            }

            int counter = 0;
            // Counts down from 10 to 0, giving up to 11 attempts; setting it to -1 ends the loop
            // after a completed attempt.
            int retries = 10;
            while (retries >= 0)
            {
                // The count restarts on each attempt, so entries counted by a failed attempt are
                // not added twice.
                counter = 0;
                try
                {
                    if (this.commanderCOM == null || !this.commanderCOM.IsOpen)
                    {
                        this.Connect();
                    }

                    // Uses the fixed address 129 and code 6. The fixed payload starts with 0x00
                    // here, 0x01 in the follow-up request and 0x02 in the closing request.
                    var firstFileCommand = new Command
                    {
                        StartDelemiter = Command.StartDelemiters.LOCO,
                        CommandAddress = 129,
                        CommandCode = 6,
                        CommandData = new byte[] { 0x00, 0x68, 0x69, 0x73, 0x74, 0x6F, 0x72, 0x79, 0x2F, 0x00 }
                    };

                    if (this.commanderCOM.SendCommand(firstFileCommand))
                    {
                        var receivedFirstFileCommand = this.commanderCOM.ReceiveCommand();
                        if (receivedFirstFileCommand == null)
                        {
                            // A missing reply ends the method without changing
                            // DeviceHistoryEntries; the finally block still closes the port.
                            return;
                        }
                        if (receivedFirstFileCommand.CommandData[0] != 0)
                        {
                            // A non-zero status means no entries. Setting retries to -1 and
                            // continuing leaves the loop through finally, and a count of 0 is
                            // stored.
                            retries = -1;
                            continue;
                        }

                        // Counts the entry answered by the first request.
                        counter++;

                        var nextFileCommand = new Command
                        {
                            StartDelemiter = Command.StartDelemiters.LOCO,
                            CommandAddress = 129,
                            CommandCode = 6,
                            CommandData = new byte[] { 0x01, 0x68, 0x69, 0x73, 0x74, 0x6F, 0x72, 0x79, 0x00 }
                        };

                        // Requests the next entry until the device answers with a non-zero status
                        // or nothing. For example, two further zero replies followed by an error
                        // give a total count of 3.
                        while (true)
                        {
                            if (this.commanderCOM.SendCommand(nextFileCommand))
                            {
                                var receivedNextFileCommand = this.commanderCOM.ReceiveCommand();
                                if (receivedNextFileCommand != null)
                                {
                                    Console.WriteLine(BitConverter.ToString(receivedNextFileCommand.CommandData));
                                }

                                if (receivedNextFileCommand != null && receivedNextFileCommand.CommandData[0] == 0)
                                {
                                    counter++;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // A failed send throws, which restarts the whole count on the next
                                // attempt after a 2-second pause.
                                throw new Exception("Error: Could not send command to BRADEDEX device");
                            }
                        }

                        var openFileCommand = new Command
                        {
                            StartDelemiter = Command.StartDelemiters.LOCO,
                            CommandAddress = 129,
                            CommandCode = 6,
                            CommandData = new byte[] { 0x02, 0x68, 0x69, 0x73, 0x74, 0x6F, 0x72, 0x79, 0x2F, 0x00 }
                        };

                        if (this.commanderCOM.SendCommand(openFileCommand))
                        {
                            // The reply to the closing request is read but its status does not
                            // affect the count.
                            this.commanderCOM.ReceiveCommand();
                        }
                        else
                        {
                            throw new Exception("Error: Could not send command to BRADEDEX device");
                        }

                        retries = -1;
                    }
                    else
                    {
                        throw new Exception("Error: Could not send command to BRADEDEX device");
                    }
                }
                catch (Exception ex)
                {
                    // On the last attempt the error is rethrown as a new exception that carries
                    // only the message.
                    if (retries == 0)
                    {
                        throw new Exception(ex.Message);
                    }

                    retries--;
                    Thread.Sleep(2000);
                }
                finally
                {
                    // Runs on every path, including return and continue, so each attempt
                    // reconnects through Connect.
                    this.Close();
                }
            }

            this.DeviceHistoryEntries = counter;
        }

        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <exception cref="System.Exception">Error: Get Device Information</exception>
        public void GetDeviceInfo(bool deviceInfoBefore = true)
        {
            // Up to 11 attempts with 2 seconds between them, the same scheme as the history count.
            int retries = 10;
            while (retries >= 0)
            {
                try
                {
                    if (this.commanderCOM == null || !this.commanderCOM.IsOpen)
                    {
                        this.Connect();
                    }

                    var readerInfoCommand = new Command
                    {
                        StartDelemiter = Command.StartDelemiters.LOCO,
                        CommandAddress = 128,
                        CommandCode = 1,
                        CommandData = new byte[2],
                    };

                    // SmartHubs are queried at address 79 instead of 128.
                    if (_smarthubFound == true)
                    {
                        readerInfoCommand.CommandAddress = 79;
                    }

                    if (this.commanderCOM.SendCommand(readerInfoCommand))
                    {
                        var receivedDeviceInfoCommand = this.commanderCOM.ReceiveCommand();
                        if (receivedDeviceInfoCommand == null || receivedDeviceInfoCommand.CommandData[0] != 0)
                        {
                            throw new Exception("Error: Get Device Information");
                        }
                        else
                        {
                            // The flag chooses which snapshot the reply fills: true before
                            // flashing, false for the state read afterwards.
                            if (deviceInfoBefore)
                            {
                                // The full reply data, including the leading zero status byte, is
                                // handed to DeviceInfo.
                                this.DeviceInfoBefore = new DeviceInfo(receivedDeviceInfoCommand.CommandData);
                            }
                            else
                            {
                                this.DeviceInfoAfter = new DeviceInfo(receivedDeviceInfoCommand.CommandData);
                            }
                        }

                        retries = -1;
                    }
                    else
                    {
                        throw new Exception("Error: Could not send command to BRADEDEX device");
                    }
                }
                catch (Exception ex)
                {
                    if (retries == 0)
                    {
                        throw new Exception(ex.Message);
                    }

                    retries--;
                    Thread.Sleep(2000);
                }
                finally
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Flashes the device with the firmware.
        /// </summary>
        public void FlashDevice(bool resetAfterFlash = false)
        {
            /** LOGGING */
            Logger.UpdateStart(this.DeviceInfoBefore, this.FirmwareComment, this.Credentials);

            /** UPDATE */
            try
            {
                // The order matters: initialize loads the file and sends its size and checksum,
                // send data transfers the chunks, and start closes the port. Any exception skips
                // the remaining steps and the finished log entry.
                this.FirmwareUpdateInitialize();

                this.FirmwareUpdateSendData();

                this.FirmwareUpdateStart();
            }
            finally
            {
                // A step that throws leaves the port open; it is closed here too, so that the device
                // can be opened again.
                this.Close();
            }

            // Clearing Found makes FindDevice search again instead of returning at once; the reply
            // read next lands in DeviceInfoAfter.
            this.Found = false;
            this.FindDevice();
            this.GetDeviceInfo(false);

            if (resetAfterFlash)
            {
                // A default factory reset follows, after which the device information is read into
                // DeviceInfoAfter again.
                this.ResetDevice(DeviceResetType.DefaultFactoryReset);
                this.FindDevice();
                this.GetDeviceInfo(false);
            }

            this.commanderCOM.Close();

            /** LOGGING */
            Logger.UpdateFinished(this.DeviceInfoBefore, this.FirmwareComment, this.Credentials);
        }

        /// <summary>
        /// Status 0 returns true, and status 17 stops at once with false. Any other reply or an
        /// exception tries again without pausing, and false is also returned when all attempts
        /// fail. The connection stays open for the next GetDeviceInfo, which reuses and closes it.
        /// </summary>
        public bool ResetDevice(DeviceResetType deviceResetType)
        {
            int retries = 10;
            bool success = false;
            // retries-- > 0 starting at 10 runs ten passes; setting retries to 0 ends the loop
            // after the current pass.
            while (retries-- > 0)
            {
                try
                {
                    if (this.commanderCOM == null || !this.commanderCOM.IsOpen)
                    {
                        this.Connect();
                    }

                    // Always sent to address 128; the reset type's numeric value goes in the first
                    // data byte.
                    var resetDeviceCommand = new Command
                    {
                        StartDelemiter = Command.StartDelemiters.LOCO,
                        CommandAddress = 128,
                        CommandCode = 246,
                        CommandData = new byte[] { (byte)deviceResetType, 0 }
                    };

                    if (this.commanderCOM.SendCommand(resetDeviceCommand))
                    {
                        var receivedDeviceResetCommand = this.commanderCOM.ReceiveCommand();
                        if (receivedDeviceResetCommand != null && receivedDeviceResetCommand.CommandData[0] == 0)
                        {
                            success = true;
                            retries = 0;
                        }
                        else if (receivedDeviceResetCommand != null && receivedDeviceResetCommand.CommandData[0] == 17)
                        {
                            success = false;
                            retries = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return success;
        }
    }
}
