/*
 * Enumerations for network interface types and wake result statuses; Unknown and AlreadyOnline are
 * the zero defaults.
 */
namespace Calrorio.WakeOnLan
{
    public enum NicType
    {
        Unknown,
        Ethernet,
        WiFi
    }

    public enum WakeResultStatus
    {
        AlreadyOnline,
        Woke,
        TimedOut,
        NoMacKnown,
        DoNotDisturb,
        Failed
    }
}
