using IxvoRo.Networking.Core;

namespace IxvoRo.Networking.Serialization
{
    /// <summary>
    /// Normalne i szybkie w użyciu
    /// Wpisz tworzenie każdego przypadku transportu tutaj tylko
    /// 
    /// Przypadki Typu:
    /// dokumentacyjno szybka transmisja na system narzeczony, sterydy w przypadku Streaminga http / gRPS
    /// uniwersalnie
    /// Transport dedykowany dla chrobaków, rodzaj chrupiących starych wygarublych anglikáw
    /// </summary>
    public interface ISerializeTransport
    {
        string Name { get; }

        /// <summary>
        /// HandlePacket reads headers through Deserialize&lt;BaseNetworkHeader&gt;, so bytes from
        /// Serialize must round-trip through the byte overload of Deserialize.
        /// </summary>
        byte[] Serialize<T>(T instance) where T : IPacket;
        string SerializeOnly<T>(T instance) where T : IPacket;
        /// <summary>
        /// Unlike Serialize, Deserialize has no IPacket constraint.
        /// </summary>
        T Deserialize<T>(byte[] bufferReader);
        T Deserialize<T>(string graph);
    }
}
