/*
 * Operations the program uses to talk to the device: raw frame and single-byte access for the
 * firmware updater, and typed commands for logged data, measuring settings, clock time and flash
 * pages. The timeouts are in milliseconds and can be changed while connected.
 */
using IXSALIA.Journal.TFD500.Communication.Protocol;
using System;

namespace IXSALIA.Journal.TFD500.Communication
{

    public interface ITFD500 : IDisposable
    {

        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }

        bool IsConnected();
        void SendFrame(byte[] frame);
        byte Read();
        void ReadRemaining();
        void ReadLoggingProperties(out DateTime startingTimeOfDataLogging, out int amountOfLoggedDataTuples);
        void DeleteLoggedData();
        bool IsMeasuringActive();
        void SetMeasuringMode(TFD500MeasuringMode measuringMode);
        void SetMeasuringInterval(TFD500MeasuringInterval measuringInterval);
        void SetTime(DateTime time);
        TFD500Configuration GetConfiguration();
        string GetFirmwareVersion();
        TFD500FlashPage ReadFlashPage(int pageIndex);
        void PerformFactoryReset();
        void StartBootloader();

    }

}
