/*
 * Serializer that turns packets into compact UTF-8 JSON bytes with Newtonsoft.Json and back; the
 * constructor is private, so instances come from Create, or from CreateAsDefault, which also
 * installs the new instance as the shared SerializationTransport.Converter.
 */
using System.Text;
using IxvoRo.Networking.Core;
using Newtonsoft.Json;

namespace IxvoRo.Networking.Serialization
{
	public class JsonTransport : ISerializeTransport
	{
		public string Name => "Newtonsoft Json";

		public byte[] Serialize<T>(T instance) where T : IPacket
			=> Encoding.UTF8.GetBytes(this.SerializeOnly(instance));

		public string SerializeOnly<T>(T instance) where T : IPacket
			=> JsonConvert.SerializeObject(instance, Formatting.None);


		public T Deserialize<T>(byte[] bufferReader)
			=> this.Deserialize<T>(Encoding.UTF8.GetString(bufferReader));


		public T Deserialize<T>(string graph)
			=> JsonConvert.DeserializeObject<T>(graph);


		JsonTransport() { }

		public static JsonTransport Create() => new JsonTransport();

		public static JsonTransport CreateAsDefault()
		{
			JsonTransport instance = Create();
			SerializationTransport.Converter = instance;
			return instance;
		}
	}
}
