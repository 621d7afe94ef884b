/*
 * A weapon type whose fire and reload each log a message and then defer to the shared FireWeapon
 * and ReloadWeapon.
 */
using UnityEngine;

namespace Game.Itemization
{
    public class WeaponPistol : WeaponType
    {
        internal override void Fire()
        {
            Debug.Log("strzelam");
            FireWeapon(); 
        }

        internal override void Reload()
        {
            Debug.Log("przeładowuję");
            ReloadWeapon();
        }
    }
}
