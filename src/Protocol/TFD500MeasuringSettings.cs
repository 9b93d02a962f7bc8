/*
 * Measuring mode and interval codes; each value travels to and from the device as a single digit
 * character.
 */
namespace IXSALIA.Journal.TFD500.Communication.Protocol
{
    public enum TFD500MeasuringMode
    {
        Temperature = 0,
        TemperatureAndHumidity = 1
    }


    public enum TFD500MeasuringInterval
    {
        _10Seconds = 0,
        _1Minute,
        _5Minutes
    }

}
