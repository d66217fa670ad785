/*
 * Runs ReplaceDBName.exe with a pattern, a replacement and a file name or wildcard. The tests
 * check which files change and what the program prints for a missing file or too few arguments.
 */
using System.IO;
using Xunit;

namespace RAM.Tests
{
    public class ReplaceDBNameTests
    {
        [Fact]
        public void ReplacesTheNameInEveryFileTheWildcardFinds()
        {
            string dir = Run.TempDir();
            File.WriteAllText(Path.Combine(dir, "a.sql"), "USE RAM_DB;\nSELECT * FROM RAM_DB.dbo.T;\n");
            File.WriteAllText(Path.Combine(dir, "b.sql"), "-- RAM_DB\n");
            File.WriteAllText(Path.Combine(dir, "c.txt"), "RAM_DB stays\n");

            // The replacement is passed wrapped in quotes, yet the files receive My Db without
            // them; the wildcard limits the change to .sql files.
            var run = Run.Start("ReplaceDBName.exe", dir, null, "RAM_DB", "\"My Db\"", "*.sql");

            Assert.Equal(0, run.ExitCode);
            // Carriage returns are stripped so the check ignores line-ending style; c.txt is
            // compared as written because it must stay untouched.
            Assert.Equal("USE My Db;\nSELECT * FROM My Db.dbo.T;\n", File.ReadAllText(Path.Combine(dir, "a.sql")).Replace("\r", ""));
            Assert.Equal("-- My Db\n", File.ReadAllText(Path.Combine(dir, "b.sql")).Replace("\r", ""));
            Assert.Equal("RAM_DB stays\n", File.ReadAllText(Path.Combine(dir, "c.txt")));
        }

        [Fact]
        public void MissingFileAndTooFewArgumentsAreReported()
        {
            string dir = Run.TempDir();
            Assert.Contains("-- file nofile.sql not found", Run.Start("ReplaceDBName.exe", dir, null, "a", "b", "nofile.sql").Output);
            Assert.Contains("Syntax: Replace pattern value filename", Run.Start("ReplaceDBName.exe", dir, null, "a").Output);
        }
    }
}
