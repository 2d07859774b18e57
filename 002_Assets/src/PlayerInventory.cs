/*
 * Keeps the player's inventory counts plus the small meshes that show carried grenades and a
 * medkit on the character. Shared static prefabs, set through SetGrenade and SetMedkit, supply the
 * spawned items. They also supply the mesh and material copied onto the attachment points when
 * Reset with counts runs, so set them before that call. Using or adding grenades and first aid
 * kits updates the counts and then toggles the displayed meshes.
 */
using UnityEngine;
using dr;

public class PlayerInventory : Inventory
{
	public Transform _GrenadePoint1;
	public Transform _GrenadePoint2;
	public Transform _MedKitPoint;
	// ###########################################################################
	// Data
	private GameObject m_grenade1;
	private GameObject m_grenade2;
	private GameObject m_medic;
	private Transform m_lightProbeAnchor;
	/// <summary>
	/// Static: one grenade prefab and one medkit prefab serve every inventory.
	/// </summary>
	private static Grenade m_grenadePrefab;
	private static Medic m_medkitPrefab;
	
	// ###########################################################################
	// ###########################################################################
	
	private void Awake()
	{
		Reset();
	}

	public static Grenade grenadePrefab
	{
		get
		{
			return m_grenadePrefab;
		}
	}

	public static void SetGrenade(Grenade grenadePrefab, Material material)
	{
		m_grenadePrefab = grenadePrefab;
		if (!m_grenadePrefab)
			return;
		
		Renderer r = ComponentAccessor.GetComponentInChildren<Renderer>(m_grenadePrefab.gameObject);
		if (r)
			r.sharedMaterial = material;
		
		// The prefab is deactivated, so clones start inactive and InstantiateGrenade activates
		// each one.
		m_grenadePrefab.gameObject.SetActive(false);
	}
	
	public static Grenade InstantiateGrenade(Vector3 pos, Quaternion rot)
	{
		if (!m_grenadePrefab)
			return null;

		Grenade g = UnityEngine.Object.Instantiate(m_grenadePrefab, pos, rot) as Grenade;
		if (!g)
			return null;
		
		g.gameObject.SetActive(true);
		return g;
	}
	
	public static void SetMedkit(Medic medkitPrefab, Material material)
	{
		m_medkitPrefab = medkitPrefab;
		if (!m_medkitPrefab)
			return;
		
		Renderer r = ComponentAccessor.GetComponentInChildren<Renderer>(m_medkitPrefab.gameObject);
		if (r)
			r.sharedMaterial = material;
		
		m_medkitPrefab.gameObject.SetActive(false);
	}
	
	public static Medic InstantiateMedkit(Vector3 pos, Quaternion rot)
	{
		if (!m_medkitPrefab)
			return null;

		// The clone comes from the deactivated prefab and is returned still inactive.
		return UnityEngine.Object.Instantiate(m_medkitPrefab, pos, rot) as Medic;
	}

	public override void Reset(int ammo,
	                           int clipSize,
	                           int grenades,
	                           int firstAidKit,
	                           int batteries)
	{
		m_totalAmmo = ammo;
		m_clipSize = clipSize;
		// The clip starts empty and is then filled by Reload from the total.
		m_ammoInClip = 0;
		m_grenades = grenades;
		m_firstAidKit = firstAidKit;
		m_batteries = batteries;
		m_food = 0;

		Reload();
		
		if (m_grenadePrefab)
		{
			MeshFilter meshFilter = ComponentAccessor.GetComponentInChildren<MeshFilter>(m_grenadePrefab.gameObject);
			MeshRenderer meshRenderer = ComponentAccessor.GetComponentInChildren<MeshRenderer>(m_grenadePrefab.gameObject);
			if (meshFilter && meshRenderer)
			{
				// Up to two grenade meshes, one per attachment point; a missing point is skipped
				// and its slot stays empty.
				for (int i = 0; i < 2; i++)
				{
					Transform point = (i == 0) ? _GrenadePoint1 : _GrenadePoint2;
					if (!point)
						continue;
					
					GameObject obj = new GameObject("grenadeMesh_" + m_grenadePrefab.name);
					MeshFilter mf = obj.AddComponent<MeshFilter>();
					mf.sharedMesh = meshFilter.sharedMesh;
					MeshRenderer mr = obj.AddComponent<MeshRenderer>();
					mr.sharedMaterial = meshRenderer.sharedMaterial;
					// Light probes are sampled at the anchor given to SetLightProbesAnchor, if it
					// was set before this call.
					mr.useLightProbes = true;
					mr.lightProbeAnchor = m_lightProbeAnchor;

					obj.transform.parent = point;
					obj.transform.localPosition = Vector3.zero;
					obj.transform.localRotation = Quaternion.identity;

					// Built hidden; UpdateGrenades and UpdateMedic at the end show the meshes to
					// match the counts.
					obj.SetActive(false);
					if (i == 0)
						m_grenade1 = obj;
					else
						m_grenade2 = obj;
				}
			}
		}

		if (m_medkitPrefab && _MedKitPoint)
		{
			MeshFilter meshFilter = ComponentAccessor.GetComponentInChildren<MeshFilter>(m_medkitPrefab.gameObject);
			MeshRenderer meshRenderer = ComponentAccessor.GetComponentInChildren<MeshRenderer>(m_medkitPrefab.gameObject);
			if (meshFilter && meshRenderer)
			{
				m_medic = new GameObject("medicMesh_" + m_medkitPrefab.name);
				MeshFilter mf = m_medic.AddComponent<MeshFilter>();
				mf.sharedMesh = meshFilter.sharedMesh;
				MeshRenderer mr = m_medic.AddComponent<MeshRenderer>();
				mr.sharedMaterial = meshRenderer.sharedMaterial;
				mr.useLightProbes = true;
				mr.lightProbeAnchor = m_lightProbeAnchor;
				
				m_medic.transform.parent = _MedKitPoint;
				m_medic.transform.localPosition = Vector3.zero;
				m_medic.transform.localRotation = Quaternion.identity;
				
				m_medic.SetActive(false);
			}
		}

		UpdateGrenades();
		UpdateMedic();
	}

