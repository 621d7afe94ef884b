using System;
using System.Linq;
using IxvoRo.Networking.ObjectHandlers;
using Unity.Collections;
using UnityEngine;

namespace IxvoRo.Networking.Components
{
    /// <summary>
    /// Tożsamość sieciowa obiektu mono
    /// </summary>
    public abstract class NetworkObjectIdentity : MonoBehaviour, INetworkOwnerObject
    {
        [field: SerializeField, ReadOnly] [field: Header("Network Identity Mono Object")]
        public string NetworkIdentity { get; set; }
        public ulong Owner { get; protected set; }
        public bool DestroyWithOwner { get; private set; }

        protected virtual void OnValidate()
        {
            if (string.IsNullOrWhiteSpace(NetworkIdentity))
            {
                RegenerateNetworkId();
            }
            
            if (TryGetComponent(out Unity.Netcode.NetworkObject netObj))
            {
#if UNITY_EDITOR
                // DestroyImmediate is refused inside OnValidate, so the editor removes it right after.
                UnityEditor.EditorApplication.delayCall += () =>
                {
                    if (netObj) DestroyImmediate(netObj);
                };
#endif
                Debug.Log("[CustomNet] remove netcode from " + name);
            }
        }
        
        public void RegenerateNetworkId()
        {
            Guid guid = Guid.NewGuid();
            var oldValue = NetworkIdentity;
            NetworkIdentity = name + ":" + guid.ToString("N").Substring(0, 8);
            Debug.Log("[CustomNet] regenerate network id to " + NetworkIdentity);
            OnRegenerateNetworkIdentity(oldValue, NetworkIdentity);
        }

        protected virtual void OnRegenerateNetworkIdentity(string oldValue, string newValue)
        {
            
        }
    }
}
