using IxvoRo.Networking.Core;
using IxvoRo.Networking.ObjectHandlers;
using UnityEngine;

namespace IxvoRo.Networking.Components
{
    /// <summary>
    /// Interfejs dla pracy w oparciu o owner mogący służyć za rodzaj replikacji stanu
    /// Dobrze nadaje się jako replikacja stanu danego obiektu dla typowego obiektu sieciowego
    /// To drzewo na szczycie i od niego odbija się inne masa handlerów jak dźwięk, animacja
    /// etc.
    /// Proxy nie bierze udziału w procesie dynamicznie. Zatem nie tworzy hash obiektu dla clienta który się dołącza ani dla ownera który spawndził
    /// Wszystkie operacje muszą się odbyc poprzez rpc konfiguracje w pliku cs
    /// tak czy inaczej w pewnym sensie nie mieszam aby nie bylo desync bez niezbędnej potrzeby
    /// po prostu musimy zachować spójność w kodzie i wszystko się uda
    /// </summary>
    /// <typeparam name="TSync">Musi mieć dziedziczyć jakiś prosty mądry enum lub strukturę WSZYSTKIE klienty i serwer używają tej samej synchronizacji i jest ona bezpieczna</typeparam>
    public abstract class CustomObjectNetworkState<TSync> : NetworkObjectIdentity, INetworkSyncObject where TSync : struct
    {
        /// <summary>
        /// Last granted state kept locally. SendSyncState sends it, and RequestServerChangeState
        /// receives it as the current state.
        /// </summary>
        private TSync offlineState;
        /// <summary>
        /// Defaults to read by everyone and write by server. HandleSyncState branches on
        /// AccessWrite and SendSyncState on AccessRead, so changing these changes who may request a
        /// state and who receives it.
        /// </summary>
        protected NetworkListenable<TSync> onlineState = new(default, ReadAccess.Everyone, WriteAccess.Server);
        
        protected ObjectCallbackContainer handler;

        /// <summary>
        /// Zwróć jaki handler będzie rejestry do obsługi pakietów
        /// </summary>
        /// <returns></returns>
        public abstract ObjectCallbackContainer CreateHandler();

        /// <summary>
        /// Wymagana metoda, obserwuj zmianę stanu synchronizacji
        /// </summary>
        /// <param name="sync"></param>
        protected abstract void HandleSynchronizeState(TSync sync);

        /// <summary>
        /// Zwróć zmieniony stan na serwerze na powstawie logiki gry
        /// </summary>
        /// <param name="player"></param>
        /// <param name="currentState"></param>
        /// <param name="requestedState"></param>
        /// <returns>Nowy przyznany stan</returns>
        protected abstract TSync RequestServerChangeState(BaseNetworkPlayer player, TSync currentState, TSync requestedState);
        /// <summary>
        /// handler is assigned here, so TryChangeState and SendSyncState need Start to have run
        /// first; before that handler is null.
        /// </summary>
        protected virtual void Start()
        {
            // Every change of onlineState updates offlineState and then calls
            // HandleSynchronizeState.
            onlineState.ValueChange += OnValueChanged;
            handler = CreateHandler();
            // One packet type serves both directions: requests to the server and state pushed to
            // clients.
            handler.Register<PacketSynchronizeState<TSync>>(HandleSyncState);
            handler.Register<PacketChangeOwner>(HandleServerChangeOwner);
        }
        
        /// <summary>
        /// Każda zmiana na serwerze powoduje zmianę na wszystkich dzięki czemu otrzymujemy animację graficzną
        /// </summary>
        /// <param name="value"></param>
        private void OnValueChanged(TSync value) 
        {
            // Updated first so HandleSynchronizeState, and anything it triggers, sees the new
            // value.
            offlineState = value;
            HandleSynchronizeState(value);
        }

        protected virtual void OnDestroy()
        {
            // handler is null if the object is destroyed before Start ran.
            handler?.UnRegistry();
        }


        private void HandleServerChangeOwner(BaseNetworkPlayer player, IPacketHeader header, PacketChangeOwner packet)
        {
            // Owner changes are accepted only when IsSparta holds for the header's sender.
            // Otherwise the packet is dropped silently.
            if (!this.IsSparta(header.Sender))
                return;
            
            ChangeOwner(packet.SetOwner);
        }
        
        private void ChangeOwner(ulong setOwner)
        {
            ulong oldOwner = Owner;
            Owner = setOwner;
            // Called after Owner holds the new value. Old and new are equal if the packet repeats
            // the current owner.
            HandleChangeOwner(oldOwner, Owner);
        }
        
