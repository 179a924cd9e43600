/*
 * Internal enumeration of recurrence units; None is 0, so it is the default.
 */
namespace Mitaren.Reminders
{
    internal enum RecurrenceUnit { None, Minutes, Hours, Days, Weeks }
}
