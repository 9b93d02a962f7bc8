// Stand-in for the TFD500 logger, which can't be had here. It answers the logger's serial protocol on
// the far end of a virtual serial line made by socat; its encoding is written from the protocol, not
// taken from the library, so that a fault in the library shows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using IXSALIA.Journal.TFD500.Communication.Protocol;

namespace IXSALIA.Journal.TFD500.Stubs
{

    /// <summary>
    /// Starts socat with a pty pair (PORT for the library, PORT.device for itself) and answers each
    /// command until disposed. Readings stand in 256-byte flash pages, 2 or 3 bytes each.
    /// </summary>
    public class TFD500Device : IDisposable
    {

        public const string FirmwareVersion = "TFD500 stand-in 1.0";

        private const byte Ack = 0x11;
        private const int PageSize = 256;
        private const string TimeFormat = "dd.MM.yy HH mm ss";
        private const int PollTimeoutInMs = 100;
        private const int BootloaderIdleTimeoutInMs = 1000;


        private readonly string port;
        private readonly Process socat;
        private readonly SerialPort serialPort;
        private readonly Thread answering;
        private readonly List<byte> flash = new List<byte>();
        private readonly List<byte> receivedFirmware = new List<byte>();
        private volatile bool stopped;
        private int measuringMode;
        private int measuringInterval;
        private int amountOfReadings;
        private DateTime startingTimeOfDataLogging;
        private TimeSpan clockOffset = TimeSpan.Zero;


        /// <summary>
        /// readingsFile (may be null): one reading a line, "23.5" or "23.5 45" (°C, humidity); any
        /// humidity makes the mode TemperatureAndHumidity.
        /// </summary>
        public TFD500Device(string port, string readingsFile)
        {
            this.port = port;
            if (readingsFile != null)
            {
                LoadReadings(File.ReadAllLines(readingsFile));
            }

            this.socat = StartVirtualSerialLine(port);
            this.serialPort = new SerialPort(port + ".device", 115200, Parity.None, 8, StopBits.One);
            this.serialPort.ReadTimeout = PollTimeoutInMs;
            this.serialPort.Open();

            this.answering = new Thread(Answer) { IsBackground = true };
            this.answering.Start();
        }


        /// <summary>
        /// The firmware frames received by the bootloader, length bytes included, in order.
        /// </summary>
        public byte[] ReceivedFirmware
        {
            get
            {
                lock (this.receivedFirmware)
                {
                    return this.receivedFirmware.ToArray();
                }
            }
        }


        private DateTime Clock
        {
            get { return DateTime.Now + this.clockOffset; }
        }


        /// <summary>
        /// Starts socat linking PORT and PORT.device, and waits for both links.
        /// </summary>
        public static Process StartVirtualSerialLine(string port)
        {
            var socat = Process.Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={0}.device", port));
            var stopwatch = Stopwatch.StartNew();
            while (!File.Exists(port) || !File.Exists(port + ".device"))
            {
                if (socat.HasExited || stopwatch.ElapsedMilliseconds > 5000)
                {
                    throw new IOException("socat did not make the virtual serial line " + port);
                }
                Thread.Sleep(10);
            }
            return socat;
        }


        public void Dispose()
        {
            this.stopped = true;
            this.answering.Join();
            this.serialPort.Close();
            if (!this.socat.HasExited)
            {
                this.socat.Kill();
                this.socat.WaitForExit();
            }
            File.Delete(this.port);
            File.Delete(this.port + ".device");
        }


        private void LoadReadings(string[] lines)
        {
            var readings = lines.Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(fields => fields.Length > 0).ToList();
            this.measuringMode = readings.Any(fields => fields.Length > 1) ? 1 : 0;
            foreach (var fields in readings)
            {
                var tenths = (short)Math.Round(double.Parse(fields[0], CultureInfo.InvariantCulture) * 10d);
                this.flash.Add((byte)(tenths >> 8));
                this.flash.Add((byte)tenths);
                if (this.measuringMode == 1)
                {
                    this.flash.Add(fields.Length > 1 ? byte.Parse(fields[1], CultureInfo.InvariantCulture) : (byte)0);
                }
            }
            this.amountOfReadings = readings.Count;
            this.startingTimeOfDataLogging = this.Clock;
        }


