using System;
using System.IO;
using UnityEngine;
using Xunit;
using dr;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

// the game's core (prefs, global params, account) without the menu, started once for these tests in a new data
// folder; the engine is reset for each test
class GameCore : App
{
	static bool s_started;

	public static void Start()
	{
		if (!s_started)
			NewInstall();
		UnityPlayer.Reset();
		ui.UI.Init();
	}

	// the core again on a new data folder (a new prefs file and device id); what the game holds in memory stays
	public static void NewInstall()
	{
		s_started = true;
		Environment.SetEnvironmentVariable("DEATHRUN_DATA", Path.Combine(Path.GetTempPath(), "deathrun-tests-" + Guid.NewGuid().ToString("N")));
		UnityPlayer.Reset();
		ui.UI.Init();
		InitializeCore(new InitData());
	}
}

public class GameplayTests
{
	// a straight track along +z with three lines 2 m apart
	static Player CreatePlayerOnTrack(int line)
	{
		dr.LevelTrackPoint end = new dr.LevelTrackPoint("end", "s");
		end.ResetLevelTrackPoint(new Vector3(0, 0, 100), null, null, null, "end", "s");
		dr.LevelTrackPoint start = new dr.LevelTrackPoint("start", "s");
		start.ResetLevelTrackPoint(Vector3.zero, null, end, null, "start", "s");

		Player player = new GameObject("player").AddComponent<Player>();
		player.Motor.Speed = 6f;
		player.Motor.SwitchLineSpeed = 10f;
		player.Motor.Init(start, line, 3, 2f, 5f, null);
		player.Motor.SetCamera(new GameObject("camera").AddComponent<Camera>(), false);
		return player;
	}

	// the HUD as its prefab would make it (the gesture settings are there before Awake), on a distance level
	static HUD_Swipe CreateHud(Player player)
	{
		GameObject go = new GameObject("hud");
		go.SetActive(false);
		HUD_Swipe hud = go.AddComponent<HUD_Swipe>();
		hud._SwipeLength = 50f;
		hud._MaxTapDist = 20f;
		hud._MaxTapTime = 0.5f;
		go.SetActive(true);
		GeneratedLevel level = new GameObject("level").AddComponent<GeneratedLevel>();
		dr.LevelProgress progress = level.gameObject.AddComponent<dr.LevelProgress_Distance>();
		hud.Init(player, null, level, progress, 0);
		return hud;
	}

	[Theory]
	[InlineData(1, 300, 600, 2)]		// right
	[InlineData(1, 600, 300, 0)]		// left
	[InlineData(2, 300, 600, 2)]		// no line right of the last one
	public void Swipe_MovesPlayerToNextLane(int line, float x1, float x2, int expectedLine)
	{
		GameCore.Start();
		Player player = CreatePlayerOnTrack(line);
		HUD_Swipe hud = CreateHud(player);

		UnityPlayer.Swipe(x1, 320, x2, 320);
		for (int i = 0; i < 30; i++)
		{
			UnityPlayer.Frame();
			hud.ManualUpdate();
			player.Motor.ManualUpdate(Time.deltaTime);
		}

		Assert.Equal(expectedLine, player.Motor.TrackFollower.CurrentLine);
		Assert.Equal((expectedLine - 1) * 2f, player.transform.position.x, 2);
	}

	// one touch from (100, 100) to (100 + dx, 100 + dy) in screen pixels (y goes down), lasting t seconds
	[Theory]
	[InlineData(10, -80, 0.1f, "Up")]
	[InlineData(0, 80, 0.1f, "Down")]
	[InlineData(5, 5, 0.1f, "Tap")]
	[InlineData(5, 5, 1.0f, "")]		// held too long for a tap
	[InlineData(30, 0, 0.1f, "")]		// moved too far for a tap, too little for a swipe
	public void Gestures_TellSwipesFromTaps(int dx, int dy, float t, string expected)
	{
		Gestures gestures = new Gestures(50f, 20f, 0.5f);
		gestures.AddTouch(new ui.Touch { id = 0, x = 100, y = 100, phase = ui.Touch.Phase.Begin });
		gestures.AddTouch(new ui.Touch { id = 0, x = 100 + dx, y = 100 + dy, deltaTime = t, phase = ui.Touch.Phase.End });

		string found = string.Join(",", Array.ConvertAll(gestures.Swipes, s => s.type.ToString()));
		found += string.Join(",", Array.ConvertAll(gestures.Taps, tap => "Tap"));
		Assert.Equal(expected, found);
	}

