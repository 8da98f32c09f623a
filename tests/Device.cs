// Test helper: starts the app as the device does (fresh install, the example's host part) against the content
// server stand-in, which always listens on the one loopback port that the default proxy points at.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Device
{
	public const string ConfigFolder = "v2/live/Viewer/1.0/";
	public static readonly int Port = FreePort();

	static Device()
	{
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Port);
	}

	static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// Serves stubs/content, or the given root; dispose to stop.
	public static IDisposable Serve(string root = null)
	{
		WebApplication app = ContentServerApp.Start(Port, root ?? ContentServerApp.DefaultContentRoot);
		return new Stopper(() => ContentServerApp.Stop(app));
	}

	// A temporary copy of stubs/content.
	public static string CopyContent()
	{
		string root = Directory.CreateTempSubdirectory("viewer-content-").FullName;
		foreach (string file in Directory.GetFiles(ContentServerApp.DefaultContentRoot, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(root, Path.GetRelativePath(ContentServerApp.DefaultContentRoot, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		return root;
	}

	public static JsonObject ReadConfig(string root = null, string file = "config.json.gz")
	{
		using var gz = new GZipStream(File.OpenRead(Path.Combine(root ?? ContentServerApp.DefaultContentRoot, ConfigFolder, file)), CompressionMode.Decompress);
		return (JsonObject)JsonNode.Parse(gz);
	}

	public static void WriteConfig(string root, string file, JsonObject config)
	{
		using var gz = new GZipStream(File.Create(Path.Combine(root, ConfigFolder, file)), CompressionLevel.Optimal);
		gz.Write(System.Text.Encoding.UTF8.GetBytes(config.ToJsonString()));
	}

	// A fresh install started: new persistent data folder, engine and device reset, launch params set, SDInitial loaded.
	public static string Launch(string launchParams = null)
	{
		string data = Directory.CreateTempSubdirectory("viewer-data-").FullName;
		EngineHost.PersistentDataPath = data;
		EngineHost.Reset();
		TrackerManager.ResetDevice();
		EtceteraAndroid.Alerts.Clear();
		if (launchParams != null)
		{
			PlayerPrefs.SetString("launchParams", launchParams);
		}
		AppHost.Start(data);
		return data;
	}

	public static bool RunUntilScene(string scene, int maxFrames = 300)
	{
		return EngineHost.RunUntil(() => Application.loadedLevelName == scene, maxFrames);
	}

	// A fresh start, then the start screen's button (CatalogueButton, ScanButton) clicked and its scene open.
	public static string FromStart(string button, string scene, string launchParams = null)
	{
		string data = Launch(launchParams);
		Assert.True(RunUntilScene("SDStartScene"));
		AppHost.Click("UIRoot/ContentPanel/Start/" + button);
		Assert.True(RunUntilScene(scene));
		return data;
	}

	// On the start screen, a web-to-app link read on resume chooses the product; the AR scene opens.
	public static void ChooseByLink(string id)
	{
		Assert.True(RunUntilScene("SDStartScene"));
		ResumeWithLink("viewer://open?jalrovexid=" + id);
		Assert.True(RunUntilScene("SDARScene"));
	}

	// The app paused and resumed with a web-to-app link waiting.
	public static void ResumeWithLink(string url)
	{
		PlayerPrefs.SetString("url", url);
		EngineHost.PauseApplication(true);
		EngineHost.PauseApplication(false);
	}

	// The host reports a marker (marker01 of the local dataset unless named) found or lost.
	public static void Marker(TrackableBehaviour.Status status, string name = "marker01")
	{
		GameObject.Find(name).GetComponent<ImageTargetBehaviour>().ReportStatus(status);
	}

	// A config variant: the config in root, changed, written as name.json.gz; gives the launch param that picks it.
	public static string Config(string root, string name, Action<JsonObject> change)
	{
		JsonObject config = ReadConfig(root);
		change(config);
		WriteConfig(root, name + ".json.gz", config);
		return "configURL=http://content.example/" + ConfigFolder + name + ".json.gz";
	}

	// The catalogue page (the controller's web view).
	public static UniWebView Page()
	{
		return GameObject.FindGameObjectWithTag("Controller").GetComponent<UniWebView>();
	}

	// The catalogue page says it is open, fetches its bridge queue and answers.
	public static void PageAnswers(string answer)
	{
		Page().SendPageMessage("webviewopened");
		Page().SendPageMessage("fetch_queue_message");
		Page().AnswerScript(answer);
	}

	public static string Visualize(string id)
	{
		return "{\"action\":\"visualizeProduct\",\"product\":{\"id\":\"" + id + "\"}}";
	}

	sealed class Stopper : IDisposable
	{
		readonly Action stop;
		public Stopper(Action stop) { this.stop = stop; }
		public void Dispose() { stop(); }
	}
}

// Starts the app installed in data (a later run keeps that persistent data folder, its files and PlayerPrefs);
// prefs, if given, sets PlayerPrefs before the start, as the device's plug-ins do.
public static class Relaunch
{
	public static void Start(string data, Action prefs = null)
	{
		EngineHost.PersistentDataPath = data;
		prefs?.Invoke();
		EngineHost.Reset();
		TrackerManager.ResetDevice();
		EtceteraAndroid.Alerts.Clear();
		AppHost.Start(data);
	}
}
