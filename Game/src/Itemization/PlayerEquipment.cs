/*
 * Tracks a player's weapon slots and active power-ups and keeps them in step across the network.
 * Pickups are rolled on the server, applied there, and mirrored to clients by ClientRpc. The host
 * skips the direct call because the ClientRpc already runs on it. Weapon switching walks the slot
 * indices in either direction, wrapping around, and raises onUnequip and then onEquip. Powers join
 * activePowers when they activate and leave it through RemovePower, which despawns them on the
 * server.
 */
using System.Collections.Generic;
using System.Linq;
using GameEngine.Utility;
using Game.Itemization.Powers;
using Game.UI;
using IxvoRo.Networking.Core;
using Unity.Netcode;
using UnityEngine;

namespace Game.Itemization
{
    public class PlayerEquipment : NetworkBehaviour
    {
        public delegate void WeaponActionEvent(WeaponType weapon);

        public event WeaponActionEvent onEquip;
        public event WeaponActionEvent onUnequip;
        
        /// <summary>
        /// Maps each slot type to its weapon; the int slot indices used by equippedWeapons and the
        /// switch loops are cast to this key type.
        /// </summary>
        public EnumerableReferenceContainer<WeaponType.WeaponSlotType, WeaponType> weapons;
        /// <summary>
        /// Holds the pickup count per slot index, and its Length bounds the wrap-around in both
        /// switch loops.
        /// </summary>
        public int[] equippedWeapons = new int[10];
        
        public List<BasePower> activePowers;
        
        public WeaponType.WeaponSlotType CurrentEquip { get; private set; }
        /// <summary>
        /// Only the owning instance registers itself, so GameManager holds the local player's
        /// equipment rather than another player's.
        /// </summary>
        public override void OnNetworkSpawn()
        {
            if (IsOwner)
            {
                GameManager.Singleton.CurrentEquipment = this;
            }
        }
        
        [ServerProcess]
        int RollWeapon()
        {
            // Random.Range with int bounds excludes the maximum, so with three weapons this yields
            // 0, 1 or 2.
            return Random.Range(0, weapons.elements.Count);
        }
        [ServerProcess]
        public void PickUpWeapon()
        {
            int weaponIndex = RollWeapon();

            // A host is also a client, so the ClientRpc below already applies the level-up there
            // and a direct call would apply it twice. A dedicated server is not a client and needs
            // the direct call.
            if (!IsHost)
            {
                WeaponLevelUp(weaponIndex);
            }
            
            WeaponLevelUpCommandClientRpc(weaponIndex);
        }

