/*
 * Game-over panel whose buttons respawn the player, return to the network panel, or quit. Respawn
 * is a request: the client sends PacketRespawn to the server through the callback container, and
 * the server-side handler spawns a fresh player object for the sender. Start creates the container
 * and registers the packet handler, so sending before Start would find the handler null. OnDestroy
 * removes the registration.
 */
using IxvoRo.Networking;
using IxvoRo.Networking.Core;
using IxvoRo.Networking.ObjectHandlers;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI {
    [System.Serializable]
    public struct PacketRespawn : ISenderPacket {
        public ulong Sender { get; set; }
    }
    
    
    public class PanelGameOver : PanelSingleton<PanelGameOver>, INetworkObject {
        [SerializeField] private NetworkManager manager;
        [SerializeField] private Button buttonRespawn;
        [SerializeField] private Button buttonReturn;
        [SerializeField] private Button buttonExit;
        [SerializeField] private Button buttonUninstal;
        
        
        
        public string NetworkIdentity => "PanelGameOver";
        
        
        public ObjectCallbackContainer handler;


        private void Start()
        {
            buttonRespawn.onClick.AddListener(CallRespawn);
            buttonExit.onClick.AddListener(CallExit);
            // The uninstall button shares the exit handler.
            buttonUninstal.onClick.AddListener(CallExit);
            buttonReturn.onClick.AddListener(CallReturn);
            
            
            
            handler = new(this);
            handler.Register<PacketRespawn>(HandleRespawn);
        }


        private void CallReturn()
        {
            Close(silently: false);
            
            PanelSingleton<PanelNetwork>.Singleton.matchmaking.Disconnect();
            
            PanelSingleton<PanelNetwork>.Singleton.Open(silently: false);
        }


        private void CallExit()
        {
            Application.Quit();
        }


        private void HandleRespawn(ulong player, IPacketHeader header, PacketRespawn packet) {
            // Everything below runs only when IsNotSparta is false for this object.
            if (this.IsNotSparta()) {
                return;
            }

            NetworkObject existing = manager.SpawnManager.GetPlayerNetworkObject(player);
            // A player whose object is still spawned is ignored, so repeated clicks never create a
            // second body.
            if (existing != null && existing.IsSpawned) {
                return;
            }
            
            GameObject playerObject = Instantiate(manager.NetworkConfig.PlayerPrefab);

            NetworkObject networkObject = playerObject.GetComponent<NetworkObject>();
            networkObject.SpawnAsPlayerObject(player);
        }


        private void OnDestroy()
        {
            // The null check covers destruction before Start created the container.
            handler?.UnRegistry();
        }


        private void CallRespawn()
        {
            PacketRespawn packet = new() {
                Sender = this.SpartaId(),
            };
            
            handler.SendToServer(packet, NetworkDelivery.Reliable);
        }
    }
}
