/*
 * A one-shot power that raises the player's shield by the inspector-set shieldStrength. It then
 * hands itself to the player for removal, so RemovePower is empty.
 */
using UnityEngine;

namespace Game.Itemization.Powers
{
    public class PowerShield : BasePower
    {
        public override PowerType GetPowerType => PowerType.Shield;
        [SerializeField] float shieldStrength;
        
        public override void ActivatePower(Player playerOwner)
        {
            playerOwner.IncreaseShield(shieldStrength);
            playerOwner.RemovePowerUp(this);
        }

        public override void RemovePower(Player playerOwner)
        {
           
        }
    }
}
