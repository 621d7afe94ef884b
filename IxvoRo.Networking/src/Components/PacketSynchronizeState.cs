/*
 * Generic packet that pairs a sender id with a state value of any type.
 */
using IxvoRo.Networking.Core;

namespace IxvoRo.Networking.Components
{
	public struct PacketSynchronizeState<TSync> : ISenderPacket
	{
		public ulong Sender { get; set; }
		public TSync SyncState { get; set; }
	}
}
