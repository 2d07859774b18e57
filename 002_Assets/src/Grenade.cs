/*
 * Runs a hand grenade's life. Throw or Drop frees its kinematic rigidbody and pushes it along the
 * player's facing. PullPin starts a fuse that Update advances each frame. When the fuse reaches
 * _ExplosionDelay, the grenade spawns particles, a floor decal, a light flash and a sound, hurts
 * or pushes everything in its radius, and destroys itself. The static Explode does the damage and
 * push for each object and is shared with launcher grenades. m_thrown pairs the level's light
 * probe registration with its removal in Update or OnDestroy.
 */
using UnityEngine;
using dr;
using dri;

public class Grenade: dr.Grenade
{
	public Vector3 _ThrowImpulse;
	public Vector3 _TorqueImpulse;
	public float _ExplosionDelay;
	public float _ExplosionPower;
	public float _ExplosionDamage;
	public float _ExplosionRadius;

	public GameObject _ExplosionParticles;
    public GameObject _ExplosionDecal;
    public Light _ExplosionLight;
    public float _ExplosionLightDuration;
    public AudioClip _ExplosionSound;
    public AudioSource _AudioSource;

    Rigidbody m_rigidbody;
	bool m_pinPulled;
	bool m_thrown;
	float m_downTimer;
	float m_explosionRadius1;
    System.Action<float> m_explosionHandler;

    private int ENEMY_LAYER;
	private int EXPLOSION_LAYERS;

    static float DAMAGE_MULTIPLIER = 1.0f;

	void Awake ()
	{
        // Holds a layer bitmask, not a layer index: each layer's index is shifted to a single bit
        // and the bits are ORed, since << binds tighter than |.
        ENEMY_LAYER = 1 << LayerMask.NameToLayer ("enemy") | 1 << LayerMask.NameToLayer ("enemy_fat");
		EXPLOSION_LAYERS = ENEMY_LAYER | 1 << LayerMask.NameToLayer ("hat") | 1 << LayerMask.NameToLayer ("kickable");

		m_pinPulled = false;
		m_thrown = false;
		m_downTimer = 0.0f;
		// Reciprocal radius used as damage falloff per unit of distance: with radius 5 it is 0.2,
		// so an enemy 2.5 away takes half damage and one 5 away takes none. A radius of zero or
		// less falls back to 1.
		m_explosionRadius1 = _ExplosionRadius > 0.0f ? 1.0f / _ExplosionRadius : 1.0f; 
		m_rigidbody = GetComponentInChildren<Rigidbody> ();

		if (m_rigidbody)
		{
			// Kinematic, so physics leaves the grenade still until Throw or Drop turns this off.
			m_rigidbody.isKinematic = true;
		}
	}

    /// <summary>
    /// Static, so one value applies to every Grenade. It is read at explosion time, so grenades
    /// already lit use the new value. LauncherGrenade keeps its own separate multiplier.
    /// </summary>
    public static void SetDamageMultiplier(float multiplier)
    {
        DAMAGE_MULTIPLIER = multiplier;
    }

    /// <summary>
    /// Update calls this handler once, with _ExplosionLightDuration, at the explosion and then
    /// clears it.
    /// </summary>
    public void SetExplosionHandler(System.Action<float> explosionHandler)
    {
        m_explosionHandler = explosionHandler;
    }

    public void SetLightProbeAnchor(Transform anchor)
    {
        Renderer r = GetComponentInChildren<Renderer> ();

        if (r)
        {
            r.lightProbeAnchor = anchor;
        }
    }

	public void PullPin ()
	{
		// A second call keeps the running fuse instead of restarting it.
		if (m_pinPulled)
		{
			return;
		}

		m_downTimer = 0.0f;
		m_pinPulled = true;
	}

	public void Throw ()
	{
		if (m_thrown)
		{
			return;
		}

		if (m_rigidbody)
		{
			m_rigidbody.isKinematic = false;

            // _ThrowImpulse is given in a frame facing the player's direction: with (0, 2, 10) and
            // the player facing +X, the world impulse is (10, 2, 0). The torque below is not
            // rotated.
            Quaternion q = Quaternion.LookRotation (App.LStates.Player_Direction, Vector3.up);
            Vector3 impulse = q * _ThrowImpulse;

            m_rigidbody.AddForce (impulse, ForceMode.Impulse);
			m_rigidbody.AddTorque (_TorqueImpulse, ForceMode.Impulse);
		}

        // This runs even without a rigidbody. The registration is undone in Update's explosion or
        // in OnDestroy, and both are gated by m_thrown.
        App.currentLevel.AddLightProbeObject (gameObject, false);
        m_thrown = true;
	}

    /// <summary>
    /// Works like Throw with a tenth of the impulse and torque. Throw and Drop share m_thrown, so
    /// only the first call of either has an effect.
    /// </summary>
    public void Drop ()
    {
        if (m_thrown)
        {
            return;
        }

        if (m_rigidbody)
        {
            m_rigidbody.isKinematic = false;

            Quaternion q = Quaternion.LookRotation(App.LStates.Player_Direction, Vector3.up);
            Vector3 impulse = q * (_ThrowImpulse * 0.1f);

            m_rigidbody.AddForce(impulse, ForceMode.Impulse);
            m_rigidbody.AddTorque(_TorqueImpulse * 0.1f, ForceMode.Impulse);
        }

        App.currentLevel.AddLightProbeObject(gameObject, false);
        m_thrown = true;
    }

