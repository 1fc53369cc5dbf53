using System;
using System.IO;

namespace Inventory
{
    /// <summary>
    /// Reads "key=value" lines of an INI file's [section]s.
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The key's value in the section, or an empty string when the file, the section or the
        /// key is missing.
        /// </summary>
        public string Read(string key, string section)
        {
            if (!File.Exists(path)) return "";
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                {
                    int separator = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(separator + 1).Trim();
                }
            }
            return "";
        }
    }
}
