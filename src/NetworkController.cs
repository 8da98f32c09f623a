/*
 * Runs app start-up as a chain of coroutines. In the initial scene it downloads, saves and parses
 * the config JSON and hands it to AppSpecific and to every ISetFromConfig component on this
 * object. It then settles the data URL, optionally caches the catalogue index, and starts either a
 * web launch or the config's action. DownloadJSON fetches over HTTP, sending If-Modified-Since for
 * the config, and falls back to the CacheController copy when offline or on a 304. Downloads
 * report back through the shared previousDownload and previousStatus fields, which callers read
 * after yielding on the coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

[DisallowMultipleComponent]
public class NetworkController : Singleton<NetworkController>
{
    /// <summary>
    /// DownloadJSON writes these on a 200, and LoadJsonFromCache writes them and reports 200.
    /// Otherwise they keep their earlier values.
    /// </summary>
    private string previousDownload;
    private int previousStatus;
    private string configURL;
    private string configJSON;

    private string layoutURL;
    public string LayoutURL { get { return layoutURL; } }

    [SerializeField]
    private GameObject uiPrefab;

    [SerializeField]
    private GameObject uiEvent;

    public IEnumerator InitDownloadRoutine()
    {
        Dictionary<string, object> configDict = null;

        // Outside the initial scene no config is fetched, so configDict stays null and the action
        // falls back to "ar".
        if (Application.loadedLevelName == Singleton<AppController>.Instance.InitialSceneName)
        {
            yield return StartCoroutine(DownloadConfig());
            configJSON = previousDownload;

            // A failed request does not write previousStatus, so on the first download it is still
            // 0 and the routine stops here.
            if (previousStatus != 200 && previousStatus != 304)
            {
                Helper.DisplayNativeMessage("Download Failed!", "Download of an initial file failed. 1");
                yield break;
            }

            SaveConfig(configJSON);

            int retryTimes = 0;
            // Parsing of the same string is tried up to three times, one frame apart.
            while (configDict == null && retryTimes < 3)
            {
                configDict = Helper.ParseJSONToDict(configJSON);
                retryTimes++;
                yield return null;
            }
        }

        if (configDict != null)
        {
            //Change from config...
            if (configDict.ContainsKey("dataURL"))
            {
                string url = configDict["dataURL"].ToString();

                if (url != null)
                {
                    layoutURL = url;
                }
            }

            // The AppSpecific object is disposed as soon as it has applied the config.
            using (AppSpecific appSpecific = new AppSpecific(Singleton<AppController>.Instance.ApplicationName, gameObject, uiPrefab, uiEvent))
            {
				appSpecific.SetComponentsOnApp(configDict);
			}

            ISetFromConfig[] listeners = Helper.ConvertToArray<ISetFromConfig>(GetComponents(typeof(ISetFromConfig)));
            foreach(ISetFromConfig listener in listeners)
            {
                listener.SetFromConfig(configDict);
            }
        }

        Debug.Log("checking for launch params ");
        //But overwrite with Launch Params if necessary
        if (Singleton<AppController>.Instance.LaunchParams.ContainsKey("dataURL"))
        {
            // A dataURL launch parameter overrides the one taken from the config.
            string url = Singleton<AppController>.Instance.LaunchParams["dataURL"].ToString();

            if (url != null)
            {
                Debug.Log("dataURL set " + url);
                layoutURL = url;
            }
        }

        // Offline mode keeps the catalogue index cached (as Cache/index) while a connection is there.
        if (Singleton<AppController>.Instance.UseOfflineMode && Singleton<AppController>.Instance.IsOnlineAvailable())
        {
            yield return StartCoroutine(DownloadJSON(Singleton<AppController>.Instance.ServerURL + layoutURL + "index.html"));
        }

        // Default action used when no config was parsed.
        string configAction = "ar";

        if (configDict != null)
        {
            //Load action from json
            configAction = Helper.GetFromContainer(configDict, "action");
        }
        Singleton<ViewController>.Instance.SetLoadingTitle(Singleton<ViewController>.Instance.startLaunchingAppText, false);

        //Product preload: there is a product to preload
        if (Singleton<AppController>.Instance.LaunchedFromWeb2App() && configAction != "upgrade")
        {
            // A pending web launch takes precedence over the config's action unless that action is
            // "upgrade".
            Singleton<AppController>.Instance.ApplyWeb2AppLaunch();
        }
        else
        {
            Singleton<AppController>.Instance.RunConfigAction(configAction);
        }
    }

    /// <summary>
    /// Stores a non-empty config as appConfig.json under layout/data/ in the documents folder. An
    /// empty one only produces a warning.
    /// </summary>
    public void SaveConfig(string configJSON)
    {
        if (!string.IsNullOrEmpty(configJSON))
        {
            Helper.SaveToDocuments(configJSON, "appConfig.json", "layout/data/");
        }
        else
            Debug.LogWarning("Downloaded config is empty!");
    }

    /// <summary>
    /// Builds the versioned config URL from the server, application name and version, unless the
    /// configURL launch parameter replaces it. forceOfflineIfNoConnection is set, so a cached
    /// config is used when there is no connection, even outside offline mode.
    /// </summary>
    public IEnumerator DownloadConfig()
    {
        configURL = Singleton<AppController>.Instance.ServerURL + "v2/live/" + Singleton<AppController>.Instance.ApplicationName + "/" + Singleton<AppController>.Instance.ApplicationVersion + "/config.json.gz";

        if (Singleton<AppController>.Instance.LaunchParams.ContainsKey("configURL"))
        {
            configURL = Singleton<AppController>.Instance.LaunchParams["configURL"];
        }

        yield return StartCoroutine(DownloadJSON(configURL, true));
    }

    /// <summary>
    /// An empty url returns at once without touching previousDownload or previousStatus. A cached
    /// copy is used without a request only when offline mode or the force flag is on and no
    /// connection is available.
    /// </summary>
    private IEnumerator DownloadJSON(string url, bool forceOfflineIfNoConnection = false)
    {
        if (url == string.Empty)
        {
            yield break;
        }

        Debug.Log("DownloadJSON: " + url);

        if (Singleton<CacheController>.Instance.ProductIsCached(url))
        {
            if (Singleton<AppController>.Instance.UseOfflineMode || forceOfflineIfNoConnection)
            {
                if (!Singleton<AppController>.Instance.IsOnlineAvailable())
                {
                    yield return StartCoroutine(LoadJsonFromCache(url));
                    yield break;
                }
            }
        }

        //Load From CloudLocation
        var httpRequest = new HTTP.Request("GET", url);

        //Only use "Last-Modified" for config since is not versioned
        // Sent only while the config is cached, since a 304 answer is loaded from that copy.
        if (url == configURL && PlayerPrefs.GetString("ConfigLastModified", string.Empty) != string.Empty && Singleton<CacheController>.Instance.ProductIsCached(url))
        {
            httpRequest.headers.Add("If-Modified-Since", PlayerPrefs.GetString("ConfigLastModified"));
            Debug.Log("Added 'If-Modified-Since' to the request headers: " + PlayerPrefs.GetString("ConfigLastModified"));
        }

        httpRequest.acceptGzip = true;
        httpRequest.Send();

        // Polls once per frame until the request finishes.
        while (!httpRequest.isDone)
        {
            yield return null;
        }

        //Only use "Last-Modified" for config since is not versioned
        if (url == configURL && httpRequest.response.headers.Get("Last-Modified") != string.Empty)
        {
            // Any Last-Modified header on the config response is stored for the next run's
            // If-Modified-Since, whatever the status.
            PlayerPrefs.SetString("ConfigLastModified", httpRequest.response.headers.Get("Last-Modified"));
            Debug.Log("Saved 'Last-Modified' to playerprefs: " + httpRequest.response.headers.Get("Last-Modified"));

        }

        // An exception is only logged, and previousDownload and previousStatus keep their earlier
        // values.
        if (httpRequest.exception != null)
        {
            Debug.LogError(httpRequest.exception);
        }
        else if (httpRequest.response.status == 200)
        {
            Debug.Log(httpRequest.response.Text.Substring(0, Mathf.Min(200, httpRequest.response.Text.Length)));

            previousStatus = httpRequest.response.status;
            Debug.Log("Status: " + httpRequest.response.status);
            previousDownload = Encoding.UTF8.GetString(httpRequest.response.Bytes);

            if (Singleton<CacheController>.Instance != null)
            {
                // Saved without the file extension, so config.json.gz becomes the file "config",
                // the same name that ProductIsCached and LoadBytesFromDisk look for.
                Singleton<CacheController>.Instance.SaveBytesToDisk(httpRequest.response.Bytes, url);
            }
        }
        //Use cached Version
        else if (httpRequest.response.status == 304)
        {
            // A copy wiped or evicted since the request was sent is downloaded again, now without
            // If-Modified-Since.
            if (!Singleton<CacheController>.Instance.ProductIsCached(url))
            {
                yield return StartCoroutine(DownloadJSON(url, forceOfflineIfNoConnection));
                yield break;
            }
            yield return StartCoroutine(LoadJsonFromCache(url));
        }
    }

    /// <summary>
    /// LoadBytesFromDisk fills LoadedBytes synchronously, so the wait normally ends at once. The
    /// entry is removed after decoding, and status 200 lets InitDownloadRoutine treat a cache read
    /// as a success.
    /// </summary>
    private IEnumerator LoadJsonFromCache(string url)
    {
        Singleton<CacheController>.Instance.LoadBytesFromDisk(url);

        while (!Singleton<AssetController>.Instance.LoadedBytes.ContainsKey(url))
        {
            yield return null;
        }

        previousDownload = Encoding.UTF8.GetString(Singleton<AssetController>.Instance.LoadedBytes[url]);
        Singleton<AssetController>.Instance.LoadedBytes.Remove(url);
        previousStatus = 200;
    }
}
