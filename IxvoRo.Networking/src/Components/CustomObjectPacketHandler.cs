using IxvoRo.Networking.Core;
using IxvoRo.Networking.ObjectHandlers;
using IxvoRo.Networking.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Unity.Netcode;
using UnityEngine;

namespace IxvoRo.Networking.Components
{
    /// <summary>
    /// Dedykowany serwer nie konsumuje pakietów.
    /// </summary>
    public class CustomObjectPacketHandler : NetworkSingleton<CustomObjectPacketHandler>
    {
        public delegate void SynchronizeState(ulong transportId);

        /// <summary>
        /// Raised before any object is asked to sync. SynchronizePlayerEnd is raised after all have
        /// been asked.
        /// </summary>
        public static event SynchronizeState SynchronizePlayerStart;
        public static event SynchronizeState SynchronizePlayerEnd;

        /// <summary>
        /// Created in Awake, so every static method here throws until the singleton's Awake has
        /// run.
        /// </summary>
        private static Dictionary<INetworkObject, ObjectCallbackContainer> actionObjects;

        //instancja jest aktywna
        public static bool IsActive { get; private set; } = false;
        
        /// <summary>
        /// Keyed by NetworkIdentity.GetHashCode(), which packet headers carry as NetworkObjectHash,
        /// so all peers must compute the same hash for the same identity. A second identity with
        /// the same hash overwrites the first.
        /// </summary>
        public static Dictionary<int, INetworkObject> NetworkHashTranslation { get; private set; }

        /// <summary>
        /// Wraps the live dictionary, so later registrations show through. A new wrapper is made on
        /// each read.
        /// </summary>
        public static ReadOnlyDictionary<INetworkObject, ObjectCallbackContainer> GetAllContainers => new(actionObjects);

        /// <summary>
        /// Jeżeli jesteś masterem wymużasz syncowanie wszystkich obiektów dostępnych na scenie gracza
        /// Jest to ostateczność na przypadek desync dla nowego lub starego gracza ale uwaga
        /// Zasadniczo desynchronizacja nie może wystąpić.
        /// Ostatni uciekam się do tego jak coś zostanie usunięte lub koponenty ulegną awarii
        /// </summary>
        /// <param name="transportId"></param>
        public static void RequestSynchronizeObjects(ulong transportId)
        {
            SynchronizePlayerStart?.Invoke(transportId);

            // Counts objects asked to sync, not packets. One SendSyncState may send none, one or
            // two packets.
            int counter = 0;
            // SendSyncState must not register or unregister objects here, since changing a
            // Dictionary while enumerating it throws.
            foreach (INetworkObject networkObject in actionObjects.Keys)
            {
                // Objects not implementing INetworkSyncObject are skipped.
                if(networkObject is INetworkSyncObject syncObject)
                {
                    //wywołaj synchronizacje danego instancji
                    syncObject.SendSyncState(transportId);
                    counter++;
                }
            }

            Debug.Log($"[customObjectPacketHandler] synchronizacja dla gracza {transportId} zakończona, wysłano {counter} pakietów");
            
            SynchronizePlayerEnd?.Invoke(transportId);
        }


