/*
 * Drives a fired stake. Launch pushes its rigidbody and adds a constant upward force. Update
 * points it along its velocity and removes it after seven seconds unless it has stuck.
 * OnTriggerEnter destroys it on contact with anything but an enemy; otherwise it pins the stake to
 * the bone that most drives the struck triangle, hurts the enemy, and calls Stick to strip its
 * physics.
 */
using UnityEngine;
using System.Collections.Generic;
using dri;
using dr;


public class Stake : MonoBehaviour
{
    public float _DamageDecreaceRate;
    public float _EnemyBlowRate;
    public float _HitImpulse;
    public float _UpForce;

    public TrailRenderer _TrailRenderer;

    private Transform m_transform;
    private Rigidbody m_rigidbody;
    private float m_damage;
    private bool m_sticked;
    private bool m_removeFromScene;
    private float m_launchTime;
    private int ENEMY_LAYER;
    /// <summary>
    /// Lifetime, in game seconds, of a stake that has not stuck.
    /// </summary>
    private float DESTROY_TIME = 7.0f;

    void Awake()
    {
        ENEMY_LAYER = Layers.enemies;

        m_transform = transform;
        m_rigidbody = GetComponentInChildren<Rigidbody>();
        m_sticked = false;
        m_removeFromScene = false;
        m_launchTime = 0.0f;
    }

    public void Launch(Vector3 dir, float impulse, float damage)
    {
        if (!m_rigidbody)
        {
            return;
        }

        m_damage = damage;

        m_rigidbody.AddForce(dir * impulse, ForceMode.Impulse);
        m_launchTime = App.gameTime;

        ConstantForce force = gameObject.AddComponent<ConstantForce>();

        if (force)
        {
            force.force = new Vector3(0, _UpForce, 0);
        }
    }

    void OnTriggerEnter(Collider c)
    {
        if (m_sticked)
        {
            return;
        }

        if ((1 << c.gameObject.layer & ENEMY_LAYER) == 0)
        {
            Destroy(gameObject);
            return;
        }

        // get obst direction
        Vector3 dir = m_rigidbody.velocity.normalized;

        Ray r = new Ray();
        r.direction = dir;
        // The ray starts 2 units back along the flight path, so the 5-unit cast against the
        // touched collider finds the entry point and triangle even after the stake has passed
        // inside.
        r.origin = m_transform.position - dir * 2.0f;


        RaycastHit hit;        

        // The triangle index comes from this hit, so the touched collider's triangle order must
        // match the skinned mesh read below.
        if (!c.collider.Raycast(r, out hit, 5.0f))
        {
            return;
        }

        SkinnedMeshRenderer mr = hit.transform.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();

        if (!mr)
        {
            return;
        }

        Mesh msh = mr.sharedMesh;

        int[] indexes = msh.triangles;

        var weightedMesh = mr.sharedMesh;
        var tri = new int[] { indexes[hit.triangleIndex * 3 + 0], indexes[hit.triangleIndex * 3 + 1], indexes[hit.triangleIndex * 3 + 2] }; // an intersected triangle is stored in RaycastHit.triangleIndex
        BoneWeight[] boneWeights = weightedMesh.boneWeights;


        // Sums each bone's weight over the three vertices. With bone 3 at 0.7, 0.5 and 1.0 and
        // bone 4 at 0.3 and 0.5, bone 3 totals 2.2 and wins.
        Dictionary<int, float> weights = new Dictionary<int,float> (8);

        for (int i = 0; i < 3; i++ )
        {
            var w = boneWeights[tri[i]];

            float ws = 0.0f;

            weights.TryGetValue (w.boneIndex0, out ws);
            weights[w.boneIndex0] = ws + w.weight0;

            ws = 0.0f;
            weights.TryGetValue (w.boneIndex1, out ws);
            weights[w.boneIndex1] = ws + w.weight1;

            ws = 0.0f;
            weights.TryGetValue (w.boneIndex2, out ws);
            weights[w.boneIndex2] = ws + w.weight2;

            ws = 0.0f;
            weights.TryGetValue (w.boneIndex3, out ws);
            weights[w.boneIndex3] = ws + w.weight3; 
        }

        float v = -1.0f;
        int bone = 0;

        foreach (KeyValuePair<int, float> p in weights)
        {
            // On a tie the first bone seen is kept, because equal totals are skipped.
            if (p.Value <= v)
            {
                continue;
            }

            v = p.Value;
            bone = p.Key;
        }

        // stick to enemy
        Enemy e = c.transform.gameObject.GetComponentInChildren<Enemy>();

        if (e)
        {
            e.AttachGameObject(gameObject);

            if (e.Hurt(m_damage, m_rigidbody.velocity.normalized, _HitImpulse, true))
            {
				App.LStates.AddKilledZombie_Weapon (e.enemyType);
			}
		}

        // Places the stake's origin back from the entry point by 0.4 of its own collider's depth.
        // This reads the stake's collider, so it must run before Stick destroys it.
        m_transform.position = hit.point - dir * (collider.bounds.size.z * 0.4f);
        // Parenting to the bone makes the stake follow that bone's movement.
        m_transform.transform.parent = mr.bones[bone];

        Stick();
    }

    void Update()
    {
		if (m_rigidbody)
		{
			Vector3 v = m_rigidbody.velocity.normalized;

			// A stopped stake has a zero normalized velocity, so its rotation is left unchanged.
			if (v.sqrMagnitude > 0.0f)
			{
				m_transform.rotation = Quaternion.LookRotation(v);
			}
		}

        if (!m_sticked && m_launchTime + DESTROY_TIME < App.gameTime)
        {
            if (m_removeFromScene)
            {
                App.currentLevel.RemoveLightProbeObject(gameObject);
            }

            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Marks the stake stuck, which ends trigger handling and the lifetime check, and removes its
    /// force, rigidbody, collider and trail.
    /// </summary>
    void Stick()
    {
        m_sticked = true;

        if (constantForce)
        {
            Destroy(constantForce);
        }

        if (m_rigidbody)
        {
            Destroy(m_rigidbody);
        }

        if (collider)
        {
            Destroy(collider);
        }

        if (_TrailRenderer)
        {
            Destroy (_TrailRenderer);
        }
    }
}
