/*
 * Reads, sets and removes the CpuPriorityClass value that Windows applies to an executable named
 * by its file name. The value lives in the 64-bit local-machine registry. Set and Remove log their
 * failures instead of throwing.
 */
using System;
using Microsoft.Win32;

namespace TorvoLix.Tweaks
{
    /// <summary>
    /// The CPU priority Windows gives an executable at start, kept in its Image File Execution
    /// Options PerfOptions key. Writing it needs an administrator.
    /// </summary>
    public static class CPU
    {
        /// <summary>
        /// CpuPriorityClass 3 is High.
        /// </summary>
        public const int High = 3;

        private const string ImageFileExecutionOptions = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Image File Execution Options";

        private static string PerfOptions(string exe) => $@"{ImageFileExecutionOptions}\{exe}\PerfOptions";

        /// <summary>
        /// The 64-bit view reaches the same key whether this process runs as 32-bit or 64-bit.
        /// </summary>
        private static RegistryKey LocalMachine() => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        /// <summary>
        /// Returns false when the key or the value is missing, or when it holds a number other than
        /// priority.
        /// </summary>
        public static bool IsPrioritySet(string exe, int priority)
        {
            using (var hklm = LocalMachine())
            using (var key = hklm.OpenSubKey(PerfOptions(exe)))
                return key?.GetValue("CpuPriorityClass") is int value && value == priority;
        }

        public static void SetPriority(string exe, int priority)
        {
            try
            {
                // CreateSubKey opens the key or creates it, along with any missing parents.
                using (var hklm = LocalMachine())
                using (var key = hklm.CreateSubKey(PerfOptions(exe)))
                    key.SetValue("CpuPriorityClass", priority, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                log.W($"Could not set the CPU priority of {exe}: {ex.Message}");
            }
        }

        public static void RemovePriorities(string exe)
        {
            try
            {
                // Removes the whole PerfOptions key, including any other values in it. The false
                // argument means no error is raised when the key is missing.
                using (var hklm = LocalMachine())
                    hklm.DeleteSubKeyTree(PerfOptions(exe), false);
            }
            catch (Exception ex)
            {
                log.W($"Could not remove the CPU priority of {exe}: {ex.Message}");
            }
        }
    }
}
