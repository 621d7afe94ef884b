// Stand-in for Netcode for GameObjects (Unity.Netcode) and Unity.Collections, written from what the
// scripts call: one peer in this process. A host is server and client at once; remote clients join
// and leave through the stand-in's transport calls, and messages to them are written to the log, as
// no remote process runs. RPC methods run here when called, as for a host calling itself. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ReadOnlyAttribute : Attribute { }
}

namespace Unity.Netcode
{
    public enum NetworkDelivery { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, ReliableFragmentedSequenced }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public struct FastBufferWriter : IDisposable
    {
        readonly List<byte> buffer;
        /// <summary>
        /// The allocator and maxSize are ignored in this stub, so the list grows without bound,
        /// unlike Netcode, where writing past maxSize fails.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1) => buffer = new List<byte>(size);
        public int Length => buffer.Count;
        /// <summary>An array is written length first.</summary>
        public static int GetWriteSize(byte[] value) => sizeof(int) + value.Length;

        public void WriteValueSafe(byte[] value)
        {
            buffer.AddRange(BitConverter.GetBytes(value.Length));
            buffer.AddRange(value);
        }

        public byte[] ToArray() => buffer.ToArray();
        /// <summary>
        /// This frees nothing, since the buffer here is a managed list. Netcode's writer owns
        /// native memory, which its Dispose releases.
        /// </summary>
        public void Dispose() { }
    }

    public struct FastBufferReader : IDisposable
    {
        readonly byte[] data;
        int position;

        public FastBufferReader(byte[] buffer, Allocator allocator)
        {
            data = buffer;
            position = 0;
        }

        public void ReadValueSafe(out byte[] value)
        {
            var length = BitConverter.ToInt32(data, position);
            value = new ArraySegment<byte>(data, position + sizeof(int), length).ToArray();
            position += sizeof(int) + length;
        }

        public void Dispose() { }
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();
        readonly NetworkManager manager;
        internal CustomMessagingManager(NetworkManager manager) => this.manager = manager;

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => handlers[name] = callback;
        public void UnregisterNamedMessageHandler(string name) => handlers.Remove(name);

        /// <summary>A message to this peer is handled at once; one to a remote client is logged.</summary>
        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream,
                                     NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            // In this stub, a message to any client id other than this peer's is only logged,
            // whatever the delivery. Netcode sends the payload through the transport.
            if (clientId != manager.LocalClientId)
                Debug.Log($"[Netcode] {messageName} -> client {clientId} ({messageStream.Length} B, {networkDelivery})");
            else if (handlers.TryGetValue(messageName, out var handler))
                handler(manager.LocalClientId, new FastBufferReader(messageStream.ToArray(), Allocator.Temp));
            else
                Debug.LogWarning($"[Netcode] no handler for named message {messageName}");
        }

        public void SendNamedMessage(string messageName, IReadOnlyList<ulong> clientIds, FastBufferWriter messageStream,
                                     NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            foreach (var clientId in clientIds.ToList()) SendNamedMessage(messageName, clientId, messageStream, networkDelivery);
        }

        public void SendNamedMessageToAll(string messageName, FastBufferWriter messageStream,
                                          NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
            => SendNamedMessage(messageName, manager.ConnectedClientsIds, messageStream, networkDelivery);
    }

    [Serializable]
    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    public class NetworkSpawnManager
    {
        internal readonly List<NetworkObject> spawned = new List<NetworkObject>();
        /// <summary>
        /// This builds a new dictionary on each read, unlike Netcode's live dictionary, so changing
        /// the result changes nothing in the stub.
        /// </summary>
        public Dictionary<ulong, NetworkObject> SpawnedObjects => spawned.ToDictionary(o => o.NetworkObjectId);
        internal readonly Dictionary<ulong, NetworkObject> players = new Dictionary<ulong, NetworkObject>();
        public NetworkObject GetPlayerNetworkObject(ulong clientId) => players.TryGetValue(clientId, out var player) ? player : null;
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }

        [field: SerializeField] public NetworkConfig NetworkConfig { get; set; } = new NetworkConfig();
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening => IsServer || IsClient;
        public ulong LocalClientId { get; private set; }
        public CustomMessagingManager CustomMessagingManager { get; private set; }
        public NetworkSpawnManager SpawnManager { get; } = new NetworkSpawnManager();
        readonly List<ulong> connected = new List<ulong>();
        public IReadOnlyList<ulong> ConnectedClientsIds => connected;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        ulong lastClientId;
        bool connecting;

        void Awake() => Singleton = this;

        void OnDestroy()
        {
            Shutdown();
            if (Singleton == this) Singleton = null;
        }

        /// <summary>Server and client at once: spawns the scene's NetworkObjects, then the host's player.</summary>
        public bool StartHost()
        {
            if (IsListening) return false;
            IsServer = IsHost = IsClient = true;
            LocalClientId = ServerClientId;
            CustomMessagingManager = new CustomMessagingManager(this);
            foreach (var sceneObject in FindObjectsByType<NetworkObject>(FindObjectsSortMode.InstanceID).Where(o => !o.IsSpawned))
            {
                sceneObject.inScene = true;
                sceneObject.Spawn();
            }
            ConnectClient(ServerClientId);
            return true;
        }

