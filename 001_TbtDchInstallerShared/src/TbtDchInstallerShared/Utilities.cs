/*
 * Provides build and install helpers: finding the Wix tool binaries, signing a file through a
 * batch script run by cmd.exe, and reading a driver version from an INF file.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace TbtDchInstallerShared
{
    public class Utilities
    {
        public static string GetWixBinariesPath()
        {
            // Relative to the working directory. The package with the highest version in its
            // directory name wins.
            var wixBinDirs = Directory.GetDirectories(@"..\packages", "*WixSharp.wix.bin*");
            if (wixBinDirs.Length == 0)
            {
                throw new DirectoryNotFoundException("Wix binaries aren't found in packages");
            }
            // Takes the first dotted number in each folder name, so WixSharp.wix.bin.3.11.2 gives
            // 3.11.2. It sorts those numbers as versions in descending order and appends tools\bin
            // to the highest.
            return Path.GetFullPath(wixBinDirs.OrderByDescending(d => new Version(Regex.Match(Path.GetFileName(d), @"\d+(\.\d+)+").Value)).ElementAt(0) + @"\tools\bin");
        }


        public static void SignFile(string filepath, ILogger logger)
        {
            logger.Log("Signing " + filepath);
            // The script receives the parent of the current directory and the file path, each
            // quoted. Any nonzero exit throws, including the -1 returned on timeout.
            string solutionDir = Path.Combine(Environment.CurrentDirectory, "..");
            string args = @"/C " + TbtDchInstallerConfig.SignFileScriptPath
                + " "
                + WrapArgWithQuotesForRunProcess(solutionDir)
                + " "
                + WrapArgWithQuotesForRunProcess(filepath);
            int retVal = ProcessRunner.RunProcess("cmd.exe", args, out string _, logger, 60000);
            if (retVal != 0)
            {
                throw new Exception("Failed to sign " + filepath);
            }
        }

        public static string GetDriverVersionFromInf(string infPath)
        {
            using (StreamReader sr = File.OpenText(infPath))
            {
                string text = sr.ReadToEnd();
                var driverVerRegex = new Regex(@"DriverVer.*,(?<driverVer>\d+\.\d+\.\d+\.\d+)"); // Something like 19.30.65535.2
                Match match = driverVerRegex.Match(text);

                if (!match.Success)
                {
                    throw new VersionNotFoundException("Driver version wasn't found in the " + infPath);
                }

                return match.Groups["driverVer"].Value;
            }
        }

        /// <summary>
        /// Wraps the argument in double quotes, so a path containing spaces stays one argument.
        /// </summary>
        public static string WrapArgWithQuotesForRunProcess(string arg)
        {
            return "\"" + arg + "\"";
        }
    }
}
