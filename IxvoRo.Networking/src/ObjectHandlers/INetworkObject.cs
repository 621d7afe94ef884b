namespace IxvoRo.Networking.ObjectHandlers
{
    /// <summary>
    /// To nie jest inteligentny obiekt sieciowy, chodzi o parę spraw
    /// 1. możemy tego nie używać i wysyłać gołe bajty sposób szybki
    /// 2. zanim zostanie stworzony sieciowo wiemy defacto gdzie go tworzymy jakie prefaby odwołują się do sieci
    /// 3. potrzeba zawsze unikatowego klucza do obiektu chodzi o skromność rozmiaru aby człowiek się nie zapętlił w czymś świetnym
    /// 4. to chyba ważne dla setek atrybutów o rozmiarach poniżej 0xFF z owner lub powyżej nie
    /// 5. ze względu na maksimum wysiaku NetworkObjectHash się ogranicza to 0xFFFF obiektów na statyczno
    /// 6. dynaminczny spawn będziemy używać  inteligentnie adresować 0xff_ff ze względu na to że znamy  
    /// 7. iterfejs aby kiedykolwiek używać po imienne serializacji - test
    /// 8. każdy obiekt sieciowy ma swoją instancję np chat tekstowy, ekwipunek, wymienne
    /// 9. w połączeniu z autentyfikacja stworzymy sensowne aspekty bezpiecznieństwa korzystając z rdzenia
    /// stąd że masz kod masz konektywność - użyj https://github.com/LiteNetLib/LiteNetLib - to tutaj będziesz mieć NAT LOCAL MASTER itp
    /// mamy do dayspozycji masę rzeczy które mogą nam przydać się nieumiejętnym programistom
    /// 10. ale tak naprawdę po tym komponencie mamy coś do syncowania repliakcji clienta lobby itp
    /// 11. auto inicializacja z dependency injection
    /// 12. ewentualnie unique id ale jest fajniej jak mamy normalne stringi nie bajty nie heksy gdy wszystko opiera się o serializator nie trzeba się przejmować
    /// i w razie czego można wszystko łatwo oczytać - przydatne przy takich rzeczach jak steam cloud savy
    /// trzeba tylko liczyć na to że to poparte jest wyszukiwaniem there is
    /// </summary>
    public interface INetworkObject
    {
        /// <summary>
        /// Udawany Identyfikator aby rozkodować nasze przekleństwo nie zawsze kaze pamięć na to
        /// bo używamy do transportu hasha nazwy z lobby info. co wymaga aby w serwerze mieć hasha obiektu
        /// steam cloud goi ogarni game state ale mamy prosty mechanizm własny stringów
        /// Warto je renerować na bazie gameobject instance id etc żeby zawsze zachować niepowtarzalność
        /// </summary>
        public string NetworkIdentity { get; }
    }

    /// <summary>
    /// Dla housingu, domów lub pepsi, walizki postaci
    /// </summary>
    public interface INetworkOwnerObject : INetworkObject
    {
        /// <summary>
        /// Właściciel danego obiektu, poleca on żądaniami zmiany stanu synchronizacji w ObjectRemoteState
        /// </summary>
        public ulong Owner { get; }

        /// <summary>
        /// To jest prosta instrukcja DestroyImmediate gdy owner opuści gracza
        /// Przydatne raczej dla obiektów non-statycznych które mają pseudo owner wraz z jego znikaniem
        /// Ponadto mamy callbacki o takiej właśnie treści w propertisach w PlayerNetworkState
        /// </summary>
        public bool DestroyWithOwner { get; }
    }

    /// <summary>
    /// Dla obietków omawianych w dokumentacji 
    /// </summary>
    public interface INetworkSyncObject : INetworkObject
    {
        /// <summary>
        /// RequestSynchronizeObjects calls this for every registered key implementing this
        /// interface, passing the client's transport id. The CustomObjectNetworkState version
        /// throws unless IsSparta holds. Depending on read access, it sends to the owner, to
        /// others, or both.
        /// </summary>
        void SendSyncState(ulong transportId);
    }
}
