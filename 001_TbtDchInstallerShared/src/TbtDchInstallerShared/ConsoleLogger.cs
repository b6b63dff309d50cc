/*
 * Writes log lines to the console, each with a timestamp and the caller's member, file and line.
 * When asked, it also keeps the lines in memory and writes them to one temp file on disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TbtDchInstallerShared
{
    public class ConsoleLogger : ILogger, IDisposable
    {
        private readonly string _name;
        /// <summary>
        /// Created only when storing to file and null otherwise, which Log tolerates.
        /// </summary>
        private readonly List<string> _logBuffer;
        private readonly bool _storeToFile;

        public ConsoleLogger(string name, bool storeToFile = false)
        {
            _name = name;
            _storeToFile = storeToFile;
            if (_storeToFile)
            {
                _logBuffer = new List<string>();
            }
        }

        public void Log(
            string strMessage,
            [CallerMemberName] string member = "",
            [CallerFilePath] string filepath = "",
            [CallerLineNumber] int line = 0)
        {
            string shortFilePath = _ToShortFileName(filepath);
            // Produces lines such as NAME: 14:03:07.512 [Main@Proj\Program.cs:22] message.
            string log = $"{_name}: {DateTime.Now:HH:mm:ss.fff} [{member}@{shortFilePath}:{line}] {strMessage}";
            Console.WriteLine(log);
            _logBuffer?.Add(log);
        }

        public void Dispose()
        {
            _FlushToFile();
        }

        private void _FlushToFile()
        {
            if (_storeToFile)
            {
                using (var logFile = File.CreateText(_GetLogFileName()))
                {
                    foreach (var log in _logBuffer)
                    {
                        logFile.WriteLine(log);
                    }
                }
            }
        }

        private string _GetLogFileName()
        {
            // The timestamp is taken at flush time, so each disposal creates a separate file.
            return $"{Path.GetTempPath()}\\{_name}_log_{DateTime.Now:yyyy_MM_dd_HH_mm_ss_fff}.txt";
        }

        /// <summary>
        /// Keeps the last two backslash-separated parts, so C:\src\Proj\Program.cs becomes
        /// Proj\Program.cs. A path with two parts or fewer comes back unchanged.
        /// </summary>
        private static string _ToShortFileName(string filepath, int nameTokensCnt = 2)
        {
            var tokens = filepath.Split('\\');
            if (tokens.Count() <= nameTokensCnt)
            {
                return string.Join("\\", tokens);
            }

            return string.Join("\\", tokens.Skip(tokens.Count() - nameTokensCnt));

        }
    }
}
