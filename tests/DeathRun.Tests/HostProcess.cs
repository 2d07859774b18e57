using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// the program as it is started (host/: Startup -> App.Start -> DR_Menu), one process per start, on a data folder of
// its own; the screen is 960x640, touches count y from the bottom
static class HostProcess
{
	public const string NoServer = "http://127.0.0.1:9";		// no server answers

	public static string NewDataFolder()
	{
		return Path.Combine(Path.GetTempPath(), "deathrun-start-" + Guid.NewGuid().ToString("N"));
	}

	// the host's output for a script of commands
	public static string Run(string data, string script, string server = NoServer)
	{
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"");
		psi.RedirectStandardInput = true;
		psi.RedirectStandardOutput = true;
		psi.Environment["DEATHRUN_DATA"] = data;
		psi.Environment["DEATHRUN_SERVER"] = server;
		using (Process host = Process.Start(psi))
		{
			host.StandardInput.Write(script);
			host.StandardInput.Close();
			string output = host.StandardOutput.ReadToEnd();
			Assert.True(host.WaitForExit(60000));
			return output;
		}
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
