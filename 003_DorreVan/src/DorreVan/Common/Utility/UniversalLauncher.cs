using System;
using System.Diagnostics;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.Utility
{
    /// <summary>
    /// Launches a program with its arguments and keeps the exit code of the last program launched.
    /// </summary>
    public class UniversalLauncher
    {
        private static readonly UniversalLauncher instance = new UniversalLauncher();
        private static int exitCode;

        private UniversalLauncher()
        {
        }

        /// <summary>
        /// The one launcher of the process.
        /// </summary>
        public static UniversalLauncher Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Exit code of the program last launched; -1 when it could not be started or was not waited for to its end.
        /// </summary>
        public static int ExitCode
        {
            get
            {
                return exitCode;
            }
        }

        /// <summary>
        /// Launches the program and waits for it to end.
        /// </summary>
        /// <param name="args">The program first, then its arguments.</param>
        public void Launch(string[] args)
        {
            Launch(args, true, -1);
        }

        /// <summary>
        /// Launches the program, waiting for it to end when asked.
        /// </summary>
        /// <param name="args">The program first, then its arguments.</param>
        /// <param name="wait">True to wait for the program to end.</param>
        /// <param name="timeout">Milliseconds to wait, -1 to wait until it ends.</param>
        public void Launch(string[] args, bool wait, int timeout)
        {
            string[] arguments = new string[args.Length - 1];
            for (int i = 1; i < args.Length; i++)
            {
                arguments[i - 1] = args[i].IndexOf(' ') < 0 ? args[i] : "\"" + args[i] + "\"";
            }

            Start(args[0], string.Join(" ", arguments), wait, timeout);
        }

        /// <summary>
        /// Launches a command line without waiting for it to end.
        /// </summary>
        /// <param name="commandLine">The program path, quoted when it holds spaces, followed by its arguments.</param>
        public void Launch(string commandLine)
        {
            commandLine = commandLine.Trim();
            int end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) + 1 : commandLine.IndexOf(' ');
            if (end <= 0)
            {
                end = commandLine.Length;
            }

            Start(commandLine.Substring(0, end).Trim('"'), commandLine.Substring(end).Trim(), false, -1);
        }

        private void Start(string fileName, string arguments, bool wait, int timeout)
        {
            exitCode = -1;
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = fileName;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = false;
                    process.Start();

                    if (wait && process.WaitForExit(timeout))
                    {
                        exitCode = process.ExitCode;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, GetType())) throw;
            }
        }
    }
}