        void WeaponLevelUp(int rngIndex) // nie wykminiłem co to do końca robi ale chyba dodaje broń do ekwipunku
        {
            // Every pickup raises the slot's level and calls LevelUp; the first pickup (0 to 1)
            // makes the slot equippable.
            equippedWeapons[rngIndex]++; // ojj dodaje (++) do ekwipunku
            WeaponType weapon = weapons[(WeaponType.WeaponSlotType)rngIndex];
            
            weapon.LevelUp();

            // Only the owning client draws the pickup in its own UI, even though every peer
            // applies the level-up.
            if (IsOwner)
                PanelGameplay.Singleton.DrawCollected(weapon);
        }
        [ClientRpc]
        void WeaponLevelUpCommandClientRpc(int rngIndex)
        {
            WeaponLevelUp(rngIndex);
        }
        public bool CanEquipWeaponIndex(int weaponIndex)
        {
           // The null check runs first so that CanEquip is never read on an empty slot.
           return weapons[(WeaponType.WeaponSlotType)weaponIndex] is not null && weapons[(WeaponType.WeaponSlotType)weaponIndex].CanEquip;
        }
        public void SwitchToPreviousWeapon()
        {
            WeaponType currentWeapon      = weapons[CurrentEquip];

            // Steps backwards and wraps to the last index. With CurrentEquip 0 and Length 10, the
            // index starts at -1, is decremented to -2 and wraps to 9 before any slot is checked.
            int weaponIndex = (int)CurrentEquip - 1;

            // The loop ends on an equippable slot, or back on the current one when none is.
            while ((weaponIndex < 0 || !CanEquipWeaponIndex(weaponIndex)) && weaponIndex != (int)CurrentEquip)
            {
                weaponIndex--;
                if (weaponIndex < 0)
                {
                    weaponIndex = equippedWeapons.Length - 1;
                }
            }
            WeaponType newWeapon = weapons[(WeaponType.WeaponSlotType)weaponIndex];
            // Landing back on the same weapon changes nothing and raises no events.
            if (newWeapon == currentWeapon)
                return;

            // Unity's bool conversion skips the unequip step when the current slot holds no weapon
            // or a destroyed one.
            if (currentWeapon)
            {
                currentWeapon.UnEquip();
                onUnequip?.Invoke(currentWeapon);
            }

            CurrentEquip = (WeaponType.WeaponSlotType)weaponIndex;
            newWeapon.Equip();

            onEquip?.Invoke(newWeapon);
        }
        public void SwitchToNextWeapon()
        {
            WeaponType currentWeapon = weapons[CurrentEquip];

            // With CurrentEquip 9 and Length 10, the start index 10 is out of range, so the loop
            // steps to 11 and wraps to 0 before checking slots.
            int weaponIndex = (int)CurrentEquip + 1;

            // As in the previous-weapon loop, it ends back on the current slot when no other is
            // equippable.
            while ((weaponIndex >= equippedWeapons.Length || !CanEquipWeaponIndex(weaponIndex)) && weaponIndex != (int)CurrentEquip)
            {
                weaponIndex++;
                if (weaponIndex >= equippedWeapons.Length)
                {
                    weaponIndex = 0;
                }
            }
            WeaponType newWeapon = weapons[(WeaponType.WeaponSlotType)weaponIndex];
            if (newWeapon == currentWeapon)
                return;

            if (currentWeapon)
            {
                currentWeapon.UnEquip();
                onUnequip?.Invoke(currentWeapon);
            }
                

            CurrentEquip = (WeaponType.WeaponSlotType)weaponIndex;
            newWeapon.Equip();

            onEquip?.Invoke(newWeapon);
        }

        [ServerProcess]
        public void PickUpPowerUp(Player player)
        {
            BasePower power = GameManager.Singleton.RandomPowerUp(player);
            
            // The clients are told first: a one-shot power despawns itself as it activates here.
            PowerUpCommandClientRpc(power.NetworkObjectId);
            
            // This follows the same host rule as PickUpWeapon: the ClientRpc above already
            // activates the power on the host.
            if (!IsHost)
            {
                ActivatePower(power, player);
            }
        }

        [ClientRpc]
        void PowerUpCommandClientRpc(ulong randomPowerNetworkObjectId)
        {
            var player =  GetComponent<Player>();
            // Resolves the power on this peer by its network id. The SpawnedObjects dictionary
            // indexer throws if that object is not spawned here.
            var power = NetworkManager.Singleton.SpawnManager.SpawnedObjects[randomPowerNetworkObjectId]
                .GetComponent<BasePower>();
            ActivatePower(power, player);
        }

        /// <summary>
        /// Runs on every peer that applies the pickup. The power is listed before it activates, so
        /// a removal started during activation finds it in activePowers.
        /// </summary>
        void ActivatePower(BasePower power, Player player)
        {
            activePowers.Add(power);
            power.ActivatePower(player);
            if (IsOwner)
            {
                PanelGameplay.Singleton.DrawCollected(power);
            }
        }

        public void RemovePower(BasePower power, Player player)
        {
            activePowers.Remove(power);
            power.RemovePower(player);
            // Only the server may despawn network objects, so clients only drop their local entry
            // and undo the effect.
            if (IsServer)
                power.NetworkObject.Despawn();
        }
        public int CountPower(PowerType power)
        {
            // Each listed instance counts, so two activations of the same type give 2.
            return activePowers.Count(x => x.GetPowerType == power);
        }
    }
}
