using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PerUserMigration.Tests
{
    // The program is run as a process (under Mono off Windows) against the WMI stand-in's product
    // list. On Windows it is built against real WMI and would uninstall the real product: skipped.
    public class StandInFactAttribute : FactAttribute
    {
        public StandInFactAttribute()
        {
            // A backslash separator marks Windows, where the program is built against real WMI.
            if (Path.DirectorySeparatorChar == '\\')
                Skip = "Needs the WMI stand-in (not Windows).";
        }
    }

    public class ProgramTests : IDisposable
    {
        const string Product = "{7F27DDAC-8434-4477-A186-C1F110156D2F}\tBible+";
        const string Other = "{11111111-2222-3333-4444-555555555555}\tOther product";

        /// <summary>
        /// xUnit makes a new instance per test, so each test writes to its own empty temporary
        /// file, and Dispose deletes it.
        /// </summary>
        readonly string productsFile = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(productsFile);
        }

        int Run(out string output)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PerUserMigration.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // The child process finds its products here, so it sees only this test's list.
            start.EnvironmentVariables["WMI_PRODUCTS_FILE"] = productsFile;
            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot block
                // the child and hang the test.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [StandInFact]
        public void UninstallsTheMatchingProduct()
        {
            File.WriteAllLines(productsFile, new[] { Other, Product });

            string output;
            int exitCode = Run(out output);

            Assert.Equal(0, exitCode);
            // Splitting on both '\n' and '\r' and dropping empty entries makes this hold for
            // either line ending.
            Assert.Equal(new[] { "Uninstalling 'Bible+'", "Uninstall result: 0" },
                output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
            // Only the matching line goes; the other product's line is left as written.
            Assert.Equal(new[] { Other }, File.ReadAllLines(productsFile));
        }

        [StandInFact]
        public void WithNoMatchPrintsNothing()
        {
            File.WriteAllLines(productsFile, new[] { Other });

            string output;
            int exitCode = Run(out output);

            Assert.Equal(0, exitCode);
            Assert.Equal(string.Empty, output);
            Assert.Equal(new[] { Other }, File.ReadAllLines(productsFile));
        }
    }
}
