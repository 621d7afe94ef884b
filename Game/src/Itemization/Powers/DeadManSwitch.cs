/*
 * A power of type DeadManSwitch whose activation and removal both leave the player unchanged.
 */
using UnityEngine;

namespace Game.Itemization.Powers
{
    public class DeadManSwitch : BasePower
    {
        public override PowerType GetPowerType => PowerType.DeadManSwitch;
        
        public override void ActivatePower(Player playerOwner)
        {
        }

        public override void RemovePower(Player playerOwner)
        {
        }
    }
}
