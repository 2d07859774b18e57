using UnityEngine;

namespace dr
{
	/// <summary>
	/// Enemy: what the player, the grenades, the sectors and the level know of a zombie.
	/// EnemyManager updates the enemies that are in its queue.
	/// </summary>
	public abstract class Enemy : MonoBehaviour
	{
		public enum EnemyType
		{
			Normal,
			Fat,
		}

		protected bool m_alive;
		protected EnemyType m_enemyType;
		protected Transform m_transform;
		protected IAttackTarget m_target;

		/// <summary>
		/// Only EnemyManager can set this, through the internal setter. It uses the flag so an
		/// enemy is never queued twice.
		/// </summary>
		private bool m_inUpdateQueue;

		//--------------------------------------------------------------------------------
		//state
		//--------------------------------------------------------------------------------
		public bool Alive { get { return m_alive; } }
		public EnemyType enemyType { get { return m_enemyType; } }
		/// <summary>
		/// Pos and position read the same cached transform. Both throw until a subclass assigns
		/// m_transform.
		/// </summary>
		public Vector3 Pos { get { return m_transform.position; } }
		public Vector3 position { get { return m_transform.position; } }

		// in the EnemyManager's update queue
		public bool inUpdateQueue
		{
			get { return m_inUpdateQueue; }
			internal set { m_inUpdateQueue = value; }
		}

		// has a target to walk to and attack
		protected bool hasTarget { get { return m_target != null && m_target.valid; } }

		//--------------------------------------------------------------------------------
		//life cycle
		//--------------------------------------------------------------------------------
		public abstract void Reset(float healthMultiplier);
		public abstract void Deactivate();
		public abstract void CacheAll();
		/// <summary>
		/// EnemyManager.UpdateEnemies calls this every frame for queued enemies. Unity's own Update
		/// is not involved.
		/// </summary>
		public abstract void ManualUpdate(float dt);
		public abstract void FadeOut(float time);

		//--------------------------------------------------------------------------------
		//attack
		//--------------------------------------------------------------------------------
		public abstract void Attack(IAttackTarget target);
		public abstract void SetRandomWalkMode(bool enable);

		//--------------------------------------------------------------------------------
		//body
		//--------------------------------------------------------------------------------
		public abstract Transform head { get; }
		public abstract Vector3 headPosition { get; }
		public abstract Vector3 chestPosition { get; }
		public abstract float health { get; }

		//--------------------------------------------------------------------------------
		//damage; Hurt and Explode answer true when the enemy is killed
		//--------------------------------------------------------------------------------
		public abstract bool Hurt(float amount, Vector3 direction, bool fragmentOnDeath);
		public abstract bool Hurt(float amount, Vector3 direction, bool fragmentOnDeath, bool showBlood);
		public abstract bool Hurt(float amount, Vector3 direction, float impulse, bool knockDown);
		public abstract bool Explode(float amount, Vector3 fromDirection);
		public abstract void HeadShot();
		public abstract void Freeze();
		public abstract void AttachGameObject(GameObject go);
	}
}
