using UnityEngine;

public class DR_Weapon : dr.Weapon
{
    public Weapon LoadWeapon()
    {
        string wID = _WeaponID;
        if(wID == "stakeGun_hc"){ wID = "stakeGun"; }

        string path = "Weapons/" + wID;
        Weapon weapon = Resources.Load<Weapon>(path);

        return weapon;
    }
}
