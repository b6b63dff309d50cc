using TbtDchInstallerShared;

namespace TbtDchInstallerSharedExample
{
    /// <summary>
    /// Usage: TbtDchInstallerSharedExample.exe INF_FILE FILE_TO_SIGN, run from a folder beside
    /// ..\packages (WixSharp binaries) with cmd.exe and ..\Scripts\SignFile.bat at hand.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            using (var logger = new ConsoleLogger("EXAMPLE"))
            {
                logger.Log("Languages - " + TbtDchInstallerConfig.LanguagesToCodesString());
                logger.Log("Wix binaries - " + Utilities.GetWixBinariesPath());
                logger.Log("Driver version - " + Utilities.GetDriverVersionFromInf(args[0]));
                int exitCode = ProcessRunner.RunProcess("hostname", "", out string output, logger);
                logger.Log($"hostname exited with {exitCode}: {output.Trim()}");
                Utilities.SignFile(args[1], logger);
            }
        }
    }
}
