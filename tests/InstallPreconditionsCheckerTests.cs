/*
 * Runs InstallPreconditionsChecker.exe under mono against a fake Windows tree built in a random
 * temp folder for each test. The constructor creates INF, tmp and a registry key for the OS build,
 * and Dispose deletes the whole tree. Each test adds INF files or changes the build, runs the
 * checker with a version argument and checks the exit code and output. _Run also checks that the
 * single log file matches stdout, and it dismisses the expected message box with xdotool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the built InstallPreconditionsChecker.exe as its own process, as the driver installer
    /// does, on a Windows machine made in a temp folder: SystemRoot\INF, a registry and TMPDIR.
    /// </summary>
    public class InstallPreconditionsCheckerTests : IDisposable
    {
        /// <summary>
        /// Installed INF carrying the DCH catalog name; its DriverVer version 1.41.1054.0 is what
        /// requested versions are compared against.
        /// </summary>
        private const string DchInf = "CatalogFile = TbtHostController.inf.cat\nDriverVer = 05/12/2021,1.41.1054.0\n";
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public InstallPreconditionsCheckerTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "INF"));
            Directory.CreateDirectory(Path.Combine(_root, "tmp"));
            // 19045 is the default build, and the rollback and downgrade tests pass with it.
            _SetOsBuild("19045");
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private void _SetOsBuild(string build)
        {
            // Mono's file-backed registry keeps each key as a folder under the hive and its values
            // in values.xml, so this sets CurrentBuild under HKLM\SOFTWARE\Microsoft\Windows
            // NT\CurrentVersion.
            var keyDir = Path.Combine(_root, "registry", "LocalMachine", "software", "microsoft", "windows nt", "currentversion");
            Directory.CreateDirectory(keyDir);
            File.WriteAllText(Path.Combine(keyDir, "values.xml"),
                $"<values><value name=\"CurrentBuild\" type=\"string\">{build}</value></values>");
        }

        private void _AddInf(string name, string text)
        {
            File.WriteAllText(Path.Combine(_root, "INF", name), text);
        }

        /// <summary>
        /// Returns the exit code's low byte, as Linux gives it, and the output. With boxTitle, waits
        /// for that message box and presses its OK; every wait is bounded.
        /// </summary>
        private (int, string) _Run(string args, string boxTitle = null)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPreconditionsChecker.exe");
            // args are appended unquoted; an empty string passes no argument at all.
            var startInfo = new ProcessStartInfo("mono", $"\"{exe}\" {args}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // The checker looks for installed INFs under SystemRoot\INF, so this points it at the
            // fake tree.
            startInfo.EnvironmentVariables["SystemRoot"] = _root;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "registry");
            startInfo.EnvironmentVariables["TMPDIR"] = Path.Combine(_root, "tmp");
            // Lets Windows-style paths with backslashes or a different letter case resolve on the
            // Linux file system.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(startInfo))
            {
                // Starts reading stdout before any wait, so a full pipe cannot stall the checker
                // while the test waits for a box or for exit.
                var output = process.StandardOutput.ReadToEndAsync();
                if (boxTitle != null)
                {
                    // --sync waits for a window whose title matches exactly, since the pattern is
                    // anchored, then sends Return to it; timeout makes xdotool exit nonzero if no
                    // such box appears within 30 seconds.
                    using (var xdotool = Process.Start("timeout",
                        $"30 xdotool search --sync --name \"^{boxTitle}$\" key --window %1 Return"))
                    {
                        xdotool.WaitForExit();
                        Assert.True(xdotool.ExitCode == 0, "No message box " + boxTitle);
                    }
                }
                // A message box nobody dismisses keeps the checker running, so the run is bounded,
                // killed and failed.
                if (!process.WaitForExit(30000))
                {
                    process.Kill();
                    Assert.Fail("The checker did not exit; a message box may be waiting");
                }
                var logs = Directory.GetFiles(Path.Combine(_root, "tmp"), "TBT-DCH-PRECONDITIONS-CHECK_log_*.txt");
                // Exactly one log is allowed per run, which is why a test running the checker
                // twice empties tmp in between.
                Assert.Single(logs);
                Assert.Equal(output.Result.Trim(), File.ReadAllText(logs[0]).Trim());
                // The exit code is its low byte, so a code whose low byte is 0xFF reads 255.
                return (process.ExitCode, output.Result);
            }
        }

        [Fact]
        public void RollbackCallPasses()
        {
            // With no version argument the checker takes the run as a rollback and passes.
            var (code, output) = _Run("");
            Assert.Equal(0, code);
            Assert.Contains("Probably rollback", output);
        }

        [Fact]
        public void MalformedVersionReturnsHresult()
        {
            // A non-numeric version ends the run without a box; 0x66 is the low byte of the code
            // the checker returns.
            Assert.Equal(0x66, _Run("abc").Item1);
        }

        [Theory]
        [InlineData("15063")]
        [InlineData(null)]
        public void UnsupportedOrUnknownOsBuildShowsBoxAndStops(string build)
        {
            if (build == null)
            {
                // Without the registry there is no CurrentBuild value; an unknown build must get
                // the same box as the unsupported 15063.
                Directory.Delete(Path.Combine(_root, "registry"), true);
            }
            else
            {
                _SetOsBuild(build);
            }
            _AddInf("OEM1.INF", DchInf);
            Assert.Equal(255, _Run("1.41.1054.0", "Not supported Windows build version").Item1);
        }

        [Fact]
        public void DowngradeIsStoppedAndOtherInstallsPass()
        {
            _AddInf("OEM1.INF", DchInf);
            _AddInf("OEM2.INF", "CatalogFile = OtherDriver.inf.cat\nDriverVer = 01/01/2024,9.9.9.9\n");
            // Versions compare by number: 999 is below 1054.
            Assert.Equal(255, _Run("1.41.999.0", "Driver downgrade attempt").Item1);

            // Empties tmp so the second run's log is the only one _Run finds.
            Directory.Delete(Path.Combine(_root, "tmp"), true);
            Directory.CreateDirectory(Path.Combine(_root, "tmp"));
            var (code, output) = _Run("1.41.1054.0");
            Assert.Equal(0, code);
            Assert.Contains("Preconditions validated.", output);
        }

        [Fact]
        public void DchInfWithoutDriverVerFailsWithoutBox()
        {
            _AddInf("OEM1.INF", "CatalogFile = TbtHostController.inf.cat\n");
            // No boxTitle is given, so any box would leave the checker waiting and fail the test
            // at the 30-second limit.
            var (code, output) = _Run("1.41.1054.0");
            Assert.Equal(255, code);
            Assert.Contains("VersionNotFoundException", output);
        }
    }
}
