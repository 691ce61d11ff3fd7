using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs one program's scene in this process, built and driven by the example's own code.</summary>
static class Scene
{
	public static string PrefsFile;

	public static void Start(string program, bool keepPrefs = false)
	{
		if (!keepPrefs) PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
		Host.Build(program, PrefsFile);
		Frames(0.1);
	}

	public static void Run(params string[] commands)
	{
		foreach (var command in commands)
		{
			Engine.Command(() => Host.Run(command));
			Engine.Frame();
		}
		Frames(0.1);
	}

	public static void Frames(double seconds)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		do
		{
			Engine.Frame();
			Thread.Sleep(10);
		} while (DateTime.UtcNow < end);
	}

	public static void Until(Func<bool> condition, string what, double seconds = 10)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (!condition())
		{
			Assert.True(DateTime.UtcNow < end, "Timed out waiting for " + what);
			Frames(0.05);
		}
	}

	public static GameObject Get(string name) => Host.Get(name);
	public static T Get<T>(string name) where T : Component => Host.Get(name).GetComponent<T>();
	public static bool Active(string name) => Host.Get(name).activeSelf;
	public static string Text(string name) => Get<UnityEngine.UI.Text>(name).text;
}

/// <summary>Another program (the example or the LAN-settings service) started as users start it, driven by typed lines.</summary>
sealed class Child : IDisposable
{
	readonly Process _process;
	readonly StringBuilder _output = new StringBuilder();

	public Child(string dll, string arguments)
	{
		var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll) + " " + arguments)
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false,
		};
		_process = Process.Start(start);
		_process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
		_process.BeginOutputReadLine();
	}

	public static Child Server()
	{
		var server = new Child("example.dll", "server");
		server.Type("click Start Server");
		server.WaitFor("Server initialized and ready");
		return server;
	}

	public string Output
	{
		get { lock (_output) return _output.ToString(); }
	}

	public void Type(string line) => _process.StandardInput.WriteLine(line);

	/// <summary>Ends the input, as the end of a pipe does, and waits for the program to stop.</summary>
	public void EndInput()
	{
		_process.StandardInput.Close();
		Assert.True(_process.WaitForExit(15000), "The program did not stop at the end of its input");
		// Without a timeout it also waits until the last output lines have been read.
		_process.WaitForExit();
	}

	/// <summary>Waits for the text while this process runs its own scene's frames.</summary>
	public void WaitFor(string text, int after = 0) =>
		Scene.Until(() => Output.IndexOf(text, after, StringComparison.Ordinal) >= 0, text, 15);

	public void Dispose()
	{
		_process.Kill();
		_process.WaitForExit();
	}
}
