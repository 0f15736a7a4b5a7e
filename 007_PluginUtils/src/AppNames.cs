using System.Drawing.Imaging;
using System.Net.Http;

namespace PluginUtils
{
    /// <summary>
    /// Central registry of application product names used by PluginUtils.
    /// Use these constants when calling Utilities.GetAppDataDirectoryApp, Logger.LogError, etc.
    /// </summary>
    public static class AppNames
    {
        /// <summary>
        /// These values name per-application folders on disk, so renaming one points logs and data
        /// at a different folder.
        /// </summary>
        public const string TorbeFen = "TorbeFen";
        public const string Chonk = "Chonk";
        public const string SpaceFill = "SpaceFill";
        public const string RhinoTab = "RhinoTab";
    }
}
