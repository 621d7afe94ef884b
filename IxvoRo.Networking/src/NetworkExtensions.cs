/*
 * Extension helpers that answer role and identity questions from the global NetworkManager; the
 * receiver only makes them callable as this.IsSparta() and the like, and its state is not read,
 * except in IsMyObject, which compares its Owner with the local client id.
 */
using IxvoRo.Networking.ObjectHandlers;
using Unity.Netcode;

namespace IxvoRo.Networking
{
	public static class NetworkExtensions
	{
		public static bool IsSparta(this INetworkObject networkObject) => NetworkManager.Singleton.IsServer;
		public static bool IsNotSparta(
			this INetworkObject networkObject) => !IsSparta(networkObject);

		public static bool IsHost(this INetworkObject networkObject) => NetworkManager.Singleton.IsHost;
		public static bool IsClient(this INetworkObject networkObject) => NetworkManager.Singleton.IsClient;
		public static ulong SpartaId(this INetworkObject networkObject) => NetworkManager.ServerClientId;

		/// <summary>
		/// This overload tests a given id instead and is true only when that id equals the server's
		/// client id.
		/// </summary>
		public static bool IsSparta(this INetworkObject networkObject,
									ulong id) => id == NetworkManager.ServerClientId;
		public static bool IsNotSparta(
			this INetworkObject networkObject,
			ulong id) => !IsSparta(networkObject, id);
		public static bool IsSender(
			this INetworkObject networkObject,
			ulong id) => NetworkManager.Singleton.LocalClientId == id;

		public static bool IsMyObject(this INetworkOwnerObject networkOwnerObject)
			=> NetworkManager.Singleton.LocalClientId == networkOwnerObject.Owner;
	}
}
