using System.Collections.Generic;
using UnityEngine;

namespace dr
{
	//--------------------------------------------------------------------------------
	//EnemyManager
	//the enemies that are active on the track (App.enemies).
	//The sectors add them when the player comes near and remove them when they are unloaded;
	//the level updates them every frame.
	//--------------------------------------------------------------------------------
	public class EnemyManager
	{
		/// <summary>
		/// 64 is only the starting capacity; the list grows past it.
		/// </summary>
		private List<Enemy> m_enemies = new List<Enemy>(64);

		//--------------------------------------------------------------------------------
		//Enemies
		//--------------------------------------------------------------------------------
		public List<Enemy> Enemies { get { return m_enemies; } }

		//--------------------------------------------------------------------------------
		//AddEnemy
		//--------------------------------------------------------------------------------
		public void AddEnemy(Enemy enemy)
		{
			// Unity's null test skips destroyed enemies. The flag keeps an already queued enemy
			// from being added twice.
			if (!enemy || enemy.inUpdateQueue)
				return;

			enemy.inUpdateQueue = true;
			m_enemies.Add(enemy);
		}

		//--------------------------------------------------------------------------------
		//RemoveEnemy
		//--------------------------------------------------------------------------------
		public void RemoveEnemy(Enemy enemy)
		{
			// A plain reference test, because Unity's == would call a destroyed enemy null. That
			// would skip the removal and leave it in the list.
			if ((object)enemy == null)
				return;

			enemy.inUpdateQueue = false;
			m_enemies.Remove(enemy);
		}

		//--------------------------------------------------------------------------------
		//SetEnemiesTarget: the target of the enemies in the queue
		//--------------------------------------------------------------------------------
		public void SetEnemiesTarget(IAttackTarget target)
		{
			foreach (Enemy enemy in m_enemies)
			{
				if (enemy)
					enemy.Attack(target);
			}
		}

		//--------------------------------------------------------------------------------
		//UpdateEnemies
		//--------------------------------------------------------------------------------
		public void UpdateEnemies(float dt)
		{
			// The loop runs backwards, so RemoveAt here, or an enemy removing itself in
			// ManualUpdate, does not skip the next entry.
			for (int i = m_enemies.Count - 1; i >= 0; --i)
			{
				Enemy enemy = m_enemies[i];

				// destroyed with its sector
				if (!enemy)
				{
					// The flag is not cleared because the object is already gone.
					m_enemies.RemoveAt(i);
					continue;
				}

				enemy.ManualUpdate(dt);
			}
		}
	}
}
