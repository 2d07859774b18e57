/*
 * Mutable per-run record of the player's state and the run's statistics: position, direction,
 * death and finish flags, kills by method, meters, cash, food, item use and the safe-place flag.
 * Gameplay code writes it through setters and Add methods, and LevelProgressHelper reads it to
 * score goals and rewards. GetRewards takes a LevelReward snapshot that turns the counters into
 * reward points using global rates and the account multiplier.
 */
using UnityEngine;

namespace dr
{
    /// <summary>
    /// LevelStates
    /// </summary>
    public class LevelStates
    {
        /// <summary>
        /// Snapshot of reward points taken at construction. Later changes to the LevelStates do not
        /// update it.
        /// </summary>
        public class LevelReward
        {
            private int m_zombieKilled = 0;
            private int m_zombieKilled_Weapon = 0;
            private int m_zombieKilled_Grenade = 0;
            private int m_zombieKilled_Headshot = 0;
            private int m_cashPicked = 0;
            /// <summary>
            /// Stays 1 when built from null states, so every point value is zero.
            /// </summary>
            private int m_multiplier = 1;

            internal LevelReward(LevelStates states)
            {
                if ( states == null )
                    return;

                // Reads the account and global parameters through DR_APP, which must be ready
                // before GetRewards is called.
                m_multiplier = DR_APP.account.GetLevelRewardMultiplier();
                GlobalParams.LevelReward g_rewards = DR_APP.globalParams._Rewards;
                // zombieKilled multiplies all kills, of every method, by the weapon rate.
                m_zombieKilled = states.totalZombieKilled * g_rewards._ZombieKilledWeapon;
                m_zombieKilled_Weapon = states.zombieKilled_Weapon * g_rewards._ZombieKilledWeapon;
                m_zombieKilled_Grenade = states.zombieKilled_Grenade * g_rewards._ZombieKilledGrenade;
                m_zombieKilled_Headshot = states.zombieKilled_Headshot * g_rewards._ZombieKilledHeadshot;
                m_cashPicked = states.cashPicked;
            }

            public int zombieKilled { get { return m_zombieKilled; } }
            public int zombieKilled_Weapon { get { return m_zombieKilled_Weapon; } }
            public int zombieKilled_Grenade { get { return m_zombieKilled_Grenade; } }
            public int zombieKilled_Headshot { get { return m_zombieKilled_Headshot; } }
            /// <summary>
            /// Adds all-kill, grenade and headshot points to the raw cash, then applies the
            /// multiplier; zombieKilled_Weapon is not included. With 10 kills (2 by grenade, 3
            /// headshots), rates 5, 8 and 10, 40 cash and a multiplier of 2, the total is (50 + 16
            /// + 30 + 40) * 2 = 272.
            /// </summary>
            public int total { get { return (m_zombieKilled + m_zombieKilled_Grenade + m_zombieKilled_Headshot + m_cashPicked) * m_multiplier; } }
            public int cashPicked { get { return m_cashPicked; } }
        }

        bool m_playerOnTurnLeftSegment;
        bool m_playerOnTurnRightSegment;
        /// <summary>
        /// Faces +Z until a direction is written.
        /// </summary>
        Vector3 m_playerDirection = Vector3.forward;
        Vector3 m_playerPosition = Vector3.zero;
        Vector3 m_playerVelocity = Vector3.zero;
        bool m_playerHasTarget;
        bool m_playerDead;
        int m_playerResurrectCount;
        string m_playerDeath = string.Empty;
        bool m_playerOnFinish;
        float m_playerHurt;

        int m_zombieKilled_Weapon;
        int m_zombieKilled_Grenade;
        int m_zombieKilled_Headshot;

        int m_fatZombieKilled_Weapon;
        int m_fatZombieKilled_Grenade;
        int m_fatZombieKilled_Headshot;

        int m_metersRunned;
        int m_cashPicked;
        int m_cashPickedCount;
        int m_foodCollected;
        int m_randomBoxPicked;

        int m_maxExplodedZombies;

        int m_usedGrenadeCount;
        int m_usedMedkitCount;
        int m_usedBatteryCount;

        bool m_safePlaceReached;

        /// <summary>
        /// Null until SetRandomItems assigns it.
        /// </summary>
        private ShopItemBase[] m_randomItems;

        /// <summary>
        /// Each call builds a new snapshot from the current counters.
        /// </summary>
        public LevelReward GetRewards() { return new LevelReward(this); }

        public ShopItemBase[] randomItems { get { return m_randomItems; } }
        /// <summary>
        /// Internal, so only this assembly can replace the array. The getter hands out the same
        /// array.
        /// </summary>
        internal void SetRandomItems(ShopItemBase[] items) { m_randomItems = items; }

        #region player
        public bool Player_OnSegment_TurnLeft
        {
            get { return m_playerOnTurnLeftSegment; }
            set { m_playerOnTurnLeftSegment = value; }
        }

        public bool Player_OnSegment_TurnRight
        {
            get { return m_playerOnTurnRightSegment; }
            set { m_playerOnTurnRightSegment = value; }
        }

