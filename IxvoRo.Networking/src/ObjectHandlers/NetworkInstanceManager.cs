/*
 * Spawns prefab instances on the server by identifier. The static Spawn sends a
 * PacketSpawnInstance to the server through a shared ObjectCallbackContainer, and
 * HandleSpawnInstance, registered for that packet, instantiates the matching prefab from
 * networkPrefabs and records the copy. The container is created only in Start, so Spawn cannot be
 * used before this singleton has started.
 */
using System.Collections.Generic;
using IxvoRo.Networking.Components;
using IxvoRo.Networking.Core;
using IxvoRo.Networking.Serialization;
using IxvoRo.UnityExtensions.Components;
using UnityEngine;
using UnityEngine.Serialization;

namespace IxvoRo.Networking.ObjectHandlers
{
	public struct PacketSpawnInstance : ISenderPacket
	{
		public ulong Sender { get; set; }
		public int PrefabInstanceId { get; set; }
		public int NetworkInstanceId { get; set; }
		public int NetworkObjectId { get; set; }
	}
	
	public class NetworkInstanceManager : MonoSingleton<NetworkInstanceManager>, INetworkObject
	{
		[SerializeField] List<NetworkInstance> networkPrefabs;

		static ObjectCallbackContainer handler;
		public static Dictionary<int, NetworkInstance> SpawnedInstances { get; private set; }
		
		public string NetworkIdentity => "NetworkInstanceManager";
		
		void Start()
		{
			handler = new ObjectCallbackContainer(this);
			handler.Register<PacketSpawnInstance>(HandleSpawnInstance);
		}

		void HandleSpawnInstance(PacketSpawnInstance packet)
		{
			if (this.IsSparta())
			{
				NetworkInstance prefab = networkPrefabs.Find(instance => instance.Identify == packet.PrefabInstanceId);
				NetworkInstance copy = Instantiate(prefab);
				// Created lazily on the first spawn and keyed by the copy's Unity instance id; it
				// stays null until then.
				SpawnedInstances ??= new Dictionary<int, NetworkInstance>();
				SpawnedInstances[copy.GetInstanceID()] = copy;
			}
		}
		
		public static void Spawn(INetworkDynamicSpawn instance)
		{
			handler.SendToServer(new PacketSpawnInstance
			{
				Sender = Unity.Netcode.NetworkManager.Singleton.LocalClientId,
				PrefabInstanceId = instance.Identify
			});
		}
	}
}
