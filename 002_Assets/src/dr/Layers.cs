/*
 * Caches Unity layer indices looked up by name and builds collision masks from them. Init must run
 * before the getters are used, because until then every field reads 0. LayerMask.NameToLayer
 * returns -1 for a name that is missing from the project's layer settings, and ToMask turns -1
 * into an empty mask. GetPlayerTriggerType and IsTutorial classify a GameObject by comparing its
 * layer with the cached values.
 */
using System;
using UnityEngine;

namespace dr
{
	//--------------------------------------------------------------------------------
	//Layers
	//the physics and render layers of the project (LayerMask names)
	//--------------------------------------------------------------------------------
	public static class Layers
	{
		//a trigger on the 'player_trigger' layer tells its kind by its tag
		public enum PlayerTriggerType
		{
			None,
			Fire,
			Jump,
			Pit,
			Finish,
			GroundLevel,
		}

		static int m_player;
		static int m_playerTrigger;
		static int m_enemy;
		static int m_enemyFat;
		static int m_enemyTrigger;
		static int m_enemyCollisions;
		static int m_environment;
		static int m_hat;
		static int m_kickable;
		static int m_kicker;
		static int m_tutorial;
		/// <summary>
		/// Holds layers gui0 to gui3, filled by Init and indexed by render layer in gui().
		/// </summary>
		static int[] m_gui = new int[4];

		//--------------------------------------------------------------------------------
		//Init
		//--------------------------------------------------------------------------------
		public static void Init()
		{
			m_player = LayerMask.NameToLayer("player");
			m_playerTrigger = LayerMask.NameToLayer("player_trigger");
			m_enemy = LayerMask.NameToLayer("enemy");
			m_enemyFat = LayerMask.NameToLayer("enemy_fat");
			m_enemyTrigger = LayerMask.NameToLayer("enemy_trigger");
			m_enemyCollisions = LayerMask.NameToLayer("enemy_collisions");
			m_environment = LayerMask.NameToLayer("environment");
			m_hat = LayerMask.NameToLayer("hat");
			m_kickable = LayerMask.NameToLayer("kickable");
			m_kicker = LayerMask.NameToLayer("kicker");
			m_tutorial = LayerMask.NameToLayer("tutorial");
			for (int i = 0; i < m_gui.Length; ++i)
				m_gui[i] = LayerMask.NameToLayer("gui" + i);
		}

		//--------------------------------------------------------------------------------
		//layers
		//--------------------------------------------------------------------------------
		public static int player { get { return m_player; } }
		public static int enemy { get { return m_enemy; } }
		public static int enemyFat { get { return m_enemyFat; } }
		public static int enemyTrigger { get { return m_enemyTrigger; } }
		public static int environment { get { return m_environment; } }
		public static int hat { get { return m_hat; } }
		public static int kickable { get { return m_kickable; } }
		public static int kicker { get { return m_kicker; } }

		//--------------------------------------------------------------------------------
		//masks
		//--------------------------------------------------------------------------------
		public static int enemies { get { return ToMask(m_enemy) | ToMask(m_enemyFat); } }
		//what enemies stand on
		public static int enemyCollisions { get { return ToMask(m_enemyCollisions) | ToMask(m_environment); } }

		//--------------------------------------------------------------------------------
		//gui
		//the layer of a Renderer2D render layer
		//--------------------------------------------------------------------------------
		public static int gui(int renderLayer)
		{
			// An index outside 0 to 3 falls back to gui0 instead of throwing.
			if (renderLayer < 0 || renderLayer >= m_gui.Length) return m_gui[0];
			return m_gui[renderLayer];
		}

		//--------------------------------------------------------------------------------
		//ToMask
		//--------------------------------------------------------------------------------
		public static int ToMask(int layer)
		{
			// A layer index must be 0 to 31 to fit an int mask, and -1 from a missing name gives
			// 0. For example, layer 9 gives 1 << 9 = 512, and with enemy_fat on layer 10 the
			// enemies mask would be 512 | 1024 = 1536.
			if (layer < 0 || layer > 31) return 0;
			return 1 << layer;
		}

		//--------------------------------------------------------------------------------
		//GetPlayerTriggerType
		//--------------------------------------------------------------------------------
		public static PlayerTriggerType GetPlayerTriggerType(GameObject obj)
		{
			// The Unity object test also rejects destroyed objects; an object must sit on the
			// player_trigger layer before its tag is read.
			if (!obj || obj.layer != m_playerTrigger) return PlayerTriggerType.None;
			PlayerTriggerType type;
			// The tag must spell an enum member name exactly, with matching case, such as Fire or
			// GroundLevel; any other tag, including Untagged, gives None.
			if (!Enum.TryParse<PlayerTriggerType>(obj.tag, out type)) return PlayerTriggerType.None;
			return type;
		}

		//--------------------------------------------------------------------------------
		//IsTutorial
		//--------------------------------------------------------------------------------
		public static bool IsTutorial(GameObject obj)
		{
			// True only for a live object on the tutorial layer.
			return obj && obj.layer == m_tutorial;
		}
	}
}
