/*
 * Adds registrations whose handlers receive a player object instead of a raw client id. The
 * wrapper resolves the sending client through the subclass's GetPlayerIdentity before it
 * deserializes anything, then follows the base pattern: deserialization errors go to the console
 * and drop the packet, and handler errors go to the Unity log. Ids and type map entries are shared
 * with the base registrations, so a player handler and a client handler for the same packet type
 * replace each other.
 */
using System;
using IxvoRo.Networking.Core;
using IxvoRo.Networking.Serialization;

namespace IxvoRo.Networking.ObjectHandlers
{
	public abstract class NetworkPlayerCallbackContainer : NetworkCallbackContainer
	{
		public delegate void NetworkPlayerMessageDelegate(BaseNetworkPlayer player,
														  IPacketHeader header, byte[] bytes);

		public delegate void PlayerPacketHandlerWithHeader<TPacket>(BaseNetworkPlayer player, IPacketHeader header,
																	TPacket packet);
		public delegate void PlayerPacketHandler<TPacket>(BaseNetworkPlayer player, TPacket packet);

		protected abstract BaseNetworkPlayer GetPlayerIdentity(ulong id);

		public void Register<TPacket>(
			PlayerPacketHandlerWithHeader<TPacket> handler) where TPacket : struct, IPacket
		{
			ushort packetId = SerializationTransport.GetPacketIdFromType<TPacket>();
			if (messageDelegates.ContainsKey(packetId))
			{
				Console.WriteLine($"WARNING: override network message {packetId}");
			}

			messageDelegates[packetId] = HandlerPlayerWrapper(handler);
			PacketTranslationMap[packetId] = typeof(TPacket);
		}

		public void Register<TPacket>(
			PlayerPacketHandler<TPacket> handler) where TPacket : struct, IPacket
		{
			Register(new PlayerPacketHandlerWithHeader<TPacket>((player, _, value) =>
			{
				handler.Invoke(player, value);
			}));
		}

		NetworkMessageDelegate HandlerPlayerWrapper<TPacket>(PlayerPacketHandlerWithHeader<TPacket> handler)
			where TPacket : struct, IPacket
		{
			return (client, header, buffer) =>
			{
				var packet = default(TPacket);

				var networkPlayer = GetPlayerIdentity(client);
				// If no player is found for the client, the packet is dropped before any
				// deserialization.
				if (networkPlayer == null)
				{
					return;
				}
				
				try
				{
					packet = SerializationTransport.Converter.Deserialize<TPacket>(buffer);
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					return;
				}

				try
				{
					handler.Invoke(networkPlayer, header, packet);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
				}
			};
		}
	}
}
