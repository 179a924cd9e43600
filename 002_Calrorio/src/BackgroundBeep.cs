/*
 * Plays console beeps on a background thread so callers don't block; Beep stores the tone in
 * shared fields and signals an auto-reset event that the looping thread waits on.
 */
using System.Threading;
using System;

namespace Calrorio
{
    public static class BackgroundBeep
    {
        static Thread _beepThread;
        static AutoResetEvent _signalBeep;
        private static int frequency;
        private static int duration;

        static BackgroundBeep()
        {
            frequency = 888;
            duration = 200;
            _signalBeep = new AutoResetEvent(false);
            _beepThread = new Thread(
                () =>
                {
                    while (true)
                    {
                        _signalBeep.WaitOne();
                        Console.Beep(frequency, duration);
                    }
                }, 1);
            _beepThread.IsBackground = true;
            _beepThread.Start();
        }
        public static void Beep(int f, int d)
        {
            frequency = f;
            duration = d;
            // Several Sets before the thread wakes yield only one beep.
            _signalBeep.Set();
        }

        public static void Beep()
        {
            // Reuses the last tone, initially 888 Hz for 200 ms.
            _signalBeep.Set();
        }
    }
}
