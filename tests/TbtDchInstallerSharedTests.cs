/*
 * Tests ConsoleLogger, ProcessRunner, Utilities and TbtDchInstallerConfig with the working
 * directory set to a fresh temp tree, "<random>/solution dir/work". The space in the path checks
 * that paths are quoted where they are passed on. Dispose restores the working directory and
 * deletes the random folder. PATH and Console.Out are changed only inside try blocks that restore
 * them.
 */
using System;
using System.Data;
using System.IO;
using TbtDchInstallerShared;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SignFile and GetWixBinariesPath resolve against the working directory, which these tests
    /// change; a class's tests run one at a time.
    /// </summary>
    public class TbtDchInstallerSharedTests : IDisposable
    {
        /// <summary>
        /// GetWixBinariesPath resolves ..\packages from the working directory, which here is
        /// _root/packages.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "solution dir");
        private readonly string _workDir;
        /// <summary>
        /// Captured at field initialisation, before the constructor changes the working directory.
        /// </summary>
        private readonly string _savedWorkDir = Environment.CurrentDirectory;

        public TbtDchInstallerSharedTests()
        {
            _workDir = Directory.CreateDirectory(Path.Combine(_root, "work")).FullName;
            Environment.CurrentDirectory = _workDir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _savedWorkDir;
            // Deletes the random parent of _root, which also removes work and packages.
            Directory.Delete(Path.GetDirectoryName(_root), true);
        }

        [Fact]
        public void ConsoleLoggerPrintsAtOnceAndStoresToFileOnlyWhenAsked()
        {
            var savedOut = Console.Out;
            var console = new StringWriter();
            // GUID suffixes keep the log-file globs below from matching files left in the shared
            // temp folder by other runs.
            string stored = "Stored" + Guid.NewGuid().ToString("N");
            string notStored = "NotStored" + Guid.NewGuid().ToString("N");
            try
            {
                Console.SetOut(console);
                using (var logger = new ConsoleLogger(stored, storeToFile: true))
                {
                    // Caller info is passed explicitly: the tag keeps only the last folder and the
                    // file name, so C:\src\Proj\File.cs gives [Member@Proj\File.cs:7]. The check
                    // runs before the logger is disposed, which proves the line is printed at
                    // once.
                    logger.Log("first", "Member", @"C:\src\Proj\File.cs", 7);
                    Assert.Matches($@"^{stored}: \d\d:\d\d:\d\d\.\d{{3}} \[Member@Proj\\File\.cs:7\] first\r?\n$", console.ToString());
                    logger.Log("second");
                }
                using (var logger = new ConsoleLogger(notStored))
                {
                    logger.Log("third");
                }
            }
            finally
            {
                Console.SetOut(savedOut);
            }

            // Only the stored logger writes a file, and it holds the first two console lines but
            // not "third"; carriage returns are stripped so line endings don't matter.
            var files = Directory.GetFiles(Path.GetTempPath(), stored + "_log_*.txt");
            Assert.Single(files);
            var lines = console.ToString().Trim().Split('\n');
            Assert.Equal(string.Join("\n", lines, 0, 2).Replace("\r", ""), File.ReadAllText(files[0]).Trim().Replace("\r", ""));
            File.Delete(files[0]);
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), notStored + "_log_*.txt"));
        }

        [Fact]
        public void RunProcessReturnsExitCodeAndOutputOrKillsOnTimeout()
        {
            // The exit code comes back as it is, and stdout keeps its trailing newline.
            Assert.Equal(3, ProcessRunner.RunProcess("sh", "-c \"echo out; exit 3\"", out string output));
            Assert.Equal("out\n", output);

            // The shell closes its stdout before sleeping, so the orphaned sleep holds no pipe
            // after the kill; the 200 ms timeout then gives -1 and empty output. The null argument
            // is the logger.
            Assert.Equal(-1, ProcessRunner.RunProcess("sh", "-c \"exec >&-; sleep 5\"", out output, null, 200));
            Assert.Equal(string.Empty, output);
        }

        [Fact]
        public void SignFileRunsSigningScriptWithQuotedPathsAndThrowsOnFailure()
        {
            // The stubs folder sits four levels above the test binaries; putting it first on PATH
            // makes the commands SignFile starts resolve there.
            var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
            var savedPath = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + savedPath);
            try
            {
                // A name with a space checks quoting. This empty file signs, while the missing one
                // below makes signing fail, and SignFile throws "Failed to sign <path>".
                var file = Path.Combine(_workDir, "driver file.cat");
                File.WriteAllText(file, "");
                Utilities.SignFile(file, new ConsoleLogger("SignTest"));

                var missing = Path.Combine(_workDir, "missing file.cat");
                var e = Assert.Throws<Exception>(() => Utilities.SignFile(missing, new ConsoleLogger("SignTest")));
                Assert.Equal("Failed to sign " + missing, e.Message);
            }
            finally
            {
                // PATH is process-wide, so it is restored even when an assertion fails.
                Environment.SetEnvironmentVariable("PATH", savedPath);
            }
        }

        [Fact]
        public void GetWixBinariesPathTakesHighestNamedPackage()
        {
            // No packages folder exists yet, so the lookup throws.
            Assert.Throws<DirectoryNotFoundException>(() => Utilities.GetWixBinariesPath());

            // Both string order and version order put 3.14.1 above 3.11.2, so this test does not
            // tell the two orders apart; the result is that package's tools\bin.
            Directory.CreateDirectory(Path.Combine(_root, "packages", "WixSharp.wix.bin.3.11.2"));
            Directory.CreateDirectory(Path.Combine(_root, "packages", "WixSharp.wix.bin.3.14.1"));
            Assert.Equal(Path.Combine(_root, "packages", "WixSharp.wix.bin.3.14.1", "tools", "bin"),
                Utilities.GetWixBinariesPath());
        }

        [Fact]
        public void GetDriverVersionFromInfReadsDriverVerOrThrows()
        {
            var inf = Path.Combine(_workDir, "driver.inf");
            // The version is the text after the comma in DriverVer.
            File.WriteAllText(inf, "[Version]\nDriverVer = 05/12/2021,1.41.1054.0\n");
            Assert.Equal("1.41.1054.0", Utilities.GetDriverVersionFromInf(inf));

            // An INF with no DriverVer line makes the lookup throw VersionNotFoundException from
            // System.Data.
            File.WriteAllText(inf, "[Version]\n");
            Assert.Throws<VersionNotFoundException>(() => Utilities.GetDriverVersionFromInf(inf));
        }

        [Fact]
        public void LanguagesToCodesStringJoinsCultureNamesInOrder()
        {
            // The order of the codes is part of the expected result.
            Assert.Equal("en-US,de-DE,es-ES,fr-FR,it-IT,ja-JP,ko-KR,pt-BR,zh-CN,zh-TW,zh-HK",
                TbtDchInstallerConfig.LanguagesToCodesString());
        }
    }
}
