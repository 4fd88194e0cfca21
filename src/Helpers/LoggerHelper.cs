/*
 * Appends timestamped debug lines to a text file inside a per-day folder under the configured
 * LogPath. Each instance fixes its file name at construction, so one instance writes one file, and
 * any write error is swallowed.
 */
using System;
using System.IO;

namespace DRAVIRIO.Tickets.API.Helpers
{
    public class LoggerHelper
    {
        private string logPath;
        private string fileName;

        public LoggerHelper()
        {
            logPath = ConfigurationManager.AppSetting["LogPath"];

            // LogPath is concatenated directly, so it must end with a path separator to get a
            // subfolder named yyyyMMdd.
            var dirToday = logPath + DateTime.Now.ToString("yyyyMMdd") + "/";

            if (!Directory.Exists(dirToday))
            {
                Directory.CreateDirectory(dirToday);
            }

            fileName = dirToday + DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ".txt";
        }

        public void DebugLine(string text, string modulo)
        {
            try
            {
                // FFFF drops trailing zeros of the fraction, so the timestamp width varies; a
                // blank line follows each entry.
                string content = "[" + modulo + "] | [" + DateTime.Now.ToString("yyyy-MM-dd - HH:mm:ss.FFFF") + "] | " + text;

                using StreamWriter sw = new StreamWriter(fileName, true);
                sw.WriteLine(content);
                sw.WriteLine(" ");
            }
            catch (Exception)
            {
            }
        }
    }
}