        public Vector3 Player_Direction
        {
            get { return m_playerDirection; }
            set { m_playerDirection = value; }
        }

        public Vector3 Player_Position
        {
            get { return m_playerPosition; }
            set { m_playerPosition = value; }
        }

        public Vector3 Player_Velocity
        {
            get { return m_playerVelocity; }
            set { m_playerVelocity = value; }
        }

        public bool Player_HasTarget
        {
            get { return m_playerHasTarget; }
            set { m_playerHasTarget = value; }
        }

        public bool Player_Dead
        {
            get { return m_playerDead; }
            set { m_playerDead = value; }
        }

        public string Player_Death
        {
            get { return m_playerDeath; }
            set { m_playerDeath = value; }
        }

        /// <summary>
        /// Only AddPlayerResurrect changes this count; there is no setter.
        /// </summary>
        public int Player_Resurrect { get { return m_playerResurrectCount; } }
        public void AddPlayerResurrect()
        {
            m_playerResurrectCount++;
        }

        public bool Player_OnFinish
        {
            get { return m_playerOnFinish; }
            set { m_playerOnFinish = value; }
        }

        public float player_Hurt { get { return m_playerHurt; } }
        public void AddPlayer_Hurt(float amount)
        {
            // Accumulates with no cap or clamp.
            m_playerHurt += amount;
        }
        #endregion

        #region zombie
        public int totalZombieKilled
        {
            // Sums the three method counters. A fat kill raises its method counter as well as the
            // fat one, so fat kills are already in this total.
            get { return m_zombieKilled_Weapon + m_zombieKilled_Headshot + m_zombieKilled_Grenade; }
        }

        public int zombieKilled_Weapon { get { return m_zombieKilled_Weapon; } }
        public int fatZombieKilled_Weapon { get { return m_fatZombieKilled_Weapon; } }
        /// <summary>
        /// Each call counts one kill, and a Fat enemy also raises the matching fat counter.
        /// </summary>
        public void AddKilledZombie_Weapon(Enemy.EnemyType type)
        {
            m_zombieKilled_Weapon++;
            if ( type == Enemy.EnemyType.Fat )
                m_fatZombieKilled_Weapon++;
        }

        public int zombieKilled_Grenade { get { return m_zombieKilled_Grenade; } }
        public int fatZombieKilled_Grenade { get { return m_fatZombieKilled_Grenade; } }
        public void AddKilledZombie_Grenade(Enemy.EnemyType type)
        {
            m_zombieKilled_Grenade++;
            if ( type == Enemy.EnemyType.Fat )
                m_fatZombieKilled_Grenade++;
        }

        public int zombieKilled_Headshot { get { return m_zombieKilled_Headshot; } }
        public int fatZombieKilled_Headshot { get { return m_fatZombieKilled_Headshot; } }
        public void AddKilledZombie_Headshot(Enemy.EnemyType type)
        {
            m_zombieKilled_Headshot++;
            if ( type == Enemy.EnemyType.Fat )
                m_fatZombieKilled_Headshot++;
        }
        #endregion

        #region other
        public int metersRunned { get { return m_metersRunned; } }
        /// <summary>
        /// Overwrites rather than adds, so callers pass the total run distance.
        /// </summary>
        public void SetMetersRunned(int meters)
        {
            m_metersRunned = meters;
        }

        public int cashPicked { get { return m_cashPicked; } }
        public int cashPickedCount { get { return m_cashPickedCount; } }
        /// <summary>
        /// A zero or negative amount adds no cash but still counts as a pickup, so cashPickedCount
        /// can exceed the number of positive pickups.
        /// </summary>
        public void AddCashPicked(int amount)
        {
            if ( amount > 0 )
                m_cashPicked += amount;

            m_cashPickedCount++;
        }

        public int randomBoxPicked { get { return m_randomBoxPicked; } }
        public void AddRandomBoxPicked()
        {
            m_randomBoxPicked++;
        }

        public int foodCollected { get { return m_foodCollected; } }
        public void CollectFood()
        {
            m_foodCollected++;
        }

        public int maxExplodedZombies { get { return m_maxExplodedZombies; } }
        /// <summary>
        /// Keeps the largest value ever passed, so it records a best count, not the latest.
        /// </summary>
        public void SetMaxExplodedZombies(int v)
        {
            if ( v > m_maxExplodedZombies )
                m_maxExplodedZombies = v;
        }

        public int usedGrenadeCount { get { return m_usedGrenadeCount; } }
        public void AddUsedGrenade() { m_usedGrenadeCount++; }

        public int usedMedkitCount { get { return m_usedMedkitCount; } }
        public void AddUsedMedkit() { m_usedMedkitCount++; }

        public int usedBatteryCount { get { return m_usedBatteryCount; } }
        public void AddUsedBattery() { m_usedBatteryCount++; }

        public bool safePlaceReached { get { return m_safePlaceReached; } }
        /// <summary>
        /// GetLevelReward pays a non-survival level's reward only when this is true.
        /// </summary>
        public void SetSafePlaceReached(bool reached)
        {
            m_safePlaceReached = reached;
        }
        #endregion
    }
}
