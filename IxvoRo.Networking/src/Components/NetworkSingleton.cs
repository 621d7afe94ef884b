/*
 * Keeps the instance from the latest Awake in static Singleton; it is null when this object isn't
 * a T.
 */
using Unity.Netcode;
using UnityEngine;

namespace IxvoRo.Networking.Components
{
    public class NetworkSingleton<T> : NetworkBehaviour where T : NetworkBehaviour
    {
        public static T Singleton { get; private set; }

        protected virtual void Awake()
        {
            Singleton = this as T;
        }
    }
}