        /// <summary>No other game can be reached here: on the next frame the connection fails.</summary>
        public bool StartClient()
        {
            if (IsListening) return false;
            IsClient = true;
            CustomMessagingManager = new CustomMessagingManager(this);
            connecting = true;
            return true;
        }

        void Update()
        {
            if (!connecting) return;
            Debug.Log("[Netcode] no server answered, the client stops");
            var clientId = LocalClientId;
            Shutdown();
            OnClientDisconnectCallback?.Invoke(clientId);
        }

        /// <summary>Stand-in for the transport: a remote client joins the server and gets its player object.</summary>
        public ulong ConnectRemoteClient()
        {
            // Netcode has no such method. Here ids count up from 1 with each call, and Shutdown
            // does not reset the counter, so a later session goes on from the last id.
            if (!IsServer) throw new InvalidOperationException("Only a server accepts clients");
            ConnectClient(++lastClientId);
            return lastClientId;
        }

        void ConnectClient(ulong clientId)
        {
            connected.Add(clientId);
            if (NetworkConfig.PlayerPrefab)
                Instantiate(NetworkConfig.PlayerPrefab).GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
            OnClientConnectedCallback?.Invoke(clientId);
        }

        public void DisconnectClient(ulong clientId)
        {
            // This returns silently when this peer is not the server, unlike Netcode, which throws
            // NotServerException.
            if (!IsServer || clientId == LocalClientId || !connected.Remove(clientId)) return;
            foreach (var owned in SpawnManager.spawned.Where(o => o.OwnerClientId == clientId).ToList()) owned.Despawn();
            OnClientDisconnectCallback?.Invoke(clientId);
        }

        /// <summary>Despawns every spawned object, destroying those that were not in the scene, and stops.</summary>
        public void Shutdown()
        {
            foreach (var spawned in SpawnManager.spawned.ToList()) spawned.Despawn(!spawned.inScene);
            SpawnManager.players.Clear();
            connected.Clear();
            IsServer = IsHost = IsClient = connecting = false;
            LocalClientId = 0;
            CustomMessagingManager = null;
        }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        static ulong lastObjectId;
        internal bool inScene;
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsOwner => NetworkManager.Singleton && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        /// <summary>
        /// destroyWithScene is ignored in this stub, unlike Netcode, where it decides whether
        /// unloading the scene destroys the object.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => SpawnWithOwner(NetworkManager.ServerClientId, false);
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnWithOwner(clientId, true);

        void SpawnWithOwner(ulong owner, bool playerObject)
        {
            var manager = NetworkManager.Singleton;
            // Netcode throws NotServerException and SpawnStateException for these two cases. This
            // stub throws InvalidOperationException for both, so a catch written for Netcode's
            // types misses them.
            if (!manager || !manager.IsServer) throw new InvalidOperationException("Only the server can spawn NetworkObjects");
            if (IsSpawned) throw new InvalidOperationException($"{name} is already spawned");
            NetworkObjectId = ++lastObjectId;
            OwnerClientId = owner;
            IsSpawned = true;
            manager.SpawnManager.spawned.Add(this);
            if (playerObject) manager.SpawnManager.players[owner] = this;
            foreach (var behaviour in Behaviours()) Invoke(behaviour.OnNetworkSpawn);
        }

        public void Despawn(bool destroy = true)
        {
            // There is no server check here, unlike Netcode, which throws NotServerException when
            // a client despawns.
            if (!IsSpawned) return;
            foreach (var behaviour in Behaviours()) Invoke(behaviour.OnNetworkDespawn);
            IsSpawned = false;
            NetworkManager.Singleton?.SpawnManager.spawned.Remove(this);
            if (destroy) Destroy(gameObject);
        }

        internal override void OnBeforeDestroy() => Despawn(false);

        /// <summary>Netcode logs an exception from a spawn callback and goes on.</summary>
        static void Invoke(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>The NetworkBehaviours on this object and its children, up to a nested NetworkObject.</summary>
        List<NetworkBehaviour> Behaviours()
        {
            var found = new List<NetworkBehaviour>();
            void Collect(Transform t)
            {
                found.AddRange(t.GetComponents<NetworkBehaviour>());
                for (var i = 0; i < t.childCount; i++)
                    if (!t.GetChild(i).TryGetComponent(out NetworkObject _)) Collect(t.GetChild(i));
            }
            Collect(transform);
            return found;
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public bool IsServer => NetworkManager.Singleton && NetworkManager.Singleton.IsServer;
        public bool IsHost => NetworkManager.Singleton && NetworkManager.Singleton.IsHost;
        public bool IsClient => NetworkManager.Singleton && NetworkManager.Singleton.IsClient;
        public bool IsOwner => NetworkObject && NetworkObject.IsOwner;
        public bool IsSpawned => NetworkObject && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject.OwnerClientId;
        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnDestroy() { }
    }
}

namespace Unity.Netcode.Components
{
    /// <summary>Keeps the transform in step across peers; with one peer there is nothing to send.</summary>
    public class NetworkTransform : NetworkBehaviour
    {
        protected virtual bool OnIsServerAuthoritative() => true;
    }
}
