	/*
	 * Defines a rank mission of three tasks, with a reward, unlocks and the next mission, and
	 * tracks progress on it. Mission.Init normalizes each task's target and one-stage flag by task
	 * type. MissionState pairs a mission with its number and three counters, indexed 0 to 2, for
	 * Task1 to Task3. The mission is complete when every counter reaches its target.
	 */
	namespace dr
	{
		/// <summary>
		/// Mission
		/// </summary>
		public class Mission : PrefabUID
		{
			[System.Serializable]
			public class Task
			{
				public enum Type
				{
					Kill,
					Kill_Weapon,
					Kill_Headshot,
					Kill_Grenade,
					Run,
					CompleteStage,
					NoHurt,
					Kill_OneGrenade,
					Use_Grenade,
					Use_Medkit,
					Kill_Fat,
					Kill_Weapon_Fat,
					/// <summary>
					/// Kill_Grenade_Fat is pinned to 13, which leaves 12 unused and makes
					/// CollectFood 14. Unity serializes enums by value, so these numbers must not
					/// shift.
					/// </summary>
					Kill_Grenade_Fat = 13,
					CollectFood,
				}

				public Type _Type;
				public int _Value;
				public bool _InOneStage;
			}

			public Task _Task1;
			public Task _Task2;
			public Task _Task3;
			public InspectorReward _Reward;
			public InspectorReward _UnlockedItem;
			public Level _UnlockedZone;
			public dr.ui.Style_Image _RankIcon;
			public dr.ui.Style_Image _RankIconBig;
			public Mission _NextMission;

			/// <summary>
			/// Changes the task objects in place, altering the values held by this mission.
			/// </summary>
			public void Init()
			{
				PrepareTask(_Task1);
				PrepareTask(_Task2);
				PrepareTask(_Task3);
			}

			void PrepareTask(Task task)
			{
				switch ( task._Type )
				{
					case Task.Type.Kill:
					case Task.Type.Kill_Weapon:
					case Task.Type.Kill_Headshot:
					case Task.Type.Kill_Grenade:
					case Task.Type.Run:
						break;

					// Pass-or-fail tasks: the target becomes 1 and progress may span stages.
					case Task.Type.CompleteStage:
						task._Value = 1;
						task._InOneStage = false;
						break;

					case Task.Type.NoHurt:
						task._Value = 1;
						task._InOneStage = false;
						break;

					// Must be done within one stage. The authored target is kept, and types with
					// no case are left as authored.
					case Task.Type.Kill_OneGrenade:
						task._InOneStage = true;
						break;
				}
			}
		}

		/// <summary>
		/// MissionState
		/// </summary>
		public class MissionState
		{
			UID m_uid = UID.EMPTY;
			Mission m_mission;
			int m_missionNumber;
			/// <summary>
			/// Progress counters for Task1, Task2 and Task3 by index. The taskValues getter returns
			/// this array itself, so callers record progress by writing into it.
			/// </summary>
			int[] m_taskValues = new int[3];
			bool m_missionCompleteShown;

			public MissionState()
			{
				Reset();
			}

			public MissionState(Mission mission, int missionNumber)
			{
				Reset();

				// A null mission keeps the reset state: an empty UID, number 0, never complete.
				if ( !mission )
					return;

				m_uid = mission.prefabUID;
				m_mission = mission;
				m_missionNumber = missionNumber;
			}

			public UID uid { get { return m_uid; } }

			public int[] taskValues { get { return m_taskValues; } }

			public Mission mission { get { return m_mission; } }

			public int missionNumber { get { return m_missionNumber; } }
			public bool missionCompleteShown { get { return m_missionCompleteShown; } }

			/// <summary>
			/// The mission number, plus one once complete, so a completed mission 4 gives rank 5.
			/// </summary>
			public int rank { get { int rank = m_missionNumber; if ( complete ) ++rank; return rank; } }

			public bool complete
			{
				get
				{
					if ( !m_mission )
						return false;

					// A task is met when its counter is at least its target, so a target of 0 is
					// met from the start.
					return m_mission._Task1._Value <= m_taskValues[0]
						&& m_mission._Task2._Value <= m_taskValues[1]
						&& m_mission._Task3._Value <= m_taskValues[2];
				}
			}

			public bool IsTaskComplete(int taskIndex)
			{
				if ( !m_mission )
					return false;

				// An index outside 0 to 2 returns false instead of throwing.
				switch ( taskIndex )
				{
					case 0:	return m_mission._Task1._Value <= m_taskValues[taskIndex];
					case 1:	return m_mission._Task2._Value <= m_taskValues[taskIndex];
					case 2:	return m_mission._Task3._Value <= m_taskValues[taskIndex];
				}

				return false;
			}

			public Mission.Task GetTask(int taskIndex)
			{
				if ( !m_mission )
					return null;

				switch ( taskIndex )
				{
					case 0:
						return m_mission._Task1;

					case 1:
						return m_mission._Task2;

					case 2:
						return m_mission._Task3;
				}

				return null;
			}

			public void SetMissionCompleteShown()
			{
				m_missionCompleteShown = true;
			}

			void Reset()
			{
				m_uid = UID.EMPTY;
				m_mission = null;
				m_missionNumber = 0;
				m_missionCompleteShown = false;

				for ( int i = 0; i < m_taskValues.Length; ++i )
					m_taskValues[i] = 0;
			}
		}
	}
