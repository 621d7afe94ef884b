/*
 * Server RPC that lets the server, or the client whose id is passed, trigger ChangeState for that
 * id.
 */
using Unity.Netcode;

namespace GameEngine.Network.Components
{
	public class NetworkStateObject : NetworkBehaviour
	{
		[ServerRpc(RequireOwnership = false)]
		protected void ChangeStateServerRpc(ulong clientId, ServerRpcParams serverRpcParams = default)
		{
			ulong senderId = serverRpcParams.Receive.SenderClientId;
			// A request from any other sender is ignored without a message.
			if (senderId != NetworkManager.ServerClientId && senderId != clientId)
			{
				return;
			}

			ChangeState(clientId);
		}

		protected virtual void ChangeState(ulong clientId)
		{ }
	}
}
