// Stand-in for the content server: `dotnet run --project stubs/ContentServer -- <port> [content root]`
// serves stubs/content on 127.0.0.1:<port> until stopped (Ctrl+C or SIGTERM).
using System;
using Microsoft.Extensions.Hosting;

int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
string root = args.Length > 1 ? args[1] : ContentServerApp.DefaultContentRoot;
var app = ContentServerApp.Start(port, root);
Console.WriteLine("Content server on http://127.0.0.1:" + port + "/ serving " + root);
app.WaitForShutdown();
