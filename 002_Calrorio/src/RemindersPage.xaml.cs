/*
 * Keeps the reminders read from ReminderStore in a bound collection sorted by due time, and writes
 * the whole collection back after each add, firing or enabled toggle. A fifteen-second dispatcher
 * timer calls CheckDue, which shows a balloon for each enabled reminder past due. It then moves a
 * recurring reminder to its next time or disables a one-time one. Removal goes through
 * ReminderStore.Remove by id, not through a full save.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Mitaren.Reminders;

namespace Calrorio
{
    /// <summary>
    /// The reminders of reminders.txt (ReminderStore): list, add, pause, remove; while the program
    /// runs, a due reminder shows its balloon and a recurring one moves on to its next time.
    /// </summary>
    public partial class RemindersPage : Page
    {
        readonly ObservableCollection<ReminderItem> _items = new ObservableCollection<ReminderItem>();
        readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };

        public RemindersPage()
        {
            InitializeComponent();
            lstReminders.ItemsSource = _items;
            Load();
            _timer.Tick += (s, e) => CheckDue();
            _timer.Start();
        }

        void Load()
        {
            _items.Clear();
            foreach (var reminder in ReminderStore.Load().OrderBy(r => r.DueUtc))
                _items.Add(ReminderItem.FromModel(reminder));
        }

        void Save()
        {
            ReminderStore.Save(_items.Select(i => i.ToModel()));
        }

        /// <summary>Shows the reminders that are due; a recurring one moves on, a one-time one is done.</summary>
        public void CheckDue()
        {
            DateTime now = DateTime.UtcNow;
            bool changed = false;
            // ToList takes a snapshot so items can change inside the loop; a long-overdue reminder
            // still shows only one balloon per check.
            foreach (var item in _items.Where(i => i.Enabled && i.DueUtc <= now).ToList())
            {
                App.ShowReminderBalloon(item.Message);
                var model = item.ToModel();
                // False means there is no next time; the item stays in the list, disabled and
                // marked fired.
                if (model.AdvancePast(now))
                    item.DueUtc = model.DueUtc;
                else
                {
                    item.Enabled = false;
                    item.Fired = true;
                }
                changed = true;
            }
            if (changed)
                Save();
            // Refresh runs on every item each tick, not only on those that fired.
            foreach (var item in _items)
                item.Refresh();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Minutes must parse, so 1.5 gives a due time ninety seconds from now; a negative
            // value is accepted and fires on the next check.
            if (string.IsNullOrWhiteSpace(txtMessage.Text) || !double.TryParse(txtMinutes.Text, out double minutes))
                return;
            // A failed or negative interval becomes 0, and an unselected unit (index -1) becomes
            // the first unit.
            int.TryParse(txtInterval.Text, out int interval);
            var item = new ReminderItem
            {
                Id = Guid.NewGuid().ToString("N"),
                Message = txtMessage.Text.Trim(),
                DueUtc = DateTime.UtcNow.AddMinutes(minutes),
                Unit = (RecurrenceUnit)Math.Max(0, cmbUnit.SelectedIndex),
                Interval = Math.Max(0, interval)
            };
            item.Refresh();
            _items.Add(item);
            Save();
            txtMessage.Text = "";
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lstReminders.SelectedItem is ReminderItem item)
            {
                ReminderStore.Remove(new[] { item.Id });
                _items.Remove(item);
            }
        }

        private void Enabled_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is ReminderItem item)
            {
                item.Fired = false;
                item.Refresh();
                Save();
            }
        }
    }
}
