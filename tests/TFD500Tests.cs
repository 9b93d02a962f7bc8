using System;
using System.Globalization;
using System.IO;
using System.Linq;
using IXSALIA.Journal.TFD500.Communication.Protocol;
using IXSALIA.Journal.TFD500.Stubs;
using Xunit;

namespace IXSALIA.Journal.TFD500.Communication.Tests
{

    /// <summary>
    /// The device jobs, each against a logger stand-in of its own.
    /// </summary>
    public class TFD500Tests
    {

        internal static string NewPort()
        {
            return Path.Combine(Path.GetTempPath(), "tfd500-" + Guid.NewGuid().ToString("N"));
        }


        private static string WriteReadings(params string[] lines)
        {
            var readingsFile = Path.GetTempFileName();
            File.WriteAllLines(readingsFile, lines);
            return readingsFile;
        }


        [Fact]
        public void ConnectsAndChecksTheLink()
        {
            var port = NewPort();
            using (new TFD500Device(port, null))
            using (var tfd500 = new TFD500(port))
            {
                Assert.True(tfd500.IsConnected());
            }

            // A bare socat line with nothing answering on the far end, so the constructor's link
            // check gets no reply and must throw.
            var socat = TFD500Device.StartVirtualSerialLine(port);
            try
            {
                var exception = Assert.Throws<IOException>(() => new TFD500(port));
                Assert.Contains("cannot be established", exception.Message);
            }
            finally
            {
                // No TFD500Device owns this socat, so the process and both links are removed here.
                socat.Kill();
                socat.WaitForExit();
                File.Delete(port);
                File.Delete(port + ".device");
            }
        }


        [Fact]
        public void ReadsFirmwareVersion()
        {
            var port = NewPort();
            using (new TFD500Device(port, null))
            using (var tfd500 = new TFD500(port))
            {
                Assert.Equal(TFD500Device.FirmwareVersion, tfd500.GetFirmwareVersion());
            }
        }


        [Fact]
        public void ReadsConfiguration()
        {
            var port = NewPort();
            using (new TFD500Device(port, WriteReadings("20.0 50")))
            using (var tfd500 = new TFD500(port))
            {
                var configuration = tfd500.GetConfiguration();
                Assert.Equal(TFD500MeasuringMode.TemperatureAndHumidity, configuration.MeasuringMode);
                Assert.Equal(TimeSpan.FromSeconds(10d), configuration.GetIntervalAsTimeSpan());
                // The answer carries whole seconds, so the read time is at or just behind the host
                // clock.
                Assert.InRange(DateTime.Now - configuration.Time, TimeSpan.Zero, TimeSpan.FromSeconds(5d));
            }
        }


        [Fact]
        public void SetsMeasuringMode()
        {
            var port = NewPort();
            using (new TFD500Device(port, null))
            using (var tfd500 = new TFD500(port))
            {
                tfd500.SetMeasuringMode(TFD500MeasuringMode.TemperatureAndHumidity);
                Assert.Equal(TFD500MeasuringMode.TemperatureAndHumidity, tfd500.GetConfiguration().MeasuringMode);
            }
        }


        [Fact]
        public void SetsMeasuringInterval()
        {
            var port = NewPort();
            using (new TFD500Device(port, null))
            using (var tfd500 = new TFD500(port))
            {
                tfd500.SetMeasuringInterval(TFD500MeasuringInterval._1Minute);
                var configuration = tfd500.GetConfiguration();
                Assert.Equal(TFD500MeasuringInterval._1Minute, configuration.MeasuringInterval);
                Assert.Equal(TimeSpan.FromMinutes(1d), configuration.GetIntervalAsTimeSpan());
            }
        }


        [Fact]
        public void SetsTime()
        {
            var port = NewPort();
            using (new TFD500Device(port, null))
            using (var tfd500 = new TFD500(port))
            {
                var time = new DateTime(2031, 7, 14, 9, 30, 0);
                tfd500.SetTime(time);
                Assert.InRange(tfd500.GetConfiguration().Time - time, TimeSpan.Zero, TimeSpan.FromSeconds(5d));

                // Like 1999 in ProtocolTests, 2100 is rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => tfd500.SetTime(new DateTime(2100, 1, 1)));
            }
        }


        [Fact]
        public void ReadsLoggingProperties()
        {
            var port = NewPort();
            using (new TFD500Device(port, WriteReadings("20.0", "20.5", "21.0")))
            using (var tfd500 = new TFD500(port))
            {
                tfd500.ReadLoggingProperties(out var start, out var amount);
                Assert.Equal(3, amount);
                Assert.InRange(DateTime.Now - start, TimeSpan.Zero, TimeSpan.FromSeconds(5d));
            }
        }


        [Fact]
        public void MeasuringIsActiveWhileReadingsAreLogged()
        {
            var port = NewPort();
            using (new TFD500Device(port, WriteReadings("20.0")))
            using (var tfd500 = new TFD500(port))
            {
                Assert.True(tfd500.IsMeasuringActive());
            }
        }


        [Fact]
        public void ReadsFlashPage()
        {
            // Reading i is i tenths of a degree: bytes 0x00 and i, 150 readings across two pages.
            var port = NewPort();
            // Readings are 0.0 to 14.9 °C. Page 0 holds readings 0 to 127 (256 bytes), and page 1
            // holds readings 128 to 149, which is 44 bytes.
            using (new TFD500Device(port, WriteReadings(Enumerable.Range(0, 150).Select(i => (i / 10d).ToString(CultureInfo.InvariantCulture)).ToArray())))
            using (var tfd500 = new TFD500(port))
            {
                var expected = Enumerable.Range(0, TFD500FlashPage.PageSize).Select(index => index < 44 ? (byte)(index % 2 == 0 ? 0 : 128 + index / 2) : (byte)0xFF);
                Assert.Equal(expected, tfd500.ReadFlashPage(1).ToArray());

                // Both a page index of -1 and one of 10000 must be rejected.
                Assert.Throws<ArgumentException>(() => tfd500.ReadFlashPage(-1));
                Assert.Throws<ArgumentException>(() => tfd500.ReadFlashPage(10000));
            }
        }


        [Fact]
        public void DeletesLoggedData()
        {
            var port = NewPort();
            using (new TFD500Device(port, WriteReadings("20.0", "20.5")))
            using (var tfd500 = new TFD500(port))
            {
                tfd500.DeleteLoggedData();
                tfd500.ReadLoggingProperties(out _, out var amount);
                Assert.Equal(0, amount);
                Assert.False(tfd500.IsMeasuringActive());
            }
        }


        [Fact]
        public void FactoryResetRestoresDefaults()
        {
            var port = NewPort();
            using (new TFD500Device(port, WriteReadings("20.0 50")))
            using (var tfd500 = new TFD500(port))
            {
                // The interval is changed first, so the reset has a non-default value to undo.
                tfd500.SetMeasuringInterval(TFD500MeasuringInterval._5Minutes);
                tfd500.PerformFactoryReset();
                var configuration = tfd500.GetConfiguration();
                // After the reset, the mode, interval and reading count are all back at their
                // defaults: Temperature, 10 seconds and zero.
                Assert.Equal(TFD500MeasuringMode.Temperature, configuration.MeasuringMode);
                Assert.Equal(TFD500MeasuringInterval._10Seconds, configuration.MeasuringInterval);
                tfd500.ReadLoggingProperties(out _, out var amount);
                Assert.Equal(0, amount);
            }
        }

    }

}
