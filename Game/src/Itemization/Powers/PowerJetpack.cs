/*
 * A one-shot power: activation upgrades the player's jetpack and then hands the power to the
 * player for removal, leaving nothing to undo.
 */
namespace Game.Itemization.Powers
{
    public class PowerJetpack : BasePower
    {
        public override PowerType GetPowerType => PowerType.Jetpack;
        
        public override void ActivatePower(Player playerOwner)
        {
            playerOwner.UpgradeJetpack();
            
            playerOwner.RemovePowerUp(this);
        }

        public override void RemovePower(Player playerOwner)
        {
        }
    }
}
