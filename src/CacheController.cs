/*
 * Keeps a flat on-disk cache of downloaded files under the app's persistent data folder and holds
 * it to a byte budget. Each file written through SaveBytesToDisk is named by URLToName from its
 * URL and appended to a '#'-separated cacheList file in write order. After each such write, the
 * oldest listed files are deleted until the folder's total size fits maxCacheSize. Reads go the
 * other way: LoadBytesFromDisk hands a file's bytes to AssetController.LoadedBytes under the
 * original URL. cachePath is first set in Awake, and every path here is built from it.
 */
using UnityEngine;
using System.IO;

[DisallowMultipleComponent]
public class CacheController : Singleton<CacheController>
{
    /// <summary>
    /// Byte budget for the whole cache folder: 900,000,000 in offline mode and 200,000,000
    /// otherwise. Awake sets it once.
    /// </summary>
    private long maxCacheSize;

    public static string cachePath;

    void Awake()
    {
        maxCacheSize = Singleton<AppController>.Instance.UseOfflineMode ? 900000000 : 200000000;
        cachePath = Application.persistentDataPath + "/Cache/";

        // Creates the folder on first run; an existing folder is left as it is.
        Directory.CreateDirectory(cachePath);

        Debug.Log(BytesToString(CheckSizeUsed()) + " used in cache.");
    }

    void Start()
    {
        // Without cacheList the eviction order is unknown, so everything is wiped, as it also is
        // when the cacheClear preference is 1. The wipe removes productCacheList too.
        if (PlayerPrefs.GetInt("cacheClear", 0) == 1 || !File.Exists(cachePath + "cacheList"))
        {
            ClearCache();
        }
    }

    /// <summary>
    /// Appends the name plus '#' by rewriting the whole productCacheList file, so a name saved
    /// twice is listed twice.
    /// </summary>
    public void SaveProductCachedByName(string name)
    {
        string _productList = GetProductCacheList();
        string newCacheList = _productList + name + "#";

        if (File.Exists(cachePath + "productCacheList"))
        {
            File.Delete(cachePath + "productCacheList");
        }

        File.WriteAllText(cachePath + "productCacheList", newCacheList);
    }

    void ClearCache()
    {
        // Only files directly in the cache folder are deleted. A file that throws IOException is
        // logged and left in place, and the loop goes on.
        foreach (string file in Directory.GetFiles(cachePath))
        {
            try
            {
                File.Delete(file);
            }
            catch (IOException arg)
            {
                Debug.Log(arg.ToString());
            }
        }
    }
    
	/// <summary>
	/// Totals the lengths of the top-level files, list files included, by reading each one fully
	/// into memory.
	/// </summary>
	long CheckSizeUsed()
    {
        long result = 0L;

        string[] files = Directory.GetFiles(cachePath);
        for (int i = 0; i < files.Length; i++)
        {
            string text = files[i];
            result += File.ReadAllBytes(text).Length;
        }

        return result;
    }

    /// <summary>
    /// Picks the unit from the base-1024 logarithm and rounds to one decimal: 1536 gives log 1.06,
    /// place 1 and 1.5, so "1.5KB". Zero is handled first because its logarithm is undefined. A
    /// negative count is formatted from its absolute value, and the sign is put back afterwards.
    /// </summary>
    string BytesToString(long byteCount)
    {
        string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
        if (byteCount == 0)
            return "0" + suf[0];
        long bytes = System.Math.Abs(byteCount);
        int place = System.Convert.ToInt32(System.Math.Floor(System.Math.Log(bytes, 1024)));
        double num = System.Math.Round(bytes / System.Math.Pow(1024, place), 1);
        return (System.Math.Sign(byteCount) * num).ToString() + suf[place];
    }

