using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

// the program as it is started (host/: Startup -> App.Start -> DR_Menu), one process per start, on a data folder of
// its own; the screen is 960x640, touches count y from the bottom
public class StartTests
{
	static string NewDataFolder()
	{
		return Path.Combine(Path.GetTempPath(), "deathrun-start-" + Guid.NewGuid().ToString("N"));
	}

	// the host's output for a script of commands
	static string Run(string data, string script)
	{
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"");
		psi.RedirectStandardInput = true;
		psi.RedirectStandardOutput = true;
		psi.Environment["DEATHRUN_DATA"] = data;
		psi.Environment["DEATHRUN_SERVER"] = "http://127.0.0.1:9";		// no server answers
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
	static string After(string output, string command)
	{
		return output.Split('\n').Last(l => l.StartsWith("== after " + command + ":"));
	}

	static string PrefsFile(string data)
	{
		return Path.Combine(data, "PlayerPrefs.json");
	}

	static JsonNode Prefs(string data, string section)
	{
		return JsonNode.Parse(JsonNode.Parse(File.ReadAllText(PrefsFile(data)))["prefs." + section].GetValue<string>());
	}

	// a new install whose player took the day's bonus and finished the first mission (rank 1), as a run would leave it
	static string FirstMissionDone()
	{
		string data = NewDataFolder();
		Run(data, "frames 10\ntap 480 80\ntap 630 160\nquit\n");
		JsonNode file = JsonNode.Parse(File.ReadAllText(PrefsFile(data)));
		JsonNode account = Prefs(data, "account");
		account["currentMission"]["uid"] = UnityEngine.Resources.Load<dr.Mission>("Missions/Mission_2").prefabUID.GetAsString();
		file["prefs.account"] = account.ToJsonString();
		File.WriteAllText(PrefsFile(data), file.ToJsonString());
		return data;
	}

	// a new account from Common/NewPlayerParams (5 coins, 3 grenades), saved; the daily bonus (its continue button at
	// the bottom centre), then the main menu; the next start loads the account (the bonus stays taken)
	[Fact]
	public void Start_BuildsAndSavesNewAccount_NextStartLoadsIt()
	{
		string data = NewDataFolder();
		string first = Run(data, "frames 10\ntap 480 80\nquit\n");

		Assert.DoesNotContain("Exception:", first);
		Assert.Contains("Screen_DailyBonus(Clone)", After(first, "frames 10"));
		Assert.Contains("Screen_MainMenu(Clone)", After(first, "tap 480 80"));
		JsonNode account = Prefs(data, "account");
		Assert.True(account["exist"].GetValue<bool>());
		Assert.Equal(5, account["money"]["coins"].GetValue<int>());
		Assert.Equal(3, account["grenade"]["0"]["count"].GetValue<int>());
		Assert.Equal(1, Prefs(data, "local.account")["sessionNumber"].GetValue<int>());

		string second = Run(data, "frames 10\nquit\n");

		Assert.Contains("Screen_MainMenu(Clone)", After(second, "frames 10"));
		Assert.Equal(2, Prefs(data, "local.account")["sessionNumber"].GetValue<int>());
	}

	// the map (PLAY on the main menu) of a player past the first mission opens the current special offer
	[Fact]
	public void MapAtRankOne_OpensSpecialOfferWindow()
	{
		string output = Run(FirstMissionDone(), "frames 10\ntap 480 359\nquit\n");
		Assert.Contains("@renderer2d[specialOffer_window]", After(output, "tap 480 359"));
	}

	// the map's watch-for-reward button (right, 260 from the top), WATCH in its window: the video plays to the end
	// and its reward (coins or supplies) is the account's
	[Fact]
	public void WatchForRewardOnMap_CreditsTheReward()
	{
		string data = FirstMissionDone();
		Func<int> goods = () =>
		{
			JsonNode a = Prefs(data, "account");
			return a["money"]["coins"].GetValue<int>() + a["firstAidKit"].GetValue<int>() + a["batteryCount"].GetValue<int>()
				+ a["grenade"].AsObject().Sum(g => g.Value["count"].GetValue<int>());
		};
		int before = goods();

		// the special offer first (its close button, top right of its window)
		string output = Run(data, "frames 10\ntap 480 359\ntap 848 528\ntap 881 336\ntap 480 160\nframes 30\nquit\n");

		Assert.Contains("@renderer2d[watchForReward_window]", After(output, "tap 881 336"));
		Assert.True(goods() > before);
	}
}
