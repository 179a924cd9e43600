/*
 * Passes log messages to handlers that the host assigns. Each of the four static methods forwards
 * its arguments to the matching callback property, and when that callback is unset the call does
 * nothing.
 */
using System;

namespace EllaFen
{
    public static class MitarenLogger
    {
        public static Action<string> LogEventCallback { get; set; }
        public static Action<Exception, string> LogExceptionCallback { get; set; }
        public static Action<string> LogCommandCallback { get; set; }
        public static Action<string> LogActivityCallback { get; set; }

        public static void LogEvent(string message)
        {
            LogEventCallback?.Invoke(message);
        }
        public static void LogCommand(string message)
        {
            LogCommandCallback?.Invoke(message);
        }
        public static void LogActivity(string message)
        {
            LogActivityCallback?.Invoke(message);
        }
        /// <summary>
        /// The context defaults to null and reaches the exception callback unchanged.
        /// </summary>
        public static void LogException(Exception ex, string context = null)
        {
            LogExceptionCallback?.Invoke(ex, context);
        }

    }
}
