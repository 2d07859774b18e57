using System;
using System.Linq;
using UnityEngine;
using Xunit;
using dr;
using Object = UnityEngine.Object;
using static GameSession;

// runs: a level started as the map starts it (App.StartGameLevel with a stage), the player and the HUD from the
// project's prefabs (GlobalParams._Player, _HUD); the level's scene content, which is engine scene content, is built
// here: the object tagged sector_prefabs with a straight street and a finish, and the sector container and start sector
// that the stage names (sector prefabs of the scene, not written either)
[Collection("menu")]
public class RunTests : IDisposable
{
	readonly GameSession m_game;

	public RunTests(GameSession game)
	{
		m_game = game;
		m_game.Begin();
	}

	public void Dispose()
	{
		m_game.End();
	}

	// a sector of the scene, inactive, along +z from 0 to length: its ground (a collider's box, its top at y 0) and, beside
	// it, its prepared data (no respawns)
	static T CreateSector<T>(Transform parent, string name, float length) where T : Sector
	{
		GameObject go = new GameObject(name);
		go.tag = "sector";
		go.SetActive(false);
		go.transform.parent = parent;
		CapsuleCollider ground = go.AddComponent<CapsuleCollider>();
		ground.radius = length / 2;
		ground.center = new Vector3(0, -length / 2, length / 2);
		T sector = go.AddComponent<T>();
		GameObject preparedObject = new GameObject(name + "_prepared");		// the editor's data of the sector, beside it
		preparedObject.transform.parent = parent;
		SectorPrepared prepared = preparedObject.AddComponent<SectorPrepared>();
		for (int side = 0; side < 4; side++)
			prepared.SetSortedRespawns(side, new Respawn[0]);
		sector.SetPreparedSector(prepared);
		return sector;
	}

	// a connection point at the sector's edge and its track point 5 m inside (the track's segments have a length)
	static dr.Sector_InspectorPoint Point(Sector sector, string name, float z, float inside)
	{
		GameObject connection = new GameObject(name);
		connection.transform.parent = sector.transform;
		connection.transform.localPosition = new Vector3(0, 0, z);
		return new dr.Sector_InspectorPoint { connectionPoint = connection.AddComponent<dr.SectorConnectionPoint>(), trackPoint = TrackPoint(sector, name + "_track", z + inside) };
	}

