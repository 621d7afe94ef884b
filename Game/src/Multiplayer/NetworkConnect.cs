/*
 * Starts this peer as host or as client through the Netcode NetworkManager singleton, one method
 * each.
 */
using Unity.Netcode;
using UnityEngine;

namespace Game.Multiplayer {
    public class NetworkConnect : MonoBehaviour
    {
        public void Create()
        {
            NetworkManager.Singleton.StartHost();


        }
        
        public void Join()
        {
            NetworkManager.Singleton.StartClient();
        }
    }
}
