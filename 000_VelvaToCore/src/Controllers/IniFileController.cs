using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace VelvaTo.Core.Controllers
{
    /// <summary>
    /// A plain key=value ini file. GetInstance() works on the running program's own file,
    /// "&lt;exe name&gt;.ini" beside its .exe.config; the constructor takes any path. Keys are
    /// matched without regard to case; lines that are not key=value are kept as they are.
    /// </summary>
    public class IniFileController
    {
        private static readonly object InstanceLock = new object();
        private static IniFileController _instance;
        private readonly object _fileLock = new object();

        public IniFileController(string iniPath)
        {
            IniPath = iniPath;
        }

        public string IniPath { get; }

        public static IniFileController GetInstance()
        {
            lock (InstanceLock)
            {
                return _instance ?? (_instance = new IniFileController(DefaultIniPath()));
            }
        }

        private static string DefaultIniPath()
        {
            // Same naming as the callers' related files: "App.exe.config" gives "App.ini".
            var configPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            var name = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(configPath));
            return Path.Combine(Path.GetDirectoryName(configPath) ?? AppDomain.CurrentDomain.BaseDirectory, name + ".ini");
        }

        /// <summary>Value of the key, or null when the file or key is missing.</summary>
        public string Read(string key)
        {
            lock (_fileLock)
            {
                foreach (var line in ReadLines())
                {
                    if (TrySplit(line, out var k, out var v) && string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
                        return v;
                }
                return null;
            }
        }

        /// <summary>Sets the key, adding it when missing; the other lines stay as they are.</summary>
        public void Write(string key, string value)
        {
            lock (_fileLock)
            {
                var lines = ReadLines();
                var entry = key + "=" + (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
                var index = lines.FindIndex(line => TrySplit(line, out var k, out _) && string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                    lines[index] = entry;
                else
                    lines.Add(entry);

                var directory = Path.GetDirectoryName(Path.GetFullPath(IniPath));
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                File.WriteAllLines(IniPath, lines);
            }
        }

        public string ReadManually(string key) => Read(key);

        public void WriteManually(string key, string value) => Write(key, value);

        private List<string> ReadLines() => File.Exists(IniPath) ? File.ReadAllLines(IniPath).ToList() : new List<string>();

        private static bool TrySplit(string line, out string key, out string value)
        {
            key = value = null;
            var trimmed = line.TrimStart();
            if (trimmed.StartsWith(";") || trimmed.StartsWith("#") || trimmed.StartsWith("["))
                return false;
            var separator = line.IndexOf('=');
            if (separator <= 0)
                return false;
            key = line.Substring(0, separator).Trim();
            value = line.Substring(separator + 1).Trim();
            return key.Length > 0;
        }
    }
}
