/*
 * Lists five power kinds; the host scene maps each to one power prefab.
 */
namespace Game.Itemization
{
    public enum PowerType
    {
        Heal,
        Shield,
        Jetpack,
        GetHat,
        DeadManSwitch
    }
}