    /// <summary>
    /// A file may have been saved with or without its extension, so both names derived from the URL
    /// are tried.
    /// </summary>
    public bool ProductIsCached(string productURL)
    {
        Debug.Log("Cached Texture " + productURL);
        if (string.IsNullOrEmpty(productURL))
        {
            return false;
        }
        if (File.Exists(cachePath + CacheController.URLToName(productURL, true)))
        {
            return true;
        }
        if (File.Exists(cachePath + CacheController.URLToName(productURL, false)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the file named without extension and stores it in LoadedBytes keyed by fileURL itself,
    /// the key LoadJsonFromCache waits on.
    /// </summary>
    public void LoadBytesFromDisk(string fileURL)
    {
        LoadBytesFrom(cachePath + URLToName(fileURL), fileURL);
    }

    public void SaveBytesToDisk(byte[] bytes, string productURL, bool keepFileExtension = false, bool saveToStreamingAssets = false)
    {
        string path = cachePath + CacheController.URLToName(productURL, keepFileExtension);

        // The temporary cache folder is outside cachePath, so a file written there is neither
        // listed nor counted toward the budget. File.Create replaces any file of the same name.
        if (saveToStreamingAssets)
        {
            path = Application.temporaryCachePath + "/" + CacheController.URLToName(productURL, keepFileExtension);
        }

        using (FileStream fileStream = File.Create(path))
        {
            fileStream.Write(bytes, 0, bytes.Length);
        }

        // Only keep track of cached/UsedProduct folder
        if (!saveToStreamingAssets)
        {
            // Each save appends to cacheList, so a file saved twice is listed twice.
            SaveToCacheList(CacheController.URLToName(productURL, keepFileExtension));
            CheckForCacheSize();
        }
    }

    /// <summary>
    /// Treats cacheList as a queue. While the folder is over budget, it deletes the first listed
    /// file, rewrites the list without it and calls itself again; for "a#b#c#" one pass deletes a
    /// and leaves "b#c#".
    /// </summary>
    void CheckForCacheSize()
    {
        if (CheckSizeUsed() > maxCacheSize)
        {
            string currentList = GetCacheList();
            string newList = currentList;

            // newList keeps everything after the first '#'. If the list has no '#', newList stays
            // the whole list.
            for (int i = 0; i < currentList.Length; i++)
            {
                if (currentList[i] == '#')
                {
                    newList = currentList.Substring(i + 1);
                    break;
                }
            }

            File.Delete(cachePath + currentList.Split('#')[0]);
            Debug.Log("Removed " + cachePath + currentList.Split('#')[0]);
            if (File.Exists(cachePath + "cacheList"))
            {
                File.Delete(cachePath + "cacheList");
            }

            File.WriteAllText(cachePath + "cacheList", newList);

            CheckForCacheSize();
        }
    }

    void SaveToCacheList(string productName)
    {
        string _productList = GetCacheList();
        string newCacheList = _productList + productName + "#";

        if (File.Exists(cachePath + "cacheList"))
        {
            File.Delete(cachePath + "cacheList");
        }

        File.WriteAllText(cachePath + "cacheList", newCacheList);
    }

    string GetProductCacheList()
    {
        if (File.Exists(cachePath + "productCacheList"))
        {
            return File.ReadAllText(cachePath + "productCacheList");
        }

        return string.Empty;
    }

    string GetCacheList()
    {
        if (File.Exists(cachePath + "cacheList"))
        {
            return File.ReadAllText(cachePath + "cacheList");
        }

        return string.Empty;
    }

    /// <summary>
    /// Any earlier entry under the same key is removed first, since Dictionary.Add throws on a
    /// duplicate key.
    /// </summary>
    void LoadBytesFrom(string filePath, string returnPath)
    {
        if (Singleton<AssetController>.Instance.LoadedBytes.ContainsKey(returnPath))
        {
            Singleton<AssetController>.Instance.LoadedBytes.Remove(returnPath);
        }

        if (File.Exists(filePath))
        {
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] array = new byte[fileStream.Length];
                // Read may return fewer bytes than requested, so the array is trimmed to the count
                // actually read.
                System.Array.Resize(ref array, fileStream.Read(array, 0, array.Length));
                Singleton<AssetController>.Instance.LoadedBytes.Add(returnPath, array);
            }
        }
        else
        {
            // A missing file logs an error and leaves no entry under returnPath.
            Debug.LogError("File not found: " + filePath);
       }
    }

    public static string URLToName(string url, bool keepFileExtension = false)
    {
        if (string.IsNullOrEmpty(url))
        {
            return url;
        }

        string[] array = url.Split('/');
        if (array.Length == 0)
        {
            return url;
        }

        string text = array[array.Length - 1];

        if (!keepFileExtension)
        {
            array = text.Split('.');
            text = array[0];
        }

        return text;
    }
}
