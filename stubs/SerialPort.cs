// A stand-in for System.IO.Ports.SerialPort and the board behind it, compiled into the program
// off Windows (see README): Mono's own port cannot run Form1's port code, and no board is attached
// here. It holds only the members that Form1 calls. A simulated board answers on COM1; what is
// written to COM2 goes nowhere. At 115200 baud the board speaks the firmware-update protocol, at
// 9600 the chip's bootstrap loader and then the loader that Form1 sends. On Close it writes what
// its flash holds to <port>.flash in the working folder, and a USB image to <port>.usb. As a real
// port, it cannot be opened again before it is closed.
namespace System.IO.Ports
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    public class SerialPort
    {
        public string    PortName               { get; set; }
        public int       BaudRate               { get; set; }
        public Parity    Parity                 { get; set; }
        public int       DataBits               { get; set; }
        public StopBits  StopBits               { get; set; }
        public Handshake Handshake              { get; set; }
        public int       ReadTimeout            { get; set; }
        public int       WriteTimeout           { get; set; }
        public int       ReadBufferSize         { get; set; }
        public int       WriteBufferSize        { get; set; }
        public int       ReceivedBytesThreshold { get; set; }

        /// <summary>
        /// Never raised: Form1 polls BytesToRead instead.
        /// </summary>
        public event SerialDataReceivedEventHandler DataReceived { add { } remove { } }

        // The board's answers, each with the time (ms on clock) from which it can be read.
        Queue<KeyValuePair<long, byte>> answers = new Queue<KeyValuePair<long, byte>>();
        Stopwatch clock = Stopwatch.StartNew();
        long      lastDue;

        // 115200: 1 erased, 2 taking flash records, 3 waiting for a USB header, 4 taking USB records.
        // recordsLeft counts the flash records, then the USB bytes, that the header announced.
        // 9600:   0 waiting for the probe, 1 primary loader, 2 loader, 3 taking frames.
        int        stage;
        int        recordsLeft;
        int        recordType = -1;
        int        recordLength;
        int        primaryLength;
        long       address;
        List<byte> frame = new List<byte>();
        static HashSet<string> open = new HashSet<string>();
        Dictionary<long, byte> flash;
        Dictionary<long, byte> usb;

        public static string[] GetPortNames()
        {
            return new string[] { "COM1", "COM2" };
        }

        public void Open()
        {
            if ( !open.Add(PortName) )
                throw new UnauthorizedAccessException("Access to the port '" + PortName + "' is denied.");
        }

        public void Close()
        {
            open.Remove(PortName);
            if ( flash != null )
            {
                WriteImage(PortName + ".flash", flash);
            }
            if ( usb != null )
            {
                WriteImage(PortName + ".usb", usb);
            }
        }

        public void DiscardInBuffer()
        {
            answers.Clear();
        }

        public void DiscardOutBuffer()
        {
        }

        public int BytesToRead
        {
            get
            {
                int count = 0;
                foreach ( KeyValuePair<long, byte> a in answers )
                {
                    if ( a.Key > clock.ElapsedMilliseconds )
                        break;
                    count++;
                }
                return count;
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            int n = 0;
            while ( n < count && answers.Count > 0 && answers.Peek().Key <= clock.ElapsedMilliseconds )
            {
                buffer[offset + n++] = answers.Dequeue().Value;
            }
            return n;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if ( PortName != "COM1" )
                return;

            byte[] w = new byte[count];
            Array.Copy(buffer, offset, w, 0, count);

            if ( BaudRate == 9600 )
                BootWrite(w);
            else
                FirmwareWrite(w);
        }

        /// <summary>
        /// The firmware-update protocol: commands of two bytes, a 3-byte header before the flash
        /// records and before the USB image, and each record as a header write and a body write.
        /// </summary>
        void FirmwareWrite(byte[] w)
        {
            if ( recordType >= 0 )
            {
                RecordBody(w);
            }
            else if ( w.Length >= 2 && w[0] == 0x49 && w[1] == 0xB7 )
            {
                Answer(0, Encoding.ASCII.GetBytes("Ux Controller"));
            }
            else if ( w.Length >= 2 && w[0] == 0x55 && w[1] == 0xAB )
            {
                stage = 0;
                Answer(0, 0x55);
            }
            else if ( w.Length == 2 && w[0] == 0x53 && w[1] == 0xAD )
            {
                flash = new Dictionary<long, byte>();
                usb = null;
                stage = 1;
                Answer(0, 0x4F);
                for ( int i = 0 ; i < 5 ; i++ )
                {
                    Answer(150, 0x43);
                }
                Answer(150, 0x52);
            }
            else if ( w.Length == 3 && Sum(w, 0, 3) == 0 && stage == 1 )
            {
                recordsLeft = w[0] + 256 * w[1];
                stage = 2;
                Answer(0, 0x4F, 0x52);
            }
            else if ( w.Length == 3 && Sum(w, 0, 3) == 0 && stage == 3 )
            {
                usb = new Dictionary<long, byte>();
                recordsLeft = w[0] + 256 * w[1];
                stage = 4;
                Answer(0, 0x52);
            }
            else if ( w.Length == 2 && ( stage == 2 || stage == 4 ) )
            {
                recordType = w[0];
                recordLength = w[1];
            }
        }

        /// <summary>
        /// Address (4 bytes, little-endian), as many data bytes as the header said, and a checksum
        /// that makes type, length, address and data sum to 0 mod 256. A record that fails, or USB
        /// data past the length announced, gets no answer.
        /// </summary>
        void RecordBody(byte[] w)
        {
            int type = recordType;
            recordType = -1;

            if ( w.Length != recordLength + 5 || type != ( stage == 2 ? 0x44 : 0x00 ) )
                return;
            if ( ( type + recordLength + Sum(w, 0, w.Length) ) % 256 != 0 || ( stage == 4 && recordLength > recordsLeft ) )
                return;

            Store(stage == 2 ? flash : usb, LittleEndian(w, 0), w, 4, recordLength);
            Answer(0, 0x57, 0x52);

            if ( stage == 4 )
            {
                recordsLeft -= recordLength;
            }
            else if ( --recordsLeft == 0 )
            {
                stage = 3;
                Answer(100, 0x52);
            }
        }

        /// <summary>
        /// The bootstrap loader: a 00 probe, the 32-byte primary loader, the loader itself (which
        /// erases the flash), then frames: count n, n bytes of command and payload, checksum.
        /// </summary>
        void BootWrite(byte[] w)
        {
            if ( stage == 0 )
            {
                if ( w.Length == 1 && w[0] == 0x00 )
                {
                    stage = 1;
                    Answer(0, 0xD5);
                }
            }
            else if ( stage == 1 )
            {
                primaryLength += w.Length;
                if ( primaryLength >= 32 )
                    stage = 2;
            }
            else if ( stage == 2 )
            {
                flash = new Dictionary<long, byte>();
                stage = 3;
                Answer(0, 0x52);
                Answer(1000, 0x43);
            }
            else
            {
                foreach ( byte b in w )
                {
                    frame.Add(b);
                    if ( frame.Count == frame[0] + 2 )
                    {
                        Frame();
                        frame.Clear();
                    }
                }
            }
        }

        void Frame()
        {
            int n = frame[0];

            if ( n == 0 || Sum(frame, 1, n + 1) != 0 )
                return;

            if ( frame[1] == 0x41 && n == 5 )
            {
                address = LittleEndian(frame, 2);
                Answer(0, 0x41, 0x52);
            }
            else if ( frame[1] == 0x44 )
            {
                Store(flash, address, frame, 2, n - 1);
                address += n - 1;
                Answer(0, 0x57, 0x52);
            }
        }

        /// <summary>
        /// Queues bytes that can be read delayMs after the answer queued before them.
        /// </summary>
        void Answer(int delayMs, params byte[] bytes)
        {
            lastDue = Math.Max(lastDue, clock.ElapsedMilliseconds) + delayMs;
            foreach ( byte b in bytes )
            {
                answers.Enqueue(new KeyValuePair<long, byte>(lastDue, b));
            }
        }

        static int Sum(IList<byte> b, int from, int count)
        {
            int sum = 0;
            for ( int i = from ; i < from + count ; i++ )
            {
                sum += b[i];
            }
            return sum % 256;
        }

        static long LittleEndian(IList<byte> b, int from)
        {
            return (uint)( b[from] | b[from + 1] << 8 | b[from + 2] << 16 | b[from + 3] << 24 );
        }

        static void Store(Dictionary<long, byte> memory, long at, IList<byte> b, int from, int count)
        {
            for ( int i = 0 ; i < count ; i++ )
            {
                memory[at + i] = b[from + i];
            }
        }

        /// <summary>
        /// From address 0 to the highest byte written, FF where nothing was written.
        /// </summary>
        static void WriteImage(string path, Dictionary<long, byte> memory)
        {
            long size = 0;
            foreach ( long at in memory.Keys )
            {
                size = Math.Max(size, at + 1);
            }

            byte[] image = new byte[size];
            for ( long i = 0 ; i < size ; i++ )
            {
                image[i] = 0xFF;
            }
            foreach ( KeyValuePair<long, byte> m in memory )
            {
                image[m.Key] = m.Value;
            }
            File.WriteAllBytes(path, image);
        }
    }
}
