using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using EllaFen;

namespace Calrorio
{
    /// <summary>
    /// Keeps a window's position, size and state in the installation settings
    /// ("WindowState_" + id) and puts it back; one manager per window.
    /// </summary>
    public class WindowStateManager
    {
        static readonly List<WindowStateManager> Managers = new List<WindowStateManager>();
        /// <summary>
        /// Held weakly, so the static list does not keep closed windows alive. Dead entries are
        /// pruned on each GetManager.
        /// </summary>
        readonly WeakReference<Window> _window;

        public string WindowId { get; }

        WindowStateManager(Window window, string id)
        {
            _window = new WeakReference<Window>(window);
            WindowId = id;
        }

        /// <summary>
        /// The manager of the window (made on first call). With bTrack, the state is saved when the
        /// window closes and the saved state is applied now.
        /// </summary>
        public static WindowStateManager GetManager(Window window, string id = null, bool bTrack = false)
        {
            lock (Managers)
            {
                Managers.RemoveAll(m => m.GetWindow() == null);
                // One manager per window: a later call returns the existing one and ignores its id
                // and bTrack. Restore and save hooks are set up only when the manager is first
                // made.
                var manager = Managers.FirstOrDefault(m => m.GetWindow() == window);
                if (manager != null)
                    return manager;
                manager = new WindowStateManager(window, id ?? window.GetType().Name);
                Managers.Add(manager);
                if (bTrack)
                {
                    manager.RestoreWindowState();
                    window.Closing += (s, e) => manager.SaveWindowState();
                }
                return manager;
            }
        }

        public static IEnumerable<WindowStateManager> GetAllManagers()
        {
            lock (Managers)
                return Managers.Where(m => m.GetWindow() != null).ToList();
        }

        public Window GetWindow()
        {
            return _window.TryGetTarget(out Window window) ? window : null;
        }

        string SettingName => "WindowState_" + WindowId;

        public void SaveWindowState()
        {
            var window = GetWindow();
            if (window == null)
                return;
            // When maximized or minimized, the restore bounds are saved so the normal size
            // survives. A minimized window is stored as "Normal".
            Rect bounds = window.WindowState == System.Windows.WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            // Bounds that are empty, NaN or without size are not saved, so the last good value
            // stays.
            if (bounds.IsEmpty || double.IsNaN(bounds.Left) || bounds.Width <= 0 || bounds.Height <= 0)
                return;
            // Stored as left;top;width;height;state with invariant-culture numbers, for example
            // 100;50;800;600;Maximized.
            App.SaveInstallationSetting(SettingName, string.Join(";",
                bounds.Left.ToString(CultureInfo.InvariantCulture), bounds.Top.ToString(CultureInfo.InvariantCulture),
                bounds.Width.ToString(CultureInfo.InvariantCulture), bounds.Height.ToString(CultureInfo.InvariantCulture),
                window.WindowState == System.Windows.WindowState.Maximized ? "Maximized" : "Normal"));
        }

        /// <summary>Applies the saved bounds when they still lie on a screen of this machine.</summary>
        public void RestoreWindowState()
        {
            var window = GetWindow();
            string saved = App.GetInstallationSetting(SettingName, "");
            if (window == null || string.IsNullOrEmpty(saved))
                return;
            string[] parts = saved.Split(';');
            // Any malformed value leaves the window as it is.
            if (parts.Length != 5)
                return;
            double[] v = new double[4];
            for (int i = 0; i < 4; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return;
            var rect = new Rect(v[0], v[1], v[2], v[3]);
            // Skipped when the saved rectangle lies wholly outside the virtual screen area, for
            // example after a monitor was removed.
            if (!rect.IntersectsWith(new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight)))
                return;
            // Set to Normal first so the bounds apply to the normal size. Maximizing afterwards
            // keeps them as the restore bounds.
            window.WindowState = System.Windows.WindowState.Normal;
            window.Left = rect.Left;
            window.Top = rect.Top;
            window.Width = rect.Width;
            window.Height = rect.Height;
            if (parts[4] == "Maximized")
                window.WindowState = System.Windows.WindowState.Maximized;
        }

        /// <summary>Moves the window onto the screen, keeping its size within the screen's working area.</summary>
        public void MoveToScreen(WpfScreen screen)
        {
            var window = GetWindow();
            if (window == null || screen == null)
                return;
            var area = screen.WorkingArea;
            var state = window.WindowState;
            window.WindowState = System.Windows.WindowState.Normal;
            // ActualWidth and ActualHeight are 0 before the window is laid out, so the set size is
            // used then.
            window.Width = Math.Min(window.ActualWidth > 0 ? window.ActualWidth : window.Width, area.Width);
            window.Height = Math.Min(window.ActualHeight > 0 ? window.ActualHeight : window.Height, area.Height);
            window.Left = area.Left;
            window.Top = area.Top;
            // The earlier state comes back, and the new bounds are saved at once.
            window.WindowState = state;
            SaveWindowState();
        }
    }
}
