/*
 * Packet carrying a sender id and the id to set as owner.
 */
using IxvoRo.Networking.Core;

namespace IxvoRo.Networking.Components
{
	public struct PacketChangeOwner : ISenderPacket
	{
		public ulong Sender { get; set; }
		public ulong SetOwner { get; set; }
	}
}
