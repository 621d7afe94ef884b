/*
 * A one-shot power that adds the inspector-set healLife to the player's networked Health. It then
 * hands itself to the player for removal, so RemovePower has nothing to undo.
 */
using UnityEngine;

namespace Game.Itemization.Powers
{
    public class PowerHeal : BasePower
    {
        public override PowerType GetPowerType => PowerType.Heal;
        
        [SerializeField] float healLife;
        
        public override void ActivatePower(Player playerOwner)
        {
            // Adds directly to the health value with no upper limit applied here.
            playerOwner.Health.Value += healLife;
            Debug.Log($"OwO heal player o id {playerOwner.OwnerClientId} o {healLife} HP");
            
            playerOwner.RemovePowerUp(this);
        }

        public override void RemovePower(Player playerOwner)
        {
        }
    }
}
