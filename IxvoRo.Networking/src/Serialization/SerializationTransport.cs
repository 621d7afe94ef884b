/*
 * Holds the global serializer and derives 16-bit packet ids from full type names.
 */
using IxvoRo.Networking.Core;

namespace IxvoRo.Networking.Serialization
{
	public static class SerializationTransport
	{
		public static ISerializeTransport Converter { get; set; }

		public static ushort GetPacketIdFromType<T>() where T : struct, IPacket
			=> GetPacketIdFromName(typeof(T).FullName);

		public static ushort GetPacketIdFromName(string name)
			=> (ushort)(GetStableHashCode(name) & ushort.MaxValue);


		/// <summary>
		/// Example: "A" gives 23*31+65 = 778, which the 16-bit mask keeps as id 778; inside
		/// unchecked, overflow wraps instead of throwing.
		/// </summary>
		private static int GetStableHashCode(string text)
		{
			unchecked
			{
				int hash = 23;
				foreach (char c in text)
				{
					hash = hash * 31 + c;
				}
				return hash;
			}
		}
	}
}
