/*
 * Wraps file-system and Newtonsoft.Json calls so callers can create, empty and copy directories,
 * read text, and write text through a temporary file that then takes the target's place. Objects
 * go out through Serialize, which makes indented JSON, and SaveSerialized, which hands that JSON
 * to WriteFile. They come back through DeserializedObjectFromFilePath, which uses ReadFile and
 * SafeDeserialize and falls back to a fresh new T() when the file is missing or unusable. Both
 * directions take the same typeNameHandling flag, which switches on Json.NET's Auto type names, so
 * a file written with the flag set should be read with it set too.
 */
using Formatting = Newtonsoft.Json.Formatting;
using Newtonsoft.Json;

namespace Utils;

// C# IO and serialization utils 
public static class IO
{
    public static readonly string directorySeparator = Path.DirectorySeparatorChar.ToString();

    public static void CreateDirectoryIfNotExists(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Only the files returned for the directory itself are deleted, and subdirectories are left
    /// alone; a missing directory is a no-op.
    /// </summary>
    public static void RemoveFilesDirectory(string path)
    {
        if (!Directory.Exists(path))
        {
            return;
        }

        foreach(var file in GetFilesDirectory(path))
        {
            file.Delete();
        }
    }

    /// <summary>
    /// Attributes are reset to Normal across the whole tree first, so read-only files and folders
    /// do not make the deletes below throw; the directory itself is kept and only its content goes.
    /// </summary>
    public static void EmptyDirectory(string path)
    {
	    DirectoryInfo directory = new DirectoryInfo(path);
	    SetAttributesNormal(directory);

	    foreach (var file in directory.GetFiles())
		{
			File.SetAttributes(file.FullName, FileAttributes.Normal);
			file.Delete();
		}

		foreach (var subDirectory in directory.GetDirectories())
		{
			subDirectory.Delete(true);
		}
    }

    /// <summary>
    /// Depth-first: every child folder and file is reset before the directory's own attributes.
    /// </summary>
    static void SetAttributesNormal(DirectoryInfo dir) {
	    foreach (var subDir in dir.GetDirectories()) {
		    SetAttributesNormal(subDir);
	    }
	    foreach (var file in dir.GetFiles()) {
		    file.Attributes = FileAttributes.Normal;
	    }
	    dir.Attributes = FileAttributes.Normal;
    }

    public static FileInfo[] GetFilesDirectory(string path, string searchPattern = "")
    {
        DirectoryInfo curDirectory = new DirectoryInfo(path);
        return curDirectory.GetFiles(searchPattern);
    }

    public static string ReadFile(string path)
    {
        string content;
        using(StreamReader reader = new StreamReader(path))
        {
            content = reader.ReadToEnd();
        }
        return content;
    }

    public static void WriteFile(string path, string contents)
    {
        // The temp file sits beside the target, named after it plus a 32-hex-digit GUID and .tmp,
        // so two writers never share a temp name and the target is not touched until the text is
        // fully on disk.
        string tempPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        File.WriteAllText(tempPath, contents);
        try
        {
            if (File.Exists(path))
            {
                // Replace swaps the temp file in over the existing target; the null argument means
                // no backup copy is kept.
                File.Replace(tempPath, path, null);
            }
            else
            {
                File.Move(tempPath, path);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or PlatformNotSupportedException)
        {
            // Used when the swap or move fails with one of the listed errors: the target is
            // overwritten by a copy and the temp file is then removed.
            File.Copy(tempPath, path, overwrite: true);
            File.Delete(tempPath);
        }

    }

    /// <summary>
    /// Any exception is swallowed and reported through ok = false with default(T), so callers test
    /// ok instead of catching; with typeNameHandling true, Auto honours $type entries in the JSON.
    /// </summary>
    public static T SafeDeserialize<T>(string s, bool typeNameHandling, out bool ok)
    {
        var deserializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = typeNameHandling ? TypeNameHandling.Auto : TypeNameHandling.None
        };
        try
        {
            var result = JsonConvert.DeserializeObject<T>(s, deserializerSettings);
            ok = true;
            return result;
        }
        catch
        {
            ok = false;
            return default(T);
        }
    }

    public static T DeserializedObjectFromFilePath<T>(string path, bool typeNameHandling) where T : new() {
        if (!File.Exists(path))
        {
            return new T();
        }

        var content = ReadFile(path);

        T result = SafeDeserialize<T>(content, typeNameHandling, out bool ok);
        // JSON text "null" parses without error but yields null, so it falls back to new T() just
        // like a missing file or a parse failure.
        if (!ok || result == null)
        {
            return new T();
        }

        return result;
    }

    public static void SaveSerialized(object obj, string path, bool typeNameHandling)
    {
        var serialized = Serialize(obj, typeNameHandling);
        WriteFile(path, serialized);
    }

    public static string Serialize(object obj, bool typeNameHandling)
    {
        var serializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = typeNameHandling ? TypeNameHandling.Auto : TypeNameHandling.None
        };
        return JsonConvert.SerializeObject(obj, Formatting.Indented, serializerSettings);
    }

    public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
    {
        foreach (DirectoryInfo dir in source.GetDirectories())
        {
            CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
        }

        foreach (FileInfo file in source.GetFiles())
        {
            // CopyTo without overwrite throws if a file of that name already exists in the target,
            // while CreateSubdirectory above accepts an existing folder.
            file.CopyTo(Path.Combine(target.FullName, file.Name));
        }
    }

    public static void RemoveFileIfExists(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