	static dr.TrackPoint TrackPoint(Sector sector, string name, float z)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = sector.transform;
		go.transform.localPosition = new Vector3(0, 0, z);
		return go.AddComponent<dr.TrackPoint>();
	}

	static GameObject s_scene;
	static GameObject s_sectors;

	// the scene as the engine loads it with the level: kept over the level's load, gone with the test
	static void BuildScene(LevelDesc stage)
	{
		s_scene = new GameObject("sector_prefabs");
		s_scene.tag = "sector_prefabs";
		Object.DontDestroyOnLoad(s_scene);
		SectorPrefabs prefabs = s_scene.AddComponent<SectorPrefabs>();
		prefabs._LineCount = 3;
		prefabs._LineDistance = 2;

		Sector_Street street = CreateSector<Sector_Street>(s_scene.transform, "street", 130);
		street._Points.Down = Point(street, "down", 0, 5);
		street._Points.Up = Point(street, "up", 130, -5);
		street._Points.Down.trackPoint.ForwardPoint = street._Points.Up.trackPoint;		// it may be laid either way
		street._Points.Up.trackPoint.ForwardPoint = street._Points.Down.trackPoint;
		AutoPickable[] slots = new AutoPickable[3];		// a pick-up slot on each line
		for (int line = 0; line < 3; line++)
		{
			slots[line] = new GameObject("bonus").AddComponent<AutoPickable>();
			slots[line].transform.parent = street.PreparedSector.transform;
			slots[line].transform.localPosition = new Vector3(line * 2 - 2, 0, 30);
		}
		street.PreparedSector.SetAutoPickables(slots);
		Sector_Finish finish = CreateSector<Sector_Finish>(s_scene.transform, "finish", 30);
		finish._Points.Down = Point(finish, "down", 0, 5);
		finish._StartCharAnimationPoint = TrackPoint(finish, "end", 25);
		finish._Points.Down.trackPoint.ForwardPoint = finish._StartCharAnimationPoint;
		GameObject trigger = new GameObject("finish_trigger");
		trigger.transform.parent = finish.transform;
		trigger.transform.localPosition = new Vector3(0, 1, 10);
		trigger.tag = "Finish";
		trigger.layer = LayerMask.NameToLayer("player_trigger");
		CapsuleCollider box = trigger.AddComponent<CapsuleCollider>();
		box.isTrigger = true;
		box.radius = 4;

		s_sectors = new GameObject("sectors");
		Object.DontDestroyOnLoad(s_sectors);
		SectorContainer sectors = s_sectors.AddComponent<SectorContainer>();
		DSector_Street dstreet = new GameObject("street").AddComponent<DSector_Street>();
		dstreet.transform.parent = s_sectors.transform;
		sectors._StreetSectors = new dr.SectorContainer.Street[] { new dr.SectorContainer.Street { _Sector = dstreet, _Weight = 1 } };
		sectors._FinishSector = new GameObject("finish").AddComponent<DSector_Finish>();
		sectors._FinishSector.transform.parent = s_sectors.transform;
		stage._GeneratedLevel._Sectors = sectors;
		stage._GeneratedLevel._StartSector = dstreet;
	}

	static GeneratedLevel level { get { return (GeneratedLevel)App.currentLevel._GeneratedLevel; } }
	static Player player { get { return (Player)Field(level, "_Player"); } }
	static HUD_Swipe hud { get { return (HUD_Swipe)Field(level, "_HUD"); } }

	// a tap on the HUD's control that sends this event
	void TapHud(string eventName)
	{
		m_game.TapControl(eventName, Field(hud, "m_layerManager"));
	}

	// the stage started as the map starts it (or by start, as the player starts it), on the built scene, and run through
	// body; then the scene gone
	internal static void Run(string stageName, Action body, Action start = null)
	{
		LevelDesc stage = Stage(stageName);
		BuildScene(stage);
		(start ?? (() => App.StartGameLevel(stage)))();
		UnityPlayer.Frames(3);
		try
		{
			body();
		}
		finally
		{
			stage._GeneratedLevel._Sectors = null;
			stage._GeneratedLevel._StartSector = null;
			Object.Destroy(s_scene);
			Object.Destroy(s_sectors);
		}
	}

	// a started run, then restarted from the pause window: a new player at the start, one energy spent
	[Fact]
	public void Run_SetUpAndRestart_SpendsEnergy()
	{
		SetEnergy(5);
		Run("City_1", () =>
		{
			UnityPlayer.Frames(60);
			Assert.True(player.Motor.distanceMoved > 10);
			Player first = player;
			TapHud("pause");
			TapHud("restart_pauseWindow");
			TapHud("doRestart_pauseWindow");
			Assert.True(FramesUntil(() => player != first, 100));
			Assert.True(player.Motor.distanceMoved < 5);
			Assert.Equal(4, App.account.energy);
		});
	}

	// hurt, then the medkit button: healed, one medkit spent; the level's statistics count it as used (none thrown)
	[Fact]
	public void Run_MedkitFromHud_Heals()
	{
		App.account.SetFirstAidKit(1);
		Run("City_1", () =>
		{
			UnityPlayer.Frames(30);
			player.Health.Hurt(1, Vector3.forward, false);
			Assert.True(player.Health.health < player.Health.maxHealth);
			TapHud("firstAidKit");
			Assert.Equal(player.Health.maxHealth, player.Health.health);
			Assert.Equal(0, player.Inventory.firstAidKit);
			TapHud("pause");
			TapHud("map_pauseWindow");
			string log = m_game.Log(() => TapHud("go_map"));
			Assert.Contains("grenadesUsed=0 medicUsed=1", log);
		});
	}

	// the stage's cash bonus, laid on the sector's pick-up slot, is picked up by the running player
	[Fact]
	public void Run_PicksUpBonus()
	{
		Run("City_1", () => Assert.True(FramesUntil(() => App.LStates.cashPicked > 0, 900)));
	}

	// killed: the defeat window, then resurrection for coins: the run goes on
	[Fact]
	public void Run_Death_DefeatWindow_ResurrectForCoins()
	{
		App.account.AddMoney(new Money(0, 100));
		int coins = App.account.money.coins;
		Run("City_1", () =>
		{
			UnityPlayer.Frames(30);
			player.Health.Hurt(1000, Vector3.forward, false);
			ui.Layer layer;
			Assert.True(FramesUntil(() => LiveControl(Field(hud, "m_layerManager"), "buy_item", out layer) != null, 300));		// the defeat window's
			TapHud("buy_item");
			Assert.False(App.LStates.Player_Dead);
			Assert.Equal(coins - 4, App.account.money.coins);
			float d = player.Motor.distanceMoved;
			UnityPlayer.Frames(30);
			Assert.True(player.Motor.distanceMoved > d);
		});
	}

	// a swipe on the screen: the player runs on the next line, if there is one (the stage starts on the first)
	[Theory]
	[InlineData(300, 600, 1)]		// right
	[InlineData(600, 300, 0)]		// left: no line left of the first
	public void Run_SwipeMovesPlayerToNextLine(float x1, float x2, int expectedLine)
	{
		Run("City_1", () =>
		{
			UnityPlayer.Frames(10);
			UnityPlayer.Swipe(x1, 320, x2, 320);
			UnityPlayer.Frames(30);
			Assert.Equal(expectedLine, player.Motor.TrackFollower.CurrentLine);
			Assert.Equal((expectedLine - 1) * 2f, player.transform.position.x, 2);
		});
	}

	// a zombie ahead on the player's line and a tap on the screen: the pistol (less than 100 a hit) kills a normal zombie,
	// counted in the level's states; a fat one takes no headshot; a player with no grenade equipped has the pistol's clips
	[Theory]
	[InlineData(Enemy.EnemyType.Normal, 1, 1, true)]
	[InlineData(Enemy.EnemyType.Fat, 100, 0, true)]
	[InlineData(Enemy.EnemyType.Normal, 1, 1, false)]
	public void Run_TapShootsZombie(Enemy.EnemyType type, int health, int kills, bool grenade)
	{
		if (!grenade)
			m_game.LoadGame(new string[0], a => a.SetString(string.Empty, "equippedGrenade"));
		Run("City_1", () =>
		{
			UnityPlayer.Frames(10);
			GameObject go = new GameObject("zombie");
			go.SetActive(false);
			GameObject head = new GameObject("Head");
			head.transform.parent = go.transform;
			head.transform.localPosition = new Vector3(0, 1.7f, 0);
			dr.Zombie_Animated zombie = go.AddComponent<dr.Zombie_Animated>();
			zombie._EnemyType = type;
			zombie._Health = health;
			go.SetActive(true);
			zombie.transform.position = player.transform.position + new Vector3(0, 0, 10);
			zombie.Reset(1f);
			App.enemies.AddEnemy(zombie);
			UnityPlayer.Frames(2);		// the player takes aim
			m_game.Tap(480, 400);
			Assert.True(zombie.health < health);		// hit
			Assert.Equal(kills == 0, zombie.Alive);
			Assert.Equal(kills, App.LStates.totalZombieKilled);
		});
	}

	// a reload with less ammo left than a clip holds: the clip takes what is left, never more
	[Fact]
	public void Inventory_ReloadWithLessThanAClipLeft_ClipTakesWhatIsLeft()
	{
		PlayerInventory inventory = new GameObject("inventory").AddComponent<PlayerInventory>();
		inventory.Reset(15, 10, 0, 0, 0);		// a clip and a half, the first clip loaded
		for (int i = 0; i < 6; i++)
			inventory.GetAmmoFromClip();
		inventory.Reload();
		Assert.Equal(9, inventory.ammoInClip);
		Object.Destroy(inventory.gameObject);
	}

	// through the finish: the stage's reward in the saved account, the results screen, then the map with 2 energy more
	[Fact]
	public void Run_Finish_Reward_Results_MapWithEnergy()
	{
		SetEnergy(5);
		int cash = App.account.money.cash;
		Run("City_1", () =>
		{
			int version = App.prefs.versionCounter;
			Assert.True(FramesUntil(() => App.onMenu, 3000));
			UnityPlayer.Frames(5);
			Assert.IsType<Screen_Results>(m_game.screen);
			Assert.True(App.account.money.cash >= cash + 300);
			Assert.True(App.prefs.versionCounter > version);
			m_game.TapControl("continue_resultsScreen");
			UnityPlayer.Frames(5);
			Assert.IsType<Screen_Map>(m_game.screen);
			Assert.Equal(7, App.account.energy);
		});
	}

	// ten stages completed and a run finished (the game's server answering): the results, CONTINUE, and the map asks to
	// rate the game; LATER closes it, and the account waits for ten more stages
	[Fact]
	public void Run_Finish_MapShowsRateUs_LaterWaitsTenMore()
	{
		m_game.LoadGame(TenStages);
		Run("City_1", () =>
		{
			Assert.True(FramesUntil(() => App.onMenu, 3000));
			UnityPlayer.Frames(5);
			m_game.TapControl("continue_resultsScreen");
			UnityPlayer.Frames(5);
			Assert.NotNull(m_game.Layer("rateUs_window"));
			m_game.TapIn("rateUs_window", "closeThisWindow");
			Assert.Null(m_game.Layer("rateUs_window"));
			Assert.False(App.account.promptRateUs);
		});
	}

	// the backpack run, opened by the third City stage: the player swipes to the line of the random box laid ahead and
	// picks it; killed, the level ends with the results and the box's random item given
	[Fact]
	public void BackpackRun_PickedBox_EndsWithRandomItems()
	{
		m_game.LoadGame(TenStages);
		Run("City_Backpack", () =>
		{
			dr.Pickable box = GameObject.FindGameObjectsWithTag("sector").SelectMany(s => s.GetComponentsInChildren<dr.Pickable>())
				.Where(p => p.type == dr.Pickable.Type.Random && p.transform.position.z > player.transform.position.z + 10).OrderBy(p => p.transform.position.z).First();
			for (int line = 0; line < Mathf.RoundToInt(box.transform.position.x / 2) + 1; line++)
				UnityPlayer.Swipe(300, 320, 600, 320);
			Assert.True(FramesUntil(() => App.LStates.randomBoxPicked > 0, 900));
			player.Health.Hurt(1000, Vector3.forward, false);
			Assert.True(FramesUntil(() => App.onMenu, 600));
			UnityPlayer.Frames(5);
			Assert.IsType<Screen_Results>(m_game.screen);
			Assert.Single(App.LStates.randomItems);
		});
	}

	// pause stops the run, resume goes on, and the pause window's map button leaves for the map
	[Fact]
	public void Run_PauseResumeAndLeaveToMap()
	{
		Run("City_1", () =>
		{
			UnityPlayer.Frames(10);
			TapHud("pause");
			float d = player.Motor.distanceMoved;
			UnityPlayer.Frames(10);
			Assert.Equal(d, player.Motor.distanceMoved);
			TapHud("closeThisWindow");
			UnityPlayer.Frames(10);
			Assert.True(player.Motor.distanceMoved > d);
			TapHud("pause");
			TapHud("map_pauseWindow");
			TapHud("go_map");
			UnityPlayer.Frames(5);
			Assert.IsType<Screen_Map>(m_game.screen);
		});
	}

	// the tutorial's skip button and its dialog: back on the map, the tutorial marked as shown
	[Fact]
	public void Tutorial_Skip_SetsTutorialShown()
	{
		Run("Tutorial", () =>
		{
			UnityPlayer.Frames(10);
			TapHud("skip_tutorial");
			TapHud("do_skip_tutorial");
			UnityPlayer.Frames(5);
			Assert.True(App.account.settings.tutorialShown);
			Assert.IsType<Screen_Map>(m_game.screen);
		});
	}

	// the current mission a metre short of complete (its tasks done, a run task one metre short): the run completes it
	// and the HUD shows the mission banner
	[Fact]
	public void Run_CompletesMission_ShowsBanner()
	{
		MissionState mission = App.account.mission;
		for (int i = 0; i < 3; i++)
			mission.taskValues[i] = mission.GetTask(i)._Value - (mission.GetTask(i)._Type == Mission.Task.Type.Run ? 1 : 0);
		Run("City_1", () =>
		{
			Assert.True(FramesUntil(() => GameObject.Find("Widget_MissionComplete(Clone)") != null, 300));		// after the task's
			Assert.True(App.account.mission.complete);
		});
	}

	// a complete mission: the menu shows its screen first, which gives the reward and the next rank; continue: the
	// rank screen
	[Fact]
	public void MissionComplete_RankScreen_RankUpAndReward()
	{
		MissionState mission = App.account.mission;
		for (int i = 0; i < 3; i++)
			mission.taskValues[i] = mission.GetTask(i)._Value;
		Money money = App.account.money;
		Money.Inspector reward = mission.mission._Reward._Money;

		m_game.Fire("screen_map");
		Assert.IsType<Screen_MissionComplete>(m_game.screen);
		Assert.Equal(mission.missionNumber + 1, App.account.mission.missionNumber);
		Assert.Equal(money.cash + reward._Cash, App.account.money.cash);
		Assert.Equal(money.coins + reward._Coins, App.account.money.coins);
		m_game.TapControl("continue");
		Assert.IsType<Screen_Rank>(m_game.screen);
	}

	// one touch from (100, 100) to (100 + dx, 100 + dy) in screen pixels (y goes down), lasting t seconds: what the run
	// jobs (a swipe to the side, a tap) don't take
	[Theory]
	[InlineData(10, -80, 0.1f, "Up")]
	[InlineData(0, 80, 0.1f, "Down")]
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

	// a zombie that its sector took out of the update queue and spawned again is updated again (the test's scene has no
	// respawns)
	[Fact]
	public void EnemyManager_TakesBackRespawnedZombie()
	{
		dr.Zombie_Animated zombie = new GameObject("zombie").AddComponent<dr.Zombie_Animated>();
		EnemyManager enemies = new EnemyManager();
		enemies.AddEnemy(zombie);
		enemies.RemoveEnemy(zombie);
		enemies.AddEnemy(zombie);
		enemies.AddEnemy(zombie);
		Assert.Equal(new Enemy[] { zombie }, enemies.Enemies);
		Object.Destroy(zombie.gameObject);
	}
}
