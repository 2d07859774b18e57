/*
 * Daily-challenge progress whose distance, enemy scaling and respawn come from per-rank settings,
 * chosen by the account's mission rank.
 */
using dr;
using UnityEngine;

public class LevelProgress_DailyChallenge : dr.LevelProgress_DailyChallenge {
	[System.Serializable]
	public class RankParams {
		public float _Distance;
		public float _EnemyMultiplier;
		public Respawn _Respawn;
	}

	public RankParams[]	_RankParams;

	RankParams		m_params = null;

	public		LevelProgress_DailyChallenge() {}

	public override void Init() {
		base.Init();
		int rank = dri.App.account.mission.rank;
		// With no array or a rank past its end, it falls back to 500 distance and multiplier 1 and
		// keeps the default respawn.
		if (_RankParams != null && rank < _RankParams.Length) {
			m_params = _RankParams[rank];
		}
		if (m_params != null) {
			_DefaultRespawn = m_params._Respawn;
		}
		else {
			m_params = new RankParams();
			m_params._Distance = 500.0f;
			m_params._EnemyMultiplier = 1.0f;
		}
	}

	public override float distance {
		get {
			return m_params._Distance;
		}
	}

	public override float EnemyCoeffAtDistance(float distance) {
		// For example, 250 of 500 samples the curve at 0.5, and anything beyond 500 is clamped to
		// 1.
		distance = Mathf.Clamp01(distance / m_params._Distance);
		float	coeff = _EnemyOverDistance.Evaluate(distance);
		return coeff * m_params._EnemyMultiplier;
	}
}
