/*
 * Exercises the diagnostic log from end to end. It points the Temp environment variable at a fresh
 * folder, creates the log handler, writes a plain message and a caught exception, and then reads
 * the file back to check its content. It then writes past the 400 size limit and expects the file
 * to begin again with a "Continue Application" line and without the earlier entries. The finally
 * block resets the variable and deletes the folder.
 */
using System;
using System.IO;
using DorreVan.Common.Utility;
using Xunit;

namespace DorreVan.Tests.Utility
{
    public class DiagnosticLogTests
    {
        /// <summary>
        /// Opens with FileShare.ReadWrite so that reading succeeds even while the log may still
        /// hold the file open for writing.
        /// </summary>
        static string ReadLog(string file)
        {
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void LogsMessagesAndExceptionsInTempAndStartsAgainWhenFull()
        {
            // CDiagnostic puts the file in %Temp% (Windows reads that variable in any case; Linux does not)
            string dir = Path.Combine(Path.GetTempPath(), "dvdiag-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("Temp", dir);
            string file = Path.Combine(dir, "diag.log.txt");
            try
            {
                // The second argument is the size limit that the later 400-character entry
                // reaches, and the test expects GetLogHandler to return this very instance.
                CDiagnosticLog log = CDiagnosticLog.InitLogHandler("diag.log.txt", 400);
                Assert.Same(log, CDiagnosticLog.GetLogHandler());
                log.AddLog("first entry");
                try
                {
                    throw new InvalidOperationException("broken step");
                }
                catch (Exception ex)
                {
                    log.AddLog(ex);
                }
                string text = ReadLog(file);
                Assert.Contains("first entry", text);
                Assert.Contains("Title : broken step", text);
                // The exception entry must carry the stack trace, and its frame names this test
                // method; the open parenthesis ties the match to the method signature.
                Assert.Contains("DorreVan.Tests.Utility.DiagnosticLogTests.LogsMessagesAndExceptionsInTempAndStartsAgainWhenFull(", text);

                // This entry alone reaches the 400 limit set at InitLogHandler, so the next write
                // is expected to find the file started over.
                log.AddLog(new string('x', 400));
                log.AddLog("after the limit");
                text = ReadLog(file);
                Assert.StartsWith("Continue Application", text);
                Assert.DoesNotContain("first entry", text);
                Assert.Contains("after the limit", text);
                // Releases the log before the finally block deletes the folder that holds its
                // file.
                log.Dispose();
            }
            finally
            {
                // Null removes the variable from this process's environment, undoing the redirect
                // made above.
                Environment.SetEnvironmentVariable("Temp", null);
                Directory.Delete(dir, true);
            }
        }
    }
}
