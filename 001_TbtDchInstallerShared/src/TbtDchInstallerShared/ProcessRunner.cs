/*
 * Runs an external program without a window, captures its standard output and returns its exit
 * code, killing the program if it outlives the timeout.
 */
using System.Diagnostics;

namespace TbtDchInstallerShared
{
    public class ProcessRunner
    {
        /// <summary>
        /// When the program exits in time, its captured output is logged and handed back with the
        /// exit code. On timeout the process is killed, output is set to empty and -1 is returned.
        /// Only standard output is redirected, and the logger is optional.
        /// </summary>
        public static int RunProcess(string fileName, string args, out string output, ILogger logger = null, int timeoutMs = 60000)
        {
            logger?.Log($"Running process - {fileName} with args - {args}");
            using (Process process = new Process())
            {
                process.StartInfo = new ProcessStartInfo
                {
                    Arguments = args,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = fileName,
                    RedirectStandardOutput = true
                };
                process.Start();

                logger?.Log($"Process started");

                // Standard output is read in the background, so the timed wait applies while the
                // process is still writing.
                var outputReading = process.StandardOutput.ReadToEndAsync();
                process.WaitForExit(timeoutMs);
                if (process.HasExited)
                {
                    // The process has already exited, so this wait ends once the remaining output
                    // has been read.
                    string processOutput = outputReading.Result;
                    logger?.Log($"Finished running process {fileName} with args - {args}");
                    logger?.Log($"--------------------------------------------------------");
                    logger?.Log($"Process output:");
                    logger?.Log(processOutput);
                    logger?.Log($"--------------------------------------------------------");

                    output = processOutput;
                    return process.ExitCode;
                }
                else
                {
                    logger?.Log($"The process is still running after {timeoutMs}ms. killing it");
                    process.Kill();
                }
            }

            output = string.Empty;
            return -1;
        }
    }
}
