/*
 * Sends a firmware image to the device on a BackgroundWorker thread, and its public events forward
 * directly to that worker's progress and completion events. UpdateFirmware flushes the port,
 * switches the device into its bootloader, waits, raises the port timeouts, then streams the hex
 * file as length-prefixed frames, each of which must be answered with the single acknowledgement
 * byte 0x11. An exception thrown during the update ends the work and reaches
 * FirmwareUpdateCompleted subscribers through the Error property of the event arguments.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;

namespace IXSALIA.Journal.TFD500.Communication.FirmwareUpdate
{

    public class FirmwareUpdater
    {

        public const int WaitForStartingBootloaderInMs = 3 * 1000;
        /// <summary>
        /// Pause in milliseconds after sending each frame and again after reading its
        /// acknowledgement.
        /// </summary>
        public const int WaitBetweenFrames = 100;
        public const byte Ack = 0x11;

        /// <summary>
        /// Far longer than the port's normal 1 ms read timeout, so Read can wait for each
        /// acknowledgement byte.
        /// </summary>
        private const int ReadTimeoutForFirmwareUpdate = 2500;
        private const int WriteTimeoutForFirmwareUpdate = 250;


        public readonly FileInfo FirmwareFile;


        private readonly ITFD500 device;
        private BackgroundWorker updater;	
    

        public FirmwareUpdater(ITFD500 device, FileInfo firmwareFile)
        {
            this.device = device;

            FirmwareFile = firmwareFile;

            updater = new BackgroundWorker();
            updater.WorkerReportsProgress = true;
            updater.DoWork += new DoWorkEventHandler(Updater_DoWork);
        }


        public event ProgressChangedEventHandler ProgressChanged
        {
            add { updater.ProgressChanged += value; }
            remove { updater.ProgressChanged -= value; }
        }


        public event RunWorkerCompletedEventHandler FirmwareUpdateCompleted
        {
            add { updater.RunWorkerCompleted += value; }
            remove { updater.RunWorkerCompleted -= value; }
        }


        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException if an update started earlier is still
        /// running.
        /// </summary>
        public void Start()
        {
            updater.RunWorkerAsync();
        }


        private void Updater_DoWork(object sender, DoWorkEventArgs e)
        {
            UpdateFirmware();
        }


        private void UpdateFirmware()
        {

            try
            {
                device.ReadRemaining();
                device.StartBootloader();
            }
            catch (Exception ex)
            {
                throw new IOException("the bootloader could not get started", ex);
            }
            Thread.Sleep(WaitForStartingBootloaderInMs);

            try
            {
                device.ReadTimeout = ReadTimeoutForFirmwareUpdate;
                device.WriteTimeout = WriteTimeoutForFirmwareUpdate;

                // Discards whatever the device sent while the bootloader came up, so the next byte
                // read belongs to the first frame's acknowledgement.
                device.ReadRemaining();

                var rawFirmware = ReadFirmwareFile();

                int frameLength = 0;
                for (int index = 0; index < rawFirmware.Length; index += frameLength)
                {
                    // Progress is taken at each frame's start offset, so the first report is 0,
                    // and 100 is reported only after the loop.
                    int percent = (index * 100) / rawFirmware.Length;

                    // The first two bytes of each frame give the length of the rest, high byte
                    // first, and the +2 counts those two bytes. Example: 0x01 0x00 gives 256 + 2 =
                    // 258 bytes copied and sent, and the next frame starts 258 bytes later.
                    frameLength = (rawFirmware[index] * 256 + rawFirmware[index + 1]) + 2;
                    var frame = new byte[frameLength];
                    Array.Copy(rawFirmware, index, frame, 0, frameLength);

                    device.SendFrame(frame);
                    Thread.Sleep(WaitBetweenFrames);

                    var ack = device.Read();
                    Thread.Sleep(WaitBetweenFrames);

                    if (ack != Ack)
                    {
                        throw new IOException("Das Firmware-Update konnte nicht durchgeführt werden.");
                    }

                    updater.ReportProgress(percent);
                }

                Thread.Sleep(WaitForStartingBootloaderInMs);
                device.ReadRemaining();
            }
            finally
            {
                // Runs even when a frame fails, so later commands go back to the port's short
                // default timeouts.
                device.ReadTimeout = TFD500.ReadTimeoutInMsForSerialPort;
                device.WriteTimeout = TFD500.WriteTimeoutInMsForSerialPort;
            }

            updater.ReportProgress(100);
        }


        private byte[] ReadFirmwareFile()
        {
            byte[] rawFirmware = null;

            if (!File.Exists(FirmwareFile.FullName))
            {
                throw new FileNotFoundException(FirmwareFile.FullName);
            }

            string firmwareHexString;
            using (var firmwareReader = new StreamReader(FirmwareFile.FullName))
            {
                firmwareHexString = firmwareReader.ReadToEnd();
            }

            // Two hex characters make one byte, e.g. "1A" gives 26; an odd trailing character is
            // dropped by the integer division, and any line break or non-hex character makes
            // byte.Parse throw FormatException.
            rawFirmware = new byte[firmwareHexString.Length / 2];
            for (int charIndex = 0; charIndex < firmwareHexString.Length / 2; charIndex += 1)
            {
                rawFirmware[charIndex] = byte.Parse(firmwareHexString.Substring(charIndex * 2, 2), NumberStyles.AllowHexSpecifier);
            }

            return rawFirmware;
        }

    }

}
