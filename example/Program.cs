// The start: `dotnet run --project example -- [frames] [persistent data folder]` loads SDInitial through the
// host part and runs that many frames (default 600); Debug prints the log. Without a folder every run starts
// as a fresh install in a new temporary folder. Web requests go through http_proxy (the content server).
using System;
using System.IO;
using UnityEngine;

int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
string data = args.Length > 1 ? Path.GetFullPath(args[1]) : Directory.CreateTempSubdirectory("viewer-").FullName;
Directory.CreateDirectory(data);
Console.WriteLine("Persistent data: " + data);
AppHost.Start(data);
EngineHost.RunFrames(frames);
Console.WriteLine("Scene after " + frames + " frames: " + Application.loadedLevelName);
