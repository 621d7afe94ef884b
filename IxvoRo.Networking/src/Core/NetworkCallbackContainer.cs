/*
 * Maps 16-bit packet ids to delegates that turn raw bytes into typed packets and pass them to
 * handlers. Each Register overload derives the id from the packet type's full name, stores a
 * wrapper delegate in messageDelegates and records the type in PacketTranslationMap; the simpler
 * overloads only adapt their handler and chain down to the header-taking one. Incoming bytes are
 * found with TryGetObjectAction, and the wrapper deserializes them through the shared
 * SerializationTransport.Converter, so a converter must be set before any message arrives.
 */
using System;
using System.Collections.Generic;
using IxvoRo.Networking.Serialization;

namespace IxvoRo.Networking.Core
{
	public abstract class NetworkCallbackContainer
	{
		public delegate void ClientPacketHandlerWithHeader<TPacket>(ulong client, IPacketHeader header,
																	TPacket packet);
		public delegate void ClientPacketHandler<TPacket>(ulong client, TPacket packet);
		
		public delegate void NetworkMessageDelegate(ulong clientId, IPacketHeader header, byte[] bytes);
		public delegate void PacketHandler<TPacket>(TPacket packet);


		/// <summary>
		/// Keyed by packet id, with at most one delegate per id.
		/// </summary>
		protected readonly Dictionary<ushort, NetworkMessageDelegate> messageDelegates;
		public Dictionary<ushort, Type> PacketTranslationMap { get; private set; }

		protected NetworkCallbackContainer() 
		{
			messageDelegates = new Dictionary<ushort, NetworkMessageDelegate>();
			PacketTranslationMap = new Dictionary<ushort, Type>();
		}
		
		public bool TryGetObjectAction(ushort actionKey, out NetworkMessageDelegate action)
		{
			return messageDelegates.TryGetValue(actionKey, out action);
		}


		public void Register<TPacket>(ClientPacketHandlerWithHeader<TPacket> handler) where TPacket : struct, IPacket
		{
			ushort packetId = SerializationTransport.GetPacketIdFromType<TPacket>();
			// Two packet types whose names hash to the same 16-bit id also land here; the newer
			// handler replaces the older one, and only a console warning is written.
			if (messageDelegates.ContainsKey(packetId))
			{
				Console.WriteLine($"WARNING: override network message {packetId}");
			}

			messageDelegates[packetId] = HandlerWrapper(handler);
			PacketTranslationMap[packetId] = typeof(TPacket);
		}
		public void Register<TPacket>(ClientPacketHandler<TPacket> handler) where TPacket : struct, IPacket
		{
			Register(new ClientPacketHandlerWithHeader<TPacket>((client, _, value) =>
			{
				handler.Invoke(client, value);
			}));
		}
		public void Register<TPacket>(PacketHandler<TPacket> handler) where TPacket : struct, IPacket
		{
			Register(new ClientPacketHandler<TPacket>((_, value) =>
			{
				handler.Invoke(value);
			}));
		}

		NetworkMessageDelegate HandlerWrapper<TPacket>(ClientPacketHandlerWithHeader<TPacket> handler)
			where TPacket : struct, IPacket
		{
			return (client, header, buffer) =>
			{
				// A packet that fails to deserialize is written to the console and dropped, so the
				// handler never sees it.
				var packet = default(TPacket);
				try
				{
					packet = SerializationTransport.Converter.Deserialize<TPacket>(buffer);
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					return;
				}

				// Exceptions from the handler are caught and sent to the Unity log, so a failing
				// handler does not propagate out of the delegate.
				try
				{
					handler.Invoke(client, header, packet);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
				}
				
			};
		}
	}
}
