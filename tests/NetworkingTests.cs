/*
 * Exercises the networking library without the game. StartLibraryHost resets the engine, installs
 * JsonTransport as the converter and starts a host with the packet handler; tests then register
 * callbacks on containers, send packets or feed raw bytes, and check what arrives. Delivery to
 * remote peers and rejected packets show up only as console lines, so many checks read output
 * captured by Log. Small nested types serve as fixtures: a bare INetworkObject with a settable
 * identity, a state object whose server RPC takes any sender, a door with an owner-only state, and
 * a derived player for equality.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using GameEngine.Network.Components;
using IxvoRo.Networking;
using IxvoRo.Networking.Components;
using IxvoRo.Networking.Core;
using IxvoRo.Networking.Lobby;
using IxvoRo.Networking.ObjectHandlers;
using IxvoRo.Networking.Serialization;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class NetworkingTests : EngineTest
    {
        /// <summary>
        /// Containers built on it send under the name named, which is what the delivery test counts
        /// in the log.
        /// </summary>
        class Named : INetworkObject
        {
            public string NetworkIdentity { get; set; } = "named";
        }

        /// <summary>
        /// Calls its own server RPC with a chosen sender and records each clientId the base class
        /// lets through to ChangeState.
        /// </summary>
        class StateObject : NetworkStateObject
        {
            public readonly List<ulong> changes = new List<ulong>();
            /// <summary>
            /// The sender travels in Receive.SenderClientId, set here through a nested object
            /// initializer.
            /// </summary>
            public void Ask(ulong clientId, ulong sender) => ChangeStateServerRpc(clientId, new ServerRpcParams { Receive = { SenderClientId = sender } });
            protected override void ChangeState(ulong clientId) => changes.Add(clientId);
        }

        [Fact]
        public void PacketsGoAsJsonWithIdsFromTypeNames()
        {
            var transport = JsonTransport.CreateAsDefault();
            Assert.Same(transport, SerializationTransport.Converter);
            var packet = transport.Deserialize<PacketPing>(transport.Serialize(new PacketPing { Sender = 3, Text = "hi" }));
            Assert.Equal((3ul, "hi"), (packet.Sender, packet.Text));
            Assert.Equal(778, SerializationTransport.GetPacketIdFromName("A"));
            // Ids come from type names, so two packet types must get different ids.
            Assert.NotEqual(SerializationTransport.GetPacketIdFromType<PacketPing>(), SerializationTransport.GetPacketIdFromType<PacketChangeOwner>());
        }

        [Fact]
        public void ContainersDispatchByIdResolvePlayersAndDropBadPackets()
        {
            StartLibraryHost();
            var players = new PlayerContainer(new Named());
            BaseNetworkPlayer seen = null;
            // PlayerContainer turns the sender id passed to the action, 4 here, into a
            // BaseNetworkPlayer with that TransportId before calling the handler.
            players.Register<PacketPing>((player, _) => seen = player);
            Assert.True(players.TryGetObjectAction(SerializationTransport.GetPacketIdFromType<PacketPing>(), out var action));
            action(4, default(BaseNetworkHeader), SerializationTransport.Converter.Serialize(new PacketPing()));
            Assert.Equal(4ul, seen.TransportId);

            // A plain container cannot build players, so a handler that takes one is never called;
            // its action only logs that GetPlayerIdentity was not overridden.
            var plain = new ObjectCallbackContainer(new Named { NetworkIdentity = "plain" });
            var calls = 0;
            plain.Register<PacketPing>((BaseNetworkPlayer player, PacketPing _) => calls++);
            plain.TryGetObjectAction(SerializationTransport.GetPacketIdFromType<PacketPing>(), out var dropped);
            Assert.Contains("nie nadpisano funkcji GetPlayerIdentity", Log(() => dropped(1, default(BaseNetworkHeader), new byte[0])));
            // With a client-id handler the payload is deserialized first, and malformed JSON is
            // logged as a JsonReaderException rather than thrown; calls stays 0 through both
            // cases.
            plain.Register<PacketPing>((ulong client, PacketPing _) => calls++);
            plain.TryGetObjectAction(SerializationTransport.GetPacketIdFromType<PacketPing>(), out var bad);
            Assert.Contains("JsonReaderException", Log(() => bad(1, default(BaseNetworkHeader), System.Text.Encoding.UTF8.GetBytes("{oops"))));
            Assert.Equal(0, calls);
        }

        [Fact]
        public void ObjectMessagesReachTheirOwnersAndRemoteClientsAreLogged()
        {
            var network = StartLibraryHost();
            // One remote client joins with id 1; the host itself is id 0.
            network.ConnectRemoteClient();
            var got = new List<string>();
            var container = new ObjectCallbackContainer(new Named());
            container.Register<PacketPing>((ulong client, PacketPing ping) => got.Add(ping.Text));
            var log = Log(() =>
            {
                container.SendToServer(new PacketPing { Text = "server" });
                container.SendToAll(new PacketPing { Text = "all" });
                container.SendToOthers(new PacketPing { Text = "others" });
                container.SendToClient(new PacketPing { Text = "client" }, 1);
                container.SendTo(new PacketPing { Text = "list" }, new ulong[] { 0, 1 });
            });
            // The host's callback sees only the server and all sends: others skips the host,
            // client 1 is remote, and the list with ids 0 and 1 does not call it either. Four
            // sends, each but server, are logged to client 1.
            Assert.Equal(new[] { "server", "all" }, got);
            Assert.Equal(4, log.Split('\n').Count(line => line.Contains("named -> client 1")));

            // A named message whose header carries object hash 12345, under which nothing is
            // registered, followed by an empty payload, is only logged.
            var header = SerializationTransport.Converter.Serialize(new BaseNetworkHeader { NetworkObjectHash = 12345 });
            var writer = new FastBufferWriter(64, Allocator.Temp);
            writer.WriteValueSafe(header);
            writer.WriteValueSafe(new byte[0]);
            Assert.Contains("nie ma translacji", Log(() => network.CustomMessagingManager.SendNamedMessage("named", 0, writer)));
        }

        [Fact]
        public void StateIsDecidedByTheServerAndResentOnRequest()
        {
            var network = StartLibraryHost();
            var door = new GameObject("Door").AddComponent<Door>();
            var seen = new List<bool>();
            door.Seen += seen.Add;
            Engine.RunFrame();
            // On the host a change request applies at once and raises Seen once.
            door.TryChangeState(true);
            Assert.Equal(new[] { true }, seen);
            // A PacketChangeOwner sent to the server hands the door to client 5.
            new ObjectCallbackContainer(door).SendToServer(new PacketChangeOwner { SetOwner = 5 });
            Assert.Equal(5ul, door.Owner);
            // Now owned by client 5, the door ignores the host's request and stays true.
            door.TryChangeState(false);
            Assert.True(door.State);
            network.ConnectRemoteClient();
            // A sync request for client 1 resends the door's state to that client in one packet.
            var log = Log(() => CustomObjectPacketHandler.RequestSynchronizeObjects(1));
            Assert.Contains($"{door.NetworkIdentity} -> client 1", log);
            Assert.Contains("wysłano 1 pakietów", log);

            // A state only its owner may read goes to the owner, not to the player who asks for a sync.
            var secret = new GameObject("Secret").AddComponent<SecretDoor>();
            Engine.RunFrame();
            new ObjectCallbackContainer(secret).SendToServer(new PacketChangeOwner { SetOwner = 1 });
            // A second remote joins as client 2 and asks for a sync.
            network.ConnectRemoteClient();
            log = Log(() => CustomObjectPacketHandler.RequestSynchronizeObjects(2));
            Assert.Contains($"{secret.NetworkIdentity} -> client 1", log);
            Assert.DoesNotContain($"{secret.NetworkIdentity} -> client 2", log);
        }

        class SecretDoor : Door
        {
            /// <summary>
            /// The owner-only listenable replaces Door's state, starting at false.
            /// </summary>
            SecretDoor() => onlineState = new NetworkListenable<bool>(false, ReadAccess.Owner, WriteAccess.Owner);
        }

        [Fact]
        public void NetworkInstancesSpawnThroughTheManager()
        {
            StartLibraryHost();
            var crate = GameObject.CreateAsset("Crate").AddComponent<NetworkInstance>().Set("Identify", 7);
            new GameObject("Instances").AddComponent<NetworkInstanceManager>().Set("networkPrefabs", new List<NetworkInstance> { crate });
            Engine.RunFrame();
            // Spawning on the host clones the crate with Identify 7 kept and the name given the
            // (Clone) suffix.
            crate.Spawn();
            var spawned = NetworkInstanceManager.SpawnedInstances.Values.Last();
            Assert.Equal((7, "Crate(Clone)"), (spawned.Identify, spawned.name));
            // After Shutdown there is no server, and Spawn is refused with a log line.
            NetworkManager.Singleton.Shutdown();
            Assert.Contains("Tylko serwer", Log(crate.Spawn));
        }

        [Fact]
        public void HybridSpawnedObjectsGetTheirOwnHandlers()
        {
            StartLibraryHost();
            var prefab = GameObject.CreateAsset("Turret");
            prefab.AddComponent<NetworkObject>();
            prefab.AddComponent<Turret>();
            var spawn = new GameObject("Spawn").AddComponent<HybridSpawn>().Set("prefab", prefab.GetComponent<NetworkObject>());
            // Setting the prefab renames the spawner after it.
            Assert.Equal("HybridSpawn-Turret", spawn.name);
            // Spawning and one frame produce exactly one spawned Turret whose ping comes back to
            // it, and whose identity ends in its NetworkObjectId, so each clone gets its own.
            spawn.Spawn();
            Engine.RunFrame();
            var turret = Object.FindObjectsByType<Turret>(FindObjectsSortMode.None).Single();
            Assert.True(turret.IsSpawned);
            turret.Ping("hello");
            Assert.Equal("hello", turret.LastPing);
            Assert.Equal($"Turret(Clone)-{turret.NetworkObjectId}", turret.NetworkIdentity);
        }

        [Fact]
        public void IdentityIsGeneratedAndNetcodesObjectRemoved()
        {
            Engine.Reset();
            var door = new GameObject("Door", typeof(NetworkObject)).AddComponent<Door>();
            // Without a set identity, a door gets its object name, a colon and eight hex digits.
            Assert.Matches("^Door:[0-9a-f]{8}$", door.NetworkIdentity);
            Engine.RunFrame();
            // After one frame Netcode's NetworkObject has been taken off the door.
            Assert.Null(door.GetComponent<NetworkObject>());
        }

        [Fact]
        public void LobbyManagerFrontsTheCallersTransport()
        {
            Engine.Reset();
            // Without a lobby transport component, adding the manager only logs a message about
            // the missing transport.
            Assert.Contains("Brak lobby transport", Log(() => new GameObject("Empty").AddComponent<LobbyManager>()));
            var events = new List<string>();
            LobbyManager.OnLobbyCreateFinish += lobby => events.Add("created " + lobby.LobbyType);
            LobbyManager.OnLobbyChangeName += name => events.Add("renamed " + name);
            // With MemoryLobbyTransport on the same object the manager works: creating raises the
            // create event and renaming the rename event, while setting meta and the join-type
            // overload of ChangeLobbyName raise none.
            new GameObject("Lobby", typeof(MemoryLobbyTransport)).AddComponent<LobbyManager>();
            LobbyManager.CreateLobby(LobbyJoinType.FriendsOnly, 4);
            LobbyManager.ChangeLobbyName("Arena");
            LobbyManager.SetLobbyMeta("mode", "duel");
            LobbyManager.ChangeLobbyName(LobbyJoinType.Public);
            Assert.Equal(new[] { "created FriendsOnly", "renamed Arena" }, events);
            // The lobby name is stored as meta under LobbyInfo.LobbyDataName beside the custom
            // mode key, and the join-type call set the lobby type to Public.
            Assert.Equal(("duel", "Arena"), (LobbyManager.GetLobbyMeta("mode"), LobbyManager.GetLobbyMeta(LobbyInfo.LobbyDataName)));
            Assert.Equal(LobbyJoinType.Public, LobbyManager.Actions.CurrentLobby.LobbyType);
        }

        [Fact]
        public void StateObjectsAcceptChangesFromTheServerOrTheNamedClient()
        {
            StartLibraryHost();
            var state = new GameObject("State", typeof(NetworkObject)).AddComponent<StateObject>();
            // For client 2, sender 3 is refused, while sender 2 (the client itself) and sender 0
            // (the server) are accepted, so ChangeState sees 2 twice.
            state.Ask(2, 3);
            state.Ask(2, 2);
            state.Ask(2, 0);
            Assert.Equal(new ulong[] { 2, 2 }, state.changes);
        }

        [Fact]
        public void PoolsRolesAndPlayerEquality()
        {
            var pool = new PoolDictionary<int, string>();
            // Registry adds a new key, refuses an existing one, and overwrites it only when the
            // third argument is true.
            Assert.True(pool.Registry(1, "a"));
            Assert.False(pool.Registry(1, "b"));
            Assert.True(pool.Registry(1, "b", true));
            // Built with true, the pool refuses to overwrite even when asked.
            var guarded = new PoolDictionary<int, string>(true);
            guarded.Registry(1, "a");
            Assert.False(guarded.Registry(1, "b", true));
            // UnRegistry reports whether the key was there.
            Assert.True(pool.UnRegistry(1));
            Assert.False(pool.UnRegistry(1));

            var network = StartLibraryHost();
            var named = new Named();
            // With a host running, the checks hold with no id and with id 0, and IsNotSparta holds
            // for id 1; after Shutdown IsNotSparta holds with no id.
            Assert.True(named.IsSparta() && named.IsHost() && named.IsSender(0) && named.IsSparta(0) && named.IsNotSparta(1));
            network.Shutdown();
            Assert.True(named.IsNotSparta());

            // Players compare equal by id whatever the second constructor argument, comparing with
            // null gives false, and a derived type with the same id is not Equal.
            Assert.True(new BaseNetworkPlayer(1) == new BaseNetworkPlayer(1, "steam"));
            Assert.False(new BaseNetworkPlayer(1) == null);
            Assert.NotEqual<object>(new BaseNetworkPlayer(1), new DerivedPlayer());
        }

        class DerivedPlayer : BaseNetworkPlayer
        {
            public DerivedPlayer() : base(1) { }
        }
    }
}
