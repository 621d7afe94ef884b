/*
 * Runs a respawning pickup on the server. The first Player collider to enter a visible pickup's
 * trigger takes it, the pickup is hidden on every peer, and it is shown again after a random
 * delay. The active state of the representation object is the only availability flag: the trigger
 * check reads it, and Despawn and Respawn write it. Clients get visibility changes through the
 * ClientRpc, and a dedicated server also sets the state locally.
 */
using System.Collections;
using IxvoRo.Networking.Core;
using Unity.Netcode;
using UnityEngine;

namespace Game.Itemization {
    public class PickupSpawner : NetworkBehaviour
    {
        [SerializeField] private float minRespawnTime = 15;
        [SerializeField] private float maxRespawnTime = 35;

        [SerializeField] private GameObject activePickupRepresentation;
        
        
        /// <summary>
        /// Uses activeInHierarchy, so a disabled parent also makes the pickup count as taken.
        /// </summary>
        private bool IsReadySpawned => activePickupRepresentation.activeInHierarchy;


        public override void OnNetworkSpawn()
        {
            if (IsServer) {
                StartCoroutine(DelayedRespawn());
            }
        }


        [ClientRpc]
        private void SetStatusClientRpc(bool status)
        {
            SetStatus(status);
        }
        
        
        private void SetStatus(bool status)
        {
            activePickupRepresentation.SetActive(status);
        }


        [ServerProcess]
        private void Despawn()
        {
            // A host already runs the ClientRpc as a client, so only a dedicated server needs the
            // direct call.
            if (IsHost == false) {
                SetStatus(false);    
            }
            
            
            SetStatusClientRpc(false);
        }


        [ServerProcess]
        private void Respawn()
        {
            if (IsHost == false) {
                SetStatus(true);    
            }
            
            SetStatusClientRpc(true);
        }


        /// <summary>
        /// With the default fields, each delay falls between 15 and 35 seconds.
        /// </summary>
        private float RollRespawnTime() =>
            GameEngine.Random.GameRandom.Roll(minRespawnTime, maxRespawnTime);



        private void OnTriggerEnter(Collider other)
        {
            if (IsServer == false) {
                return;
            }
            
            
            
            if (IsReadySpawned == false) {
                return;
            }

            if (other.TryGetComponent(out Player player) == false) {
                return;
            }

            Despawn();
            player.OnPickup();
            
            StartCoroutine(DelayedRespawn());
        }


        [ServerProcess]
        private IEnumerator DelayedRespawn()
        {
            yield return new WaitForSeconds(RollRespawnTime());
            Respawn();
        }
    }
}
