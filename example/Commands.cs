// The typed commands that the example reads; each line is one command.
using System;
using System.Linq;
using UnityEngine;

namespace Example {
    /// <summary>
    /// Maps one typed command, already split into words, onto a call on the Player or onto the
    /// simulated Input, then reports whether the program should keep going. Run switches on the
    /// first word. Names that may contain spaces take every word after the command. When a value
    /// follows a name, the last word is the value and Rest joins the words between. Commands that
    /// change Input directly run one player frame so the game sees the change.
    /// </summary>
    static class Commands {
        public const string Help = @"commands:
  show                      print what the screen shows
  wait SECONDS              run the frames for that long
  click NAME                click the named button, icon or toggle
  key KEY                   press and release a key (Space, H, LeftShift, ...)
  tap NAME                  press and release an input button (Play, Edit, Reset, Undo, Cancel, Fast Forward)
  press NAME | release NAME hold or let go of an input button or key
  axis NAME VALUE           hold an axis (Horizontal, Vertical, X axis, Y axis, Zoom) at a value; 0 lets go
  drag X,Y X,Y ...          drag the pointer across board tiles
  hold X,Y | up             hold the pointer down on a tile | let it go
  point X,Y                 move the pointer over a tile
  slider NAME VALUE         set a slider
  choose NAME N             pick a dropdown's option by its number (from 0)
  type NAME TEXT            type the text into an input field
  toggle NAME on|off        click a toggle into that state
  scroll DELTA              turn the scroll wheel over the pointer
  pan DX DY                 drag across the screen from its middle by DX, DY pixels
  pinch FROM TO             two fingers on the screen's middle move from FROM to TO pixels apart
  background                the window loses its focus, or a phone sends the app to the background
  quit";

        /// <summary>
        /// Joins the words from index from onward, leaving off dropLast words at the end: for
        /// "slider Music Volume 0.5", Rest(words, 1, 1) gives "Music Volume".
        /// </summary>
        static string Rest (string[] words, int from, int dropLast = 0) { return string.Join(" ", words.Skip(from).Take(words.Length - from - dropLast)); }

        // Runs one command; false ends the program.
        public static bool Run (Player player, string[] words) {
            // words must hold at least one word; an unknown first word prints the help text and
            // keeps the program running.
            switch(words[0]) {
                case "show": Console.Write(player.Show()); break;
                case "wait": player.Wait(float.Parse(words[1])); break;
                case "click": player.Click(Rest(words, 1)); break;
                // key takes only the second word, while tap joins every remaining word, so
                // multi-word button names such as Fast Forward need tap.
                case "key": player.Tap(words[1]); break;
                case "tap": player.Tap(Rest(words, 1)); break;
                case "press": player.Press(Rest(words, 1), true); break;
                case "release": player.Press(Rest(words, 1), false); break;
                // Sets the axis and runs one frame so the game reads it; per the help text, a
                // value of 0 lets it go.
                case "axis": Input.SetAxis(Rest(words, 1, 1), float.Parse(words[words.Length - 1])); player.Frame(); break;
                case "drag": player.Drag(words.Skip(1).Select(Player.Tile).ToList()); break;
                case "hold": player.Hold(player.TileOnScreen(Player.Tile(words[1]))); break;
                case "up": player.Release(); break;
                case "point": player.Pointer(player.TileOnScreen(Player.Tile(words[1]))); break;
                case "slider": player.SetSlider(Rest(words, 1, 1), float.Parse(words[words.Length - 1])); break;
                case "choose": player.Choose(Rest(words, 1, 1), int.Parse(words[words.Length - 1])); break;
                case "type": player.Type(Rest(words, 1, 1), words[words.Length - 1]); break;
                // Any last word other than "on" asks for the off state.
                case "toggle": player.SetToggle(Rest(words, 1, 1), words[words.Length - 1] == "on"); break;
                // The wheel delta lasts exactly one frame and is zeroed afterwards, so each scroll
                // command is a single turn of the wheel.
                case "scroll": Input.mouseScrollDelta = new Vector2(0f, float.Parse(words[1])); player.Frame(); Input.mouseScrollDelta = Vector2.zero; break;
                case "pan": player.Pan(new Vector2(float.Parse(words[1]), float.Parse(words[2]))); break;
                case "pinch": player.Pinch(float.Parse(words[1]), float.Parse(words[2])); break;
                case "background": player.Background(); break;
                case "quit": return false;
                default: Console.WriteLine(Help); break;
            }
            // A command that ran still ends the program when the player reports Quit afterwards.
            return !player.Quit;
        }
    }
}
