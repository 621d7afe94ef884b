/*
 * Base for networked weapons. Firing runs on the local peer: it casts a ray, damages any
 * IDamageable it hits using the slot level read from the local player's equipment, then sends the
 * end point to the server. The server relays it to every client, and each client spends ammo and
 * plays the fire sound there. A reload sets a local flag and asks the server to run a coroutine,
 * which starts the sound, waits weaponReloadTime, then refills the clip. PlayerEquipment drives
 * LevelUp, Equip and UnEquip.
 */
using System.Collections;
using Game.Itemization.Powers;
using IxvoRo.Networking.Core;
using IxvoRo.UnityExtensions.Components;
using Unity.Netcode;
using UnityEngine;

namespace Game.Itemization
{
    public abstract class WeaponType : NetworkBehaviour,  IWeaponPrefs, IDamageSource, ICollectDescription
    {
        /// <summary>
        /// The member order sets the integer indices used by PlayerEquipment.equippedWeapons and
        /// its slot casts, so reordering or adding members changes which level belongs to which
        /// weapon.
        /// </summary>
        public enum WeaponSlotType
        {
            pistol,
            weapon1,
            weapon2,
            weapon3,
            weapon4,
            weapon5,
            weapon6,
            weapon7,
            weapon8, 
            weapon9
        }
        [field: SerializeField] public string DisplayName { get; private set; }
        [field: SerializeField] public string DisplayDescription { get; private set; }
        /// <summary>
        /// Stays false until the first LevelUp, and PlayerEquipment's switch methods skip slots
        /// where it is false.
        /// </summary>
        public bool CanEquip { get; private set; }
        int testInt;
        [SerializeField] Transform firePoint;
        [SerializeField] GameObject muzzleFlash;
        [SerializeField] protected float weaponAccuracy,
                               weaponDamage,
                               weaponFireRate,
                               weaponReloadTime,
                               weaponVelocity,
                               maxDistanceRay,
                               weaponReloadTimer;

        [SerializeField] protected WeaponSlotType weaponSlotType;

        /// <summary>
        /// weaponClipSize is the amount a completed reload puts back into weaponAmmoInClip.
        /// </summary>
        [SerializeField] protected int weaponClipSize,
                            weaponMaxClipSize,
                            weaponAmmoInClip,
                            weaponMags,
                            weaponMaxMags;

        [SerializeField] protected string weaponName;

        [SerializeField] protected AudioSource weaponAudioSource;
        [SerializeField] protected AudioClip   weaponAudioFireClip, weaponAudioReloadClip;
        
        /// <summary>
        /// Cooldown in seconds, lowered by Update and set to weaponFireRate after each shot.
        /// </summary>
        public float timer;
        public bool weaponReloading;
        public bool weaponIsFiring;

        void Update()
        {
            // Counts down every frame; firing is allowed again once it reaches zero or below.
            timer -= Time.deltaTime;
        }

        public int getWeaponTypeInt()
        {
            // Gives the index into equippedWeapons, e.g. a weapon set to weapon3 reads level slot
            // 3.
            return (int)weaponSlotType;
        }
        public string getWeaponName()
        {
            return weaponName;
        }

        protected virtual void FireWeapon()
        {
            // A shot needs ammo, no reload in progress and an elapsed fire-rate cooldown.
            if (weaponAmmoInClip > 0 && !weaponReloading && timer <= 0)
            {
                if (muzzleFlash != null)
                {
                    Instantiate(muzzleFlash, firePoint.transform);
                }
                weaponIsFiring = true;
                Ray ray = new Ray(firePoint.position, firePoint.forward * maxDistanceRay);
                Debug.DrawRay(ray.origin, ray.direction * maxDistanceRay, Color.red, 5f);

                // The ray direction is normalized, so maxDistanceRay here is what limits the hit
                // range.
                if (Physics.Raycast(ray, out RaycastHit hit, maxDistanceRay))
                {
                    Debug.Log("You got a Hit to " + hit.collider.gameObject.name, hit.collider.gameObject);
                    // The hit point is sent so that every peer draws the shot ending where it
                    // struck.
                    SendFireServerRpc(ray.origin, hit.point);

                    if (hit.collider.TryGetComponent(out IDamageable damageable))
                    {
                        // The level comes from the local player's equipment, and a slot at level 0
                        // makes the damage 0.
                        var playerEquipment = GameManager.Singleton.CurrentEquipment;
                        // Damage scales with the local player's pickup count for this slot, e.g.
                        // base 10 at level 3 deals 30.
                        int weaponLevel     = playerEquipment.equippedWeapons[getWeaponTypeInt()];
                        float damage        = weaponDamage * weaponLevel;
                        
                        DamageAction damageAction = new DamageAction {Source = this, Damage = damage};
                        damageable.DealDamage(damageAction);
                    }
                }
                else
                {
                    // On a miss the end point is placed at full range along the ray.
                    SendFireServerRpc(ray.origin, ray.origin + ray.direction * maxDistanceRay);
                }
                // Restarts the cooldown only after a shot, so weaponFireRate is the number of
                // seconds between shots.
                timer = weaponFireRate;
            }
            weaponIsFiring = false;
        }

