/*
 * Gives the player a hat while the power is active. Activation sets hatStatus and passes true to
 * GiveHat, and removal passes false.
 */
namespace Game.Itemization.Powers
{
    public class GetHat : BasePower
    {
        public bool hatStatus;
        
        public override PowerType GetPowerType => PowerType.GetHat;
        
        public override void ActivatePower(Player playerOwner)
        {
            hatStatus = true;
            playerOwner.GiveHat(hatStatus);
        }
        
        public override void RemovePower(Player playerOwner)
        {
            hatStatus = false;
            playerOwner.GiveHat(hatStatus);
        }
    }
}
