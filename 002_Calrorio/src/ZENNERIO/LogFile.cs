/*
 * Appends text lines to a log file, opening a StreamWriter for each entry and closing it at once
 * so the file is not held between writes. A bare file name is resolved against the working
 * directory captured when the instance is made; a path with a backslash is used as given.
 * Constructors create the file if missing, or delete and recreate it when asked. The write methods
 * return false instead of throwing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ZENNERIO
{
    /// <summary>
    /// Simple text log file writer.
    /// </summary>
    public class LogFile
    {
        /// <summary>
        /// Captured once per instance, so later changes to the process's current directory do not
        /// move the log.
        /// </summary>
        string strDefaultDirectoryLogPath = Environment.CurrentDirectory;

        private StreamWriter sw;
        private string m_strLogPath;


        private bool bool_timeStamp;
        #region Constructors

        /// <summary>
        /// Default Log File Constructor
        /// </summary>
        public LogFile()
        {
            LogPath = "Default.log";
            if (!File.Exists(LogPath))
            {
                // Opening in append mode and closing at once creates an empty file without
                // truncating any existing content.
                sw = new StreamWriter(LogPath, true);
                sw.Close();
            }
        }
        public LogFile( string strLogName )
        {
            LogPath = strLogName;


            if ( !File.Exists( LogPath ) ) {
                sw = new StreamWriter( LogPath, true );
                sw.Close();
            }
        }

        public LogFile( string strLogName, bool boolClearLog )
        {
            LogPath = strLogName;
            
            // When boolClearLog is false no file is created here; the first LogEntry call creates
            // it.
            if ( boolClearLog ) {
                ClearLogEntry();
            }
        }
        #endregion

        public string LogPath {
            get {
                // "app.log" becomes "<working dir>\app.log", while "C:\logs\app.log" is returned
                // unchanged.
                if ( m_strLogPath.IndexOf( '\\' ) == -1 )
                    return strDefaultDirectoryLogPath + "\\" + m_strLogPath;
                else
                    return m_strLogPath;
            }
            set {
                m_strLogPath = value;
            }
        }

        public bool TimeStamp {
            get {
                return bool_timeStamp;
            }
            set {
                bool_timeStamp = value;
            }
        }

        #region Public Methods
        public bool LogEntry( string strEntry )
        {
            try {
                sw = new StreamWriter( LogPath, true );
                // Timestamp is short date plus 12-hour "hh:mm:ss:fff" with milliseconds and no
                // AM/PM marker; the other overload uses ToLongTimeString, so the two formats
                // differ.
                if ( TimeStamp )
                    sw.WriteLine( DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString( "hh:mm:ss:fff" ) + " - " + strEntry );
                else
                    sw.WriteLine( strEntry );
                sw.Flush();
                sw.Close();
                return true;
            } catch ( Exception e ) {
                String str = e.Message;
                return false;
            }
        }

        public bool LogEntry( string strEntry, bool boolClearLog )
        {
            try {
                // Clearing before writing leaves this entry as the file's only line.
                if ( boolClearLog ) {
                    ClearLogEntry();
                }

                sw = new StreamWriter( LogPath, true );
                if ( TimeStamp )
                    sw.WriteLine( DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " - " + strEntry );
                else
                    sw.WriteLine( strEntry );
                sw.Flush();
                sw.Close();
                return true;
            } catch ( Exception e ) {
                String str = e.Message;
                return false;
            }
        }
        #endregion

        #region Private Methods
        private bool ClearLogEntry()
        {
            // Delete the file if it exists.
            try {
                if ( File.Exists( LogPath ) ) {
                    // Deleting and then recreating the file empties it.
                    File.Delete( LogPath );

                }

                sw = new StreamWriter( LogPath, true );
                sw.Close();

                return true;
            

            } catch ( Exception e ) {
                String str = e.Message;
                return false;
            }


        }

        #endregion
    }
}
