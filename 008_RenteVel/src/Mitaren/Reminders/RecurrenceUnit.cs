/*
 * Names the units a recurrence can count in; None is zero, the enum's default.
 */
using System.Xml.Serialization;

namespace Mitaren.Reminders
{
    internal enum RecurrenceUnit
    {
        None,
        Minutes,
        Hours,
        Days,
        Weeks
    }
}
