// Small working replacement for the game's stats web server, our own code: starts the server with its
// settings and runs until it is stopped (Ctrl+C).
//   --port N     TRAINS_STATS_PORT   the port on 127.0.0.1 (default 8765)
//   --log FILE   TRAINS_STATS_LOG    the file that each message is appended to (default stats.log)
using System;
using System.IO;
using System.Threading;

namespace StatsServer {
    static class Program {
        static int Main (string[] args) {
            int port = int.Parse(Environment.GetEnvironmentVariable("TRAINS_STATS_PORT") ?? "8765");
            string log = Environment.GetEnvironmentVariable("TRAINS_STATS_LOG") ?? "stats.log";
            for(int i = 0; i + 1 < args.Length; i += 2) {
                switch(args[i]) {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--log": log = args[i + 1]; break;
                    default: Console.Error.WriteLine("Unknown setting: " + args[i]); return 2;
                }
            }
            if(args.Length % 2 != 0) {
                Console.Error.WriteLine("Usage: StatsServer [--port N] [--log FILE]");
                return 2;
            }
            Server server = new Server();
            server.Start(port, Path.GetFullPath(log));
            Console.WriteLine("stats server on http://127.0.0.1:{0}{1}, recording to {2}", server.Port, Server.Path, Path.GetFullPath(log));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
