using System;
using System.IO;

namespace TorvoLix
{
    /// <summary>
    /// The debug log: W appends a time-stamped line to TorvoLix.log in ConfigDir, or in the working
    /// folder while ConfigDir is unset, and only while debug is on.
    /// </summary>
    public static class log
    {
        public static bool debug;
        public static string ConfigDir;
        private static readonly object fileLock = new object();

        public static void W(string text)
        {
            if (!debug) return;
            try
            {
                string folder = string.IsNullOrEmpty(ConfigDir) ? Environment.CurrentDirectory : ConfigDir;
                lock (fileLock)
                    File.AppendAllText(Path.Combine(folder, "TorvoLix.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
            }
            catch
            {
                // A log that cannot be written must not stop the tool.
            }
        }
    }
}