        /// <summary>
        /// Jeśli jesteś właścicielem poprosz o zmianę stanu synchronizacji
        /// Zmiana jest nieprzewidywalna zatem nie używaj tego np do physic move
        /// </summary>
        /// <param name="requestedState"></param>
        public void TryChangeState(TSync requestedState)
        {
            // Sender is the local client id. When write access is Owner, the receiver checks it
            // against the connection id and Owner.
            ulong localClientId = Unity.Netcode.NetworkManager.Singleton.LocalClientId;
            PacketSynchronizeState<TSync> packet = new()
            {
                Sender = localClientId,
                SyncState = requestedState
            };
            
            // ReliableSequenced keeps requests in send order, so the last request sent is the last
            // one applied.
            handler.SendToServer(packet, Unity.Netcode.NetworkDelivery.ReliableSequenced);
        }

        /// <summary>
        /// Dla zmiany na serwerze
        /// </summary>
        /// <param name="player"></param>
        /// <param name="header"></param>
        /// <param name="packet"></param>
        private void HandleSyncState(BaseNetworkPlayer player, IPacketHeader header, PacketSynchronizeState<TSync> packet)
        {
            // When IsSparta() is false, the incoming state is taken as granted and written
            // directly, without RequestServerChangeState.
            if (!this.IsSparta())
            {
                onlineState.Value = packet.SyncState;
                return;
            }
                
            /* bardzo nacigniety przypadek aka mam flage to mogę pomimo niczemu na serwerze
             zawsze synchronizuj */
            if (onlineState.AccessWrite == WriteAccess.Server)
            {
                // Any sender is accepted here. RequestServerChangeState alone decides the granted
                // value, which is then sent back.
                ChangeState(player, packet.SyncState);  
                SendSyncState(player.TransportId);
            }

            /* najważniejszy (bezpieczny) najczęstszy przypadek pakiet przyszedł od
             ownera zatem uaktualnij na wszystkich */
            if (onlineState.AccessWrite == WriteAccess.Owner)
            {
                // Both the connection id and the header's Sender must equal Owner. Otherwise the
                // request is ignored and no reply is sent.
                if (player.TransportId == header.Sender && player.TransportId == Owner)
                {
                    ChangeState(player, packet.SyncState);
                    SendSyncState(player.TransportId);
                }
            }
        }

        /// <summary>
        /// Wyślij stan synchronizacji z serwera
        /// </summary>
        public void SendSyncState(ulong transportId)
        {
            //zleca serwer
            if (!this.IsSparta())
                throw new UnityException("Nie można wysłać jako klient statnu synchronizacji. Użyj TryChangeState");
            
            //zleca serwer
            PacketSynchronizeState<TSync> packet = new()
            {
                Sender = Unity.Netcode.NetworkManager.Singleton.LocalClientId,
                SyncState = offlineState
            };

            /* nikt go nie widzi serwer więc tylko jeden ktoś widzi*/
            // Only the owner may read it, so it goes to the owner, whoever asked for the sync.
            if (onlineState.AccessRead == ReadAccess.Owner && Unity.Netcode.NetworkManager.Singleton.LocalClientId != Owner)
            {
                SendSyncState(Owner, packet);
            }

            /* większość przypadków serwer oszukuje wszystkich że to on sam jest obiektem */
            if (onlineState.AccessRead == ReadAccess.Everyone)
            {
                handler.SendToOthers(packet, Unity.Netcode.NetworkDelivery.ReliableSequenced);
            }
        }

        /// <summary>
        /// Poprosz serwer o wysłanie synku do specyficznego clienta
        /// </summary>
        /// <param name="transportId"></param>
        /// <param name="packet"></param>
        public void SendSyncState(ulong transportId, PacketSynchronizeState<TSync> packet)
        {
            // Sends the packet as given to one client. Unlike the one-argument overload, it does
            // no IsSparta check.
            handler.SendToClient(packet, transportId, Unity.Netcode.NetworkDelivery.ReliableSequenced);
        }
    
        /// <summary>
        /// Zmień stan stanu aplikacji dla wszystkich
        /// </summary>
        /// <param name="player"></param>
        /// <param name="syncState"></param>
        private void ChangeState(BaseNetworkPlayer player, TSync syncState)
        {
            // The game logic may return currentState unchanged to refuse the request.
            TSync newSync = RequestServerChangeState(player, offlineState, syncState);
            // Set before onlineState so the SendSyncState that follows sends the granted state.
            offlineState = newSync;
            onlineState.Value = newSync;
        }
        

        /// <summary>
        /// Empty by default; override it to react to ownership moves.
        /// </summary>
        protected virtual void HandleChangeOwner(ulong old, ulong owner)
        {
        }
    }
}
