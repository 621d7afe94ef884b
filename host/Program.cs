using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Does the engine's part: builds the scene, runs the player loop and reads a player's commands
    /// from standard input, one a line.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // A fixed seed, so that the same typed session plays the same way on every run.
            UnityEngine.Random.InitState(1);
            var scene = Scene.Build();
            Engine.RunFrame();
            Console.WriteLine("commands: nick TEXT, click createorjoin|respawn|return|exit|uninstall, press fire|reload|next|previous|jump,");
            Console.WriteLine("          hold move|look X Y, release move|look, wait SECONDS, connect [NICK], disconnect ID,");
            Console.WriteLine("          remote ID fire|reload, remote ID at X Y Z, screen, quit");
            string line;
            while ((line = Console.ReadLine()) != null && scene.Command(line))
            {
            }
        }
    }
}
