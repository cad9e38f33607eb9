// Stand-in for the Wwise Unity integration (AkGameObj, AkSoundEngine): records posted events and loaded banks, plays nothing.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public enum AKRESULT { AK_Success = 1, AK_Fail = 2 }

public class AkGameObj : MonoBehaviour { }

public static class AkSoundEngine
{
    public static readonly List<(string name, GameObject go)> posted = new List<(string name, GameObject go)>();
    public static readonly List<string> basePaths = new List<string>();
    public static readonly List<string> loadedBanks = new List<string>();
    public static event Action<string, GameObject> onPostEvent;
    private static uint playingId;

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        posted.Add((eventName, gameObject));
        onPostEvent?.Invoke(eventName, gameObject);
        return ++playingId;
    }

    public static AKRESULT AddBasePath(string basePath)
    {
        basePaths.Add(basePath);
        return AKRESULT.AK_Success;
    }

    // Succeeds when the bank file (name, or name + ".bnk") is found in one of the base paths.
    public static AKRESULT LoadBank(string name, out uint bankID)
    {
        bankID = 0;
        foreach (string dir in basePaths)
            if (File.Exists(Path.Combine(dir, name)) || File.Exists(Path.Combine(dir, name + ".bnk")))
            {
                if (!loadedBanks.Contains(name)) loadedBanks.Add(name);
                bankID = (uint)loadedBanks.IndexOf(name) + 1;
                return AKRESULT.AK_Success;
            }
        return AKRESULT.AK_Fail;
    }
}
