/*
 * Runs the ApplicationFinder assembly's entry point inside the test process against a temporary
 * folder holding an action bundle. Which actions ran is judged by the marker files their shell
 * commands create in that folder. The current directory is process-wide, so each run switches it
 * to the folder and a finally block restores it.
 */
using System;
using System.IO;
using System.Reflection;
using DorreVan.Common.Utility;
using Xunit;

namespace DorreVan.Tests.ApplicationFinder
{
    public class ApplicationFinderTests
    {
        /// <summary>
        /// Fix's alternatives in order are one that cannot start, one that starts but exits with 5,
        /// one that creates second-working, and one that would create not-reached; the first test
        /// expects launching to stop at the third.
        /// </summary>
        const string Bundle = @"<ActionBundle><Fix><Actions>
  <Action><Program>no-such-program.exe</Program></Action>
  <Action><Program>sh</Program><Argument>-c</Argument><Argument>exit 5</Argument></Action>
  <Action><Program>sh</Program><Argument>-c</Argument><Argument>touch second-working</Argument></Action>
  <Action><Program>sh</Program><Argument>-c</Argument><Argument>touch not-reached</Argument></Action>
</Actions></Fix></ActionBundle>";

        // ApplicationFinder <action>, from a folder holding ActionBundle.xml; returns that folder.
        static string RunApplicationFinder(string action)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "ActionBundle.xml"), Bundle);
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                // The entry method receives one argument, a string array holding only the action
                // name.
                Assembly.Load("ApplicationFinder").EntryPoint.Invoke(null, new object[] { new[] { action } });
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
            return dir;
        }

        [Fact]
        public void LaunchesTheFirstAlternativeThatStartsAndSucceeds()
        {
            string dir = RunApplicationFinder("Fix");
            Assert.True(File.Exists(Path.Combine(dir, "second-working")));
            Assert.False(File.Exists(Path.Combine(dir, "not-reached")));
        }

        [Fact]
        public void UnknownOrMalformedActionLaunchesNothing()
        {
            // Exactly one file, ActionBundle.xml, must remain, so neither an action name absent
            // from the bundle nor one containing a space may launch anything.
            Assert.Single(Directory.GetFiles(RunApplicationFinder("NoSuchAction")));
            Assert.Single(Directory.GetFiles(RunApplicationFinder("Bad Name")));
        }

        [Fact]
        public void ExitCodeIsTheFailingProgramsAndResetWhenNothingStarts()
        {
            UniversalLauncher.Instance.Launch(new[] { "sh", "-c", "exit 3" });
            Assert.Equal(3, UniversalLauncher.ExitCode);
            UniversalLauncher.Instance.Launch(new[] { "no-such-program.exe" });
            Assert.Equal(-1, UniversalLauncher.ExitCode);
        }
    }
}