	public void SetLightProbesAnchor(Transform anchor)
	{
		m_lightProbeAnchor = anchor;
		// Meshes already built get the new anchor; meshes built later read it in Reset.
		if (m_medic)
			m_medic.renderer.lightProbeAnchor = m_lightProbeAnchor;
		if (m_grenade1)
			m_grenade1.renderer.lightProbeAnchor = m_lightProbeAnchor;
		if (m_grenade2)
			m_grenade2.renderer.lightProbeAnchor = m_lightProbeAnchor;
	}

	public GameObject GetMedkitObject()
	{
		return m_medic;
	}

	// ###########################################################################

	public void Reload()
	{
		// The clip holds the smaller of clip size and total: with a clip of 30 and 12 in total, it
		// holds 12.
		m_ammoInClip = (m_clipSize <= m_totalAmmo) ? m_clipSize : m_totalAmmo;		
	}

	public bool GetAmmoFromClip()
	{
		if (m_ammoInClip <= 0)
			return false;
		
		--m_ammoInClip;
		// Total ammo includes the clip, so each shot lowers both: 30 of 40 becomes 29 of 39.
		--m_totalAmmo;
		return true;
	}

	public void AddAmmo(int a)
	{
		// Non-positive amounts are ignored by every Add method here.
		if (a <= 0)
			return;

		m_totalAmmo += a;
	}

	public bool UseGrenade()
	{
		// Each Use method fails without change at zero and otherwise logs the use to the level
		// state.
		if (m_grenades <= 0)
			return false;
		
		--m_grenades;
		App.LStates.AddUsedGrenade();
		UpdateGrenades();
		return true;
	}

	public void AddGrenades(int a)
	{
		if (a <= 0)
			return;
		
		m_grenades += a;
		UpdateGrenades();
	}

	public bool UseFirstAidKit()
	{
		if (m_firstAidKit <= 0)
			return false;
		
		--m_firstAidKit;
		App.LStates.AddUsedMedkit();
		UpdateMedic();
		return true;
	}

	public void AddFirstAidKit(int a)
	{
		if (a <= 0)
			return;
		
		m_firstAidKit += a;
		UpdateMedic();
	}

	public bool UseBattery()
	{
		if (m_batteries <= 0)
			return false;
		
		--m_batteries;
		App.LStates.AddUsedBattery();
		return true;
	}

	public void AddFood(int a)
	{
		if (a <= 0)
			return;

		m_food += a;
	}

	// ###########################################################################
	// ###########################################################################
	
	private void UpdateGrenades()
	{
		// Grenade meshes follow the count: the first shows at one or more and the second at two or
		// more, so three grenades show both and one shows only the first.
		if (m_grenade1)
		{
			// SetActive is called only when the visible state must change.
			if (m_grenade1.activeSelf)
			{
				if (m_grenades < 1)
					m_grenade1.SetActive(false);
			}
			else
			{
				if (m_grenades >= 1)
					m_grenade1.SetActive(true);
			}
		}

		if (m_grenade2)
		{
			if (m_grenade2.activeSelf)
			{
				if (m_grenades < 2)
					m_grenade2.SetActive(false);
			}
			else
			{
				if (m_grenades >= 2)
					m_grenade2.SetActive(true);
			}
		}
	}

	private void UpdateMedic()
	{
		if (!m_medic)
			return;
		
		// The medkit mesh shows while at least one first aid kit is held.
		if (m_medic.activeSelf)
		{
			if (m_firstAidKit < 1)
				m_medic.SetActive(false);
		}
		else
		{
			if (m_firstAidKit >= 1)
				m_medic.SetActive(true);
		}
	}
}
