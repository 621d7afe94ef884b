namespace IxvoRo.Networking.ObjectHandlers
{
    /// <summary>
    /// aby spawnować obiekty dynamicznie użyjemy interfejsu na CustomObjectPacketHandlerze
    /// jakiś DynamicSpawnData to datapacket niestandardowy ale obsługiwany
    /// w przypadku dołączenia clienta np komunikat game start i tworzenie gracz zostanie stworzony nie w prefabie
    /// a w specjalitacji dynamicznie zmieniającej się zależnie od komunikatu - dzięki temu będziemy mieli na przyklad
    /// grę społeczną gdzie w zależnosci od sekundy game start customowy fabryk gracz tworzy nam specyficznego gracza
    /// Dobrze nadaje się to do trybu gry wyścigowej, gdzie start straetu jest w dynamicznej spelunie
    /// nie ma potrzeby aby game start tworzyć fabryk gracz jak wszystkie inne informacje jeszcze nie są dostępne
    /// Tzn w takim scenariuszu odtwarzamy poprzedni grę - wymagane jawne wykłady w tym miejscu, gracze są odpchani sobie w jeden zemknięty obiekt
    /// Wyścigówka jako głowny obiekt a fabryk gracz jako elementy w środku to samą
    /// </summary>
    public interface INetworkDynamicSpawn 
    {
        /// <summary>
        /// An int, the same type as a header's NetworkObjectHash.
        /// </summary>
        int Identify { get; }

        /// <summary>
        /// Spawn and Despawn take no arguments, so an implementation must carry whatever data it
        /// needs.
        /// </summary>
        void Spawn();

        void Despawn();
    }
}