	// a zombie that its sector took out of the update queue and spawned again is updated again
	[Fact]
	public void EnemyManager_TakesBackRespawnedZombie()
	{
		GameCore.Start();
		dr.Zombie_Animated zombie = new GameObject("zombie").AddComponent<dr.Zombie_Animated>();
		EnemyManager enemies = new EnemyManager();
		enemies.AddEnemy(zombie);
		enemies.RemoveEnemy(zombie);
		enemies.AddEnemy(zombie);
		enemies.AddEnemy(zombie);
		Assert.Equal(new Enemy[] { zombie }, enemies.Enemies);
	}

	// a player with a mesh that has the aim and shoot clips, and a weapon point in each hand
	const string PlayerPrefab = """
		{ "components": [
			{ "type": "Player" },
			{ "type": "PlayerAttack", "fields": { "_LeftWeaponPoint": {"local": "left"}, "_RightWeaponPoint": {"local": "right"} } },
			{ "type": "PlayerAnimation", "fields": { "_Mesh": {"local": "mesh"},
				"_Aim": {"asset": "AnimationClip", "length": 1, "frameRate": 30},
				"_AimV": {"asset": "AnimationClip", "length": 1, "frameRate": 30},
				"_ShootLeft": {"asset": "AnimationClip", "length": 0.3, "frameRate": 30},
				"_ShootRight": {"asset": "AnimationClip", "length": 0.3, "frameRate": 30} } } ],
		  "children": [ { "name": "mesh", "components": [ { "type": "Animation" } ] }, { "name": "left" }, { "name": "right" } ] }
		""";

	static T LoadTestResource<T>(string name, string json) where T : Object
	{
		string root = Path.Combine(Path.GetTempPath(), "deathrun-test-resources-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(root, "Test"));
		File.WriteAllText(Path.Combine(root, "Test", name + ".json"), json);
		string saved = Environment.GetEnvironmentVariable("DEATHRUN_RESOURCES");
		Environment.SetEnvironmentVariable("DEATHRUN_RESOURCES", root);
		try
		{
			return Resources.Load<T>("Test/" + name);
		}
		finally
		{
			Environment.SetEnvironmentVariable("DEATHRUN_RESOURCES", saved);
			Directory.Delete(root, true);
		}
	}

	// the game's first weapon (the pistol) hits for less than 100; a fat zombie takes no headshots
	[Theory]
	[InlineData(Enemy.EnemyType.Normal, 1, 1)]
	[InlineData(Enemy.EnemyType.Fat, 100, 0)]
	public void Shot_KilledZombieCountedInLevelStates(Enemy.EnemyType type, int health, int kills)
	{
		GameCore.Start();
		Player player = (Player)Object.Instantiate(LoadTestResource<Player>("Player", PlayerPrefab));
		player.Init(new WeaponState(App.globalParams._Weapons[0]), App.globalParams._Grenades[0], null, null, 2);

		GameObject go = new GameObject("zombie");
		go.SetActive(false);
		dr.Zombie_Animated zombie = go.AddComponent<dr.Zombie_Animated>();
		zombie._EnemyType = type;
		zombie._Health = health;
		go.SetActive(true);
		zombie.transform.position = new Vector3(0, 0, 8);
		zombie.Reset(1f);
		App.enemies.AddEnemy(zombie);
		int killed = App.LStates.totalZombieKilled;
		try
		{
			player.ManualUpdate(Time.deltaTime, new Pickable[0]);		// takes aim
			player.Shoot();
			player.ManualUpdate(Time.deltaTime, new Pickable[0]);
		}
		finally
		{
			App.enemies.RemoveEnemy(zombie);
		}

		Assert.True(zombie.health < health);		// hit
		Assert.Equal(kills == 0, zombie.Alive);
		Assert.Equal(killed + kills, App.LStates.totalZombieKilled);
	}
}
