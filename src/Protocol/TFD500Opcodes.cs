/*
 * Names the command codes of the TFD500 protocol, giving each operation one fixed integer value.
 */
namespace IXSALIA.Journal.TFD500.Communication.Protocol
{
	/// <summary>
	/// Backed by int, so a cast turns each member into its code and a known code back into its
	/// member.
	/// </summary>
	public enum TFD500Opcodes: int
	{
		StartSendingLoggedData   = 0x53,
		StopSendingLoggedData    = 0x45,
		DeleteLoggedData         = 0x52,
		ReadFlashPage            = 0x46,
		SetMeasuringMode         = 0x43,
		SetMeasuringInterval     = 0x49,
		SetTime                  = 0x54,
		ReadIsMeasuringActive    = 0x61,
		ReadFirmwareVersion      = 0x76,
		ReadConfiguration        = 0x6F,
		ReadLoggingDataProperties  = 0x64,
		PerformFactoryReset      = 0x58,
		StartBootloader          = 0x21,
	}
}
