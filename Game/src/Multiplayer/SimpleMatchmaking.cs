/*
 * Closes the network panel, then tries to join a game through NetworkConnect, listening to
 * NetworkManager's connect and disconnect callbacks only while that attempt is pending. If the
 * local client connects, both handlers are removed; if the local client is disconnected first,
 * they are removed and a game is created instead. Disconnect shuts the NetworkManager down.
 */
using Game.UI;
using Unity.Netcode;
using UnityEngine;

namespace Game.Multiplayer {
    /// <summary>
    /// Joins a running game, or hosts one when joining fails.
    /// </summary>
    public class SimpleMatchmaking : MonoBehaviour
    {
        [SerializeField] private NetworkConnect networkConnect;

        public void CreateOrJoinLobby()
        {
            PanelSingleton<PanelNetwork>.Singleton.Close();

            NetworkManager.Singleton.OnClientConnectedCallback += OnJoined;
            NetworkManager.Singleton.OnClientDisconnectCallback += OnJoinFailed;
            networkConnect.Join();
        }

        public void Disconnect()
        {
            NetworkManager.Singleton.Shutdown();
        }

        private void OnJoined(ulong clientId)
        {
            if (clientId == NetworkManager.Singleton.LocalClientId) {
                Unsubscribe();
            }
        }

        private void OnJoinFailed(ulong clientId)
        {
            // The callbacks fire for every client, so events about other clients are ignored.
            if (clientId != NetworkManager.Singleton.LocalClientId) {
                return;
            }

            // Unsubscribing before Create keeps a later disconnect of the created game from
            // calling Create again.
            Unsubscribe();
            networkConnect.Create();
        }

        private void Unsubscribe()
        {
            NetworkManager.Singleton.OnClientConnectedCallback -= OnJoined;
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnJoinFailed;
        }
    }
}
