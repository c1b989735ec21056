/*
 * Writes timestamped log lines for the Experience Center to a single file, gated by a level
 * threshold and by ECUtil.getPreviewLogs. The static Log overloads pass to WriteLogEntry, which
 * builds one string from the time, level name, optional source and, for the exception overloads,
 * exception details. WriteLogMessageToFile on the lazily created singleton then appends that
 * string under a static lock, restarting the file once it reaches the size limit. The
 * parameterless Log writes a divider line between runs.
 */
namespace DorreVan.EC.ECLibrary
{
    using System;
    using System.IO;
	using DorreVan.Common.Utility.Logging;

    /// <summary>
    /// File logger of the Experience Center.
    /// </summary>
    public sealed class ECLogger
    {
        // Members
        private int numberOfMessagesWritten;


        // Attributes
        private static string CRLF = "\r\n";
        /// <summary>
        /// Level used by the overloads that take none. The value 2 is INFO, which passes the file
        /// threshold.
        /// </summary>
        private static int DefaultLoggingLevel = 2;
        /// <summary>
        /// Entries with a level above this are dropped. With 2, DEBUG (3) and TRACE (4) never reach
        /// the file, while ERROR, WARN and INFO do.
        /// </summary>
        private static int DefaultLoggingFileLevel = 2;
		/// <summary>
		/// One static lock is shared by all writes, so concurrent callers append to the file one
		/// message at a time.
		/// </summary>
		private static readonly object ECLoggerLock = new object();

        /// <summary>
        /// Private constructor to force the use of the Singleton design pattern.
        /// </summary>
        private ECLogger()
        {
        }

        //
        // Our Singleton accessor
        //
        public static ECLogger GetInstance()
        {
            // Every call returns the same instance, the one created by NestedECLogger.
            return NestedECLogger.logger;
        }

        /// <summary>
        /// Holder class whose static constructor creates the logger. The runtime runs that
        /// constructor once, at the first access to logger, so creation is lazy and happens on one
        /// thread only.
        /// </summary>
        class NestedECLogger
        {
            //
            // Static initialization (done at first reference)
            //
            static NestedECLogger()
            {
                logger = new ECLogger();   // this implementation supports a thread safe construction AND initialization
            }

            public NestedECLogger()
            {
            }

            internal static readonly ECLogger logger;
        }
        
        /// <summary>
        /// Allowable logging levels.
        /// </summary>
        public enum LoggingLevels
        {
            ERROR = 0,
            WARN = 1,
            INFO = 2,
            DEBUG = 3,
            TRACE = 4
        }
        
		#region Public members and methods

        public static void Log(int level, string source, string message)
        {
            WriteLogEntry(level, source, message);
        }
        
        public static void Log(int level, string message)
        {
            WriteLogEntry(level, null, message);
        }

        public static void Log(string message)
        {
            WriteLogEntry(DefaultLoggingLevel, null, message);
        }
        
        public static void Log(int level, string source, string message, Exception exception)
        {
            WriteLogEntry(level, source, message, exception);
        }
        
        public static void Log(int level, string message, Exception exception)
        {
            WriteLogEntry(level, null, message, exception);
        }

        public static void Log(string message, Exception exception)
        {
            WriteLogEntry(DefaultLoggingLevel, null, message, exception);
        }

        /// <summary>
        /// Writes the divider line. Unlike the other overloads it takes no level or message.
        /// </summary>
        public static void Log()
        {
            WriteLogEntryMark();
        }

        public int NumberOfMessagesWritten
        {
            get { return this.numberOfMessagesWritten; }
            // The property is read-only in effect, because assigning to it always throws
            // UnauthorizedAccessException.
            set { throw new System.UnauthorizedAccessException(); }
        }

        #endregion

		#region Internal members and methods

		private static void WriteLogEntry(int level, string source, string message)
		{
            // 
            // Write a log entry with no exception data
            //
            if (level > DefaultLoggingFileLevel)
                return;

			string msg = null;
            // A null, empty or whitespace-only source is left out, giving "time level message"
            // instead of "time level source message".
            if (source == null || source.Trim().Length <= 0)
            {
                msg = GetFormattedTimeOfDay() + " " + GetLoggingLevelName(level) + " " + message;
            }
            else
            {
                msg = GetFormattedTimeOfDay() + " " + GetLoggingLevelName(level) + " " + source + " " + message;
            }
            ECLogger logger = GetInstance();

            logger.WriteLogMessageToFile(level, msg);
        }
        
        /// <summary>
        /// Uses the same prefix as the plain overload. The exception text is appended directly
        /// after the message, with no separator. A null exception gives the same output as the
        /// plain overload.
        /// </summary>
        private static void WriteLogEntry(int level, string source, string message, Exception exception)
        {
            //
            // Write a log entry WITH exception data
            //
            if (level > DefaultLoggingFileLevel)
                return;

            ECLogger logger = GetInstance();
            string prefix = null, msg = null, padding = null;
            if (source == null || source.Trim().Length <= 0)
            {
                prefix = GetFormattedTimeOfDay() + " " + GetLoggingLevelName(level) + " ";
            }
            else
            {
                prefix = GetFormattedTimeOfDay() + " " + GetLoggingLevelName(level) + " " + source + " ";
            }
            msg = prefix + message;
            // Continuation lines are indented by blanks as long as the prefix, so they line up
            // under the message. For example, a 24-character prefix gives 24 leading spaces.
            padding = GetPrefixBlanks(prefix.Length);
            if (exception != null)
            {
                msg = msg + exception.Message + CRLF;
                msg = msg + padding + "Source:[" + exception.Source + "]" + CRLF;
                if (exception.StackTrace != null)
                {
                    msg = msg + padding + "StackTrace:[" + exception.StackTrace + "]" + CRLF;
                }
                if (exception.InnerException != null)
                {
                    // Inner exceptions don't show the upstream portion of the stack trace,
                    // such as the private member field that threw the inner exception, so
                    // you should expect this to be somewhat minimal.
                    msg = msg + padding + exception.InnerException.Message + CRLF;
                    // The inner source ends without CRLF unless a stack trace follows it. The
                    // final line break is added by WriteLogMessageToFile.
                    msg = msg + padding + exception.InnerException.Source;
                    if (exception.InnerException.StackTrace != null)
                    {
                        msg = msg + CRLF + padding + exception.InnerException.StackTrace;
                    }
                }
            }

            logger.WriteLogMessageToFile(level, msg);
        }
        
