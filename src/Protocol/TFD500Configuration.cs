/*
 * Parses the 24-character configuration answer into measuring mode, interval and device clock
 * time. Mode is the digit at index 1, interval the digit at index 4, and the 17-character time
 * text fills indexes 7 to 23, which TFD500Time decodes. GetIntervalAsTimeSpan maps the interval
 * code to a duration.
 */
using System;
using IXSALIA.Journal.TFD500.Communication.Utils;

namespace IXSALIA.Journal.TFD500.Communication.Protocol
{
    public class TFD500Configuration
    {

        private const int RawConfigurationLength = 24;
        private const int MeasuringModeIndex = 1;
        private const int MeasuringIntervalIndex = 4;
        private const int TimeIndex = 7;


        public readonly TFD500MeasuringMode MeasuringMode;
        public readonly TFD500MeasuringInterval MeasuringInterval;
        public readonly DateTime Time;


        public TFD500Configuration(char[] rawConfiguration)
        {
            if (rawConfiguration.Length != RawConfigurationLength)
            {
                throw new ArgumentException("the length of the raw configuration is invalid");
            }

            // The digits are cast without a range check, so an undefined value such as 7 is stored
            // as it is; GetIntervalAsTimeSpan then throws InvalidOperationException for it.
            this.MeasuringMode = (TFD500MeasuringMode)CharUtils.ConvertCharToInt(rawConfiguration[MeasuringModeIndex]);
            this.MeasuringInterval = (TFD500MeasuringInterval)CharUtils.ConvertCharToInt(rawConfiguration[MeasuringIntervalIndex]);

            var rawTime = new char[TFD500Time.CharLength];
            Array.Copy(rawConfiguration, TimeIndex, rawTime, 0, TFD500Time.CharLength);
            var time = new TFD500Time(rawTime);
            this.Time = time.Time;
        }


        public TimeSpan GetIntervalAsTimeSpan()
        {
            switch (MeasuringInterval)
            {
                case TFD500MeasuringInterval._10Seconds:
                    return TimeSpan.FromSeconds(10d);
                case TFD500MeasuringInterval._1Minute:
                    return TimeSpan.FromMinutes(1d);
                case TFD500MeasuringInterval._5Minutes:
                    return TimeSpan.FromMinutes(5d);
                default:
                    throw new InvalidOperationException();
            }
        }

    }

}
