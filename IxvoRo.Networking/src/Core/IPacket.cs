namespace IxvoRo.Networking.Core
{
    public interface IPacket
    {
    }

    public interface IPacketHeader : ISenderPacket
    {
        public byte SerializeType { get; }

        //kto nadawca
        public ulong Sender { get; }

        //unikalny id obiektu na serwerze
        public int NetworkObjectHash { get; }

        //handler na serwerze
        public ushort Packet { get; }

        /// <summary>
        /// Uwaga słabo podtrzymywane implementacje kanałów
        /// </summary>
        public byte Channel { get; }
    }

    public interface INamedPacket : IPacket
    {
        public string MessageName { get; }
    }

    /// <summary>
    /// IPacketHeader redeclares Sender read-only, hiding this settable one.
    /// </summary>
    public interface ISenderPacket : IPacket
    {
        /// <summary>
        /// Kto jest nadawcą ? Będzie ustawiony przez wysyłający (SendTo*) to tej pory domyślnie ma starą wartość
        /// </summary>
        public ulong Sender { get; set; }
    }
}