        private static void WriteLogEntryMark()
        {
            // 
            // Write some kind of divider to separate out the log entries
            // made by distinct problem runs of an app
            //
            string msg = GetFormattedTimeOfDay() + " " + "********";
            ECLogger logger = GetInstance();

            // Level -1 is below the threshold, so the divider always passes the level check but
            // still depends on getPreviewLogs.
            logger.WriteLogMessageToFile(-1, msg);
        }


        private void WriteLogMessageToFile(int level, string message)
        {
            // The level is checked again here because WriteLogEntryMark calls this method
            // directly. Nothing is written unless ECUtil.getPreviewLogs returns true.
            if (level > DefaultLoggingFileLevel
				|| !ECUtil.getPreviewLogs())	// Call ECUtil  to see if we're previewing logs.
				return;

			FileStream f = null;
			StreamWriter write = null;
			try
			{
				lock (ECLoggerLock)
				{
					// The directory is checked inside the lock on every write, so a deleted log
					// folder is created again.
					VerifyLoggingDirectory(ECConstants.default_ECInternalLogDirectory);
					FileInfo fileInfo = new FileInfo(ECConstants.default_ECInternalLogFile);

					//
					// If current file does not exist, create it and output one log message
					//
					if (!fileInfo.Exists)
					{
						// A missing file is created holding only this message, and the method
						// returns early. The finally block then closes the writer a second time.
						write = fileInfo.CreateText();
						write.Write(message + CRLF);
						this.numberOfMessagesWritten++;
						write.Close();
						return;
					}

					//
					// If current file has grown beyond our max limit, open in truncate mode
					// otherwise, open in append mode.  Either way, create a stream writer
					// so that we may write into it.

					if (fileInfo.Length >= ECConstants.default_MaximumLogFileSize)
					{
						// Truncate empties the file before this write, so an oversized log
						// restarts with the current message instead of keeping older entries.
						f = new FileStream(fileInfo.ToString(), FileMode.Truncate, FileAccess.Write);
					}
					else
					{
						f = new FileStream(fileInfo.ToString(), FileMode.Append, FileAccess.Write);
					}
					write = new StreamWriter(f);
					write.Write(message + CRLF);
					// The counter is per instance. Writes go through the singleton, so it counts
					// every message the logger has written to the file.
					this.numberOfMessagesWritten++;
					write.Close();
					f.Close();
				}
			}
			catch (System.Exception ex)
			{
                // When HandleException returns true, the exception is rethrown. Otherwise the
                // error and the unwritten message are printed to the console.
                if (DorreVan.Common.Utility.Logging.Log.HandleException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType))
					throw;
				System.Console.WriteLine("Exception: " + ex.Message);
				System.Console.WriteLine(message);
			}
			finally
			{
				// Releases the streams when an exception cut the write short. On the normal path
				// they were already closed above.
				if (write != null)
					write.Close();
				if (f != null)
					f.Close();
			}
        }
        
        //
        // Makes sure that our logging directory exists
        //
        private void VerifyLoggingDirectory(string path)
        {
            if (path == null || path.Length <= 0)
                return;

            // Only the directory part of the path, as FileInfo reports it, is created. Null or
            // empty paths are skipped.
            FileInfo fileInfo = new FileInfo(path);
            DirectoryInfo dirInfo = fileInfo.Directory;

            if (!dirInfo.Exists)
            {
                Directory.CreateDirectory(dirInfo.ToString());
            }
        }

        private static string GetFormattedTimeOfDay()
        {
            // The timestamp format comes from ECUtil.DateTime2String.
            return ECUtil.DateTime2String(DateTime.Now);
        }

        private static string GetPrefixBlanks(int length)
        {
            string str = "";
            for (int i = 0; i < length; i++)
            {
                str = str + " ";
            }

            return str;
        }

        private static string GetLoggingLevelName(int level)
        {
            string name = "";

            switch (level)
            {
                case ((int)LoggingLevels.ERROR):
                    name = "Error";
                    break;
                case ((int)LoggingLevels.WARN):
                    name = "Warn";
                    break;
                case ((int)LoggingLevels.INFO):
                    name = "Info";
                    break;
                case ((int)LoggingLevels.DEBUG):
                    name = "Debug";
                    break;
                case ((int)LoggingLevels.TRACE):
                    name = "Trace";
                    break;
                // Levels outside 0 to 4, such as the divider's -1, are named "?".
                default:
                    name = "?";
                    break;
            }
            
            return name;
        }

        #endregion
    }
}
