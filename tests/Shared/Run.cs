/*
 * Runs a built program, or any command, as a child process and waits for it, with a two-minute
 * limit. It returns the exit code together with standard output and error. Start resolves the
 * program next to the test assembly and hands it to mono through Launch, which quotes every
 * argument. TempDir gives each caller a new empty folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RAM.Tests
{
    /// <summary>Starts a built program under mono, as a user or the installer does, and collects what it printed.</summary>
    public sealed class Run
    {
        public int ExitCode;
        public string Output;

        public static string Exe(string name)
        {
            // Built programs are copied beside the test assembly, so the base directory is where
            // they are found.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        public static Run Start(string exe, string workDir, IDictionary<string, string> env, params string[] args)
        {
            var all = new List<string> { Exe(exe) };
            all.AddRange(args);
            return Launch("mono", workDir, env, all.ToArray());
        }

        /// <summary>Starts any command with the arguments quoted one by one.</summary>
        public static Run Launch(string file, string workDir, IDictionary<string, string> env, params string[] args)
        {
            var line = new System.Text.StringBuilder();
            foreach (var a in args) line.Append(' ').Append(Quote(a));
            var psi = new ProcessStartInfo(file, line.ToString())
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The child never inherits the display setting of the test environment.
            psi.EnvironmentVariables.Remove("DISPLAY");
            // Given entries override inherited variables of the same name.
            if (env != null) foreach (var e in env) psi.EnvironmentVariables[e.Key] = e.Value;
            using (var p = Process.Start(psi))
            {
                // Error output is drained asynchronously while output is read, so neither pipe can
                // fill and stall the child.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                // After 120 seconds the child is killed and the command name is reported in a
                // TimeoutException.
                if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(file); }
                // Error text follows all of standard output rather than being interleaved with it.
                return new Run { ExitCode = p.ExitCode, Output = output + err.Result };
            }
        }

        static string Quote(string arg)
        {
            // Backslashes are doubled before quotes are escaped, so a"b\c becomes "a\"b\\c".
            return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public static string TempDir()
        {
            // A new GUID per call keeps parallel tests from sharing a folder.
            string dir = Path.Combine(Path.GetTempPath(), "ramtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
