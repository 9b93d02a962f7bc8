/*
 * Checks the decoding of raw readings: two big-endian bytes of signed tenths of a degree, plus one
 * humidity byte in TemperatureAndHumidity mode. Byte arrays whose length does not fit the mode are
 * rejected.
 */
using System;
using IXSALIA.Journal.TFD500.Communication.DataLogging;
using IXSALIA.Journal.TFD500.Communication.Protocol;
using Xunit;

namespace IXSALIA.Journal.TFD500.Communication.Tests
{

    public class TFD500DataTupleTests
    {

        [Fact]
        public void DecodesReadingsOfBothModes()
        {
            Assert.Equal(2, TFD500DataTuple.GetRawLengthOfTuple(TFD500MeasuringMode.Temperature));
            // 0x00EB is 235 tenths, which is 23.5 °C.
            Assert.Equal(23.5d, new TFD500DataTuple(DateTime.Now, TFD500MeasuringMode.Temperature, new byte[] { 0x00, 0xEB }).Temperature);
            // 0xFF9C read as a signed 16-bit value is -100 tenths, which is -10.0 °C.
            Assert.Equal(-10.0d, new TFD500DataTuple(DateTime.Now, TFD500MeasuringMode.Temperature, new byte[] { 0xFF, 0x9C }).Temperature);

            Assert.Equal(3, TFD500DataTuple.GetRawLengthOfTuple(TFD500MeasuringMode.TemperatureAndHumidity));
            // 0x012C is 300 tenths (30.0 °C), and 0x37 is a humidity of 55.
            var tuple = new TFD500DataTuple(DateTime.Now, TFD500MeasuringMode.TemperatureAndHumidity, new byte[] { 0x01, 0x2C, 0x37 });
            Assert.Equal(30.0d, tuple.Temperature);
            Assert.Equal(55, tuple.Humidity);
        }


        [Fact]
        public void RejectsTupleOfWrongLength()
        {
            // Three bytes in Temperature mode and two in TemperatureAndHumidity mode are each one
            // byte off, and both throw.
            Assert.Throws<ArgumentException>(() => new TFD500DataTuple(DateTime.Now, TFD500MeasuringMode.Temperature, new byte[] { 0x00, 0xEB, 0x37 }));
            Assert.Throws<ArgumentException>(() => new TFD500DataTuple(DateTime.Now, TFD500MeasuringMode.TemperatureAndHumidity, new byte[] { 0x00, 0xEB }));
        }

    }

}
