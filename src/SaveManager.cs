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

        var upgradeString = JsonConvert.SerializeObject(saveData);
        
        File.WriteAllText(destination, upgradeString);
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
            string destination = Path.Combine(Application.persistentDataPath, "savedGame.gd");
            
            var upgradeString = File.ReadAllText(destination);
            
            SaveData imported = JsonConvert.DeserializeObject<SaveData>(upgradeString);

            return imported;
        }
        else
        {
            return null;
        }
    }
}
