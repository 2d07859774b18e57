/*
 * Describes a collectible item with its kind, an amount and a pickup sound, plus a flag that the
 * picked property reads and writes.
 */
using UnityEngine;

namespace dr
{
public class Pickable : MonoBehaviour {
	public enum Type {
		None,
		Ammo,
		Grenade,
		FirstAidKit,
		Food,
		Cash,
        Random
	}

	//===============================================================
	// Fields.
	public Type type;
    public int amount;
	public AudioClip PickUpSound;
	bool isPickedUp;

	//===============================================================
	void Awake() {
		// Each instance starts as not yet picked up.
		isPickedUp = false;
	}

	//===============================================================
	// Properties.
	public bool picked {
		get {
			return isPickedUp;
		}
		set {
			isPickedUp = value;
		}
	}
}
}
