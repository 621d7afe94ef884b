/*
 * Holds a player's transport id and an optional platform id, and treats the transport id as
 * identity: ==, !=, Equals and GetHashCode all use only TransportId, so players with different
 * PlatformId values compare equal.
 */
namespace IxvoRo.Networking.Core
{
    /// <summary>
    /// Base networked player data.
    /// </summary>
    public class BaseNetworkPlayer
    {

        public ulong TransportId { get; protected set; }
        public string PlatformId { get; protected set; }

        public BaseNetworkPlayer(ulong transportId)
        {
            this.TransportId = transportId;
        }

        /// <summary>
        /// Chains to the one-argument constructor, which sets TransportId before PlatformId is
        /// assigned.
        /// </summary>
        public BaseNetworkPlayer(ulong transportId, string platformId) : this (transportId)
        {
            this.PlatformId = platformId;
        }

        public static bool operator ==(BaseNetworkPlayer a, BaseNetworkPlayer b) {
            // Two nulls are equal, and exactly one null is unequal.
            if (a is null && b is null)
                return true;

            if (b is null || a is null)
                return false;

            return a.TransportId.Equals(b.TransportId);
        }

        public static bool operator !=(BaseNetworkPlayer a, BaseNetworkPlayer b) => !(a == b);

        public override int GetHashCode() => TransportId.GetHashCode();

        public override bool Equals(object obj) {
            // Requires the exact same runtime type, unlike ==, which compares the ids of any two
            // instances.
            if (obj is null || GetType() != obj.GetType())
                return false;

            var other = (BaseNetworkPlayer) obj;
            return TransportId.Equals(other.TransportId);
        }
    }
}
