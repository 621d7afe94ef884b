using System;
using System.IO;
using System.Reflection;
using IxvoRo.Networking.Components;
using IxvoRo.Networking.Serialization;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Tears the scene down (its players' records are saved on the way out) and gives the test
    /// runner its thread back without the player loop's context.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        public void Dispose()
        {
            Engine.Reset();
            System.Threading.Thread.Sleep(50);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        }
    }

    static class Helpers
    {
        public static readonly string LeaderboardFile = Path.Combine(Application.dataPath, "Leaderboards", "leaderboards.json");

        /// <summary>A host peer with the packet handler on the scene, as a library caller sets it up.</summary>
        public static NetworkManager StartLibraryHost()
        {
            Engine.Reset();
            JsonTransport.CreateAsDefault();
            var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            new GameObject("Packets", typeof(NetworkObject)).AddComponent<CustomObjectPacketHandler>();
            network.StartHost();
            return network;
        }

        /// <summary>The saved records, once the game's asynchronous appends have written the expected count.</summary>
        public static string[] SavedRecords(int expected)
        {
            for (var i = 0; i < 100 && (!File.Exists(LeaderboardFile) || File.ReadAllLines(LeaderboardFile).Length < expected); i++)
                System.Threading.Thread.Sleep(10);
            return File.ReadAllLines(LeaderboardFile);
        }

        public static string Log(Action action)
        {
            var previous = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return log.ToString();
        }

        /// <summary>Calls a script's private method, as Netcode delivers an RPC from another peer.</summary>
        public static void Rpc(object target, string method, params object[] args)
            => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

        public static T Field<T>(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return (T)field.GetValue(target);
            }
            throw new MissingFieldException(name);
        }
    }
}
