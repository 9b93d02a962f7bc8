using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using IXSALIA.Journal.TFD500.Communication.FirmwareUpdate;
using IXSALIA.Journal.TFD500.Stubs;
using Xunit;

namespace IXSALIA.Journal.TFD500.Communication.Tests
{

    public class FirmwareUpdaterTests
    {

        /// <summary>
        /// Runs an update of the file against a stand-in and gives the completed event's Error,
        /// the progress reported and the bytes the stand-in received.
        /// </summary>
        private static Exception Update(FileInfo firmwareFile, ConcurrentBag<int> progress, out byte[] receivedFirmware)
        {
            var port = TFD500Tests.NewPort();
            using (var device = new TFD500Device(port, null))
            using (var tfd500 = new TFD500(port))
            {
                var updater = new FirmwareUpdater(tfd500, firmwareFile);
                var completed = new ManualResetEventSlim();
                Exception error = null;
                updater.ProgressChanged += (sender, e) => progress.Add(e.ProgressPercentage);
                updater.FirmwareUpdateCompleted += (sender, e) =>
                {
                    error = e.Error;
                    completed.Set();
                };

                updater.Start();
                Assert.True(completed.Wait(TimeSpan.FromSeconds(30d)));
                receivedFirmware = device.ReceivedFirmware;
                return error;
            }
        }


        [Fact]
        public void SendsEveryFrameOfTheFile()
        {
            // Two frames: 4 bytes, then 1 byte, each behind its 2-byte length.
            var firmwareFile = new FileInfo(Path.GetTempFileName());
            File.WriteAllText(firmwareFile.FullName, "0004DEADBEEF000142");
            var progress = new ConcurrentBag<int>();

            Assert.Null(Update(firmwareFile, progress, out var receivedFirmware));
            Assert.Equal(Convert.FromHexString("0004DEADBEEF000142"), receivedFirmware);
            // Progress events come on the thread pool, so the last may still be on its way.
            Assert.True(SpinWait.SpinUntil(() => progress.Contains(100), 5000));
            Assert.InRange(progress.Max(), 0, 100);
        }


        [Fact]
        public void MissingFileEndsWithFileNotFound()
        {
            var firmwareFile = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hex"));

            Assert.IsType<FileNotFoundException>(Update(firmwareFile, new ConcurrentBag<int>(), out _));
        }

    }

}
