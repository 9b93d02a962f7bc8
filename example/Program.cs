/*
 * Prints a logger's firmware version, configuration, logging properties and measuring state, then
 * decodes and prints every logged reading from its flash pages. The configuration's measuring mode
 * fixes how many raw bytes each reading takes. That length times the reading count fixes how many
 * pages are read. Each reading's timestamp is derived from the logging start and the interval.
 * Returns 2 when the argument count is wrong and 0 after a full read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IXSALIA.Journal.TFD500.Communication.DataLogging;
using IXSALIA.Journal.TFD500.Communication.Protocol;
using IXSALIA.Journal.TFD500.Communication.Utils;

namespace IXSALIA.Journal.TFD500.Communication.Example
{

    /// <summary>
    /// Reads a logger's journal: its settings, then every logged reading.
    /// </summary>
    public static class Program
    {

        /// <summary>
        /// One invariant-culture format for every printed time, so the output does not depend on
        /// the host's locale.
        /// </summary>
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";


        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- PORT");
                return 2;
            }

            // The using block disposes the connection on return or on an exception.
            using (var tfd500 = new TFD500(args[0]))
            {
                Console.WriteLine("Firmware version: {0}", tfd500.GetFirmwareVersion());
                var configuration = tfd500.GetConfiguration();
                var interval = configuration.GetIntervalAsTimeSpan();
                Console.WriteLine("Measuring mode: {0}, interval: {1}, clock: {2}", configuration.MeasuringMode, interval, configuration.Time.ToString(TimeFormat, CultureInfo.InvariantCulture));
                tfd500.ReadLoggingProperties(out var start, out var amountOfLoggedDataTuples);
                Console.WriteLine("Logged readings: {0}, logging start: {1}", amountOfLoggedDataTuples, start.ToString(TimeFormat, CultureInfo.InvariantCulture));
                Console.WriteLine("Measuring active: {0}", tfd500.IsMeasuringActive());

                // Readings run across page boundaries, so the pages' bytes are queued and taken a
                // reading at a time.
                var mode = configuration.MeasuringMode;
                int rawLengthOfTuple = TFD500DataTuple.GetRawLengthOfTuple(mode);
                var rawData = new Queue<byte>();
                // Pages are read until they cover all logged bytes. For example, with 256-byte
                // pages, 150 two-byte readings (300 bytes) read pages 0 and 1 only. With no
                // readings, no page is read.
                for (int pageIndex = 0; pageIndex * TFD500FlashPage.PageSize < amountOfLoggedDataTuples * rawLengthOfTuple; pageIndex += 1)
                {
                    // Whole pages are queued, so bytes past the last reading are left over in the
                    // queue and never dequeued.
                    rawData.Enqueue(tfd500.ReadFlashPage(pageIndex).ToArray());
                }

                for (int index = 0; index < amountOfLoggedDataTuples; index += 1)
                {
                    // Dequeue takes exactly one reading's bytes from the front. The timestamp
                    // counts intervals from the start: with a 10-second interval, index 3 is start
                    // plus 30 seconds.
                    var tuple = new TFD500DataTuple(start + interval * index, mode, rawData.Dequeue(rawLengthOfTuple), index);
                    // Only TemperatureAndHumidity readings carry a humidity value; otherwise the
                    // column is left empty.
                    var humidity = mode == TFD500MeasuringMode.TemperatureAndHumidity ? string.Format(CultureInfo.InvariantCulture, "  {0} %", tuple.Humidity) : string.Empty;
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,5}  {1}  {2,6:0.0} °C{3}", tuple.Index, tuple.Timestamp.ToString(TimeFormat, CultureInfo.InvariantCulture), tuple.Temperature, humidity));
                }
            }
            return 0;
        }

    }

}
