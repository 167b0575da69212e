// Starts the game as the engine would and reads typed commands from standard input; see the README.
using System;
using System.Linq;
using UnityEngine;

namespace Example {
    static class Program {
        static int Main (string[] args) {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Player player = new Player(Settings.Read(args));
            // Half a second of frames, 30 at FrameTime 1/60, lets the first scene settle before
            // its description is printed.
            player.Wait(0.5f);
            Console.Write(player.Show());
            string line;
            // Reading stops once the game asks to quit or standard input closes, when ReadLine
            // gives null.
            while(!player.Quit && (line = Console.ReadLine()) != null) {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines whose first word starts with "#" are skipped.
                if(words.Length == 0 || words[0].StartsWith("#")) {
                    continue;
                }
                try {
                    // A false result from Commands.Run stops reading.
                    if(!Commands.Run(player, words)) {
                        break;
                    }
                }
                catch(ArgumentException e) {
                    // An ArgumentException, such as Player.Find's for a name not showing, is
                    // printed after "! " and reading goes on; other exceptions are not caught
                    // here.
                    Console.WriteLine("! " + e.Message);
                }
            }
            return 0;
        }
    }
}
