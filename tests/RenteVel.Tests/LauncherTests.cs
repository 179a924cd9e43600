/*
 * Exercises the launcher's data reset, its process monitor and its notification popup. The reset
 * test fills a temporary folder with a nested file and checks that ResetData empties the folder
 * but leaves it in place. The monitor tests drive the private OnPoll handler by reflection, so
 * each poll happens exactly when the test wants. They start a copy of sleep under the program's
 * name so the monitor can see it running, and they count the events raised. The form tests wrap
 * MitarenNotRunningContent in a NotificationForm, find its buttons by scanning HitTest, and
 * simulate clicks through Form's protected OnMouseClick.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RenteVel.Tests
{
    public class ResetTests
    {
        [Fact]
        public void ResetEmptiesTheDataFolderButKeepsIt()
        {
            // A fresh GUID in the folder name keeps repeated runs from sharing a folder.
            string dir = Path.Combine(Path.GetTempPath(), "rentevel-" + Guid.NewGuid().ToString("N"));
            // A nested subfolder holding a file checks that ResetData removes whole folder trees,
            // not just top-level files.
            Directory.CreateDirectory(Path.Combine(dir, "Cached Images", "a"));
            File.WriteAllText(Path.Combine(dir, "settings.xml"), "<Settings />");
            File.WriteAllText(Path.Combine(dir, "Cached Images", "a", "x.png"), "x");

            Program.ResetData(dir);

            Assert.True(Directory.Exists(dir));
            // The folder itself must survive, but both settings.xml and the Cached Images tree
            // must be gone.
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            // Deleting the folder sets up the missing-folder case below; the test fails if that
            // call throws.
            Directory.Delete(dir);
            Program.ResetData(dir); // a missing folder is left alone
        }
    }

    public class MonitorTests
    {
        /// <summary>
        /// OnPoll is the non-public handler, invoked here with a null sender and empty event args
        /// in place of a timer tick.
        /// </summary>
        static void Poll(MitarenRunningMonitor m) =>
            typeof(MitarenRunningMonitor).GetMethod("OnPoll", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(m, new object[] { null, EventArgs.Empty });

        // A process named as the program's assembly (Calrorio.exe): a copy of sleep.
        static Process StartFakeProgram()
        {
            // The file has no extension, so the running process takes the bare name Calrorio;
            // because the folder is shared between tests, the copy below overwrites any earlier
            // one.
            string exe = Path.Combine(Path.GetTempPath(), "rentevel-bin", "Calrorio");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.Copy("/bin/sleep", exe, true);
            // chmod +x marks the copy as executable before it is started; its argument of 30 keeps
            // it alive for about 30 seconds.
            Process.Start("chmod", "+x " + exe).WaitForExit();
            Process p = Process.Start(new ProcessStartInfo(exe, "30") { UseShellExecute = false });
            // The short pause lets the new process show up before the first poll looks for it.
            Thread.Sleep(200);
            return p;
        }

        [Fact]
        public void AbsenceAlertsOnceAfterGraceAndReturnFiresRunning()
        {
            int notRunning = 0, running = 0;
            // The second argument acts as the grace period in milliseconds: the 350 ms sleep below
            // passes 300, so the alert becomes due.
            using (MitarenRunningMonitor m = new MitarenRunningMonitor(50, 300))
            {
                m.MitarenNotRunning += (s, e) => notRunning++;
                m.MitarenRunning += (s, e) => running++;

                Poll(m);
                Assert.Equal(0, notRunning); // within grace
                Thread.Sleep(350);
                Poll(m);
                // A second poll while the program is still absent must not raise the alert again.
                Poll(m);
                Assert.Equal(1, notRunning); // one alert per absence

                // ResetNotificationState clears the alerted state, so the very next absent poll
                // alerts again and the count goes from 1 to 2.
                m.ResetNotificationState();
                Poll(m);
                Assert.Equal(2, notRunning);

                Process p = StartFakeProgram();
                try
                {
                    // The last poll saw the program absent, so this sighting counts as a return
                    // and raises MitarenRunning once; the next poll, with the program still up,
                    // adds nothing.
                    Poll(m);
                    Assert.Equal(1, running); // return after an absence
                    Poll(m);
                    Assert.Equal(1, running);
                }
                finally { p.Kill(); p.WaitForExit(); }

                // Kill and WaitForExit in the finally make sure the sleep copy has ended before
                // this poll, even if an assert failed.
                Poll(m);
                Assert.Equal(3, notRunning); // a new absence alerts again
            }
        }

        [Fact]
        public void FirstSightingDoesNotFireRunning()
        {
            int running = 0;
            Process p = StartFakeProgram();
            try
            {
                // With zero grace and the process already running before the monitor exists, both
                // polls see it without any earlier absence, so no return is reported.
                using (MitarenRunningMonitor m = new MitarenRunningMonitor(50, 0))
                {
                    m.MitarenRunning += (s, e) => running++;
                    Poll(m);
                    Poll(m);
                }
            }
            finally { p.Kill(); p.WaitForExit(); }
            // Checking after the using and finally blocks means events raised up to and during
            // Dispose are counted too.
            Assert.Equal(0, running);
        }
    }

    public class NotificationFormTests
    {
        /// <summary>
        /// Invokes the protected OnMouseClick with a single left click at the given point, so the
        /// form's own click handling runs without a real mouse.
        /// </summary>
        static void Click(Form f, Point at) =>
            typeof(Form).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(f, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });

        [Fact]
        public void ClickOnRestartRestartsAndCloses()
        {
            int restarts = 0;
            var content = new MitarenNotRunningContent(() => restarts++);
            using (var form = new NotificationForm(content))
            {
                form.Show();
                // The form's client area must match the size the content asks for.
                Assert.Equal(content.GetFormSize(), form.ClientSize);
                Rectangle bounds = form.ClientRectangle;

                Click(form, new Point(5, 5)); // no button there
                Assert.Equal(0, restarts);
                Assert.True(form.Visible);

                Point restart = FindButton(content, bounds, MitarenNotRunningContent.RestartAction);
                Click(form, restart);
                Assert.Equal(1, restarts);
                // The restart action runs the callback once and then hides the form.
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void DismissClosesWithoutRestart()
        {
            int restarts = 0;
            var content = new MitarenNotRunningContent(() => restarts++);
            using (var form = new NotificationForm(content))
            {
                form.Show();
                Click(form, FindButton(content, form.ClientRectangle, MitarenNotRunningContent.DismissAction));
                Assert.Equal(0, restarts);
                Assert.False(form.Visible);
                // HandleAction answers false for an action name the content does not know.
                Assert.False(content.HandleAction("unknown"));
            }
        }

        /// <summary>
        /// Walks the client rectangle on a 4-pixel grid, row by row from the top-left, and returns
        /// the first point whose HitTest gives the action; if none matches it throws, naming the
        /// missing button.
        /// </summary>
        static Point FindButton(INotificationContent content, Rectangle bounds, string action)
        {
            for (int y = bounds.Top; y < bounds.Bottom; y += 4)
                for (int x = bounds.Left; x < bounds.Right; x += 4)
                    if (content.HitTest(new Point(x, y), bounds) == action)
                        return new Point(x, y);
            throw new Exception("no " + action + " button");
        }
    }
}
