/*
 * Lobby visibility and join modes, stored in one byte.
 */
namespace IxvoRo.Networking.Lobby
{
    public enum LobbyJoinType : byte
    {
        Private,
        FriendsOnly,
        Public,
        Invisible,
        PrivateUnique
    }
}
