/*
 * Finds the solution root by walking up from the test binaries to Security.sln, builds paths to
 * each program's bin/<Configuration>/net48 executable, and starts programs under mono with their
 * output captured. Run returns stdout followed by stderr, or kills the process and throws if it
 * outlives the limit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Security.Tests
{
    /// <summary>Finds the built programs and runs them under mono, as a user starts them.</summary>
    internal static class Processes
    {
        /// <summary>
        /// If no folder up to the file system root holds Security.sln, GetDirectoryName returns
        /// null and the next Path.Combine throws.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        // The tests are built in the same configuration as the programs: bin/<Configuration>/net48.
        private static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;

        public static string Program(string folder, string exe)
        {
            return Path.Combine(Root, folder, "bin", Configuration, "net48", exe);
        }

        public static ProcessStartInfo Mono(string exe, string arguments)
        {
            // Quotes the exe path so that spaces in it survive; the arguments are appended as
            // given.
            return new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
        }

        /// <summary>Runs to the end and returns what it printed.</summary>
        public static string Run(ProcessStartInfo start, int seconds = 120)
        {
            using (Process process = Process.Start(start))
            {
                // Stderr is read in the background while stdout is read here, so a full stderr
                // pipe cannot block the child.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(seconds * 1000))
                {
                    process.Kill();
                    throw new TimeoutException(start.FileName + " " + start.Arguments + " did not end");
                }
                return output + error.Result;
            }
        }

        private static string FindRoot(string folder)
        {
            while (!File.Exists(Path.Combine(folder, "Security.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }
    }
}
