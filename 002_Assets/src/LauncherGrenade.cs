/*
 * Runs a launcher grenade. Throw pushes its rigidbody along a given world direction, and the fuse
 * counts from spawn in Update. Touching an enemy-layer object sets the fuse to its end. The
 * explosion spawns particles, a decal, a light and a sound, and passes each collider in range to
 * Grenade.Explode as a weapon kill. The grenade then destroys itself. A static multiplier,
 * separate from Grenade's, scales the damage.
 */
using UnityEngine;
using dr;
using dri;

public class LauncherGrenade: MonoBehaviour
{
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
    float m_downTimer;
    float m_explosionRadius1;

    int ENEMY_LAYER;
    int EXPLOSION_LAYERS;

    static float DAMAGE_MULTIPLIER = 1.0f;

    void Awake()
    {
        ENEMY_LAYER = Layers.enemies;
        // Layers.enemies is used as a mask as it is, while hat and kickable go through
        // Layers.ToMask before being ORed in.
        EXPLOSION_LAYERS = ENEMY_LAYER | Layers.ToMask(Layers.hat) | Layers.ToMask(Layers.kickable);

        m_downTimer = 0.0f;
        // Reciprocal radius for Grenade.Explode's linear damage falloff. It is 1 when the radius
        // is not positive.
        m_explosionRadius1 = _ExplosionRadius > 0.0f ? 1.0f / _ExplosionRadius : 1.0f;
        m_rigidbody = GetComponentInChildren<Rigidbody>();
    }

    public static void SetDamageMultiplier(float multiplier)
    {
        DAMAGE_MULTIPLIER = multiplier;
    }

    public void Throw(Vector3 throwDir, float throwImpulse)
    {
        if (!m_rigidbody)
        {
            return;
        }

        // The impulse is in world space: unlike Grenade.Throw, nothing is rotated and no kinematic
        // flag is cleared.
        m_rigidbody.AddForce(throwDir * throwImpulse, ForceMode.Impulse);
        m_rigidbody.AddTorque(_TorqueImpulse, ForceMode.Impulse);
    }

    void OnCollisionEnter (Collision c)
    {
        // Tests the hit object's layer bit against the enemy mask. Any other collision leaves the
        // fuse running.
        if ((1 << c.gameObject.layer & ENEMY_LAYER) == 0) 
        {
            return;
        }

        // With a 3-second delay and a hit at 0.5 seconds, the timer jumps to 3 and the next Update
        // explodes.
        m_downTimer = _ExplosionDelay;
    }

    void Update()
    {
        // The fuse counts from the first frame, with no pin to pull.
        m_downTimer +=  App.gameDeltaTime;

        if (m_downTimer < _ExplosionDelay)
        {
            return;
        }

        Vector3 pos = m_rigidbody ? m_rigidbody.transform.position : transform.position;

        if (_ExplosionParticles)
        {
            Particles.EmitParticles (_ExplosionParticles, pos);
        }

        Collider[] colliders = Physics.OverlapSphere(pos, _ExplosionRadius, EXPLOSION_LAYERS);

        foreach (Collider collider in colliders)
        {
            if (!collider)
            {
                continue;
            }

            // The kill result is ignored, and passing false records kills as weapon kills.
            Grenade.Explode(collider.gameObject, pos, _ExplosionRadius, _ExplosionDamage * DAMAGE_MULTIPLIER, m_explosionRadius1, _ExplosionPower, false);
        }

        // Also requires a current level, since the decal is registered with it.
        if (_ExplosionDecal && pos.y < 1.2f && App.currentLevel)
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
            Light l = Instantiate(_ExplosionLight, lightPos, Quaternion.identity) as Light;

            if (l)
            {
                Destroy(l.gameObject, _ExplosionLightDuration);
            }
        }

        if (_ExplosionSound && _AudioSource && Sound.soundEnabled)
        {
            // create sound
            AudioSource s = Instantiate(_AudioSource, pos, Quaternion.identity) as AudioSource;

            if (s)
            {
                s.clip = _ExplosionSound;
                s.volume = Sound.soundVolume;
                s.Play();

                Destroy(s.gameObject, _ExplosionSound.length);
            }
        }

        Destroy (gameObject);
    }
}
