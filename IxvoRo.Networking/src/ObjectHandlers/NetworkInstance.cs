/*
 * Spawnable network object with a serialized prefab identifier; Spawn refuses on clients with a
 * warning and otherwise asks NetworkInstanceManager to send a spawn request.
 */
using IxvoRo.Networking.Components;
using UnityEngine;

namespace IxvoRo.Networking.ObjectHandlers
{
	public class NetworkInstance : NetworkObjectIdentity, INetworkDynamicSpawn
	{
		public ulong PlayerOwner { get; private set; }
		[field: SerializeField] public int Identify { get; private set; }

		public virtual void Spawn()
		{
			if (this.IsNotSparta())
			{
				Debug.LogWarning("Tylko serwer może spawnować instancje a jesteś klientem");
				return;
			}
			
			NetworkInstanceManager.Spawn(this);
		}
		
		public virtual void Despawn() { }
	}
}
