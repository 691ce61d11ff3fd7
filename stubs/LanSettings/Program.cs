// Stand-in for the LAN-settings web service: answers a POST to Settings.kApiPathUnityLanProperties on
// loopback with the ip and port of a surgeon's server.
// dotnet run --project stubs/LanSettings -- <port> <surgeon id>=<ip>:<port> ...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;

int port = int.Parse(args[0]);
var surgeons = args.Skip(1).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a[1]);
var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("LAN settings on http://127.0.0.1:" + port + Settings.kApiPathUnityLanProperties + " for " + surgeons.Count + " surgeon(s)");
while (true)
{
	var context = listener.GetContext();
	var answer = new Dictionary<string, string>();
	if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != Settings.kApiPathUnityLanProperties)
	{
		context.Response.StatusCode = 404;
		answer["error"] = "not found";
	}
	else
	{
		var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
		string id = form["surgeon_id"] ?? string.Empty;
		if (form["sha_256"] != SHA.ComputeHashSha256(Settings.kUnity3DKey + id)) answer["error"] = "wrong hash";
		else if (!surgeons.TryGetValue(id, out var address)) answer["error"] = "unknown surgeon";
		else
		{
			int split = address.LastIndexOf(':');
			answer["ip_address"] = address.Substring(0, split);
			answer["port"] = address.Substring(split + 1);
		}
	}
	Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + ": " + string.Join(", ", answer.Select(kv => kv.Key + " " + kv.Value)));
	var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
	context.Response.ContentType = "application/json";
	context.Response.OutputStream.Write(body, 0, body.Length);
	context.Response.Close();
}
