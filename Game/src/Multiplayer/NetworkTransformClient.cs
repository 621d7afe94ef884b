/*
 * Transform sync where the owning client, not the server, has authority over position.
 */
using Unity.Netcode.Components;

namespace Game.Multiplayer {
    public class NetworkTransformClient : NetworkTransform
    {
        protected override bool OnIsServerAuthoritative()
        {
            return false;
        }
    }
}
