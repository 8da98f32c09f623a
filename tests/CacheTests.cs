// Job 2: the content cache and the offline start.
using System.IO;
using System.IO.Compression;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

public class CacheTests
{
	static string Cache(string data, string name) { return Path.Combine(data, "Cache", name); }

	[Fact]
	public void SecondRunWithTheServerStoppedStartsFromTheCachedConfig()
	{
		string root = Device.CopyContent();
		Device.Config(root, "config", c => { c["action"] = "menu"; c["features"]["useOfflineMode"] = true; });
		string data;
		using (Device.Serve(root))
		{
			data = Device.Launch();
			Assert.True(Device.RunUntilScene("SDDiscoverScene"));
			Assert.True(JsonNode.DeepEquals(Device.ReadConfig(root), JsonNode.Parse(File.ReadAllText(Cache(data, "config")))));
			Assert.Equal("config#index#", File.ReadAllText(Cache(data, "cacheList")));
			Assert.Equal(1, PlayerPrefs.GetInt("UseOfflineMode"));
			Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(root, Device.ConfigFolder, "config.json.gz")).ToString("R"),
				PlayerPrefs.GetString("ConfigLastModified"));
		}
		Relaunch.Start(data);
		Assert.True(Device.RunUntilScene("SDDiscoverScene"));
		Assert.DoesNotContain("Status: 200", EngineHost.Log);
		Assert.True(AppController.Instance.UseOfflineMode);
		Assert.Equal(CacheController.cachePath + "/index", Device.Page().url);
		Assert.Equal(File.ReadAllText(Path.Combine(root, "layout", "index.html")), File.ReadAllText(Device.Page().url));
	}

	[Fact]
	public void CacheIsWipedUnlistedOrOnAskAndA304IsAnsweredFromIt()
	{
		using (Device.Serve())
		{
			// No cacheList: the cache is wiped before the config is saved and listed.
			string data = Device.Launch();
			File.WriteAllText(Cache(data, "stale"), "x");
			Assert.True(Device.RunUntilScene("SDStartScene"));
			Assert.False(File.Exists(Cache(data, "stale")));
			Assert.Equal("config#", File.ReadAllText(Cache(data, "cacheList")));

			// A listed cache is kept; the kept Last-Modified goes back and the server's 304 is answered from the cached copy,
			// read whole when over 10 MB.
			string modified = PlayerPrefs.GetString("ConfigLastModified");
			JsonObject cached = (JsonObject)JsonNode.Parse(File.ReadAllText(Cache(data, "config")));
			cached["action"] = "menu";
			cached["notes"] = new string('x', 10000000);
			File.WriteAllText(Cache(data, "config"), cached.ToJsonString());
			Relaunch.Start(data);
			Assert.True(Device.RunUntilScene("SDDiscoverScene"));
			Assert.Contains("Added 'If-Modified-Since' to the request headers: " + modified, EngineHost.Log);
			Assert.DoesNotContain("Status: 200", EngineHost.Log);
			Assert.Equal(cached.ToJsonString(), File.ReadAllText(Path.Combine(data, "layout", "data", "appConfig.json")));

			// "cacheClear" 1 wipes a listed cache too, the config with it: a 304 to the kept Last-Modified gets a full download.
			Relaunch.Start(data);
			PlayerPrefs.SetInt("cacheClear", 1);
			File.WriteAllText(Cache(data, "stale"), "x");
			File.WriteAllText(Cache(data, "cacheList"), "stale#");
			Assert.True(Device.RunUntilScene("SDStartScene"));
			Assert.False(File.Exists(Cache(data, "stale")));
			Assert.Equal("config#", File.ReadAllText(Cache(data, "cacheList")));
		}
	}

	[Fact]
	public void OldestListedEntriesAreEvictedUntilTheCacheIsWithinTheLimit()
	{
		var config = new MemoryStream();
		using (var gz = new GZipStream(File.OpenRead(Path.Combine(ContentServerApp.DefaultContentRoot, Device.ConfigFolder, "config.json.gz")), CompressionMode.Decompress))
		{
			gz.CopyTo(config);
		}
		using (Device.Serve())
		{
			string data = Device.Launch();
			File.WriteAllText(Cache(data, "a"), "a");
			File.WriteAllText(Cache(data, "b"), "b");
			File.WriteAllText(Cache(data, "keep"), "keep");
			File.WriteAllText(Cache(data, "cacheList"), "a#b#big#keep#");
			// A sparse file (nothing written) that, with keep, the config and "big#keep#config#", fills the limit exactly.
			using (FileStream big = File.Create(Cache(data, "big")))
			{
				big.SetLength(200000000 - config.Length - 4 - 16);
			}
			Assert.True(Device.RunUntilScene("SDStartScene"));
			Assert.Equal("big#keep#config#", File.ReadAllText(Cache(data, "cacheList")));
			Assert.False(File.Exists(Cache(data, "a")) || File.Exists(Cache(data, "b")));
			Assert.True(File.Exists(Cache(data, "big")) && File.Exists(Cache(data, "keep")));
			File.Delete(Cache(data, "big"));
		}
	}
}
