/*
 * Drives the libraries once, section by section, on a single host: a door the server settles, a
 * NetworkInstance spawn, a hybrid Netcode spawn that pings, a lobby over MemoryLobbyTransport, a
 * scroll list and an audio source with start and finish events. Each section logs a heading, fills
 * serialized fields with Set and runs frames through Engine between setup and use. The host
 * started for the door stays up until the final Shutdown.
 */
using System.Linq;
using GameEngine.Components;
using IxvoRo.Networking.Components;
using IxvoRo.Networking.Lobby;
using IxvoRo.Networking.ObjectHandlers;
using IxvoRo.Networking.Serialization;
using IxvoRo.UnityExtensions.AutoScrollContent;
using Unity.Netcode;
using UnityEngine;

namespace Example
{
    /// <summary>Uses the two libraries as a caller would, on the stand-in's host peer and player loop.</summary>
    public static class Program
    {
        public static void Main()
        {
            Engine.Reset();
            JsonTransport.CreateAsDefault();
            var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            new GameObject("CustomObjectPacketHandler", typeof(NetworkObject)).AddComponent<CustomObjectPacketHandler>();

            Debug.Log("== A door's state, decided by the server");
            var door = new GameObject("Door").AddComponent<Door>();
            // Subscribed before the host starts, so every state the door is told about after that
            // is logged.
            door.Seen += open => Debug.Log($"[listener] sees the door {(open ? "open" : "closed")}");
            network.StartHost();
            // A second client, whose id is used below to send it the object states.
            var remote = network.ConnectRemoteClient();
            Engine.RunFrame();
            // The host asks for open; Door.RequestServerChangeState grants it only if the host's
            // transport id equals Owner.
            door.TryChangeState(true);
            CustomObjectPacketHandler.RequestSynchronizeObjects(remote);

            Debug.Log("== A NetworkInstance spawned through NetworkInstanceManager");
            // The prefab gets Identify 7 before the manager lists it in networkPrefabs.
            var crate = GameObject.CreateAsset("Crate").AddComponent<NetworkInstance>().Set("Identify", 7);
            new GameObject("NetworkInstanceManager").AddComponent<NetworkInstanceManager>()
                .Set("networkPrefabs", new System.Collections.Generic.List<NetworkInstance> { crate });
            // A frame runs between building the manager and spawning.
            Engine.RunFrame();
            crate.Spawn();
            Debug.Log($"[instances] spawned: {string.Join(", ", NetworkInstanceManager.SpawnedInstances.Values.Select(i => i.name))}");

            Debug.Log("== HybridSpawn with a NetcodeHybridNetworkSpawnable");
            var turret = GameObject.CreateAsset("Turret");
            turret.AddComponent<NetworkObject>();
            turret.AddComponent<Turret>();
            // HybridSpawn is given the prefab's NetworkObject, not its Turret.
            var spawn = new GameObject("Spawn").AddComponent<HybridSpawn>().Set("prefab", turret.GetComponent<NetworkObject>());
            spawn.Spawn();
            Engine.RunFrame();
            // Single throws unless exactly one Turret exists after the frame.
            Object.FindObjectsByType<Turret>(FindObjectsSortMode.None).Single().Ping("hello");

            Debug.Log("== LobbyManager over an in-memory lobby transport");
            // The events are static, so handlers can be attached before the transport and manager
            // exist.
            LobbyManager.OnLobbyCreateFinish += lobby => Debug.Log($"[lobby] created {lobby.Name} ({lobby.LobbyType})");
            LobbyManager.OnLobbyChangeName += name => Debug.Log($"[lobby] renamed to {name}");
            LobbyManager.OnLobbyDataChange += lobby => Debug.Log($"[lobby] data of {lobby.Name} changed");
            // The transport component is on the object before LobbyManager is added to it.
            var lobbies = new GameObject("Lobby", typeof(MemoryLobbyTransport));
            lobbies.AddComponent<LobbyManager>();
            LobbyManager.CreateLobby(LobbyJoinType.Public, LobbyManager.MaxLobbyPlayers);
            LobbyManager.ChangeLobbyName("Arena");
            LobbyManager.SetLobbyMeta(LobbyInfo.LobbyDataHost, "localhost:7777");
            Debug.Log($"[lobby] {LobbyInfo.LobbyDataHost} = {LobbyManager.GetLobbyMeta(LobbyInfo.LobbyDataHost)}");

            Debug.Log("== ScrollContent");
            var list = new GameObject("List");
            // Set returns the instance, so the container and prefab fields are chained.
            var items = new ScrollContent<ItemPanel, Item>().Set("scrollContent", list.transform)
                .Set("scrollContentPrefab", GameObject.CreateAsset("ItemPanel").AddComponent<ItemPanel>());
            items.OnPanelCreated += (item, panel) => Debug.Log($"[list] panel for {item.Key}");
            // last and now are null when nothing was or is selected, and then print as nothing.
            items.OnPanelSelectedChange += (last, now) => Debug.Log($"[list] selected {(now ? now.Key : "nothing")} (was {(last ? last.Key : "nothing")})");
            items.SpawnPanels(new[] { "sword", "shield", "bow" }.Select(key => new Item { Key = key }));
            // Panels are keyed by Item.Key, so "shield" picks the panel of the second item.
            items.Panels["shield"].Select();

            Debug.Log("== AudioSourceExtension");
            var sound = new GameObject("Sound").AddComponent<AudioSourceExtension>();
            // 22050 mono samples at 44100 Hz make a clip of 0.5 s.
            sound.Player.clip = AudioClip.Create("beep", 22050, 1, 44100, false);
            sound.OnPlaybackStarted += () => Debug.Log($"[audio] started at {Time.time:F2}s");
            sound.OnPlaybackFinished += () => Debug.Log($"[audio] finished at {Time.time:F2}s");
            sound.Play();
            // One second of frames covers the 0.5 s clip, so both the start and finish handlers
            // log before shutdown.
            Engine.Run(1);
            network.Shutdown();
        }
    }
}