    void OnDestroy()
    {
        // Update clears m_thrown before destroying, so an exploded grenade is not removed twice.
        if (m_thrown)
        {
            App.currentLevel.RemoveLightProbeObject(gameObject);
        }
    }

    void Update()
    {
        // The fuse runs only after PullPin, whether or not the grenade was thrown.
        if (!m_pinPulled)
        {
            return;
        }

        m_downTimer += App.gameDeltaTime;

        if (m_downTimer < _ExplosionDelay)
        {
            return;
        }

        // The rigidbody may sit on a child, and that child is what physics moves, so its position
        // is the blast centre.
        Vector3 pos = m_rigidbody ? m_rigidbody.transform.position : transform.position;

        if (_ExplosionParticles)
        {
            Particles.EmitParticles (_ExplosionParticles, pos);
        }

        int killedCount = 0;
        Collider[] colliders = Physics.OverlapSphere(pos, _ExplosionRadius, EXPLOSION_LAYERS);

        foreach (Collider collider in colliders)
        {
            if (!collider)
            {
                continue;
            }

            // Each collider found gets its own call. The call is true only when it killed an enemy
            // that was alive, so killedCount counts fresh kills.
            if (Explode(collider.gameObject, pos, _ExplosionRadius, _ExplosionDamage * DAMAGE_MULTIPLIER, m_explosionRadius1, _ExplosionPower, true))
            {
                killedCount++;
            }
        }

        App.LStates.SetMaxExplodedZombies(killedCount);

        // Decals are placed only for blasts below a height of 1.2. They sit at 0.1 with a random
        // yaw.
        if (_ExplosionDecal && pos.y < 1.2f)
        {
            Vector3 decalPos = pos;
            decalPos.y = 0.1f;

            // create decal
            GameObject go = Instantiate(_ExplosionDecal, decalPos, Quaternion.Euler(0, Rand.Value * 360, 0)) as GameObject;
            App.currentLevel.AddLightProbeObject (go, true);
        }

        if (_ExplosionLight && _ExplosionLightDuration > 0.0f)
        {
            Vector3 lightPos = pos;
            lightPos.y += 1.5f;

            // create light flash
            Light l = Instantiate (_ExplosionLight, lightPos, Quaternion.identity) as Light;

            if (l)
            {
                Destroy (l.gameObject, _ExplosionLightDuration);
            }
        }

        // A separate copy of _AudioSource plays the clip, so the sound outlives the grenade
        // destroyed below. The copy is removed after the clip's length.
        if (_ExplosionSound && _AudioSource && Sound.soundEnabled)
        {
            // create sound
            AudioSource s = Instantiate (_AudioSource, pos, Quaternion.identity) as AudioSource;

            if (s)
            {
                s.clip = _ExplosionSound;
                s.volume = Sound.soundVolume;
                s.Play ();

                Destroy (s.gameObject, _ExplosionSound.length);
            }
        }

        if (m_explosionHandler != null)
        {
            m_explosionHandler(_ExplosionLightDuration);
            m_explosionHandler = null;
        }

        // Clearing the flag keeps OnDestroy from removing the registration a second time.
        if (m_thrown)
        {
            App.currentLevel.RemoveLightProbeObject(gameObject);
            m_thrown = false;
        }

        Destroy (gameObject);
	}

    /// <summary>
    /// Returns true only when this blast kills an enemy that was alive before the hit. Objects
    /// without a rigidbody are ignored, and objects without an Enemy are only pushed.
    /// </summary>
    public static bool Explode(GameObject go, Vector3 explosionPos, float explosionRadius, float explosionDamage, float explosionDamageDistanceMultiplier, float explosionPower, bool asGrenade)
    {
        if (!go)
        {
            return false;
        }

        Rigidbody rb = go.rigidbody;

        if (!rb)
        {
            return false;
        }

        Enemy enemy = rb.GetComponent<Enemy>();

        if (!enemy)
        {
            rb.AddExplosionForce (explosionPower, explosionPos, explosionRadius, 1.0f, ForceMode.Impulse);
            return false;
        }

        if (!enemy.inUpdateQueue)
        {
            App.enemies.AddEnemy (enemy);
        }

        Vector3 dir = enemy.position - explosionPos;
        float dist = dir.magnitude;

        // Enemies are pushed with three times the power, and the push comes before the damage
        // check, so enemies past the falloff are still pushed.
        rb.AddExplosionForce (explosionPower * 3.0f, explosionPos, explosionRadius, 1.0f, ForceMode.Impulse);

        // The falloff is linear: damage 100, multiplier 0.2 and distance 4 give 100 * (1 - 0.8) =
        // 20. At distance 5 or more the result is zero or below, and no damage is dealt.
        float damage = explosionDamage * (1.0f - dist * explosionDamageDistanceMultiplier);

        if (damage <= 0)
        {
            return false;
        }

        dir /= dist;

        // Read before enemy.Explode, so the result shows whether this blast did the killing.
        bool alive = enemy.Alive;

        if (!enemy.Explode (damage, dir))
        {
            return false;
        }

        // The kill is tallied whenever enemy.Explode returns true, even for an enemy already dead.
        // asGrenade picks the grenade tally or the weapon tally.
        if (asGrenade)
        {
            App.LStates.AddKilledZombie_Grenade(enemy.enemyType);
        }
        else
        {
            App.LStates.AddKilledZombie_Weapon(enemy.enemyType);
        }

        return alive;
    }
}
