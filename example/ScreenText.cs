// Prints what the screen shows, as text: the loaded scene, the visible texts and buttons, and the board with
// its tracks and pieces.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example {
    static class ScreenText {
        static bool Visible (Component c) {
            for(Transform t = c.transform; t != null; t = t.parent) {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if(group != null && group.alpha <= 0f) {
                    return false;
                }
            }
            return c.gameObject.activeInHierarchy;
        }

        public static string Describe () {
            StringBuilder s = new StringBuilder();
            FatController controller = Object.FindObjectOfType<FatController>();
            s.AppendLine("scene: " + (controller == null ? "?" : controller.Scene ?? "Title Screen") + (controller != null && controller.Transitioning ? " (changing)" : ""));
            List<string> texts = Object.FindObjectsOfType<Text>().Where(Visible).Select(t => t.text)
                .Concat(Object.FindObjectsOfType<TMP_Text>().Where(Visible).Select(t => t.text))
                .Where(t => !string.IsNullOrEmpty(t)).Select(t => t.Replace("\n", " / ")).ToList();
            if(texts.Count > 0) {
                s.AppendLine("texts: " + string.Join(" | ", texts));
            }
            List<string> buttons = Object.FindObjectsOfType<Selectable>().Where(Visible)
                .Select(b => b.IsInteractable() ? b.name : b.name + " (off)").ToList();
            if(buttons.Count > 0) {
                s.AppendLine("buttons: " + string.Join(", ", buttons));
            }
            Level level = Object.FindObjectOfType<Level>();
            if(level != null && level.GetPieces() != null) {
                Board(s, level);
            }
            return s.ToString();
        }

        static void Board (StringBuilder s, Level level) {
            Simulator simulator = level.GetComponent<Simulator>();
            s.AppendLine("board:" + (simulator.Running ? " running" : "") + (simulator.Complete ? " complete" : "") + (simulator.Failed ? " failed" : ""));
            List<Piece> pieces = level.GetPieces();
            IEnumerable<Vector2i> all = pieces.Select(p => p.position).Concat(level.GetComponentsInChildren<Floor>().Select(f => Vector2i.FromVector3(f.transform.localPosition)));
            int left = all.Min(p => p.x), right = all.Max(p => p.x), top = all.Min(p => p.y), bottom = all.Max(p => p.y);
            for(int y = top; y <= bottom; y++) {
                StringBuilder row = new StringBuilder();
                for(int x = left; x <= right; x++) {
                    Vector2i p = new Vector2i(x, y);
                    row.Append(Glyph(level.GetPiecesAt(p), level.IsValid(p)));
                }
                s.AppendLine("  " + row.ToString().TrimEnd());
            }
        }

        static char Glyph (List<Piece> here, bool floor) {
            Piece top = here.OrderBy(Rank).FirstOrDefault();
            switch(top) {
                case Locomotive _: return 'L';
                case Carriage c: return c.Slimy ? 'c' : 'C';
                case Passenger p: return p.secret ? 'q' : p.slimy ? 's' : "pog"[(int) p.color];
                case Home h: return h.color == PassengerColor.Wildcard ? '*' : h.secret ? 'Q' : "POG"[(int) h.color];
                case Door d: return d.IsOpen() ? 'd' : 'D';
                case Wormhole _: return '@';
                case Obstacle _: return '#';
                case TrackCurve _: return '~';
                case Track t: return Track(t);
                case null: return floor ? '.' : ' ';
                default: return '?';
            }
        }

        static int Rank (Piece p) { return p is Locomotive || p is Carriage ? 0 : p is Passenger ? 1 : p is Home ? 2 : p is Door ? 3 : 4; }

        static char Track (Track t) {
            if(t.type == TrackType.Crossing) {
                return '┼';
            }
            Vector2i[] c = t.Connections ?? new Vector2i[0];
            bool up = c.Contains(Vector2i.up), down = c.Contains(Vector2i.down), left = c.Contains(Vector2i.left), right = c.Contains(Vector2i.right);
            if(t.type == TrackType.Partial) {
                return up ? '╵' : down ? '╷' : left ? '╴' : '╶';
            }
            return up && down ? '│' : left && right ? '─' : up && left ? '┘' : up && right ? '└' : down && left ? '┐' : '┌';
        }
    }
}
