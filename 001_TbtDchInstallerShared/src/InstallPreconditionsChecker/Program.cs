/*
 * Checks that Windows is recent enough and that no newer driver is already installed, and reports
 * the result through the process exit code. Main first validates the single version argument. It
 * then reads the OS build number from the registry and scans the system INF folder for installed
 * packages whose catalog matches the base INF name, comparing their versions with the argument.
 * All steps log through one shared logger, which writes its lines to a temp file when Main's using
 * block ends. A failed check shows a message box before returning -1.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using TbtDchInstallerShared;


namespace InstallPreconditionsChecker
{
    class Program
    {
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE; its CurrentBuild value holds the OS build number
        /// as a string.
        /// </summary>
        private const string WindowsVersionRegKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        /// <summary>
        /// Assigned by Main's using block and used by every helper, so the helpers must only run
        /// inside that block.
        /// </summary>
        private static ConsoleLogger _logger;
        private const uint MINIMUM_SUPPORTED_OS_BUILD = 16299;

        /// <summary>
        /// Exit codes are 0 when the argument count is not one or when all checks pass, and a fixed
        /// error code for an argument that is not a version. Any other failure returns -1: an old
        /// OS build, a newer installed driver or an exception.
        /// </summary>
        static int Main(string[] args)
        {
            using (_logger = new ConsoleLogger("TBT-DCH-PRECONDITIONS-CHECK", storeToFile: true))
            {
                _logger.Log("Start running preconditions check");
                if (args.Length != 1)
                {
                    _logger.Log(
                        "The tool has to be called with current driver version as a single parameter. Probably rollback.");
                    return 0;
                }

                if (!_IsDriverVersion(args[0]))
                {
                    _logger.Log(
                        "The tool has to be called with a valid current driver version as a single parameter");
                    return unchecked((int)0x80070666);
                }

                // Exceptions from parsing the registry value, reading a file or an INF without a
                // DriverVer line all end here and become -1.
                try
                {
                    var os_build_version = _GetOsBuildVersion();
                    if (os_build_version < MINIMUM_SUPPORTED_OS_BUILD)
                    {
                        _logger.Log($"OS build version is not supported - {os_build_version}");
                        MessageBox.Show(
                            $"Current Windows build version is {os_build_version}. " +
                            $"At least {MINIMUM_SUPPORTED_OS_BUILD} is needed to be able to run this installer.",
                            "Not supported Windows build version",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

                        return -1;
                    }

                    if (_IsNewerDriverVersionInstalled(args[0]))
                    {
                        _logger.Log($"Newer Thunderbolt(TM) driver version is already installed.");
                        MessageBox.Show(
                            $"Newer Thunderbolt(TM) driver version is already installed. To downgrade, first uninstall the Thunderbolt(TM) driver",
                            "Driver downgrade attempt",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

                        return -1;
                    }
                }
                catch (Exception e)
                {
                    _logger.Log(e.ToString());
                    return -1;
                }

                _logger.Log("Preconditions validated.");
                return 0;
            }
        }

        private static bool _IsNewerDriverVersionInstalled(string versionToBeInstalled)
        {
            var infFiles = Directory.GetFiles(Environment.GetEnvironmentVariable("SystemRoot") + "\\INF",
                "OEM*.INF",
                SearchOption.TopDirectoryOnly);

            var maxDriverVer = "0.0.0.0";
            foreach (var inf in infFiles)
            {
                if (_IsTbtDchInf(inf, TbtDchInstallerConfig.DchBaseInfName))
                {
                    string driverVer = Utilities.GetDriverVersionFromInf(inf);
                    _logger.Log("DCH inf is found - " + inf + ", with driver version - " + driverVer);
                    if (_CompareDriverVersions(driverVer, maxDriverVer) > 0)
                    {
                        maxDriverVer = driverVer;
                    }
                }
            }

            return _CompareDriverVersions(versionToBeInstalled, maxDriverVer) < 0;
        }

        private static int _CompareDriverVersions(string first, string second)
        {
            if (Version.TryParse(first, out Version firstVersion) && Version.TryParse(second, out Version secondVersion))
            {
                return firstVersion.CompareTo(secondVersion);
            }

            return String.Compare(first, second, StringComparison.Ordinal);
        }

        /// <summary>
        /// Reads the whole file and looks for a CatalogFile assignment that names the given name
        /// followed by .cat, with any spacing around the equals sign.
        /// </summary>
        private static bool _IsTbtDchInf(string infPath, string dchBaseInfName)
        {
            using (StreamReader sr = File.OpenText(infPath))
            {
                string text = sr.ReadToEnd();
                var dchBaseInfRegex = new Regex(@"CatalogFile\s*=\s*" + dchBaseInfName + ".cat");

                return dchBaseInfRegex.IsMatch(text);
            }
        }

        private static bool _IsDriverVersion(string s)
        {
            var driverVerRegex = new Regex(@"\d+\.\d+\.\d+\.\d+"); // Something like 19.30.65535.2
            return driverVerRegex.IsMatch(s);
        }

        /// <summary>
        /// A missing key yields 0, which is below the minimum and is reported as an unsupported
        /// build.
        /// </summary>
        private static uint _GetOsBuildVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WindowsVersionRegKey))
            {
                if (key != null)
                {
                    return uint.Parse((string)key.GetValue("CurrentBuild"));
                }
                else
                {
                    _logger.Log("Couldn't get the windows build version");
                    return 0;
                }
            }
        }

    }
}
