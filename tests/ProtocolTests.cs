/*
 * Checks the text forms of the protocol: the configuration answer "M..;I..;T..", the 17-character
 * time "dd.MM.yy HH mm ss", and the raw message layout with the opcode byte first, followed by
 * ASCII parameters.
 */
using System;
using System.Text;
using IXSALIA.Journal.TFD500.Communication.Protocol;
using Xunit;

namespace IXSALIA.Journal.TFD500.Communication.Tests
{

    public class ProtocolTests
    {

        [Fact]
        public void ConfigurationIsReadFromItsAnswer()
        {
            // M1 gives TemperatureAndHumidity, I2 gives the 5-minute interval, and the time field
            // gives 5 March 2024 14:07:09.
            var configuration = new TFD500Configuration("M1;I2;T05.03.24 14 07 09".ToCharArray());
            Assert.Equal(TFD500MeasuringMode.TemperatureAndHumidity, configuration.MeasuringMode);
            Assert.Equal(TFD500MeasuringInterval._5Minutes, configuration.MeasuringInterval);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), configuration.Time);
            Assert.Equal(TimeSpan.FromMinutes(5d), configuration.GetIntervalAsTimeSpan());

            // The seconds field is one digit short, so the answer is rejected.
            Assert.Throws<ArgumentException>(() => new TFD500Configuration("M1;I2;T05.03.24 14 07 0".ToCharArray()));
        }


        [Fact]
        public void TimeIsConvertedToCharsAndBack()
        {
            var time = new DateTime(2024, 3, 5, 14, 7, 9);
            var chars = new TFD500Time(time).GetAsChars();
            Assert.Equal("05.03.24 14 07 09", new string(chars));
            Assert.Equal(time, new TFD500Time(chars).Time);

            // 1999 has no two-digit form here, and the error comes from GetAsChars, not from the
            // constructor.
            Assert.Throws<ArgumentException>(() => new TFD500Time(new DateTime(1999, 12, 31)).GetAsChars());
        }


        [Fact]
        public void MessageKeepsOpcodeFirstAndTrimsParametersOfAnswer()
        {
            var command = new TFD500Message(TFD500Opcodes.ReadFlashPage, "0042".ToCharArray());
            Assert.Equal(new byte[] { 0x46, (byte)'0', (byte)'0', (byte)'4', (byte)'2' }, command.RawMessage);

            // The space after the opcode and the trailing CR LF are trimmed, so only '1' remains
            // as the parameter.
            var answer = new TFD500Message(Encoding.ASCII.GetBytes("a 1\r\n"));
            Assert.Equal(TFD500Opcodes.ReadIsMeasuringActive, answer.Opcode);
            Assert.Equal(new[] { '1' }, answer.Parameters);
        }

    }

}