        private void Answer()
        {
            try
            {
                while (true)
                {
                    var opcode = (TFD500Opcodes)ReadByte(Timeout.Infinite);
                    Answer(opcode);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (ObjectDisposedException)
            {
                // The line closed under it: Ctrl+C ends socat too.
            }
        }


        private void Answer(TFD500Opcodes opcode)
        {
            string answer = string.Empty;
            switch (opcode)
            {
                case TFD500Opcodes.ReadFirmwareVersion:
                    answer = FirmwareVersion;
                    break;
                case TFD500Opcodes.ReadConfiguration:
                    answer = string.Format("M{0};I{1};T{2}", this.measuringMode, this.measuringInterval, FormatTime(this.Clock));
                    break;
                case TFD500Opcodes.ReadLoggingDataProperties:
                    answer = this.amountOfReadings.ToString("000000", CultureInfo.InvariantCulture) + ";" + FormatTime(this.amountOfReadings > 0 ? this.startingTimeOfDataLogging : this.Clock);
                    break;
                case TFD500Opcodes.ReadIsMeasuringActive:
                    answer = this.amountOfReadings > 0 ? "1" : "0";
                    break;
                case TFD500Opcodes.SetMeasuringMode:
                    this.measuringMode = int.Parse(ReadText(1), CultureInfo.InvariantCulture);
                    break;
                case TFD500Opcodes.SetMeasuringInterval:
                    this.measuringInterval = int.Parse(ReadText(1), CultureInfo.InvariantCulture);
                    break;
                case TFD500Opcodes.SetTime:
                    this.clockOffset = ParseTime(ReadText(17)) - DateTime.Now;
                    break;
                case TFD500Opcodes.ReadFlashPage:
                    var page = Enumerable.Repeat((byte)0xFF, PageSize + 1).ToArray();
                    page[0] = (byte)opcode;
                    int start = int.Parse(ReadText(4), CultureInfo.InvariantCulture) * PageSize;
                    for (int index = start; index < this.flash.Count && index < start + PageSize; index += 1)
                    {
                        page[1 + index - start] = this.flash[index];
                    }
                    this.serialPort.Write(page, 0, page.Length);
                    return;
                case TFD500Opcodes.DeleteLoggedData:
                    DeleteReadings();
                    break;
                case TFD500Opcodes.PerformFactoryReset:
                    this.measuringMode = 0;
                    this.measuringInterval = 0;
                    DeleteReadings();
                    break;
                case TFD500Opcodes.StartBootloader:
                    Write(opcode, answer);
                    RunBootloader();
                    return;
                default:
                    return;
            }
            Write(opcode, answer);
        }


        /// <summary>
        /// Keeps and acknowledges frames (2-byte big-endian length, then that many bytes) until one
        /// second passes without a frame after the first.
        /// </summary>
        private void RunBootloader()
        {
            int timeoutInMs = Timeout.Infinite;
            int lengthHigh;
            while ((lengthHigh = ReadByte(timeoutInMs)) >= 0)
            {
                int lengthLow = ReadByte(Timeout.Infinite);
                var frame = new List<byte> { (byte)lengthHigh, (byte)lengthLow };
                for (int index = 0; index < lengthHigh * 256 + lengthLow; index += 1)
                {
                    frame.Add((byte)ReadByte(Timeout.Infinite));
                }
                lock (this.receivedFirmware)
                {
                    this.receivedFirmware.AddRange(frame);
                }
                this.serialPort.Write(new[] { Ack }, 0, 1);
                timeoutInMs = BootloaderIdleTimeoutInMs;
            }
        }


        private void DeleteReadings()
        {
            this.flash.Clear();
            this.amountOfReadings = 0;
        }


        private void Write(TFD500Opcodes opcode, string answer)
        {
            var rawAnswer = new[] { (byte)opcode }.Concat(Encoding.ASCII.GetBytes(answer)).ToArray();
            this.serialPort.Write(rawAnswer, 0, rawAnswer.Length);
        }


        private string ReadText(int length)
        {
            var text = new StringBuilder();
            while (text.Length < length)
            {
                text.Append((char)ReadByte(Timeout.Infinite));
            }
            return text.ToString();
        }


        /// <summary>
        /// Gives -1 when no byte came within timeoutInMs; throws OperationCanceledException once
        /// the stand-in is disposed.
        /// </summary>
        private int ReadByte(int timeoutInMs)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!this.stopped)
            {
                try
                {
                    return this.serialPort.ReadByte();
                }
                catch (TimeoutException)
                {
                    if (timeoutInMs != Timeout.Infinite && stopwatch.ElapsedMilliseconds >= timeoutInMs)
                    {
                        return -1;
                    }
                }
            }
            throw new OperationCanceledException();
        }


        private static string FormatTime(DateTime time)
        {
            return time.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// "dd.MM.yy HH mm ss", the two-digit year standing for 2000 to 2099.
        /// </summary>
        private static DateTime ParseTime(string text)
        {
            Func<int, int> field = startIndex => int.Parse(text.Substring(startIndex, 2), CultureInfo.InvariantCulture);
            return new DateTime(2000 + field(6), field(3), field(0), field(9), field(12), field(15));
        }

    }

}
