// Stand-in for a BRADEDEX device on a USB serial port, which can't be had here. It opens a
// pseudo-terminal through libc, keeps its device end open, links that end as COMn in the working
// folder (where the client's serial port opens it) and announces it in COMn.pnp with its PnP device
// ID for the System.Management stand-in. It answers the commands that the client's Device sends,
// in the frame of BRADEDEX.Communication.Command and the info layout of Client.Business.DeviceInfo:
// info (1, on address 79 for a SmartHub, else 128), history listing (6), update initialize, data
// and start (2, 3, 4; a SmartHub takes 82, 83, 84 with its byte order) on its update address,
// speed (9) and factory reset (246). At the update start it checks the announced length and CRC
// against what arrived; a flashed image is kept in Firmware and in COMn.bin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public sealed class Device : IDisposable
    {
        private static readonly string[] TypeNames = { "BRADEDEX_M3", "BRADEDEX_M3_OLR", "BRADEDEX_M2", "BRADEDEX_M3_CHICKENTRACKER", "BRADEDEX_LIVE_CLUBSYSTEM", "BRADEDEX_LIVE_CLUBSYSTEM_BE", "BRADEDEX_SMARTHUB5", "BRADEDEX_SMARTHUB4" };
        private const byte Delimiter = 0x4C;
        private const int O_RDWR = 2, O_NOCTTY = 0x100;

        private readonly int _port;
        private readonly string _pnpDeviceId;
        private readonly byte _type;
        private readonly bool _smartHub;
        private int _master = -1, _slave = -1;
        private Thread _thread;
        private volatile bool _running;
        private readonly List<byte> _received = new List<byte>();
        private List<byte> _image;
        private int _announcedLength, _announcedCrc, _nextChunk, _historyCursor;

        public uint Serialnumber { get; set; } = 123456;
        public string Country { get; set; } = "DE";
        public string Version { get; set; } = "3.05";
        public byte HardwareVersion { get; set; } = 2;
        public string Configuration { get; set; } = "A1";
        public string Name { get; set; } = "BRADEDEX";
        public bool ActiveFlight { get; set; }
        public int HistoryEntries { get; set; }
        /// <summary>A chunk number the device refuses, or -1.</summary>
        public int RefuseChunk { get; set; } = -1;
        /// <summary>How many speed commands (9) arrived.</summary>
        public int SpeedCommands { get; private set; }
        /// <summary>The last image flashed, null before.</summary>
        public byte[] Firmware { get; private set; }
        public byte UpdateAddress => (byte)(_smartHub ? 80 : 130);
        public string PortName => "COM" + _port;

        public Device(int port, string type, string pnpDeviceId)
        {
            _port = port;
            _pnpDeviceId = pnpDeviceId;
            _type = (byte)Array.IndexOf(TypeNames, type);
            if (_type == 0xFF)
            {
                throw new ArgumentException("Unknown device type " + type);
            }
            _smartHub = type.StartsWith("BRADEDEX_SMARTHUB");
        }

        public void Start()
        {
            _master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
            {
                throw new IOException("No pseudo-terminal: " + Marshal.GetLastWin32Error());
            }
            string devicePath = Marshal.PtrToStringAnsi(ptsname(_master));
            // The device end stays open, so the port survives each close of the client.
            _slave = open(devicePath, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(_slave, termios);
            cfmakeraw(termios);
            tcsetattr(_slave, 0, termios);

            File.Delete(PortName);
            File.CreateSymbolicLink(PortName, devicePath);
            File.WriteAllText(PortName + ".pnp", _pnpDeviceId);
            _running = true;
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            if (!_running)
            {
                return;
            }
            _running = false;
            _thread.Join();
            File.Delete(PortName + ".pnp");
            File.Delete(PortName);
            close(_slave);
            close(_master);
        }

        private void Run()
        {
            byte[] buffer = new byte[4096];
            PollFd pollFd = new PollFd { fd = _master, events = 1 };
            while (_running)
            {
                if (poll(ref pollFd, 1, 100) <= 0 || (pollFd.revents & 1) == 0)
                {
                    continue;
                }
                int count = (int)read(_master, buffer, buffer.Length);
                if (count > 0)
                {
                    _received.AddRange(buffer.Take(count));
                    HandleFrames();
                }
            }
        }

        /// <summary>
        /// Frame: delimiter, address, code, data length (low byte first), data, XOR of all before.
        /// </summary>
        private void HandleFrames()
        {
            while (true)
            {
                int start = _received.IndexOf(Delimiter);
                if (start < 0)
                {
                    _received.Clear();
                    return;
                }
                _received.RemoveRange(0, start);
                int length = _received.Count < 5 ? int.MaxValue : _received[3] + (_received[4] << 8) + 6;
                if (_received.Count < length)
                {
                    return;
                }
                byte[] frame = _received.Take(length).ToArray();
                if (frame.Take(length - 1).Aggregate(0, (x, b) => x ^ b) != frame[length - 1])
                {
                    _received.RemoveAt(0);
                    continue;
                }
                _received.RemoveRange(0, length);
                byte[] reply = Answer(frame[1], frame[2], frame.Skip(5).Take(length - 6).ToArray());
                if (reply != null)
                {
                    Send(frame[1], frame[2], reply);
                }
            }
        }

        private byte[] Answer(byte address, byte code, byte[] data)
        {
            byte updateCode = (byte)(_smartHub ? code - 80 : code);
            if (code == 1 && address == (_smartHub ? 79 : 128))
            {
                return Info();
            }
            if (code == 6 && address == 129)
            {
                return History(data[0]);
            }
            if (code == 9)
            {
                SpeedCommands++;
                return new byte[] { 0 };
            }
            if (code == 246)
            {
                HistoryEntries = 0;
                return new byte[] { 0 };
            }
            if (address != UpdateAddress || (_smartHub ? code < 82 || code > 84 : code < 2 || code > 4))
            {
                return null;
            }
            switch (updateCode)
            {
                case 2:
                    _announcedLength = _smartHub ? data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3] : data[0] | data[1] << 8 | data[2] << 16 | data[3] << 24;
                    _announcedCrc = _smartHub ? data[4] << 8 | data[5] : data[4] | data[5] << 8;
                    _image = new List<byte>();
                    _nextChunk = 0;
                    return new byte[] { 0 };
                case 3:
                    int header = _smartHub ? 2 : 4;
                    int chunk = _smartHub ? data[0] << 8 | data[1] : data[0] | data[1] << 8 | data[2] << 16 | data[3] << 24;
                    if (_image == null || chunk == RefuseChunk || chunk != _nextChunk)
                    {
                        return new byte[] { 1 };
                    }
                    _image.AddRange(data.Skip(header));
                    _nextChunk++;
                    return new byte[] { 0 };
                default:
                    if (_image == null || _image.Count != _announcedLength || Crc(_image) != _announcedCrc)
                    {
                        return new byte[] { 2 };
                    }
                    Firmware = _image.ToArray();
                    File.WriteAllBytes(PortName + ".bin", Firmware);
                    _image = null;
                    return new byte[] { 0 };
            }
        }

        private byte[] Info()
        {
            string[] version = Version.Split('.');
            byte[] info = new byte[17 + Name.Length];
            info[1] = _type;
            info[2] = UpdateAddress;
            info[3] = (byte)(ActiveFlight ? 1 : 0);
            info[4] = byte.Parse(version[0]);
            info[5] = byte.Parse(version[1]);
            info[6] = HardwareVersion;
            BitConverter.GetBytes(Serialnumber).CopyTo(info, 7);
            Encoding.ASCII.GetBytes(Country).CopyTo(info, 11);
            Encoding.ASCII.GetBytes(Configuration).CopyTo(info, 13);
            Encoding.ASCII.GetBytes(Name).CopyTo(info, 17);
            return info;
        }

        /// <summary>
        /// 0 opens the listing of "history/" at its first entry, 1 moves to the next, 2 closes it;
        /// 1 answers a non-zero status past the last entry.
        /// </summary>
        private byte[] History(byte operation)
        {
            if (operation == 0)
            {
                _historyCursor = 0;
            }
            if (operation == 2)
            {
                return new byte[] { 0 };
            }
            if (_historyCursor >= HistoryEntries)
            {
                return new byte[] { 1 };
            }
            _historyCursor++;
            return new byte[] { 0 }.Concat(Encoding.ASCII.GetBytes("history/" + _historyCursor.ToString("0000") + ".log")).ToArray();
        }

        /// <summary>
        /// Club systems and SmartHub 5 check with CRC-16/CCITT-FALSE, the others with CRC-16/MODBUS.
        /// </summary>
        private int Crc(List<byte> image)
        {
            bool ccitt = _type == 4 || _type == 5 || _type == 6;
            int crc = 0xFFFF;
            foreach (byte b in image)
            {
                if (ccitt)
                {
                    crc = (crc << 8 & 0xFF00) ^ CcittTable[(crc >> 8 ^ b) & 0xFF];
                }
                else
                {
                    crc = crc >> 8 ^ ModbusTable[(crc ^ b) & 0xFF];
                }
            }
            return crc;
        }

        private static readonly int[] CcittTable = Enumerable.Range(0, 256).Select(n => Enumerable.Range(0, 8).Aggregate(n << 8, (c, _) => (c & 0x8000) != 0 ? (c << 1 ^ 0x1021) & 0xFFFF : c << 1 & 0xFFFF)).ToArray();
        private static readonly int[] ModbusTable = Enumerable.Range(0, 256).Select(n => Enumerable.Range(0, 8).Aggregate(n, (c, _) => (c & 1) != 0 ? c >> 1 ^ 0xA001 : c >> 1)).ToArray();

        private void Send(byte address, byte code, byte[] data)
        {
            byte[] frame = new byte[] { Delimiter, address, code, (byte)data.Length, (byte)(data.Length >> 8) }.Concat(data).ToArray();
            frame = frame.Append((byte)frame.Aggregate(0, (x, b) => x ^ b)).ToArray();
            write(_master, frame, frame.Length);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, ulong count, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buffer, nint count);
    }
}
