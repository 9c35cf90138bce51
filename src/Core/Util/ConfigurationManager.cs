/*
 * Looks up string settings by name. An environment variable of that name wins; otherwise the value
 * comes from a flat JSON object of strings beside the assembly, read once and cached for the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Core.Util
{
    /// <summary>
    /// App settings: a flat JSON file (Dallanix.Logic.settings.json) beside the assembly; an environment
    /// variable of the same name overrides the file.
    /// </summary>
    public static class ConfigurationManager
    {
        public const string SettingsFileName = "Dallanix.Logic.settings.json";

        /// <summary>
        /// Lazy reads the file on the first lookup that finds no environment variable, and reads it
        /// at most once; later edits to the file are not seen.
        /// </summary>
        private static readonly Lazy<Dictionary<string, string>> Settings = new Lazy<Dictionary<string, string>>(LoadSettings);

        public static string GetAppSetting(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            // A variable that is set but empty is not null, so it still hides the file's value.
            if (value != null)
            {
                return value;
            }
            string fromFile;
            return Settings.Value.TryGetValue(name, out fromFile) ? fromFile : null;
        }

        private static Dictionary<string, string> LoadSettings()
        {
            var folder = Path.GetDirectoryName(typeof(ConfigurationManager).Assembly.Location);
            // Assembly.Location is empty for an assembly loaded without a file, so the base
            // directory is used instead.
            var path = Path.Combine(string.IsNullOrEmpty(folder) ? AppContext.BaseDirectory : folder, SettingsFileName);
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            // A file containing JSON null gives an empty map rather than a null one.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }
    }
}
