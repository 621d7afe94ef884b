/*
 * Netcode behaviour that takes part in the per-object packet routing. Start builds a callback
 * container for this object, then calls CreatePacketHandlers for subclasses.
 */
using IxvoRo.Networking.Core;
using IxvoRo.Networking.ObjectHandlers;
using IxvoRo.Networking.Serialization;
using Unity.Netcode;
using UnityEngine;

namespace IxvoRo.Networking.Components
{
    /// <summary>
    /// udawaczy obiekt spawnowalny
    /// </summary>
    public abstract class NetcodeHybridNetworkSpawnable : NetworkBehaviour, INetworkObject
    {
        protected ObjectCallbackContainer handler;

        /// <summary>
        /// Appending NetworkObjectId keeps same-named spawned copies distinct, e.g. "Door-12" and
        /// "Door-13".
        /// </summary>
        public virtual string NetworkIdentity => $"{name}-{NetworkObject.NetworkObjectId}";

        protected virtual void Start()
        {
            //create handler inside
            handler = new(this);
            // This runs after the handler exists, so overrides can register on it.
            CreatePacketHandlers();
        }

        protected virtual void CreatePacketHandlers()
        {
        }

        public override void OnDestroy()
        {
            handler?.UnRegistry();
            base.OnDestroy();
        }
    }
}
