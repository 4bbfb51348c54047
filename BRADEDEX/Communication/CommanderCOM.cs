using System;
using System.IO.Ports;

namespace BRADEDEX.Communication
{
    /// <summary>
    /// Sends and receives Command frames on serial port "COM" + number. On Linux .NET opens the
    /// port name as a path relative to the working folder.
    /// </summary>
    public class CommanderCOM
    {
        /// <summary>
        /// How long ReceiveCommand waits for each byte of a reply.
        /// </summary>
        private const int ReadTimeout = 1000;

        private readonly SerialPort _port;

        public CommanderCOM(byte port, int baudrate)
        {
            _port = new SerialPort("COM" + port, baudrate) { ReadTimeout = ReadTimeout, WriteTimeout = ReadTimeout };
        }

        public bool IsOpen
        {
            get { return _port.IsOpen; }
        }

        /// <summary>
        /// Setting it changes the speed of the open port too.
        /// </summary>
        public int Baudrate
        {
            get { return _port.BaudRate; }
            set { _port.BaudRate = value; }
        }

        public bool Open()
        {
            try
            {
                _port.Open();
                _port.DiscardInBuffer();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        public void Close()
        {
            _port.Close();
        }

        public bool SendCommand(Command command)
        {
            try
            {
                byte[] frame = command.ToFrame();
                _port.Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The next valid frame, skipping bytes before its delimiter; null when none arrives in
        /// time or its checksum is wrong.
        /// </summary>
        public Command ReceiveCommand()
        {
            try
            {
                int delimiter;
                while ((delimiter = _port.ReadByte()) != (byte)Command.StartDelemiters.LOCO)
                {
                }

                byte[] header = Read(4);
                byte[] frame = new byte[(header[2] | header[3] << 8) + 6];
                frame[0] = (byte)delimiter;
                header.CopyTo(frame, 1);
                Read(frame.Length - 5).CopyTo(frame, 5);
                if (Command.Checksum(frame, frame.Length - 1) != frame[frame.Length - 1])
                {
                    return null;
                }

                byte[] data = new byte[frame.Length - 6];
                Array.Copy(frame, 5, data, 0, data.Length);
                return new Command
                {
                    StartDelemiter = (Command.StartDelemiters)delimiter,
                    CommandAddress = frame[1],
                    CommandCode = frame[2],
                    CommandData = data
                };
            }
            catch (TimeoutException)
            {
                return null;
            }
        }

        private byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                read += _port.Read(buffer, read, count - read);
            }
            return buffer;
        }
    }
}
