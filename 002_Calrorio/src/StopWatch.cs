/*
 * Times a named operation from construction until Stop and formats the elapsed time as a short
 * message.
 */
using System;

namespace Calrorio
{
    public class StopWatch
    {
        string m_strName; 
        public DateTime StartTime;
        public DateTime EndTime;
        public TimeSpan Duration;
    
        public StopWatch(string strName)
        {
            m_strName = strName;
            StartTime = DateTime.Now;
        }

        /// <summary>
        /// Each call measures from construction, so repeated calls report growing totals;
        /// TotalMilliseconds is rounded to whole milliseconds, e.g. 1234.6 gives "name complete (
        /// 1235ms )".
        /// </summary>
        public string Stop()
        {
            EndTime = DateTime.Now;
            Duration = EndTime - StartTime;
            return m_strName + " complete ( " + Duration.TotalMilliseconds.ToString("0") + "ms )";
        }
    }
}
