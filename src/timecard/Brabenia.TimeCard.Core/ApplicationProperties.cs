using System;
using System.Configuration;
using System.IO;
namespace Brabenia.TimeCard.Core
{
    /// <summary>
    /// The application's settings from its appSettings, with built-in defaults.
    /// </summary>
    public class ApplicationProperties
    {
        /// <summary>
        /// The built-in default of a setting; DatabaseSavePath is the only one.
        /// </summary>
        public string GetDefaultValue(Settings key)
        {
            // The key is ignored, so every setting gets this folder, e.g.
            // C:\ProgramData\TimeCard\Backup on Windows.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TimeCard", "Backup");
        }
        public string Get(Settings key)
        {
            // Looked up under the enum name, e.g. "DatabaseSavePath"; a missing entry falls back
            // to the default.
            return ConfigurationManager.AppSettings[key.ToString()] ?? GetDefaultValue(key);
        }
    }
}
