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
            var scene = Scene.Build();
            Engine.RunFrame();
            Console.WriteLine("commands: nick TEXT, click createorjoin|respawn|return|exit|uninstall, press fire|reload|next|previous|jump,");
            Console.WriteLine("          hold move|look X Y, release move|look, wait SECONDS, connect, disconnect ID, screen, quit");
            string line;
            while ((line = Console.ReadLine()) != null && scene.Command(line))
            {
            }
        }
    }
}
