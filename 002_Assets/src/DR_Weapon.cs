/*
 * Loads the Weapon asset at Resources path "Weapons/" plus this weapon's ID, using stakeGun's
 * asset for stakeGun_hc.
 */
using UnityEngine;

public class DR_Weapon : dr.Weapon
{
    public Weapon LoadWeapon()
    {
        string wID = _WeaponID;
        if(wID == "stakeGun_hc"){ wID = "stakeGun"; }

        string path = "Weapons/" + wID;
        return Resources.Load<Weapon>(path);
    }
}
