/*
 * Keeps reminders in a tab-separated text file under the user's local application data folder and
 * converts each line to a Reminder object and back. Load reads lines through a shared-read stream
 * and skips blank or unparsable ones. Save rewrites the whole set through a temporary file, Append
 * adds one line in place, and Remove rewrites the file without the lines whose first column
 * matches a given id. Writes try up to three times with a short pause and give up without raising.
 * Load returns an empty or partial list on error. Recurring reminders move their due time forward
 * by the TimeSpan that StepFor builds from a unit and a count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Mitaren.Reminders
{
    /// <summary>
    /// One saved reminder.
    ///  - DueUtc   : when it next fires (UTC — timezone-safe for recurrence math).
    ///  - Unit / Interval : how it repeats. Unit == None means a one-shot.
    ///  - Enabled  : whether the reminder is active.
    /// </summary>
    internal class Reminder
    {
        /// <summary>
        /// Key used by Remove, which matches it against the first column of each line; Save drops
        /// reminders whose Id is null or empty.
        /// </summary>
        public string Id;
        /// <summary>
        /// Only the raw ticks are written, so the DateTimeKind is lost on save; Parse rebuilds the
        /// value with Kind set to Utc.
        /// </summary>
        public DateTime DueUtc;
        public string Message;
        public RecurrenceUnit Unit;
        /// <summary>
        /// Number of units per step; zero or a negative value makes StepFor return zero, so the
        /// reminder does not recur even when Unit is set.
        /// </summary>
        public int Interval;
        /// <summary>
        /// Written as 1 or 0; when reading, any column value other than "0" counts as enabled, so
        /// legacy lines and appended lines come out enabled.
        /// </summary>
        public bool Enabled = true;

        /// <summary>True for a recurring reminder (has a real unit + positive interval).</summary>
        public bool IsRecurring { get { return Unit != RecurrenceUnit.None && Interval > 0; } }

        /// <summary>Step size of one recurrence, e.g. 2 weeks, 3 minutes.</summary>
        public TimeSpan Step() { return ReminderStore.StepFor(Unit, Interval); }

        /// <summary>
        /// Moves DueUtc forward by whole steps until it is in the future (relative to nowUtc),
        /// so a reminder that slipped past doesn't fire a burst of catch-up repeats.
        /// Returns false if the reminder is not recurring.
        /// </summary>
        public bool AdvancePast(DateTime nowUtc)
        {
            TimeSpan step = Step();
            // A zero step covers both a None unit and a non-positive interval; without this guard
            // the loop below could never move DueUtc past nowUtc.
            if (step <= TimeSpan.Zero) return false;
            // The do-while always adds at least one step, even when DueUtc is already ahead of
            // nowUtc. Example: due 10:00, step 1 hour, now 12:30 gives 11:00, 12:00, then 13:00;
            // due 14:00 at the same now gives 15:00.
            do { DueUtc += step; } while (DueUtc <= nowUtc);
            return true;
        }
    }

    /// <summary>
    /// Persists reminders to a TAB-separated text file in LocalApplicationData.
    /// Format per line: id \t dueUtcTicks \t recurrenceUnit \t recurrenceInterval \t enabled \t message
    /// (old 3-column lines are still read for backwards compatibility.)
    /// Full rewrites go to a .tmp file that then replaces the original, with a few retries.
    /// </summary>
    internal static class ReminderStore
    {
        internal static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mitaren", "reminders.txt");

        internal static TimeSpan StepFor(RecurrenceUnit unit, int interval)
        {
            // Weeks are built as 7 × interval days, so 2 weeks gives a 14-day TimeSpan; an unknown
            // unit yields zero, the same as None.
            if (interval <= 0) return TimeSpan.Zero;
            switch (unit)
            {
                case RecurrenceUnit.Minutes: return TimeSpan.FromMinutes(interval);
                case RecurrenceUnit.Hours:   return TimeSpan.FromHours(interval);
                case RecurrenceUnit.Days:    return TimeSpan.FromDays(interval);
                case RecurrenceUnit.Weeks:   return TimeSpan.FromDays(7.0 * interval);
                default:                     return TimeSpan.Zero;
            }
        }

        public static List<Reminder> Load()
        {
            var list = new List<Reminder>();
            try
            {
                // A missing file is the normal first-run case and yields an empty list.
                if (!File.Exists(FilePath)) return list;

                foreach (var line in ReadAllLinesShared(FilePath))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    var r = Parse(line);
                    if (r != null) list.Add(r);
                }
            }
            catch { }
            // Any read error is swallowed, so the caller gets the reminders parsed before the
            // failure, or none.
            return list;
        }

        private static Reminder Parse(string line)
        {
            var parts = line.Split('\t');
            // Id, ticks and at least one message column are required; Load drops shorter lines and
            // lines with non-numeric ticks.
            if (parts.Length < 3) return null;
            long ticks;
            if (!long.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks)) return null;

            var r = new Reminder
            {
                Id     = parts[0],
                DueUtc = new DateTime(ticks, DateTimeKind.Utc),
            };

            // Only a line with six or more columns is read as the current format; a line with
            // three to five columns takes the legacy branch, and everything from its third column
            // onward becomes the message.
            if (parts.Length >= 6)
            {
                // new format
                r.Unit     = ParseUnit(parts[2]);
                int interval;
                // A non-numeric interval leaves 0, which StepFor treats as no recurrence.
                int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out interval);
                r.Interval = interval;
                r.Enabled  = parts[4] != "0";
                r.Message  = parts[5];
            }
            else
            {
                // legacy 3-column format
                r.Unit     = RecurrenceUnit.None;
                r.Interval = 0;
                r.Enabled  = true;
                // The legacy message may contain tabs, so the columns after the ticks are joined
                // back together with tabs.
                r.Message  = string.Join("\t", parts, 2, parts.Length - 2);
            }
            return r;
        }

        private static string Serialize(Reminder r)
        {
            // Tabs and line breaks in the message become spaces, so the message cannot add extra
            // columns or extra lines.
            string msg = (r.Message ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
            return string.Join("\t",
                r.Id,
                r.DueUtc.Ticks.ToString(CultureInfo.InvariantCulture),
                UnitToString(r.Unit),
                r.Interval.ToString(CultureInfo.InvariantCulture),
                r.Enabled ? "1" : "0",
                msg);
        }

        private static string UnitToString(RecurrenceUnit u)
        {
            switch (u)
            {
                case RecurrenceUnit.Minutes: return "minutes";
                case RecurrenceUnit.Hours:   return "hours";
                case RecurrenceUnit.Days:    return "days";
                case RecurrenceUnit.Weeks:   return "weeks";
                default:                     return "none";
            }
        }

        private static RecurrenceUnit ParseUnit(string s)
        {
            // Matching trims and ignores case, so " Weeks " parses as Weeks; anything unknown
            // falls back to None.
            switch ((s ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "minutes": return RecurrenceUnit.Minutes;
                case "hours":   return RecurrenceUnit.Hours;
                case "days":    return RecurrenceUnit.Days;
                case "weeks":   return RecurrenceUnit.Weeks;
                default:        return RecurrenceUnit.None;
            }
        }

        public static void Save(IEnumerable<Reminder> reminders)
        {
            var lines = new List<string>();
            // A null sequence is saved as an empty file rather than skipped.
            if (reminders != null)
                foreach (var r in reminders)
                    if (r != null && !string.IsNullOrEmpty(r.Id))
                        lines.Add(Serialize(r));

            // Up to three attempts with 150 ms pauses; if all of them fail, the method returns
            // without raising.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    string dir = Path.GetDirectoryName(FilePath);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    string tmp = FilePath + ".tmp";
                    // The new content is written in full to the .tmp file before the original is
                    // deleted and .tmp is moved into its place.
                    File.WriteAllLines(tmp, lines);
                    if (File.Exists(FilePath))
                        File.Delete(FilePath);
                    File.Move(tmp, FilePath);
                    break;
                }
                catch { Thread.Sleep(150); }
            }
        }

        /// <summary>Appends a single one-shot reminder line without rewriting the whole file.</summary>
        public static void Append(string id, DateTime dueUtc, string message)
        {
            // Only Id, time and message are set, so the line carries unit none, interval 0 and
            // enabled 1, which makes it a one-shot reminder.
            string line = Serialize(new Reminder { Id = id, DueUtc = dueUtc, Message = message }) + Environment.NewLine;
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    string dir = Path.GetDirectoryName(FilePath);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    // FileShare.ReadWrite lets other handles keep the file open, matching the
                    // shared reads in ReadAllLinesShared; Append mode creates the file if it is
                    // missing.
                    using (var fs = new FileStream(FilePath, FileMode.Append, System.IO.FileAccess.Write, FileShare.ReadWrite))
                    using (var sw = new StreamWriter(fs))
                        sw.Write(line);
                    break;
                }
                catch { Thread.Sleep(100); }
            }
        }

        /// <summary>Removes lines by reminder id.</summary>
        public static void Remove(ICollection<string> ids)
        {
            if (ids == null || ids.Count == 0) return;
            // Reading, filtering and rewriting form one attempt, so each retry rereads the current
            // file contents.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    var keep = new List<string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var line in ReadAllLinesShared(FilePath))
                        {
                            if (string.IsNullOrWhiteSpace(line)) continue;
                            var parts = line.Split('\t');
                            // Only the first column is compared, so lines that Parse would reject
                            // are still kept unless their first column matches; blank lines are
                            // dropped.
                            if (parts.Length >= 1 && ids.Contains(parts[0])) continue;
                            keep.Add(line);
                        }
                    }
                    string tmp = FilePath + ".tmp";
                    File.WriteAllLines(tmp, keep);
                    if (File.Exists(FilePath)) File.Delete(FilePath);
                    File.Move(tmp, FilePath);
                    break;
                }
                catch { Thread.Sleep(150); }
            }
        }

        private static IEnumerable<string> ReadAllLinesShared(string path)
        {
            // Because the method is an iterator, it opens the file only when enumeration starts
            // and holds it until the loop ends or the enumerator is disposed; ReadWrite sharing
            // allows a concurrent Append.
            using (var fs = new FileStream(path, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
            {
                string line;
                while ((line = sr.ReadLine()) != null) yield return line;
            }
        }
    }
}
