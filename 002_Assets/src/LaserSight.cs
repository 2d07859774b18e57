/*
 * Places a weapon's laser-sight glow on an enemy. UpdateSight takes the current target or null,
 * aims from _LaserPoint at the enemy's chest with a sine wobble and a sideways shift for each hand
 * set by SetHand, and snaps the glow to the first enemy hit. EnableShowroomMode swaps which laser
 * object is shown.
 */
using dri;
using UnityEngine;

using dr;

public class LaserSight: MonoBehaviour
{
	public float _0MetersWidth;
	public float _100MetersWidth;
    public Transform _LaserPoint;
    public float _TargetAmplitude;
    public float _TargetFreq;
	public GameObject _TargetGlow;
	public GameObject _ShowroomLaser;
	public GameObject _GameLaser;

	GameObject m_targetGlow;
	bool m_left;
	bool m_showroomMode;
	Vector3 m_shift = Vector3.zero;

	void Awake ()
	{
		if (_ShowroomLaser)
        {
			_ShowroomLaser.SetActive (false);
		}

		if (_TargetGlow)
        {
			// Instantiated without a parent, so OnDestroy must destroy it explicitly.
			m_targetGlow = Instantiate (_TargetGlow) as GameObject;
			m_targetGlow.SetActive (false);
		}
	}

	void OnDestroy ()
	{
		if (m_targetGlow)
		{
			Destroy (m_targetGlow);
			m_targetGlow = null;
		}
	}

    public void EnableShowroomMode (bool enable)
	{
		if (m_showroomMode == enable)
		{
			return;
		}

		m_showroomMode = enable;

		if (_ShowroomLaser)
		{
			_ShowroomLaser.SetActive (enable);
		}

		if (_GameLaser)
		{
			_GameLaser.SetActive (!enable);
		}
	}

    public void SetHand (bool left)
	{
		m_left = left;
		m_shift.x = left ? -0.07f : 0.07f;
	}

	public void UpdateSight (Enemy enemy)
	{
        // skip update if no enemy
		if (!enemy)
        {
			if (m_targetGlow) 
            {
				m_targetGlow.SetActive (false);
			}
			
            return;
		}

        Vector3 laserPoint = _LaserPoint.position;

        // Phase in radians: the wobble repeats every 1/_TargetFreq seconds. The left hand is
        // offset and sped up by 1.1, so the two sights do not move in step.
        float time = App.gameTime * _TargetFreq * 2 * Mathf.PI;

        if (m_left)
        {
            time += 3.0f;
            time *= 1.1f;
        }

        float v1 = Mathf.Sin(time) * _TargetAmplitude;
        float v2 = Mathf.Sin(time * 1.1f) * _TargetAmplitude;

        Vector3 p2 = enemy.chestPosition;        
       
        Vector3 dn = p2 - laserPoint;
        dn.y = 0;
        float dist = dn.magnitude;
        dn /= dist;


        Quaternion rot = Quaternion.LookRotation(dn);

        // rot faces the enemy horizontally, so x of the offset is sideways and y is up.
        p2 += rot * (new Vector3(v1, v2, 0.0f) + m_shift);
        p2.y -= 0.1f;

        RaycastHit hit;

        if (Physics.Raycast(laserPoint, p2 - laserPoint, out hit, 100.0f, Layers.enemies))
        {
            p2 = hit.point;
        }

        if (m_targetGlow)
        {
            m_targetGlow.transform.position = p2;
            m_targetGlow.SetActive(true);
        }
	}
}
