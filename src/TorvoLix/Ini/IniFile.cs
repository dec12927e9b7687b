using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorvoLix;

namespace Ini
{
    /// <summary>
    /// Reads and writes one INI file. Nothing is cached: every call reads the file again, so the
    /// same object can be shared between threads and sees edits made outside the tool.
    /// </summary>
    public class IniFile
    {
        public string Path { get; }

        public IniFile(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The trimmed value of key in [section], matched ignoring case, or defaultValue when the
        /// file, the section or the key is missing.
        /// </summary>
        public string GetString(string section, string key, string defaultValue)
        {
            var lines = ReadLines();
            int index = FindKey(lines, FindSection(lines, section), key);
            return index == -1 ? defaultValue : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Sets key=newValue in [section]: the key's line is replaced in place, or the key is added
        /// at the end of its section, or the section is added at the end of the file.
        /// </summary>
        public void WriteValue(string section, string key, string oldValue, string newValue)
        {
            log.W($"Writing [{section}] {key}: {oldValue} -> {newValue} in {Path}");
            var lines = ReadLines();
            int sectionIndex = FindSection(lines, section);
            int index = FindKey(lines, sectionIndex, key);
            string line = $"{key}={newValue}";
            if (index != -1)
                lines[index] = line;
            else if (sectionIndex == -1)
                lines.AddRange(new[] { $"[{section}]", line });
            else
            {
                // After the section's last non-blank line, so blank lines before the next section stay.
                int last = sectionIndex;
                for (int i = sectionIndex + 1; i < lines.Count && !IsSection(lines[i]); i++)
                    if (!string.IsNullOrWhiteSpace(lines[i])) last = i;
                lines.Insert(last + 1, line);
            }
            string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path, lines);
        }

        /// <summary>
        /// Removes the key's line from [section]; nothing else changes.
        /// </summary>
        public void DeleteValue(string section, string key)
        {
            var lines = ReadLines();
            int index = FindKey(lines, FindSection(lines, section), key);
            if (index == -1) return;
            lines.RemoveAt(index);
            File.WriteAllLines(Path, lines);
        }

        private List<string> ReadLines()
        {
            return File.Exists(Path) ? File.ReadAllLines(Path).ToList() : new List<string>();
        }

        private static bool IsSection(string line)
        {
            return line.TrimStart().StartsWith("[");
        }

        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(x => IsSection(x) && string.Equals(x.Trim().TrimStart('[').TrimEnd(']').Trim(), section, StringComparison.OrdinalIgnoreCase));
        }

        private static int FindKey(List<string> lines, int sectionIndex, string key)
        {
            if (sectionIndex == -1) return -1;
            for (int i = sectionIndex + 1; i < lines.Count && !IsSection(lines[i]); i++)
            {
                int equals = lines[i].IndexOf('=');
                if (equals > 0 && string.Equals(lines[i].Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
