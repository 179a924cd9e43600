/*
 * Wraps a Reminder for data binding. FromModel copies a model and derives Fired; ToModel copies
 * every field back except Fired. Glyph, ScheduleText and StatusText are computed from the schedule
 * fields. Only Enabled and StatusText raise PropertyChanged, and StatusText changes only inside
 * Refresh. Callers therefore call Refresh after editing fields or as time passes.
 */
using System;
using System.ComponentModel;
using Mitaren.Reminders;

namespace Calrorio
{
    public class ReminderItem : INotifyPropertyChanged
    {
        public string Id { get; set; }
        public string Message { get; set; }

        public DateTime DueUtc { get; set; }
        internal RecurrenceUnit Unit { get; set; }
        /// <summary>
        /// Together with Unit, a positive value makes the item recurring; zero or a negative value
        /// keeps it one-shot even when a unit is set.
        /// </summary>
        public int Interval { get; set; }

        private bool _enabled = true;
        public bool Enabled
        {
            get { return _enabled; }
            // Notifies only Enabled; StatusText and the CanToggle display keep their old values
            // until Refresh runs.
            set { _enabled = value; Notify("Enabled"); }
        }

        public bool Fired { get; set; }

        // recurring can always toggle (re-enable); only a fired one-shot is locked.
        public bool IsRecurring => Unit != RecurrenceUnit.None && Interval > 0;
        public bool CanToggle => IsRecurring || !Fired;

        internal Reminder ToModel() => new Reminder
        {
            Id = Id, Message = Message, DueUtc = DueUtc,
            Unit = Unit, Interval = Interval, Enabled = Enabled
        };

        internal static ReminderItem FromModel(Reminder r)
        {
            var item = new ReminderItem
            {
                Id = r.Id,
                Message = r.Message,
                DueUtc = r.DueUtc,
                Unit = r.Unit,
                Interval = r.Interval,
                Enabled = r.Enabled,
                // A one-shot that's been disabled = already fired.
                Fired = !r.IsRecurring && !r.Enabled
            };
            item.Refresh();
            return item;
        }

        public string Glyph
        {
            // Picks one of two icon glyphs depending on whether the reminder recurs.
            get { return IsRecurring ? "\uE117" : "\uE787"; }
        }

        public string ScheduleText
        {
            get
            {
                if (!IsRecurring) return "One-time";
                string unit = UnitName(Unit, Interval);
                // Example: Hours with Interval 1 gives "Every hour"; Days with Interval 3 gives
                // "Every 3 days".
                return Interval == 1 ? "Every " + unit : "Every " + Interval + " " + unit;
            }
        }

        private string _statusText;
        public string StatusText
        {
            get { return _statusText; }
            private set { _statusText = value; Notify("StatusText"); }
        }

        public void Refresh()
        {
            // Raised first because CanToggle has no setter of its own and depends on Fired and the
            // schedule.
            Notify("CanToggle");

            if (Fired) { StatusText = "Fired at " + DueUtc.ToLocalTime().ToString("MMM d, h:mm tt"); return; }
            if (!Enabled) { StatusText = "Paused"; return; }

            var local = DueUtc.ToLocalTime();
            double secs = (DueUtc - DateTime.UtcNow).TotalSeconds;
            // An overdue time is clamped to zero, so it reads "in 0s" rather than a negative
            // count.
            if (secs < 0) secs = 0;

            string when;
            // Example: 90 seconds left gives "in 2 min" (1.5 rounds to 2), and 0.4 seconds gives
            // "in 1s" by rounding up. From one hour on, the local calendar date chooses between
            // today, tomorrow and a full date.
            if (secs < 60) when = "in " + (int)Math.Ceiling(secs) + "s";
            else if (secs < 3600) when = "in " + (int)Math.Round(secs / 60) + " min";
            else if (local.Date == DateTime.Today) when = "today " + local.ToString("h:mm tt");
            else if (local.Date == DateTime.Today.AddDays(1)) when = "tomorrow " + local.ToString("h:mm tt");
            else when = local.ToString("ddd, MMM d, h:mm tt");

            StatusText = "Next: " + when;
        }

        private static string UnitName(RecurrenceUnit u, int interval)
        {
            bool plural = interval != 1;
            switch (u)
            {
                case RecurrenceUnit.Minutes: return plural ? "minutes" : "minute";
                case RecurrenceUnit.Hours: return plural ? "hours" : "hour";
                case RecurrenceUnit.Days: return plural ? "days" : "day";
                case RecurrenceUnit.Weeks: return plural ? "weeks" : "week";
                // Any unit other than the four listed, including None, yields an empty string.
                default: return "";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Notify(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
