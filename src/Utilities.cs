using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class Utilities
{
    public enum ASPECT_RATIO
    {
        NINESIXTEEN,
        NINENINETEEN,
        THREEFOUR
    }

    /// <summary>
    /// The type of each saved object is written with it, so Load gives back the object as saved.
    /// </summary>
    private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

    private static string PathOf(string key)
    {
        return Path.Combine(Application.persistentDataPath, key + ".json");
    }

    /// <summary>
    /// Writes the object as JSON under the save folder, which is made if missing. May throw.
    /// </summary>
    public static void Save(object data, string key)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(data, typeof(object), settings));
    }

    /// <summary>
    /// Returns null when nothing was saved under the key.
    /// </summary>
    public static object Load(string key)
    {
        if (!File.Exists(PathOf(key)))
        {
            return null;
        }
        return JsonConvert.DeserializeObject(File.ReadAllText(PathOf(key)), settings);
    }

    public static T Clone<T>(T source)
    {
        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
    }

    /// <summary>
    /// The nearest of the known shapes of a phone screen, width over height.
    /// </summary>
    public static ASPECT_RATIO GetAspectRatio()
    {
        float ratio = Mathf.Min(Screen.width, Screen.height) / (float)Mathf.Max(Screen.width, Screen.height);
        if (ratio < (9f / 16f + 9f / 19f) / 2f)
        {
            return ASPECT_RATIO.NINENINETEEN;
        }
        return ratio < (9f / 16f + 3f / 4f) / 2f ? ASPECT_RATIO.NINESIXTEEN : ASPECT_RATIO.THREEFOUR;
    }

    /// <summary>
    /// Game Center and Play Games exist only on the phones.
    /// </summary>
    public static bool IsGameServicesAvailable()
    {
        return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
    }
}
