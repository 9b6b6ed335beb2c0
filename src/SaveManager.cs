/*
 * Saves, loads, checks for and deletes a single JSON save file named savedGame.gd in
 * Application.persistentDataPath, using Newtonsoft JSON. Load returns null when the file is
 * missing, so callers must handle that case. File and parse errors are not caught here. Delete and
 * IsSaveExists build the path with "/" while Save and Load use Path.Combine; both forms name the
 * same file.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class SaveManager
{
    public static void Delete()
    {
        File.Delete(Application.persistentDataPath + "/savedGame.gd");
    }

    public static void Save(SaveData saveData)
    {
        string destination = Path.Combine(Application.persistentDataPath, "savedGame.gd");

        var json = JsonConvert.SerializeObject(saveData);
        
        File.WriteAllText(destination, json);
    }

    public static bool IsSaveExists()
    {
        if (File.Exists(Application.persistentDataPath + "/savedGame.gd"))
            return true;
        else
            return false;
    }

    public static SaveData Load()
    {
        if (File.Exists(Application.persistentDataPath + "/savedGame.gd"))
        {
            string source = Path.Combine(Application.persistentDataPath, "savedGame.gd");
            
            var json = File.ReadAllText(source);
            
            // Json.NET writes the int-keyed levelStats dictionary with string property names and
            // parses those back into int keys.
            return JsonConvert.DeserializeObject<SaveData>(json);
        }
        else
        {
            return null;
        }
    }
}
