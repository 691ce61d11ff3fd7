using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

// dotnet run --project example -- server|client|cardboard, then one command a line (see README).
string program = args.Length > 0 ? args[0] : string.Empty;
Host.Build(program, Path.Combine(AppContext.BaseDirectory, "prefs", program + ".prefs"));
bool quit = false;
new Thread(() =>
{
	string line;
	while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
	{
		if (line.StartsWith("wait ")) Thread.Sleep((int)(float.Parse(line.Substring(5), CultureInfo.InvariantCulture) * 1000));
		else if (line.Trim().Length > 0)
		{
			string command = line;
			// show prints the last frame, so a frame is drawn after the action before it.
			if (command.Trim() == "show") Engine.Command(() => { });
			Engine.Command(() => Host.Run(command));
		}
	}
	quit = true;
}) { IsBackground = true }.Start();
while (!quit || Engine.HasCommands)
{
	Engine.Frame();
	Thread.Sleep(33);
}
Engine.Frame();
