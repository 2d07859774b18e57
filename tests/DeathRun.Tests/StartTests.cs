using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using static HostProcess;

// the program as it is started, one process per start (HostProcess)
public class StartTests
{
	// a new install whose player took the day's bonus and finished the first mission (rank 1), as a run would leave it
	static string FirstMissionDone()
	{
		// Pointing the current mission at Mission_2's prefab UID is what marks the first mission
		// as done.
		return NewInstall((account, stat) => account["currentMission"]["uid"] = UnityEngine.Resources.Load<dr.Mission>("Missions/Mission_2").prefabUID.GetAsString());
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
		// sessionNumber counts starts: 1 after this run, 2 after the next.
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
		// Coins, first-aid kits, batteries and every grenade kind are summed, so whichever reward
		// the video gives raises the total.
		Func<int> goods = () =>
		{
			JsonNode a = Prefs(data, "account");
			return a["money"]["coins"].GetValue<int>() + a["firstAidKit"].GetValue<int>() + a["batteryCount"].GetValue<int>()
				+ a["grenade"].AsObject().Sum(g => g.Value["count"].GetValue<int>());
		};
		int before = goods();

		// the special offer first (its close button, top right of its window)
		string output = Run(data, "frames 10\ntap 480 359\ntap 848 528\ntap 881 336\ntap 480 160\nframes 30\nquit\n");

		// The window is checked after its button is tapped and before WATCH is.
		Assert.Contains("@renderer2d[watchForReward_window]", After(output, "tap 881 336"));
		// The prefs are read after the run has ended, so the reward must have been saved, not only
		// shown.
		Assert.True(goods() > before);
	}

	// achievement progress that an earlier launch saved: the next start loads it and reports it as it is to the signed-in
	// games service
	[Fact]
	public void Start_LoadsSavedAchievementProgress()
	{
		string data = NewInstall((account, stat) => { });
		JsonNode file = JsonNode.Parse(File.ReadAllText(PrefsFile(data)));
		// The social prefs are stored as a JSON string inside the prefs file, not as a nested
		// object.
		file["prefs.social"] = "{\"achievement\":{\"ach_kill_100\":40}}";
		File.WriteAllText(PrefsFile(data), file.ToJsonString());

		string output = Run(data, "frames 10\nquit\n");

		// The saved 40 is submitted unchanged.
		Assert.Contains("SubmitAchievement: id=ach_kill_100 percent=40", output);
	}
}
