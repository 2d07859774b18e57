using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Xunit;

// the program as it is started (host/: Startup -> App.Start -> DR_Menu), one process per start, on a data folder of
// its own; the screen is 960x640, touches count y from the bottom
static class HostProcess
{
	public const string NoServer = "http://127.0.0.1:9";		// no server answers

	// a new install's player signs in: past the daily bonus (continue, bottom centre), LOGIN on the main menu's Facebook
	// prompt (left at the bottom of the window), the game's data uploaded, OK on its dialog
	public const string SignIn = "frames 10\ntap 480 80\ntap 320 150\nframes 60\ntap 480 210\n";

	public static string NewDataFolder()
	{
		return Path.Combine(Path.GetTempPath(), "deathrun-start-" + Guid.NewGuid().ToString("N"));
	}

	// the host's output for a script of commands; startupHook: an assembly whose StartupHook class .NET runs in the host
	// before the game starts
	public static string Run(string data, string script, string server = NoServer, string startupHook = null)
	{
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"");
		psi.RedirectStandardInput = true;
		psi.RedirectStandardOutput = true;
		psi.Environment["DEATHRUN_DATA"] = data;
		psi.Environment["DEATHRUN_SERVER"] = server;
		if (startupHook != null)
			psi.Environment["DOTNET_STARTUP_HOOKS"] = startupHook;
		using (Process host = Process.Start(psi))
		{
			host.StandardInput.Write(script);
			host.StandardInput.Close();
			string output = host.StandardOutput.ReadToEnd();
			Assert.True(host.WaitForExit(60000));
			return output;
		}
	}

	// a new install past its first daily bonus (its continue button), its saved account and stat changed by 'edit' as
	// play or another day would leave them
	public static string NewInstall(Action<JsonNode, JsonNode> edit)
	{
		string data = NewDataFolder();
		Run(data, "frames 10\ntap 480 80\nquit\n");
		JsonNode file = JsonNode.Parse(File.ReadAllText(PrefsFile(data)));
		JsonNode account = Prefs(data, "account"), stat = Prefs(data, "stat");
		edit(account, stat);
		file["prefs.account"] = account.ToJsonString();
		file["prefs.stat"] = stat.ToJsonString();
		File.WriteAllText(PrefsFile(data), file.ToJsonString());
		return data;
	}

	// the game server stand-in (stubs/GameServer) on a free port, with its data file (null: a new one) and tournaments
	// file (null: none)
	public static Process StartServer(string data, string tournaments, out string url)
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		data = data ?? ServerData(null);
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "GameServer.dll")}\" --port {port} --data \"{data}\"" + (tournaments != null ? $" --tournaments \"{tournaments}\"" : ""));
		psi.RedirectStandardOutput = true;
		Process server = Process.Start(psi);
		server.StandardOutput.ReadLine();		// "game server stand-in on ...": it listens
		server.StandardOutput.ReadToEndAsync();		// its log of requests, read so that it never blocks
		url = "http://127.0.0.1:" + port;
		return server;
	}

	// a new file for the server stand-in (its data or tournaments), holding this json (null: none yet)
	public static string ServerData(string json)
	{
		string path = Path.Combine(Path.GetTempPath(), "deathrun-server-" + Guid.NewGuid().ToString("N") + ".json");
		if (json != null)
			File.WriteAllText(path, json);
		return path;
	}

	public static void Stop(Process server)
	{
		if (server.HasExited)
			return;
		server.Kill();
		server.WaitForExit();
	}

	// the active root objects after a command
	public static string After(string output, string command)
	{
		return output.Split('\n').Last(l => l.StartsWith("== after " + command + ":"));
	}

	public static string PrefsFile(string data)
	{
		return Path.Combine(data, "PlayerPrefs.json");
	}

	// a section of the saved prefs ("account", "stat"...; null: the prefs' own record, with their guid and version)
	public static JsonNode Prefs(string data, string section)
	{
		return JsonNode.Parse(JsonNode.Parse(File.ReadAllText(PrefsFile(data)))["prefs" + (section == null ? "" : "." + section)].GetValue<string>());
	}
}
