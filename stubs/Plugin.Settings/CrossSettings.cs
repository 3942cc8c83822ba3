// Stand-in for Xam.Plugins.Settings (Plugin.Settings), which NuGet does not serve here: only the
// members DewPoint uses. Values persist in one file under the LocalApplicationData folder, so they
// last from one start to the next; dates are kept and returned as UTC instants.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, DateTime value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        public static string FilePath
        {
            // Settings live in this text file, where the plugin on Android keeps them in the app's
            // shared preferences; deleting the file resets every value.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Plugin.Settings", "settings.txt"); }
        }

        // One "key=value" line per setting, the value escaped so that any text fits on its line.
        Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
            {
                return new Dictionary<string, string>();
            }
            return File.ReadAllLines(FilePath).Where(line => line.Contains("="))
                .ToDictionary(line => line.Substring(0, line.IndexOf('=')), line => Uri.UnescapeDataString(line.Substring(line.IndexOf('=') + 1)));
        }

        string Get(string key)
        {
            return Read().TryGetValue(key, out string value) ? value : null;
        }

        bool Set(string key, string value)
        {
            Dictionary<string, string> values = Read();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, values.Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value ?? "")));
            return true;
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Get(key) ?? defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            string value = Get(key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            string value = Get(key);
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public DateTime GetValueOrDefault(string key, DateTime defaultValue)
        {
            string value = Get(key);
            return value == null ? defaultValue : new DateTime(long.Parse(value, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            return Set(key, value);
        }

        public bool AddOrUpdateValue(string key, bool value)
        {
            return Set(key, value.ToString());
        }

        public bool AddOrUpdateValue(string key, int value)
        {
            return Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool AddOrUpdateValue(string key, DateTime value)
        {
            return Set(key, value.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));
        }
    }
}
