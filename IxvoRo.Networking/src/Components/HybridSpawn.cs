using Unity.Netcode;
using UnityEngine;

namespace IxvoRo.Networking.Components
{
    /// <summary>
    /// Dzieki temu użyjemy jakgdyby wbudowanego sposobu Spawn lub Despawn Netcode'a na naszych obiektach customowych
    /// </summary>
    public class HybridSpawn : MonoBehaviour
    {
        [SerializeField] protected NetworkObject prefab;
        
        public void Spawn()
        {
            //lustrzaka pozycja i rotacja dla wygody koszmaru wyjątkowo się może przydać w edytorze
            Transform tr = transform;

            // Spawns at this spawner's position and rotation.
            NetworkObject instance = Instantiate(prefab, tr.position, tr.rotation);
            // Netcode allows Spawn only on the server or host.
            instance.Spawn();
        }

        private void OnValidate()
        {
            if (!prefab)
                return;

            // Renames in the editor so the spawner shows its prefab's name.
            name = "HybridSpawn-" + prefab.name;
        }
    }
}
