/*
 * Builds the plan library from an encrypted file in the plugin directory. LoadPlanLibrary reads
 * the text, decrypts it, and deserialises it from JSON. When asked, it also appends plans from the
 * user's custom library file. Loading custom plans also replaces
 * ExternalFurnitureLibrary.Definitions with that file's custom blocks, and it flags those plans as
 * External.
 */
using Geometry;
using Newtonsoft.Json;
using System.IO;
using Dorvomex.Library;
using Dorvomex.Drawing;
using Dorvomex.Settings;
using Utils;

namespace Dorvomex.PlanLibrary;

public static class Create
{
    private static string FilePathLibrary(string pluginDirectory, string libraryName)
    {
        return pluginDirectory + Path.DirectorySeparatorChar + libraryName;
    }

    public static Planlibrary LoadPlanLibrary(string pluginDirectory, bool loadExternal)
    {
        // Uses the library file name that ships with the plugin.
        return LoadPlanLibrary(pluginDirectory, "doNotRemove.txt", loadExternal);
    }

    public static Planlibrary LoadPlanLibrary(string pluginDirectory, string libraryName, bool loadExternal)
    {
        var encryptedLibrary = IO.ReadFile(FilePathLibrary(pluginDirectory, libraryName));
        var library = DecryptToLibrary(encryptedLibrary);
        if (loadExternal)
            AddCustomPlans(library);

        return library;
    }

    public static void AddCustomPlans(Planlibrary library)
    {
        var externalPlans = LoadExternalLibrary();
        // A missing or unreadable custom file leaves the library unchanged. Custom plans go after
        // the built-in ones, which is the order Planlibrary.RemoveCustomPlans relies on.
        if (externalPlans is not null)
            library.Floorplans = Common.ConcatenateArrays(library.Floorplans, externalPlans);
    }

    public static Planlibrary DecryptToLibrary(string encryptedLibrary)
    {
        var decryptedLibrary = Encryption.Decrypt(encryptedLibrary);
        var library = JsonConvert.DeserializeObject<Planlibrary>(decryptedLibrary);
        return library;
    }

    private static LibraryFloorplan[] LoadExternalLibrary()
    {
        var path = CustomSettingsPresenter.CustomSettings.FilePathCustomLibrary;
        if (File.Exists(path))
        {
             // If the file does not exist or deserialisation fails, the method returns null and
             // changes no furniture definitions.
             var result = IO.SafeDeserialize<Planlibrary>(File.ReadAllText(path), true, out var success);
             if (success)
             {
                 ExternalFurnitureLibrary.Definitions = result.CustomBlocks;
                 EnsureExternal(result.Floorplans);
                 return result.Floorplans;
             }
        }
        return null;
    }

    private static void EnsureExternal(LibraryFloorplan[] externalPlans)
    {
        for (int i = 0; i < externalPlans.Length; i++)
            externalPlans[i].Meta.External = true;
    }
}