        [ServerRpc]
        [ServerProcess]
        void SendFireServerRpc(Vector3 rayOrigin, Vector3 point)
        {
            // Relays to all clients, the shooter included, so ammo is spent once on each peer.
            SendFireClientRpc(rayOrigin, point);
        }

        [ClientRpc]
        void SendFireClientRpc(Vector3 rayOrigin, Vector3 point)
        {
            // Ammo is spent here, when the server echoes a shot, a hit or a miss.
            weaponAmmoInClip--;

            // The normalized direction is used only for the debug ray below.
            var direction = point - rayOrigin;
            var normalized = direction.normalized;
            
            weaponAudioSource.clip = weaponAudioFireClip;
            weaponAudioSource.Play();
            
            Debug.DrawRay(rayOrigin, normalized * maxDistanceRay, Color.yellow, 5f);
        }

        protected virtual void ReloadWeapon()
        {
            // The reloading flag blocks repeat requests until ReloadComplete clears it on this
            // client.
            if (weaponAmmoInClip <= 0 && !weaponReloading)
            {
                weaponReloading = true;
                ReloadServerRpc();
            }
        }
        [ServerRpc]
        [ServerProcess]
        void ReloadServerRpc()
        {
            // The coroutine runs on the server object, and the ClientRpcs it calls carry the
            // reload to the clients.
            StartCoroutine(ReloadUpdate());
        }

        [ServerProcess]
        IEnumerator ReloadUpdate()
        {
            // Same host guard as the pickups; a host runs ReloadStart and ReloadComplete through
            // the ClientRpcs.
            if (!IsHost)
            {
                ReloadStart();
            }
            ReloadStartClientRpc();
            yield return new WaitForSeconds(weaponReloadTime);
            if (!IsHost)
            {
            ReloadComplete();
            }
            ReloadClientRpc();
        }

        void ReloadStart()
        {
            weaponAudioSource.clip = weaponAudioReloadClip;
            weaponAudioSource.Play();
        }
        [ClientRpc]
        void ReloadStartClientRpc()
        {
            ReloadStart();
        }

        [ClientRpc]
        void ReloadClientRpc()
        {
            ReloadComplete();
        }
        void ReloadComplete()
        {
            // Refills to weaponClipSize; weaponMags is not read here.
            weaponAmmoInClip = weaponClipSize;
            weaponReloading = false;
        }

        internal virtual void LevelUp()
        {
            // The first LevelUp makes the weapon selectable for switching.
            CanEquip = true;
        }

        /// <summary>
        /// Equip and UnEquip are empty hooks for subclasses; PlayerEquipment calls them when
        /// switching slots.
        /// </summary>
        internal virtual void Equip()
        {
            
        }

        internal virtual void UnEquip()
        {
            
        }

        /// <summary>
        /// Fire and Reload are the internal entry points, routed to the overridable protected
        /// methods.
        /// </summary>
        internal virtual void Fire()
        {
            FireWeapon();
        }

        internal virtual void Reload()
        {
            ReloadWeapon();
        }

        /// <summary>
        /// These members come from IDamageSource, and FireWeapon passes this weapon as the
        /// DamageAction source.
        /// </summary>
        public string   DamageSourceName   => weaponName;
        public GameObject DamageSourceObject => gameObject;
    }
    
}
