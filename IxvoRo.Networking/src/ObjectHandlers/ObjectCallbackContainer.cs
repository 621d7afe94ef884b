/*
 * Per-object channel for typed packets sent as Netcode named messages. Constructing one registers
 * it with CustomObjectPacketHandler under its owner. Each Send method checks CanSend, builds a
 * temporary buffer that holds the serialized header followed by the serialized packet, switches to
 * fragmented delivery for buffers over 1020 bytes, and sends with the owner's NetworkIdentity as
 * the message name.
 */
using System.Collections.Generic;
using System.Linq;
using IxvoRo.Networking.Components;
using IxvoRo.Networking.Core;
using IxvoRo.Networking.Serialization;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace IxvoRo.Networking.ObjectHandlers
{
	public class ObjectCallbackContainer : NetworkPlayerCallbackContainer
	{
		public bool IsActive { get; set; }
		/// <summary>
		/// Both this container and the global CustomObjectPacketHandler must be active; otherwise
		/// every send method returns without sending.
		/// </summary>
		public bool CanSend => IsActive && CustomObjectPacketHandler.IsActive;

		public INetworkObject OwnerInstance { get; private set; }

		public ObjectCallbackContainer(INetworkObject owner)
		{
			OwnerInstance = owner;
			IsActive = true;
			// Registration happens in the constructor, so the container is live as soon as it
			// exists, and UnRegistry is how it is removed again.
			CustomObjectPacketHandler.RegistryHandlerObject(this);
		}

		public void UnRegistry()
		{
			CustomObjectPacketHandler.UnRegistryHandlerObject(OwnerInstance, out _);
		}

		/// <summary>
		/// Channel stays at its default of 0 and SerializeType is fixed at 1; the object hash is
		/// taken from the owner's NetworkIdentity string.
		/// </summary>
		protected virtual BaseNetworkHeader CreateHeader<TPacket>() where TPacket : struct, IPacket
		{
			return new BaseNetworkHeader()
			{
				Sender = NetworkManager.Singleton.LocalClientId,
				Packet = SerializationTransport.GetPacketIdFromType<TPacket>(),
				SerializeType = 1,
				NetworkObjectHash = OwnerInstance.NetworkIdentity.GetHashCode(),
			};
		}


		/// <summary>
		/// Returns a writer allocated with Allocator.Temp; the caller owns it and must dispose it,
		/// which each Send method does with using.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		protected FastBufferWriter CreatePacket<T>(T instance) where T : struct, IPacket
		{
			var netHeader = CreateHeader<T>();
			_ = CustomObjectPacketHandler.NetworkHashTranslation[netHeader.NetworkObjectHash];
			var header = SerializationTransport.Converter.Serialize(netHeader);
			var bytes = SerializationTransport.Converter.Serialize(instance);
			
			// The write size of each byte array is summed so the buffer fits both writes, header
			// first and then body.
			int writeSize = FastBufferWriter.GetWriteSize(header) + FastBufferWriter.GetWriteSize(bytes);
			var fastWriter = new FastBufferWriter(writeSize, Allocator.Temp);
			fastWriter.WriteValueSafe(header);
			fastWriter.WriteValueSafe(bytes);

			return fastWriter;
		}


		public void SendToServer<T>(T instance,
									NetworkDelivery delivery = NetworkDelivery.ReliableSequenced) where T : struct, IPacket
		{
			if (!CanSend)
			{
				return;
			}

			using var fastWriter = CreatePacket(instance);

			// For example, a 1500-byte buffer exceeds 1020, so ReliableSequenced becomes
			// ReliableFragmentedSequenced, while a 900-byte buffer keeps the caller's delivery.
			if (fastWriter.Length > 1020)
			{
				delivery = NetworkDelivery.ReliableFragmentedSequenced;
			}
			
			NetworkManager.Singleton.CustomMessagingManager.
				SendNamedMessage(OwnerInstance.NetworkIdentity, NetworkManager.ServerClientId,
								 fastWriter, delivery);
		}

		public void SendToClient<T>(T instance, ulong transportClientId,
									NetworkDelivery delivery = NetworkDelivery.ReliableSequenced) where T : struct, IPacket
		{
			if (!CanSend)
			{
				return;
			}

			using var fastWriter = CreatePacket(instance);

			if (fastWriter.Length > 1020)
			{
				delivery = NetworkDelivery.ReliableFragmentedSequenced;
			}
			
			NetworkManager.Singleton.CustomMessagingManager.
				SendNamedMessage(OwnerInstance.NetworkIdentity, transportClientId,
								 fastWriter, delivery);
		}

		public void SendToAll<T>(T instance,
								 NetworkDelivery delivery = NetworkDelivery.ReliableSequenced) where T : struct, IPacket
		{
			if (!CanSend)
			{
				return;
			}

			using var fastWriter = CreatePacket(instance);

			if (fastWriter.Length > 1020)
			{
				delivery = NetworkDelivery.ReliableFragmentedSequenced;
			}
			
			NetworkManager.Singleton.CustomMessagingManager
				.SendNamedMessageToAll(OwnerInstance.NetworkIdentity, fastWriter, delivery);
		}

		public void SendToOthers<T>(T instance,
								 NetworkDelivery delivery = NetworkDelivery.ReliableSequenced) where T : struct, IPacket
		{
			if (!CanSend)
			{
				return;
			}

			using var fastWriter = CreatePacket(instance);

			if (fastWriter.Length > 1020)
			{
				delivery = NetworkDelivery.ReliableFragmentedSequenced;
			}

			// Every connected client except the local one; the capacity of 10 only presizes the
			// list.
			var clientIds = new List<ulong>(10);
			clientIds.AddRange(NetworkManager.Singleton.ConnectedClientsIds
											  .Where(it => it != NetworkManager.Singleton.LocalClientId));
			
			NetworkManager.Singleton.CustomMessagingManager.
				SendNamedMessage(OwnerInstance.NetworkIdentity, clientIds,
								 fastWriter, delivery);
		}
		
		public void SendTo<T>(T instance, ulong[] transportClients,
							  NetworkDelivery delivery = NetworkDelivery.ReliableSequenced) where T : struct, IPacket
		{
			if (!CanSend)
			{
				return;
			}

			using var fastWriter = CreatePacket(instance);

			if (fastWriter.Length > 1020)
			{
				delivery = NetworkDelivery.ReliableFragmentedSequenced;
			}

			var clientIds = new List<ulong>(10);
			// The local client id is filtered out even when it appears in the given array.
			clientIds.AddRange(transportClients
											  .Where(it => it != NetworkManager.Singleton.LocalClientId));
			
			NetworkManager.Singleton.CustomMessagingManager.
				SendNamedMessage(OwnerInstance.NetworkIdentity, clientIds,
								 fastWriter, delivery);
		}

		/// <summary>
		/// The base container has no player lookup, so it logs an error and returns null, and the
		/// player wrapper then drops every packet registered with a player handler.
		/// </summary>
		protected override BaseNetworkPlayer GetPlayerIdentity(ulong id)
		{
			Debug.LogError("[network] Odebrano pakiet który powinien mieć pobranie głównej klasy gracza do identyfikacji ale nie nadpisano funkcji GetPlayerIdentity");
			return null;
		}
	}
}
