/*
 * Serializable header written before each packet body, giving the serializer kind, sender, target
 * object hash, packet id and channel.
 */
using System;

namespace IxvoRo.Networking.Core
{
	[Serializable]
	public struct BaseNetworkHeader : IPacketHeader, ISenderPacket
	{
		public byte SerializeType { get; set; }
		public ulong Sender { get; set; }
		public int NetworkObjectHash { get; set; }
		public ushort Packet { get; set; }
		public byte Channel { get; set; }
	}
}
