/*
 * Keeps the game's leaderboard and spawns power-ups on the network. Finished runs are held in
 * memory and appended to a JSON-lines file, which is read back at start-up; the players still in
 * the match are tracked beside them. Registering or removing a player refreshes the in-memory
 * lists and, when IsSparta holds and a local player exists, ranks the top five and sends them to
 * the gameplay panel. Power-ups are prefabs looked up by type, created under a player and spawned
 * with that player's client as owner.
 */
using GameEngine.Utility;
using Game.Itemization;
using Game.Itemization.Powers;
using Game.UI;
using IxvoRo.Networking;
using IxvoRo.Networking.Core;
using IxvoRo.Networking.ObjectHandlers;
using IxvoRo.Networking.Serialization;
using IxvoRo.UnityExtensions.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// A negative order makes this component's Unity callbacks run before those of scripts with the
    /// default order of zero.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class GameManager : MonoSingleton<GameManager>, INetworkObject
    {
        /// <summary>
        /// Records of finished runs, both loaded from the file and added when a player leaves.
        /// </summary>
        public List<LiveRecordLeaderboard> leaderboards = new List<LiveRecordLeaderboard>();
        public List<Player> currentLivePlayers = new List<Player>();

        /// <summary>
        /// Maps each power type to the prefab that CreatePowerUp instantiates.
        /// </summary>
        [SerializeField] EnumerableReferenceContainer<PowerType, BasePower> powerReferences;

        public PlayerEquipment CurrentEquipment { get; set; }

        public Player CurrentPlayerInstance { get; private set; }

        public string NetworkIdentity => "GameManager";


        void Start()
        {
            // The converter is assigned before anything else in start-up uses the serialization
            // transport.
            SerializationTransport.Converter = JsonTransport.CreateAsDefault();
            LoadLeaderboards();
        }

        [ServerProcess]
        public List<(int, LiveRecordLeaderboard)> GenerateLeaderboard(int count)
        {
            // A copy, so adding the live players' records does not change the stored list.
            List<LiveRecordLeaderboard> stats = new List<LiveRecordLeaderboard>(leaderboards);
            stats.AddRange(currentLivePlayers.Select(currentPlayer => currentPlayer.ToRecord()));

            // Keeps one record per nick, the one with the most kills: a stored "a" with 3 kills
            // and a live "a" with 5 leave only the 5.
            var bestPerNick = stats
                .GroupBy(record => record.nick)
                .Select(group => group.OrderByDescending(record => record.kills).First()).ToList();

            List<LiveRecordLeaderboard> topList = bestPerNick.OrderByDescending(record => record.kills).Take(count).ToList();
            // Needs CurrentPlayerInstance set, so callers rank only while there is a local player.
            LiveRecordLeaderboard myPersonalData = bestPerNick.Find(x => x.nick == CurrentPlayerInstance.Nick);

            // Ranks are zero-based positions in the kill-sorted list, the same scale as the
            // topList indices below.
            int personalRank = bestPerNick.OrderByDescending(record => record.kills).ToList().IndexOf(myPersonalData);
            List<(int, LiveRecordLeaderboard)> packetToServe = new List<(int, LiveRecordLeaderboard)>();
            bool localIsListed = false;
            foreach (var record in topList)
            {
                packetToServe.Add((topList.IndexOf(record), record));
                if (record.nick == CurrentPlayerInstance.Nick) localIsListed = true;
            }

            // With count 5 and the local player at rank 7, entries 0 to 3 stay and the last slot
            // becomes (7, local record).
            if (!localIsListed)
            {
                packetToServe[packetToServe.Count - 1] = (personalRank, myPersonalData);
            }

            return packetToServe;
        }

        private void LoadLeaderboards()
        {
            var directory = Path.Combine(Application.dataPath, "Leaderboards");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var filePath = Path.Combine(directory, "leaderboards.json");
            if (!File.Exists(filePath))
            {
                return;
            }
            // Each non-blank line holds one whole record, matching the single-line records
            // SaveToFile appends.
            var lines = File.ReadAllLines(filePath);
            foreach (var line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))  // possible space characters
                {
                    LiveRecordLeaderboard record = JsonConvert.DeserializeObject<LiveRecordLeaderboard>(line);
                    leaderboards.Add(record);
                }
            }
            UnityEngine.Debug.Log($"[{DateTime.UtcNow.ToLocalTime():u}] załadowano {lines.Length} dedykacji z pliku");
        }

        [ServerProcess]
        public BasePower RandomPowerUp(Player player)
        {
            return CreatePowerUp(powerReferences.GetRandomFromEnum(), player);
        }

        [ServerProcess]
        public BasePower CreatePowerUp(PowerType power, Player player)
        {
            // The power-up is parented to the player and placed at its origin, so it follows the
            // player.
            var powerUp = Instantiate(powerReferences[power], player.transform);
            powerUp.transform.localPosition = Vector3.zero;
            // Spawned as a player object owned by the player's client, not by the server.
            powerUp.GetComponent<NetworkBehaviour>().NetworkObject.SpawnAsPlayerObject(player.OwnerClientId);
            return powerUp;
        }

        public void RemovePlayer(Player player)
        {
            var record = player.ToRecord();
            // The leaver's record goes into the stored list before leaving the live list, so the
            // ranking below still counts it.
            leaderboards.Add(record);
            SaveToFile(record);

            currentLivePlayers.Remove(player);

            if (this.IsSparta() && CurrentPlayerInstance)
            {
                var leaderboard = GenerateLeaderboard(5);
                PanelSingleton<PanelGameplay>.Singleton.SendLeaderBoards(leaderboard);
            }

            // Cleared only after the ranking, which reads the local player's nick.
            if (player.IsOwner) CurrentPlayerInstance = null;
        }

        private static readonly System.Threading.SemaphoreSlim saving = new(1, 1);

        /// <summary>
        /// async void: the append runs after the caller returns, and an exception here cannot be
        /// caught by the caller. Appends run one at a time, so two leavers don't open the file at once.
        /// </summary>
        private async void SaveToFile(LiveRecordLeaderboard record)
        {
            var directory = Path.Combine(Application.dataPath, "Leaderboards");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // Formatting.None keeps the record on one line, which LoadLeaderboards relies on.
            var line = JsonConvert.SerializeObject(record, Formatting.None);
            await saving.WaitAsync().ConfigureAwait(false);
            try
            {
                await File.AppendAllTextAsync(Path.Combine(directory, "leaderboards.json"), line + Environment.NewLine).ConfigureAwait(false);
            }
            finally
            {
                saving.Release();
            }
        }

        public void RegistryPlayer(Player player)
        {
            currentLivePlayers.Add(player);

            // Only the player this client owns becomes the local player that rankings are centred
            // on.
            if (player.IsOwner) CurrentPlayerInstance = player;

            if (this.IsSparta() && CurrentPlayerInstance)
            {
                var leaderboard = GenerateLeaderboard(5);
                PanelSingleton<PanelGameplay>.Singleton.SendLeaderBoards(leaderboard);
            }
        }

    }
}
