// Stand-in for the game's server: in memory only, no persistence, no real sign-in. See
// GameServer.cs.
using System;
using System.Threading;

namespace SelreNix.GameServer
{
    public static class Program
    {
        /// <summary>
        /// Serves on the prefix given as the first argument, http://localhost:5000/ by default,
        /// until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:5000/";
            var server = new GameServer(prefix);
            server.Start();
            Console.WriteLine("Stand-in game server listening on " + prefix + " (in memory only; stop with Ctrl+C)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
