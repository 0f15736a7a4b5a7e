/*
 * Resolves file system locations for the plugin. The Assets folder is found relative to the loaded
 * assembly, and its Models and Templates subfolders are returned with trailing separators. Per-app
 * files live under the user's roaming application data folder, including the license file that
 * Check reads and writes.
 */
using System;
using System.IO;
using System.Reflection;

namespace PluginUtils
{
    public static class Utilities
    {
        /// <summary>
        /// Tries Assets beside the assembly, then beside the assembly's parent directory. When
        /// neither exists, the first candidate is returned anyway. Example: an assembly in
        /// ...\App\bin finds ...\App\bin\Assets, or else ...\App\Assets.
        /// </summary>
        public static string GetAssetsPath()
        {
            string executingDirectory = GetAssemblyDirectory();
            string directAssetsPath = Path.Combine(executingDirectory, "Assets");

            if (Directory.Exists(directAssetsPath))
                return directAssetsPath;

            string parentDirectory = Directory.GetParent(executingDirectory)?.FullName;
            if (!string.IsNullOrEmpty(parentDirectory))
            {
                string parentAssetsPath = Path.Combine(parentDirectory, "Assets");
                if (Directory.Exists(parentAssetsPath))
                    return parentAssetsPath;
            }

            return directAssetsPath;
        }

        public static string GetModelsPath()
        {
            // The trailing separator lets callers append file names by plain string concatenation.
            return EnsureTrailingDirectorySeparator(Path.Combine(GetAssetsPath(), "Models"));
        }

        public static string GetTemplatesPath()
        {
            return EnsureTrailingDirectorySeparator(Path.Combine(GetAssetsPath(), "Templates"));
        }

        public static string GetAssemblyDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Each app gets its own folder under ApplicationData; the settings and license paths below
        /// sit inside it.
        /// </summary>
        public static string GetAppDataDirectoryApp(string appName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName);
        }
        
        public static string GetCustomSettingsPath(string appName)
        {
            return Path.Combine(GetAppDataDirectoryApp(appName), "settings.json");
        }

        public static string GetLicensePath(string appName)
        {
            return Path.Combine(GetAppDataDirectoryApp(appName), "license.txt");
        }

        public static string GetChonkSettingsPath()
        {
            return Path.Combine(GetAppDataDirectoryApp(AppNames.Chonk), "chonk_settings.json");
        }

        /// <summary>
        /// Creates that per-app folder through Utils.IO. The path helpers above only build strings
        /// and create nothing.
        /// </summary>
        public static void EnsureAppDataFolderExistence(string appName)
        {
            string appDataDir = GetAppDataDirectoryApp(appName);
            Utils.IO.CreateDirectoryIfNotExists(appDataDir);
        }

        /// <summary>
        /// Null or empty input comes back unchanged, and either separator character counts as
        /// already present. Example: X\Models becomes X\Models\.
        /// </summary>
        private static string EnsureTrailingDirectorySeparator(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            char lastCharacter = path[path.Length - 1];
            if (lastCharacter == Path.DirectorySeparatorChar || lastCharacter == Path.AltDirectorySeparatorChar)
                return path;

            return path + Path.DirectorySeparatorChar;
        }
    }
}
