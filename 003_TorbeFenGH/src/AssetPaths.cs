/*
 * Finds the plugin's asset folder on disk by building an ordered list of candidate folders and
 * returning the first one that exists and holds a marker file. Candidates come first from the
 * folder of the assembly that defines TorbeFenGHInfo and from its parent folder. After those come
 * package folders under the roaming application data folder, newest version first. Each
 * file-system lookup is wrapped so that a missing, unreadable or malformed path drops out as a
 * candidate instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TorbeFenGH {
    internal static class AssetPaths {
        /// <summary>
        /// Returns the first candidate that passes IsUsableAssetsPath. If none passes, it returns
        /// the first candidate in search order, and if there are no candidates at all, an empty
        /// string.
        /// </summary>
        internal static string GetAssetsPath() {
            var fallback = "";
            foreach (var candidate in GetAssetsPathCandidates()) {
                // Candidates are already filtered to non-blank values, so this captures only the
                // first one.
                if (string.IsNullOrWhiteSpace(fallback))
                    fallback = candidate;
                if (IsUsableAssetsPath(candidate))
                    return candidate;
            }
            return fallback;
        }

        internal static string GetModelsPath() {
            var assetsPath = GetAssetsPath();
            // If the assets path is empty, Path.Combine yields the relative "Models", so the
            // result is "Models" followed by a separator.
            return EnsureTrailingDirectorySeparator(Path.Combine(assetsPath, "Models"));
        }

        /// <summary>
        /// Appends one separator unless the path already ends in the primary or the alternate
        /// separator; null or empty is returned unchanged. For example "C:\Assets\Models" becomes
        /// "C:\Assets\Models\".
        /// </summary>
        private static string EnsureTrailingDirectorySeparator(string path) {
            if (string.IsNullOrEmpty(path))
                return path;

            if (path[path.Length - 1] == Path.DirectorySeparatorChar || path[path.Length - 1] == Path.AltDirectorySeparatorChar)
                return path;

            return path + Path.DirectorySeparatorChar;
        }

        private static IEnumerable<string> GetAssetsPathCandidates() {
            var candidates = new List<string>();
            AddAssemblyAssetsPathCandidates(candidates);
            AddPackageManagerAssetsPathCandidates(candidates);

            // Distinct keeps the first occurrence, so the search order built above survives. The
            // case-insensitive comparison removes the same folder reached with different casing.
            return candidates
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Distinct(StringComparer.OrdinalIgnoreCase);
        }

        private static void AddAssemblyAssetsPathCandidates(List<string> candidates) {
            var assemblyDirectory = GetAssemblyDirectory();
            if (string.IsNullOrWhiteSpace(assemblyDirectory))
                return;

            candidates.Add(Path.Combine(assemblyDirectory, "Assets"));

            var parentDirectory = TryGetParentDirectory(assemblyDirectory);
            if (!string.IsNullOrWhiteSpace(parentDirectory))
                candidates.Add(Path.Combine(parentDirectory, "Assets"));
        }

        private static void AddPackageManagerAssetsPathCandidates(List<string> candidates) {
            AddPackageManagerAssetsPathCandidates(candidates, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        }

        private static void AddPackageManagerAssetsPathCandidates(List<string> candidates, string appDataRoot) {
            if (string.IsNullOrWhiteSpace(appDataRoot))
                return;

            var packagesRoot = Path.Combine(appDataRoot, "McNeel", "Rhinoceros", "packages");
            // Each folder under the packages root is searched for a TorbeFenGH folder whose
            // subfolders are the installed versions.
            foreach (var rhinoPackages in SafeGetDirectories(packagesRoot)) {
                // Version folders sort numerically, so "10.0" comes before "2.1.0"; a plain string
                // sort would put it after.
                var packageDirectories = SafeGetDirectories(Path.Combine(rhinoPackages, "TorbeFenGH"))
                    .OrderByDescending(GetPackageVersion);
                foreach (var packageDirectory in packageDirectories) {
                    candidates.Add(Path.Combine(packageDirectory, "Assets"));
                }
            }
        }

        /// <summary>
        /// A folder name that does not parse, such as "3" or "latest", gets version 0.0 and sorts
        /// after every parsed version.
        /// </summary>
        private static Version GetPackageVersion(string packageVersionDirectory) {
            return Version.TryParse(Path.GetFileName(packageVersionDirectory), out var version)
                ? version
                : new Version(0, 0);
        }

        private static bool IsUsableAssetsPath(string assetsPath) {
            // A folder counts only if the marker file "doNotRemove.txt" is inside it.
            return Directory.Exists(assetsPath) && File.Exists(Path.Combine(assetsPath, "doNotRemove.txt"));
        }

        /// <summary>
        /// Returns full subfolder paths, or an empty sequence if the path is blank, missing or
        /// cannot be listed.
        /// </summary>
        private static IEnumerable<string> SafeGetDirectories(string path) {
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
                return Enumerable.Empty<string>();

            try {
                return Directory.GetDirectories(path);
            }
            catch (UnauthorizedAccessException) {
                return Enumerable.Empty<string>();
            }
            catch (PathTooLongException) {
                return Enumerable.Empty<string>();
            }
            catch (IOException) {
                return Enumerable.Empty<string>();
            }
            catch (ArgumentException) {
                return Enumerable.Empty<string>();
            }
            catch (NotSupportedException) {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Tries Assembly.Location first and, if that gives no folder, the CodeBase URI. An empty
        /// string means neither gave a folder.
        /// </summary>
        private static string GetAssemblyDirectory() {
            var assembly = typeof(TorbeFenGHInfo).Assembly;
            if (TryGetDirectoryFromPath(assembly.Location, out var directory))
                return directory;

            if (TryGetDirectoryFromCodeBase(assembly, out directory))
                return directory;

            return "";
        }

        private static bool TryGetDirectoryFromCodeBase(Assembly assembly, out string directory) {
            directory = "";
            try {
                // Reading CodeBase can throw on some runtimes, so any exception counts as failure.
                return TryGetDirectoryFromPath(assembly.CodeBase, out directory);
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// On success, directory holds the folder part of the path. A path with no folder part,
        /// such as a drive root, reports false.
        /// </summary>
        private static bool TryGetDirectoryFromPath(string assemblyPath, out string directory) {
            directory = "";
            if (string.IsNullOrWhiteSpace(assemblyPath))
                return false;

            try {
                var path = ToLocalPath(assemblyPath);
                directory = Path.GetDirectoryName(path);
                return !string.IsNullOrWhiteSpace(directory);
            }
            catch (ArgumentException) {
                directory = "";
                return false;
            }
            catch (NotSupportedException) {
                directory = "";
                return false;
            }
            catch (PathTooLongException) {
                directory = "";
                return false;
            }
            catch (UriFormatException) {
                directory = "";
                return false;
            }
        }

        private static string ToLocalPath(string path) {
            if (!path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                return path;

            var uri = new Uri(path, UriKind.Absolute);
            return uri.LocalPath;
        }

        private static string TryGetParentDirectory(string directory) {
            if (string.IsNullOrWhiteSpace(directory))
                return "";

            try {
                return Directory.GetParent(directory)?.FullName ?? "";
            }
            catch (ArgumentException) {
                return "";
            }
            catch (NotSupportedException) {
                return "";
            }
            catch (PathTooLongException) {
                return "";
            }
        }
    }
}
