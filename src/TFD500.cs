/*
 * Talks to the device over a serial port at 115200 baud, 8 data bits, no parity and one stop bit;
 * the constructor opens the port and requests the firmware version as a connection test. Each
 * typed command goes through SendMessageAndReceiveAnswer: flush stale input, write opcode and
 * parameters, wait a pause chosen by opcode, then poll the port until the answer reaches the byte
 * count expected for that opcode or 500 ms pass. The port's 1 ms read timeout keeps each poll
 * short, so the overall wait is set by ReadTimeoutInMs, not by the port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using IXSALIA.Journal.TFD500.Communication.Protocol;
using IXSALIA.Journal.TFD500.Communication.Utils;

namespace IXSALIA.Journal.TFD500.Communication
{

    public class TFD500 : ITFD500, IDisposable
    {

        public const int ConnectionBaud = 115200;
        public const Parity ConnectionParity = Parity.None;
        public const int ConnectionDatabits = 8;
        public const StopBits ConnectionStopBits = StopBits.One;

        public const int DefaultBreakBetweenOperationsInMs = 50;
        public const int BreakBetweenOperationsInMsForReadingFlashPage = 500;
        /// <summary>
        /// Time window for collecting one answer, measured after the per-opcode pause and separate
        /// from the port's own read timeout.
        /// </summary>
        public const int ReadTimeoutInMs = 500;
        /// <summary>
        /// So short that each port Read returns buffered data or throws TimeoutException almost
        /// immediately.
        /// </summary>
        public const int ReadTimeoutInMsForSerialPort = 1;
        public const int WriteTimeoutInMsForSerialPort = 25;


        public readonly string ComPort;


        private readonly SerialPort serialPort;


        public TFD500(string comPort)
        {
            ComPort = comPort;

            try
            {
                serialPort = new SerialPort(ComPort, TFD500.ConnectionBaud, TFD500.ConnectionParity, TFD500.ConnectionDatabits, TFD500.ConnectionStopBits);
                serialPort.ReadTimeout = TFD500.ReadTimeoutInMsForSerialPort;
                serialPort.WriteTimeout = TFD500.WriteTimeoutInMsForSerialPort;
                serialPort.Open();

                // A device that does not answer within the window makes
                // SendMessageAndReceiveAnswer throw IOException, which the catch below turns into
                // a failed connection.
                TestConnection();
            }
            catch (IOException ex)
            {
                // Only IOException is handled; the port is closed before rethrowing, and any error
                // from Close is ignored so that the wrapped original error is the one thrown.
                if (serialPort != null && serialPort.IsOpen)
                {
                    try
                    {
                        serialPort.Close();
                    }
                    catch
                    {
                    }
                }
                throw new IOException("the connection to the TFD500 cannot be established", ex);
            }
        }


        private void TestConnection()
        {
            GetFirmwareVersion();
        }


        public int ReadTimeout
        {
            get
            {
                return serialPort.ReadTimeout;
            }
            set
            {
                // FirmwareUpdater raises this during an update and afterwards sets it back to
                // ReadTimeoutInMsForSerialPort.
                serialPort.ReadTimeout = value;
            }
        }


        public int WriteTimeout
        {
            get
            {
                return serialPort.WriteTimeout;
            }
            set
            {
                serialPort.WriteTimeout = value;
            }
        }


        public bool IsConnected()
        {
            // Returns true without contacting the device.
            return true;
        }


        public void SendFrame(byte[] frame)
        {
            serialPort.Write(frame, 0, frame.Length);
        }


        public byte Read()
        {
            // ReadByte waits up to the port's ReadTimeout; -1 means the stream has ended and is
            // turned into IOException.
            var readByte = serialPort.BaseStream.ReadByte();
            if (readByte == -1)
            {
                throw new IOException("single byte could not be read");
            }

            return (byte)readByte;
        }


        public void ReadRemaining()
        {
            var dataBuffer = new byte[500];
            try
            {
                // A single Read of up to 500 bytes discards what is waiting, and TimeoutException
                // only means nothing was waiting. Bytes beyond 500, or bytes arriving later, stay
                // in the port.
                serialPort.Read(dataBuffer, 0, dataBuffer.Length);
            }
            catch (TimeoutException)
            {
            }
        }


        public void ReadLoggingProperties(out DateTime startingTimeOfDataLogging, out int amountOfLoggedDataTuples)
        {
            var message = SendMessageAndReceiveAnswer(new TFD500Message(TFD500Opcodes.ReadLoggingDataProperties));

            // The answer holds six digits of tuple count at positions 0 to 5, a separator at 6
            // that is skipped, then the 17-character start time at 7 to 23. Example: "000123"
            // yields 123 tuples.
            var rawAmountOfLoggedDataTuples = new char[6];
            var rawStartingTimeOfDataLogging = new char[TFD500Time.CharLength];
            Array.Copy(message.Parameters, 0, rawAmountOfLoggedDataTuples, 0, 6);
            amountOfLoggedDataTuples = int.Parse(new string(rawAmountOfLoggedDataTuples), CultureInfo.InvariantCulture);
            Array.Copy(message.Parameters, 7, rawStartingTimeOfDataLogging, 0, TFD500Time.CharLength);
            var startingTimeOfDataLoggingAsTFD500Time = new TFD500Time(rawStartingTimeOfDataLogging);
            startingTimeOfDataLogging = startingTimeOfDataLoggingAsTFD500Time.Time;
        }


        public void DeleteLoggedData()
        {
            SendMessageAndReceiveAnswer(new TFD500Message(TFD500Opcodes.DeleteLoggedData));
        }


        public bool IsMeasuringActive()
        {
            var message = SendMessageAndReceiveAnswer(new TFD500Message(TFD500Opcodes.ReadIsMeasuringActive));
            if (message.Parameters.Length != 1)
            {
                throw new IOException("the value indicating whether a measuring is active or not could not be read");
            }

            // Any character other than '1' counts as not active.
            return message.Parameters[0] == '1';
        }


        public void SetMeasuringMode(TFD500MeasuringMode measuringMode)
        {
            // The enum value is sent as one digit, e.g. TemperatureAndHumidity sends '1'.
            SendMessageAndReceiveAnswer(new TFD500Message(TFD500Opcodes.SetMeasuringMode, new char[] { CharUtils.ConvertIntToChar((int)measuringMode) }));
        }


        public void SetMeasuringInterval(TFD500MeasuringInterval measuringInterval)
        {
            SendMessageAndReceiveAnswer(new TFD500Message(TFD500Opcodes.SetMeasuringInterval, new char[] { CharUtils.ConvertIntToChar((int)measuringInterval) }));
        }


        public void SetTime(DateTime time)
        {
            var timeAsTFD500Time = new TFD500Time(time);
            var message = new TFD500Message(TFD500Opcodes.SetTime, timeAsTFD500Time.GetAsChars());
            SendMessageAndReceiveAnswer(message);
        }


        public TFD500Configuration GetConfiguration()
        {
            var message = SendMessageAndReceiveAnswer(new TFD500Message(TFD500Opcodes.ReadConfiguration));
            return new TFD500Configuration(message.Parameters);
        }


        public string GetFirmwareVersion()
        {
            var message = SendMessageAndReceiveAnswer(new TFD500Message(TFD500Opcodes.ReadFirmwareVersion));
            return new string(message.Parameters);
        }


        public TFD500FlashPage ReadFlashPage(int pageIndex)
        {
            TFD500FlashPage.CheckFlashPageIndex(pageIndex);

            // The page index goes out as four digits, e.g. 42 as "0042"; RawParameters is used
            // instead of Parameters so the binary page bytes are neither ASCII-decoded nor
            // trimmed.
            var message = SendMessageAndReceiveAnswer(new TFD500Message(TFD500Opcodes.ReadFlashPage, CharUtils.ConvertIntToFlashPageIndexChars(pageIndex)));
            return new TFD500FlashPage(message.RawParameters);
        }


        public void PerformFactoryReset()
        {
            SendMessageAndReceiveAnswer(new TFD500Message(TFD500Opcodes.PerformFactoryReset));
            // Waits 7.5 s for the reset, then discards whatever the device sent meanwhile.
            Thread.Sleep(7500);
            ReadRemaining();
        }


        public void StartBootloader()
        {
            SendMessageAndReceiveAnswer(new TFD500Message(TFD500Opcodes.StartBootloader));
        }


        public void Dispose()
        {
            serialPort.Close();
        }


        private static int GetBreakBetweenOperationsInMs(TFD500Opcodes opcode)
        {
            switch (opcode)
            {
                case TFD500Opcodes.ReadFlashPage:
                    return TFD500.BreakBetweenOperationsInMsForReadingFlashPage;
                default:
                    return TFD500.DefaultBreakBetweenOperationsInMs;
            }
        }


        /// <summary>
        /// Counts cover the whole raw answer including its first byte: ReadConfiguration's 25 is
        /// that byte plus the 24 characters TFD500Configuration needs, and
        /// ReadLoggingDataProperties is 1 + 6 + 1 + 17. An unlisted opcode throws
        /// NotSupportedException, which in SendMessageAndReceiveAnswer happens after the message
        /// has already been sent.
        /// </summary>
        private static int GetExpectedRawAnswerLengthOfOpcode(TFD500Opcodes opcode)
        {
            switch (opcode)
            {
                case TFD500Opcodes.SetMeasuringMode:
                case TFD500Opcodes.SetMeasuringInterval:
                case TFD500Opcodes.SetTime:
                case TFD500Opcodes.DeleteLoggedData:
                case TFD500Opcodes.StartBootloader:
                    return 1;
                case TFD500Opcodes.ReadLoggingDataProperties:
                case TFD500Opcodes.ReadConfiguration:
                    return 25;
                case TFD500Opcodes.ReadFlashPage:
                    return TFD500FlashPage.PageSize;
                case TFD500Opcodes.ReadFirmwareVersion:
                    return 10;
                case TFD500Opcodes.PerformFactoryReset:
                    return 1;
                case TFD500Opcodes.ReadIsMeasuringActive:
                    return 2;
                default:
                    throw new NotSupportedException("getting expected length of raw answer of opcode " + opcode + " is not supported");
            }
        }


        private void SendMessage(TFD500Message message)
        {
            serialPort.Write(message.RawMessage, 0, message.RawMessage.Length);
        }


        private TFD500Message SendMessageAndReceiveAnswer(TFD500Message message)
        {
            // Flushes leftovers from earlier commands so they are not taken as the start of this
            // answer.
            ReadRemaining();
            SendMessage(message);
            Thread.Sleep(TFD500.GetBreakBetweenOperationsInMs(message.Opcode));

            int expectedRawAnswerLengthOfOpcode = TFD500.GetExpectedRawAnswerLengthOfOpcode(message.Opcode);
            var rawAnswer = new List<byte>();
            var stopwatch = new Stopwatch();
            // The clock starts after the pause, so the full wait is the pause plus about 500 ms,
            // and the loop body runs at least once.
            stopwatch.Start();
            do
            {
                var rawBytes = new byte[270];

                int amountOfBytesRead;
                try
                {
                    // Any exception, including the TimeoutException from the 1 ms port timeout,
                    // counts as zero bytes and polling continues.
                    amountOfBytesRead = serialPort.Read(rawBytes, 0, rawBytes.Length);
                }
                catch
                {
                    amountOfBytesRead = 0;
                }

                var rawBytesResized = new byte[amountOfBytesRead];
                Array.Copy(rawBytes, rawBytesResized, amountOfBytesRead);

                rawAnswer.AddRange(rawBytesResized);
                // Returns as soon as at least the expected count is collected; extra bytes read in
                // the same call stay in the answer.
                if (rawAnswer.Count >= expectedRawAnswerLengthOfOpcode)
                {
                    return new TFD500Message(rawAnswer.ToArray());
                }

            } while (ReadTimeoutInMs > stopwatch.ElapsedMilliseconds);
            // Reached when too few bytes arrived within the window; the partial answer is dropped.
            throw new IOException(string.Format("answer for sent opcode {0} could not be received successfully", message.Opcode));
        }

    }

}