        /// <summary>
        /// Zarejestruj handler
        /// </summary>
        /// <param name="objectCallbackContainer"></param>
        /// <returns></returns>
        public static bool RegistryHandlerObject(ObjectCallbackContainer objectCallbackContainer)
        {
            //zarejestruj na pakieciarni
            //handler dla tego specyficznego obiektu
            if (IsActive)
                NetworkManager.Singleton.CustomMessagingManager.RegisterNamedMessageHandler(objectCallbackContainer.OwnerInstance.NetworkIdentity, HandlePacket);

            //zarejestruj swój obiekt
            INetworkObject networkObject = objectCallbackContainer.OwnerInstance;
            // While inactive, only the dictionaries are filled and OnNetworkSpawn registers the
            // named message later. A duplicate owner returns false and leaves both dictionaries
            // unchanged.
            if (actionObjects.TryAdd(networkObject, objectCallbackContainer))
            {
                //zarejestruj translation
                NetworkHashTranslation[networkObject.NetworkIdentity.GetHashCode()] = networkObject;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Wyrejestruj handler
        /// </summary>
        /// <param name="owner"></param>
        public static bool UnRegistryHandlerObject(INetworkObject owner, out ObjectCallbackContainer container)
        {
            //dane tutaj bez sensu nie będą wysyłane
            if (IsActive && NetworkManager.Singleton)
                NetworkManager.Singleton.CustomMessagingManager?.UnregisterNamedMessageHandler(owner.NetworkIdentity);

            //wyrejestruj swój obiekt
            if (actionObjects.Remove(owner, out container))
            {
                // Removes by hash, the same key Register used.
                NetworkHashTranslation.Remove(owner.NetworkIdentity.GetHashCode());
                return true;
            }
            
            return false; 
        }

        /// <summary>
        /// The wire format is two length-prefixed byte arrays, header then packet, and senders must
        /// write them in that order.
        /// </summary>
        private static void HandlePacket(ulong client, FastBufferReader bufferReader)
        {
            // Packets arriving before spawn or after despawn are dropped with a warning.
            if (!IsActive)
            {
                Debug.LogWarning($"[customObjectPacketHandler] przyszedł pakiet ale główny handler jest nieaktywny. czy jesteś pewien że jest na scenie i wystartowała sieciowość unity ?");
                return;
            }
            
            // 1. Odczyt nagłówka jako BaseNetworkHeader
            bufferReader.ReadValueSafe(out byte[] rawHeader);
            bufferReader.ReadValueSafe(out byte[] rawPacket);
            //najpierw header potem packet

            BaseNetworkHeader header = SerializationTransport.Converter.Deserialize<BaseNetworkHeader>(rawHeader);

            // An unknown hash drops the packet and no action runs.
            if (!NetworkHashTranslation.TryGetValue(header.NetworkObjectHash, out INetworkObject instance))
            {
                Debug.LogError($"[customObjectPacketHandler] doszedł pakiet id {header.Packet} dla obiektu {header.NetworkObjectHash} od gracza {header.Sender} ale nie ma translacji dla tego obiektu");
                return;
            }

            // Both dictionaries are filled and emptied together, so an instance found by hash has
            // a container. The action receives the raw packet bytes and deserializes them itself.
            if (actionObjects[instance].TryGetObjectAction(header.Packet, out var action))
            {
                //find handler
                action.Invoke(client, header, rawPacket);
                return;
            }
            
            // Everything below runs only on failure. It scans every MonoBehaviour in the scene,
            // including inactive ones, so its cost grows with scene size.
            Debug.LogError($"[customObjectPacketHandler] pakiet przyszedł ale nie ma instancji {header.NetworkObjectHash}");

            //nudna diagnostyka do szybkiego znalenienia co poszło nie tak
            //algorytm znajdowania takiej instancji
            StringBuilder sb = new("Iteracje obiektów mono jako obiekty sieciowe");
            sb.AppendLine();
            foreach (MonoBehaviour monoBehaviour in FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
            {
                if (monoBehaviour is INetworkObject networkObject)
                {
                    sb.AppendLine($"{monoBehaviour.name} => {networkObject.NetworkIdentity} => {networkObject.NetworkIdentity.GetHashCode()}");
                    // A match is an object whose identity hashes to the header's value but has no
                    // registered container.
                    if (networkObject.NetworkIdentity.GetHashCode() == header.NetworkObjectHash)
                    {
                        Debug.LogError($"znaleziono niezarejestrowaną instancje o nazwie {networkObject.NetworkIdentity}", monoBehaviour.gameObject);
                    }
                }
            }

            Debug.LogError(sb.ToString());
            Debug.LogError("nie znaleziono takiej instancji jesto to błąd który tworzy desync zatem napraw natychmiast");
        }

        /// <summary>
        /// base.Awake sets Singleton first. A second instance's Awake replaces both dictionaries
        /// and drops earlier registrations.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            //translacja hashy
            NetworkHashTranslation = new();
            //nowy schowek
            actionObjects = new();
        }
        
        public override void OnNetworkSpawn()
        {
            //aktywnuj i zarejestruj wszystko
            base.OnNetworkSpawn();
            // Set before the loop so registrations from now on register their named message
            // directly.
            IsActive = true;

            var messagingManager = NetworkManager.Singleton.CustomMessagingManager;
            // Registers the objects that were added while inactive.
            foreach (var (obj, _) in actionObjects)
            {
                messagingManager.RegisterNamedMessageHandler(obj.NetworkIdentity, HandlePacket);
            }
        }
        
        public override void OnNetworkDespawn()
        {
            //dezaktywuj obsługę i wyrejestruj obsługe pakietów
            //zatem żaden obiekt nie będzie widział handlerów ale one są dalej tym samym możemy je przywrócić

            var messagingManager = NetworkManager.Singleton.CustomMessagingManager;
            // The dictionaries are kept, so a later OnNetworkSpawn registers the same objects
            // again.
            foreach (var (obj, _) in actionObjects)
            {
                // The messaging manager can be gone during shutdown.
                messagingManager?.UnregisterNamedMessageHandler(obj.NetworkIdentity);
            }

            // Cleared after unregistering, so UnRegistryHandlerObject from now on skips the
            // messaging manager.
            IsActive = false;
            base.OnNetworkDespawn();
        }
    }
}
