/*
 * Declares an interface with no members, so implementing it requires nothing.
 */
namespace Game.Itemization
{
    public interface IWeaponPrefs
    {
    }
}
