namespace BRADEDEX.Communication
{
    /// <summary>
    /// One command or reply of the serial protocol. On the wire a frame is
    /// <code>
    /// byte  0      start delimiter (StartDelemiters, LOCO = 0x4C)
    /// byte  1      address
    /// byte  2      command code
    /// bytes 3, 4   length of the data, low byte first
    /// bytes 5-     data
    /// last byte    checksum: XOR of every byte before it, the delimiter included
    /// </code>
    /// A reply carries the code of its command, and its first data byte is the status, 0 for
    /// accepted.
    /// </summary>
    public class Command
    {
        public enum StartDelemiters : byte
        {
            LOCO = 0x4C
        }

        public StartDelemiters StartDelemiter { get; set; }

        public byte CommandAddress { get; set; }

        public byte CommandCode { get; set; }

        public byte[] CommandData { get; set; } = new byte[0];

        /// <summary>
        /// The frame of this command, as described above.
        /// </summary>
        public byte[] ToFrame()
        {
            byte[] frame = new byte[CommandData.Length + 6];
            frame[0] = (byte)StartDelemiter;
            frame[1] = CommandAddress;
            frame[2] = CommandCode;
            frame[3] = (byte)(CommandData.Length & 0xFF);
            frame[4] = (byte)(CommandData.Length >> 8 & 0xFF);
            CommandData.CopyTo(frame, 5);
            frame[frame.Length - 1] = Checksum(frame, frame.Length - 1);
            return frame;
        }

        public static byte Checksum(byte[] frame, int length)
        {
            byte checksum = 0;
            for (int i = 0; i < length; i++)
            {
                checksum ^= frame[i];
            }
            return checksum;
        }
    }
}
