/*
 * Base for power-ups. Each one reports its PowerType and implements activation and removal on a
 * Player, and carries an inspector-set name and description for display.
 */
using Unity.Netcode;
using UnityEngine;

namespace Game.Itemization.Powers
{
    public abstract class BasePower : NetworkBehaviour, ICollectDescription
    {
        public abstract PowerType GetPowerType { get; }
        public abstract void ActivatePower(Player playerOwner);
        public abstract void RemovePower(Player playerOwner);
        
        [field: SerializeField] public string DisplayName { get; private set; }
        [field: SerializeField] public string DisplayDescription { get; private set; }
    }
}
