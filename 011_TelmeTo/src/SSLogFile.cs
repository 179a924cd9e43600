/*
 * Provides a text log bound to one path, plus static file helpers. Each instance write opens the
 * file in append mode, writes one line (optionally prefixed with the local date and time), then
 * closes it, so nothing stays open between entries. GetLogEntries reads the lines back. The writer
 * field is reassigned by every write and by the private clearing step. The static methods take
 * their own paths and use no instance state.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace TelmeTo
{
    public class SSLogFile
    {
        bool bool_timeStamp = true; //default timestamp enabled
        StreamWriter sw;
        StreamReader sr;
        String m_strLogPath;

        public String LogPath
        {
            get { return m_strLogPath; }
            set { m_strLogPath = value; }
        }
        public bool TimeStamp
        {
            get { return bool_timeStamp; }
            set { bool_timeStamp = value; }
        }
        

        /// <summary>
        /// Returns each line of the file at LogPath, or an empty list when no file exists there;
        /// the reader detects encoding from a byte order mark. On any exception, the lines read so
        /// far are kept and one line describing the failure is appended, so callers always get a
        /// list rather than an exception.
        /// </summary>
        public System.Collections.Generic.List<String> GetLogEntries()
        {
            System.Collections.Generic.List<String> strcolReturn =
                new System.Collections.Generic.List<string>();
            try
            {
                if (!File.Exists(LogPath))
                {
                    return strcolReturn;
                }
                using (StreamReader sr = new StreamReader(LogPath, true))
                {
                    String strLine = null;
                    do
                    {
                        strLine = sr.ReadLine();
                        if (strLine != null)
                        {
                            strcolReturn.Add(strLine);
                        }
                    } while (strLine != null);
                    sr.Close();
                }
                return strcolReturn;
            }
            catch (Exception ex)
            {
                String strError = "failure loading " + LogPath + ":" + ex.Message;
                strcolReturn.Add(strError);
                return strcolReturn;
            }
        }

        /// <summary>
        /// Only stores the path; no file is touched until the first write or read.
        /// </summary>
        public SSLogFile(String strLogName, bool boolClearLog)
        {
            LogPath = strLogName;
            
        }
        

        /// <summary>
        /// Appends one line to the file at LogPath, creating it if needed, and returns false
        /// instead of throwing on any failure.
        /// </summary>
        public bool LogEntry(String strEntry)
        {
            // logging method
            try
            {
                // Locking on the instance keeps concurrent callers of this overload from using the
                // writer field at the same time.
                lock (this)
                {
                    // open file
                    sw = new StreamWriter(LogPath, true);

                    // write entry
                    if (TimeStamp == true)
                    {
                        sw.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " - " + strEntry);
                    }
                    else
                    {
                        sw.WriteLine(strEntry);
                    }
                    // flush
                    sw.Flush();

                    // close file
                    sw.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                String err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Same append as the other overload, but when boolClearLog is true the file is emptied
        /// first, so the log then holds only this entry. The result of the clearing step is
        /// ignored, so the write is still attempted after a failed clear.
        /// </summary>
        public bool LogEntry(String strEntry, bool boolClearLog)
        {
            // logging method
            try
            {
                if (boolClearLog == true)
                {
                    ClearLogEntry();
                }
                // open file
                sw = new StreamWriter(LogPath, true);

                // write entry
                if (TimeStamp == true)
                {
                    sw.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " - " + strEntry);
                }
                else
                {
                    sw.WriteLine(strEntry);
                }
                // flush
                sw.Flush();

                // close file
                sw.Close();
                return true;
            }
            catch (Exception ex)
            {
                String err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Empties the log by deleting the file and then creating a zero-length one with an
        /// append-mode writer that writes nothing; returns false on any exception.
        /// </summary>
        private bool ClearLogEntry()
        {
            try
            {
                // if log file exists, delete it
                if (File.Exists(LogPath))
                {
                    File.Delete(LogPath);
                }
                // write an empty file
                sw = new StreamWriter(LogPath, true);
                // close file
                sw.Close();
                return true;
            }
            catch (Exception ex)
            {
                String err = ex.Message;
                sw.Close();
                return false;
            }
        }

        /// <summary>
        /// Reads a whole file as one string, detecting encoding from a byte order mark; unlike the
        /// instance methods, exceptions such as a missing file reach the caller.
        /// </summary>
        public static string ReadFileIntoString(string strFileName)
        {
            using (StreamReader sr = new StreamReader(strFileName, true))
            {
                string strcFileString = sr.ReadToEnd();
                sr.Close();
                return strcFileString;
            }
        }

        /// <summary>
        /// Replaces any existing content, and WriteLine adds a line terminator after strText.
        /// </summary>
        public static void WriteTextFile(string strFileName, string strText)
        {
            using (StreamWriter sw = new StreamWriter(strFileName, false))
            {
                sw.WriteLine(strText);
                sw.Close();
            }
        }
        public static void WriteLogFileEntry(string strFileName, string strText)
        {
            bool boolNewFile = false;
            // Existence has to be checked before the writer opens the file, because opening in
            // append mode creates the file.
            if (!File.Exists(strFileName))
            {
                boolNewFile = true; // so we can set creation time for a new file
            }
            using (StreamWriter sw = new StreamWriter(strFileName, true))
            {
                sw.WriteLine(strText);
                sw.Close();
            }
            if (boolNewFile)
            {
                // Set only when this call created the file, so an existing log keeps its original
                // creation time.
                System.IO.File.SetCreationTime(strFileName, DateTime.Now);
            } 
        }

        /// <summary>
        /// Builds a multi-line report, adding each section only when its value is present: message,
        /// caller data, source, target site, the first inner exception with its stack trace, the
        /// message alone of a second-level inner exception, then the stack trace. If building
        /// fails, for example when ex is null, the text built so far is returned with that
        /// failure's message appended.
        /// </summary>
        public static string FormatExceptionForLogging(Exception ex, string strCallingFunctionData)
        {
            string strReturnStr = "***Exception: ";
            try
            {
                strReturnStr += ex.Message + "\r\n";
                if (!string.IsNullOrEmpty(strCallingFunctionData))
                {
                    strReturnStr += "\r\nCalling function data: " + strCallingFunctionData;
                }
                if (null != ex.Source)
                {
                    strReturnStr += "\r\nSource: " + ex.Source.ToString();
                }
                if (null != ex.TargetSite)
                {
                    strReturnStr += "\r\nTargetSite: " + ex.TargetSite.ToString();
                }
                if (null != ex.InnerException)
                {
                    strReturnStr += "\r\nInner Exception: " + ex.InnerException.Message +
                        "\r\n\r\nInner Exception Stack trace:" + ex.InnerException.StackTrace + "\r\n\r\n";
                    if (null != ex.InnerException.InnerException)
                    {
                        strReturnStr += "\r\nInner Inner Exception: " + ex.InnerException.InnerException.Message;
                    }
                }
                if (null != ex.StackTrace)
                {
                    strReturnStr += "\r\n\r\nStackTrace:" + ex.StackTrace;
                }
                return strReturnStr;
            }
            catch (Exception exx)
            {
                strReturnStr += "\r\n" + exx.Message;
                return strReturnStr;
            }
        }
    }
}
