/*
 * Decodes one logged measurement from the raw bytes read from the device into a timestamp, a
 * temperature in degrees and, in combined mode, a humidity byte. The constructor first checks that
 * the byte count matches the measuring mode through GetRawLengthOfTuple, then splits the bytes:
 * two bytes of signed, high-byte-first tenths of a degree, followed by one humidity byte when
 * humidity is logged. Callers can use GetRawLengthOfTuple to know how many bytes to cut from a
 * buffer for each tuple.
 */
using System;
using System.Linq;
using IXSALIA.Journal.TFD500.Communication.Protocol;

namespace IXSALIA.Journal.TFD500.Communication.DataLogging
{

    public class TFD500DataTuple
    {

        /// <summary>
        /// Number of bytes holding the temperature; in combined mode the humidity byte follows at
        /// offset 2, giving 3 bytes per tuple.
        /// </summary>
        private const int RawTemperatureLength = 2;


        public readonly DateTime Timestamp;
        public readonly double Temperature;
        /// <summary>
        /// Stays 0 in Temperature mode, because only the combined mode assigns it.
        /// </summary>
        public readonly int Humidity;


        public TFD500DataTuple(DateTime timestamp, TFD500MeasuringMode measuringMode, byte[] rawDataTuple)
        {
            Timestamp = timestamp;

            // The length check runs before any indexing, so a null or wrongly sized array fails
            // with ArgumentException rather than an index error.
            CheckLengthOfRawDataTuple(measuringMode, rawDataTuple);
            switch (measuringMode)
            {
                case TFD500MeasuringMode.Temperature:
                    Temperature = ConvertBytesToTemperature(rawDataTuple);
                    break;
                case TFD500MeasuringMode.TemperatureAndHumidity:
                    var rawTemperature = new byte[RawTemperatureLength];
                    Array.Copy(rawDataTuple, 0, rawTemperature, 0, RawTemperatureLength);
                    Temperature = ConvertBytesToTemperature(rawTemperature);
                    Humidity = ConvertByteToHumidity(rawDataTuple[2]);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // -1 marks a tuple built without a position; the four-argument constructor overwrites
            // it after this constructor has run.
            Index = -1;
        }


        public TFD500DataTuple(DateTime timestamp, TFD500MeasuringMode measuringMode, byte[] rawDataTuple, int index)
            : this(timestamp, measuringMode, rawDataTuple)
        {
            Index = index;
        }


        public int Index { get; private set; }


        public static int GetRawLengthOfTuple(TFD500MeasuringMode measuringMode)
        {
            switch (measuringMode)
            {
                case TFD500MeasuringMode.Temperature:
                    {
                        return RawTemperatureLength;
                    }
                case TFD500MeasuringMode.TemperatureAndHumidity:
                    {
                        return RawTemperatureLength + 1;
                    }
                default:
                    {
                        throw new NotSupportedException("getting raw length of " + measuringMode + "is not supported");
                    }
            }
        }


        private static void CheckLengthOfRawDataTuple(TFD500MeasuringMode measuringMode, byte[] rawDataTuple)
        {
            int expectedRawDataTupleLength = GetRawLengthOfTuple(measuringMode);
            if (rawDataTuple == null || expectedRawDataTupleLength != rawDataTuple.Length)
            {
                throw new ArgumentException(string.Format("length of raw data tuple is invalid (is: {0}, expected: {1})", rawDataTuple?.Length.ToString() ?? "null", expectedRawDataTupleLength));
            }
        }


        private static double ConvertBytesToTemperature(byte[] rawTemperature)
        {
            if (rawTemperature.Length != RawTemperatureLength)
            {
                throw new ArgumentException(string.Format("length of raw temperature is invalid (is: {0}, expected: {1})", rawTemperature.Length, RawTemperatureLength));
            }
            // Reversing turns the device's high-byte-first order into the low-byte-first order
            // BitConverter reads on a little-endian host. Example: bytes 0x00 0xFA become 0xFA
            // 0x00, read as 250, giving 25.0; bytes 0xFF 0x9C read as -100, giving -10.0.
            var reversedByteTemperature = rawTemperature.Reverse().ToArray();
            var temperatureAsShort = BitConverter.ToInt16(reversedByteTemperature, 0);
            return temperatureAsShort / 10.0d;
        }


        private static int ConvertByteToHumidity(byte rawHumidity)
        {
            // The raw byte is returned unchanged, so the result lies between 0 and 255.
            return rawHumidity;
        }

    }

}
