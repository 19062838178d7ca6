using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UpdaterLib
{
    /// <summary>
    /// Class for managing the updater software
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// Determine whether or not the operating system is 64-bit
        /// </summary>
        public bool Is64Bit
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        /// <summary>
        /// Check to see if a registry key exists
        /// </summary>
        /// <param name="registryKey">Registry key to check for - must be the full path</param>
        /// <returns>Flag to determine if the key exists</returns>
        public bool CheckForRegistryKey(string registryKey)
        {
            // The opened key is not disposed. It is used only to test whether it exists.
            return Registry.LocalMachine.OpenSubKey(registryKey) != null;
        }

        /// <summary>
        /// Get the updater's location from the registry
        /// </summary>
        /// <param name="registryKey">Registry key to check for - must be the full path</param>
        /// <returns>File path for the updater</returns>
        public string GetUpdatePath(string registryKey)
        {
            var key = Registry.LocalMachine.OpenSubKey(registryKey);
            // A missing key, a missing "Updater" value or a value that is not a string all give an
            // empty string.
            return key?.GetValue("Updater") as string ?? String.Empty;
        }

        /// <summary>
        /// Check to see if a registry key has a certain value set
        /// </summary>
        /// <param name="path">Path to the registry subkeys</param>
        /// <param name="key">Name of the key</param>
        /// <param name="value">Expected value of the key</param>
        /// <returns>Flag to determine if the key value is present</returns>
        public bool CheckRegistryKeyValue(string path, string key, string value)
        {
            string keyvalue = Registry.LocalMachine.OpenSubKey(path)?.GetValue(key) as string;
            // A missing key, a missing value or a value that is not a string all count as not
            // matching. The comparison is case-sensitive.
            return keyvalue != null ? (keyvalue == value) : false;
        }

        /// <summary>
        /// Get a list of all the updaters from the registry
        /// </summary>
        /// <returns>List of updaters</returns>
        public List<RunUpdate> GetUpdatersFromRegistry()
        {
            // When the vendor key is absent, this list comes back empty rather than null.
            var updaters = new List<RunUpdate>();

            // Open Registry Reference
            var regkey = Is64Bit ? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Payment Processing Partners\")
                                 : Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Payment Processing Partners\");

            // Loop through all software keys
            if (regkey != null)
            {
                // Each subkey of the vendor key is taken as one updatable product.
                foreach (var subkey in regkey.GetSubKeyNames())
                {
                    var key = regkey.OpenSubKey(subkey);

                    // Get properties from registry
                    var path = (string)key?.GetValue("Updater");
                    // The cast throws InvalidCastException if the "INI" value is stored as a type
                    // other than string. The same applies to the "Updater" value just above.
                    var ini = (string)key?.GetValue("INI");

                    // Get info from ini file
                    var curVersion = String.Empty;
                    var version = String.Empty;
                    if (ini != null)
                    {
                        // GetValueFromKey returns an empty string when the key is absent, so
                        // CurrentVersion stays empty rather than null.
                        curVersion = GetValueFromKey("ApplicationVersion", ini);
                        var url = GetValueFromKey("URL", ini);
                        var index = url?.IndexOf("/Updates.txt", StringComparison.Ordinal) ?? -1;
                        version = index >= 0 ? url.Substring(0, index) : null;

                        // ReSharper disable once PossibleNullReferenceException
                        version = version?.Substring(version.LastIndexOf("/", StringComparison.Ordinal) + 1);
                    }

                    // SoftwareKey is never set here. Name holds the subkey name, and Path may be
                    // null when the "Updater" value is absent.
                    updaters.Add(new RunUpdate() { Name = subkey, Path = path, CurrentVersion = curVersion, Version = version });
                }
            }

            return updaters;
        }

        /// <summary>
        /// Load a settings file from the given path and return it as a key/value pair
        /// </summary>
        /// <param name="filepath">Path for the file to be loaded - must be the full path</param>
        /// <returns>Key/value pair of file contents</returns>
        public Dictionary<string, string> LoadSettingsFile(string filepath)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Environment variables are expanded, so a path such as "%ProgramData%\x.ini" works
            // here.
            var fullpath = Environment.ExpandEnvironmentVariables(filepath);

            // Open and convert the settings file into a Dictionary<string, string> if the file exists
            try
            {
                if (File.Exists(fullpath))
                {
                    string fileContent = File.ReadAllText(fullpath);

                    // Any exception here, such as a file that cannot be read, is swallowed, and the
                    // caller gets an empty dictionary as if the file did not exist.
                    dictionary = ConvertStringToSettings(fileContent);
                }
            }
            catch
            {
                // ignored
            }

            return dictionary;
        }

        /// <summary>
        /// Save a dictionary to a settings file with the given filename in the given path
        /// </summary>
        /// <param name="settings">Key/value pair for file contents</param>
        /// <param name="filepath">Path for the file to be saved - must be the full path</param>
        /// <returns>Flag to tell whether the process was successful</returns>
        public bool SaveSettingsFile(Dictionary<string, string> settings, string filepath)
        {
            List<string> lines = ConvertDictionaryToList(settings);
            var fullpath = Environment.ExpandEnvironmentVariables(filepath);

            // Save the updated settings to the settings file
            try
            {
                // The file is first replaced by the "[General]" header alone and then the lines
                // are appended. If the append fails, the file is left holding only the header and
                // the method returns false.
                File.WriteAllText(fullpath, $@"[General]{Environment.NewLine}");
                File.AppendAllLines(fullpath, lines);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Change an existing setting in the given settings file
        /// </summary>
        /// <param name="key">Name of the setting to change</param>
        /// <param name="value">New value for the setting</param>
        /// <param name="filepath">Path for the file to be loaded - must be the full path</param>
        /// <returns>Flag if action was successful</returns>
        public bool SetValueInSettings(string key, string value, string filepath)
        {
            // An empty result also comes back when the file is missing or cannot be read, so the
            // method returns false without writing anything.
            Dictionary<string, string> dict = LoadSettingsFile(filepath);

            if (!dict.ContainsKey(key))
                return false;

            dict[key] = value;

            return SaveSettingsFile(dict, filepath);
        }

        /// <summary>
        /// Add a new setting to the given settings file
        /// </summary>
        /// <param name="key">Name of the setting to add</param>
        /// <param name="value">Value of the setting to add</param>
        /// <param name="filepath">Path for the file to be loaded - must be the full path</param>
        /// <returns>Flag if action was successful</returns>
        public bool AddKeyValueToSettings(string key, string value, string filepath)
        {
            // A missing or unreadable file loads as empty, so the key is added and the save
            // creates or overwrites the file with just the header and this one setting.
            Dictionary<string, string> dict = LoadSettingsFile(filepath);

            if (dict.ContainsKey(key))
                return false;

            dict.Add(key, value);

            return SaveSettingsFile(dict, filepath);
        }

        /// <summary>
        /// Remove an existing setting in the given settings file
        /// </summary>
        /// <param name="key">Name of the setting to remove</param>
        /// <param name="filepath">Path for the file to be loaded - must be the full path</param>
        /// <returns>Flag if action was successful</returns>
        public bool RemoveKeyFromSettings(string key, string filepath)
        {
            Dictionary<string, string> dict = LoadSettingsFile(filepath);

            if (!dict.ContainsKey(key))
                return false;

            dict.Remove(key);

            return SaveSettingsFile(dict, filepath);
        }

        /// <summary>
        /// Get a value from a given key for the given settings file
        /// </summary>
        /// <param name="key">Name of the key to check for</param>
        /// <param name="filepath">Path for the file to be loaded - must be the full path</param>
        /// <returns>Value contained in the key</returns>
        public string GetValueFromKey(string key, string filepath)
        {
            if (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(filepath))
                return null;

            Dictionary<string, string> dict = LoadSettingsFile(filepath);

            // Returns null when the key or path is null or empty, and an empty string when the
            // file lacks the key or cannot be loaded. Callers must handle both.
            return dict.ContainsKey(key) ? dict[key] : string.Empty;
        }

        /// <summary>
        /// Take the given string and convert it to a settings key/value
        /// </summary>
        /// <param name="text">Text to process</param>
        /// <returns>Key/value pair of the string</returns>
        private Dictionary<string, string> ConvertStringToSettings(string text)
        {
            // Lines end in "\r\n" or a bare "\n". Blank lines, the "[General]" header and other
            // lines with no '=' are dropped before parsing.
            return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)

                // Remove lines that aren't valid keys
                .Where(str => str != "[General]" && str.Contains("="))

                // Convert each line to a KeyValuePair<string, string>
                .Select(str => GetKeyValuePair(str))

                // Convert linq query into a Dictionary<string, string>, where the first of
                // duplicate keys counts
                .GroupBy(pair => pair.Key)
                .ToDictionary(group => group.Key, group => group.First().Value);
        }

        /// <summary>
        /// Convert a line into a key/value pair
        /// </summary>
        /// <param name="line">Line to process</param>
        /// <returns>Key/value pair of the line</returns>
        private KeyValuePair<string, string> GetKeyValuePair(string line)
        {
            // Split line into key/value at the first '=', so a value may contain '='
            var parts = line.Split(new[] { '=' }, 2);

            // Remove '=' sign out of the key value
            parts[0] = parts[0].Replace("=", "");

            return new KeyValuePair<string, string>(parts[0], parts[1]);
        }

        /// <summary>
        /// Convert a dictionary into a list of key/value strings
        /// </summary>
        /// <param name="dictionary">Dictionary to convert</param>
        /// <returns>List of strings</returns>
        private List<string> ConvertDictionaryToList(Dictionary<string, string> dictionary)
        {
            // The pairs are written in the dictionary's enumeration order, and no check is made
            // for '=' or line breaks inside keys or values.
            return dictionary.Select(pair => $"{pair.Key}={pair.Value}").ToList();
        }
    }
}
