/*
 * Appends timestamped text blocks to one fixed log file. A block holds either a method name and a
 * message, or a method name and an exception's message, source and stack trace. Each public Log
 * overload builds its block with the matching private FormatBeforeSave and appends it with
 * File.AppendAllText, which creates the file when it is absent. No failure escapes: a failed write
 * returns -1 instead of 0, and a failed format yields an empty string, which is still appended.
 */
using System;
using System.Text;
using System.IO;

namespace AdvisorUpgrade
{
    static class LogHelper
    {
        /// <summary>
        /// AppendAllText creates the file but not its folder, so while that folder is missing every
        /// Log call fails and returns -1.
        /// </summary>
        static string logFilePath = @"C:\hp\bin\logs\UpdateAdvisor.log";
        public static int Log(string methodname, string message)
        {
            try
            {
                File.AppendAllText(logFilePath, FormatBeforeSave(methodname, message));
            }
            catch
            {
                return -1;
            }

            return 0;
        }
        public static int Log(Exception ex, string methodname)
        {
            try
            {
                File.AppendAllText(logFilePath, FormatBeforeSave(ex, methodname));
            }
            catch
            {
                return -1;
            }

            return 0;
        }
        private static string FormatBeforeSave(string methodname, string message)
        {
            StringBuilder builder;
            string result;

            try
            {
                builder = new StringBuilder();
                // DateTime.Now.ToString() follows the current culture, so the timestamp layout
                // differs between machine locales.
                builder.AppendLine("Application Message -" + DateTime.Now.ToString());
                builder.AppendLine("Method Name : " + methodname + " ");
                builder.AppendLine("Message : " + message);
                builder.AppendLine();

                result = builder.ToString();
            }
            catch
            {
                result = string.Empty;
            }

            return result;
        }
        private static string FormatBeforeSave(Exception ex, string methodname)
        {
            StringBuilder builder;
            string result;

            try
            {
                builder = new StringBuilder();
                builder.AppendLine("Application Exception -" + DateTime.Now.ToString());
                builder.AppendLine("Method Name : " + methodname + " ");
                builder.AppendLine("Exception Message : " + ex.Message);
                // Source and StackTrace may be null, in which case AppendLine writes only a line
                // break.
                builder.AppendLine(ex.Source);
                builder.AppendLine(ex.StackTrace);
                builder.AppendLine();

                result = builder.ToString();
            }
            catch
            {
                result = string.Empty;
            }

            return result;
        }
    }
}
