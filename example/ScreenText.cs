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
        /// <summary>
        /// A component counts as hidden when any CanvasGroup on it or an ancestor has alpha at or
        /// below 0, even if every other group is opaque; otherwise it is visible while active in
        /// the hierarchy.
        /// </summary>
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
            // Without a FatController the active Unity scene's name is shown; with one, its Scene,
            // or "Title Screen" when that is null, with " (changing)" added while it is
            // transitioning.
            s.AppendLine("scene: " + (controller == null ? UnityEngine.SceneManagement.SceneManager.GetActiveScene().name : controller.Scene ?? "Title Screen") + (controller != null && controller.Transitioning ? " (changing)" : ""));
            // Texts come from both UI Text and TextMeshPro; empty ones are dropped and line breaks
            // become " / ", so the whole list stays on one output line.
            List<string> texts = Object.FindObjectsOfType<Text>().Where(Visible).Select(t => t.text)
                .Concat(Object.FindObjectsOfType<TMP_Text>().Where(Visible).Select(t => t.text))
                .Where(t => !string.IsNullOrEmpty(t)).Select(t => t.Replace("\n", " / ")).ToList();
            if(texts.Count > 0) {
                s.AppendLine("texts: " + string.Join(" | ", texts));
            }
            // Each visible Selectable shows its name, with " (off)" when it is not interactable,
            // then the suffix from State.
            List<string> buttons = Object.FindObjectsOfType<Selectable>().Where(Visible)
                .Select(b => (b.IsInteractable() ? b.name : b.name + " (off)") + State(b)).ToList();
            if(buttons.Count > 0) {
                s.AppendLine("buttons: " + string.Join(", ", buttons));
            }
            LevelSelect map = Object.FindObjectOfType<LevelSelect>();
            // Each icon reads completed when its badge is shown, else locked when its lock is
            // shown, else unlocked, with its animator controller's name in parentheses when it has
            // one.
            if(map != null && Visible(map.scrollRect)) {
                IEnumerable<string> icons = map.GetComponentsInChildren<LevelIcon>().Where(Visible).Select(i => i.name + (Shown(i.completed) ? " completed" : Shown(i.locked) ? " locked" : " unlocked")
                    + (i.animator.runtimeAnimatorController == null ? "" : " (" + i.animator.runtimeAnimatorController.name + ")"));
                Vector2 at = map.container.anchoredPosition;
                // Zoom has two decimals and the container's anchored position is rounded to whole
                // units.
                s.AppendLine("map: zoom " + map.scrollRect.scale.ToString("0.00") + " at " + at.x.ToString("0") + "," + at.y.ToString("0") + "; " + string.Join(", ", icons));
            }
            Credits credits = Object.FindObjectOfType<Credits>();
            if(credits != null) {
                // The locomotive comes first, then the carriages, keeping only active ones; each
                // is drawn by Glyph as a lone piece, so an active train piece gives 'L', 'C' or
                // 'c'.
                IEnumerable<Piece> train = new Piece[] { credits.locomotive }.Concat(credits.carriages).Where(p => p.gameObject.activeInHierarchy);
                s.AppendLine("train: " + string.Concat(train.Select(p => Glyph(new List<Piece> { p }, false))) + (credits.locomotive.driver.gameObject.activeInHierarchy ? "" : " (no driver)")
                    + " at " + Object.FindObjectOfType<MoveTrainAlongSpline>().position.ToString("0.0") + " along the credits track");
            }
            // In scenes without a FatController, every Renderer's object is listed with its world
            // position, Euler angles and local scale.
            if(controller == null) {
                IEnumerable<string> objects = Object.FindObjectsOfType<Renderer>().Select(r => r.transform)
                    .Select(t => t.name + " at " + t.position + " turned " + t.eulerAngles + " scaled " + t.localScale);
                s.AppendLine("objects: " + string.Join(", ", objects));
            }
            s.AppendLine("screen: " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " fullscreen" : ""));
            Music music = Object.FindObjectOfType<Music>();
            if(music != null) {
                // Only channels whose audio source is playing are listed, and "none" is printed
                // when nothing plays.
                IEnumerable<string> playing = new[] { music.menu, music.ambience, music.overlay, music.credits }.Where(c => c.audio.isPlaying).Select(Channel);
                s.AppendLine("music: " + (playing.Any() ? string.Join(", ", playing) : "none"));
            }
            Level level = Object.FindObjectOfType<Level>();
            AutoSizeCamera camera = Object.FindObjectOfType<AutoSizeCamera>();
            // The camera line needs both a Level and an AutoSizeCamera, with the same rounding as
            // the map line.
            if(level != null && camera != null) {
                s.AppendLine("camera: zoom " + camera.Scale.ToString("0.00") + " at " + camera.Offset.x.ToString("0") + "," + camera.Offset.y.ToString("0"));
            }
            // A level whose GetPieces gives null gets no board.
            if(level != null && level.GetPieces() != null) {
                Board(s, level);
            }
            return s.ToString();
        }

        // A music channel's clip, its own volume and the music volume of the mixer that it plays through.
        static string Channel (Music.AudioSourceWithMixerVolumeParameter channel) {
            // The mixer's "musicVolume" parameter is read as decibels and turned into a percentage
            // by the channel's sounds.
            channel.audio.outputAudioMixerGroup.audioMixer.GetFloat("musicVolume", out float music);
            return channel.audio.clip.name + " at " + channel.Volume.ToString("0.00") + " (music volume " + channel.sounds.DecibelsToPercentage(music).ToString("0.00") + ")";
        }

        // A part of a level icon that shows: its badge or its lock, while unlock animations scale them.
        static bool Shown (GameObject part) { return part.activeInHierarchy && part.transform.localScale.x > 0f; }

        // A toggle's, a slider's, a dropdown's or an input field's setting.
        static string State (Selectable b) {
            // Types other than these four, such as plain buttons, get no suffix.
            return b is Toggle toggle ? (toggle.isOn ? " [on]" : " [off]") : b is Slider slider ? " [" + slider.value.ToString("0.00") + "]"
                : b is Dropdown dropdown ? " [" + dropdown.value + "]" : b is InputField field ? " [" + field.text + "]" : "";
        }

        static void Board (StringBuilder s, Level level) {
            Simulator simulator = level.GetComponent<Simulator>();
            s.AppendLine("board:" + (simulator.Running ? " running" : "") + (simulator.Complete ? " complete" : "") + (simulator.Failed ? " failed" : ""));
            List<Piece> pieces = level.GetPieces();
            // The printed rectangle spans every piece and every floor tile, so empty floor at the
            // edges still widens it.
            IEnumerable<Vector2i> all = pieces.Select(p => p.position).Concat(level.GetComponentsInChildren<Floor>().Select(f => Vector2i.FromVector3(f.transform.localPosition)));
            int left = all.Min(p => p.x), right = all.Max(p => p.x), top = all.Min(p => p.y), bottom = all.Max(p => p.y);
            // Rows run from the smallest y to the largest, one character per tile, and trailing
            // blanks are trimmed; pieces and floor over x 0..3 and y 0..2 print three rows of at
            // most four characters after a two-space indent.
            for(int y = top; y <= bottom; y++) {
                StringBuilder row = new StringBuilder();
                for(int x = left; x <= right; x++) {
                    Vector2i p = new Vector2i(x, y);
                    row.Append(Glyph(level.GetPiecesAt(p), level.IsValid(p)));
                }
                s.AppendLine("  " + row.ToString().TrimEnd());
            }
            GameObject indicator = level.GetComponent<Build>().activeTileIndicator;
            if(indicator.activeInHierarchy) {
                // The indicator's world position is brought into the container's local space to
                // find its tile.
                s.AppendLine("indicator: " + Xy(Vector2i.FromVector3(level.container.InverseTransformPoint(indicator.transform.position))));
            }
            // A passenger is listed as squashed while it is active and its local y scale is below
            // 1.
            List<string> squashed = level.GetPieces<Passenger>().Where(p => p.gameObject.activeInHierarchy && p.transform.localScale.y < 1f).Select(p => Xy(p.position)).ToList();
            if(squashed.Count > 0) {
                s.AppendLine("squashed: " + string.Join(" ", squashed));
            }
            SwipeTutorial tutorial = Object.FindObjectOfType<SwipeTutorial>();
            // The hint is shown only while the finger indicator is active and its crossFadeAlpha
            // is above 0.
            if(tutorial != null && tutorial.fingerIndicator.gameObject.activeInHierarchy && tutorial.fingerIndicator.crossFadeAlpha > 0f) {
                Ray ray = Camera.main.ScreenPointToRay(tutorial.fingerIndicator.transform.position);
                // The indicator's screen point is cast as a ray onto the board's plane, through
                // the container's position and along its up axis, to find the tile under it.
                new Plane(level.container.up, level.container.position).Raycast(ray, out float distance);
                s.AppendLine("finger: " + Xy(Vector2i.FromVector3(level.container.InverseTransformPoint(ray.GetPoint(distance)))));
            }
            foreach(SecretSolutionMarker marker in level.GetComponentsInChildren<SecretSolutionMarker>(true)) {
                // Raised wins; otherwise the marker is hidden when inactive or when its monolith
                // sits at or below hiddenY, and peeking in between.
                bool hidden = !marker.gameObject.activeInHierarchy || marker.GetComponent<Monolith>().monolith.localPosition.y <= marker.hiddenY;
                s.AppendLine("marker: " + (marker.Raised ? "raised" : hidden ? "hidden" : "peeking"));
            }
            FinalLevel final = level.GetComponent<FinalLevel>();
            if(final != null) {
                Progress progress = Object.FindObjectOfType<Progress>();
                s.AppendLine("displays: " + string.Join(", ", final.secretSolutionDisplays.Select(d => Display(d, progress))));
            }
        }

        // A secret solution display on its floating island: "gone" once it has warped away, else the level whose
        // secret it shows at this stage of the final level, and whether it is raised.
        static string Display (SecretSolutionDisplay display, Progress progress) {
            Transform monolith = display.GetComponent<Monolith>().monolith;
            // A monolith scaled to zero on x counts as gone, just like an inactive display.
            if(!display.gameObject.activeInHierarchy || monolith.localScale.x <= 0f) {
                return "gone";
            }
            // The second-stage index is used once progress reports the final level completed with
            // two monoliths, otherwise the first-stage one; the monolith counts as raised at or
            // above raisedY.
            int secret = progress.HasCompletedFinalLevelWithTwoMonoliths() ? display.secondStageIndex : display.firstStageIndex;
            return progress.levels.Metadata[secret].filename + (monolith.localPosition.y >= display.raisedY ? " raised" : " buried");
        }

        static string Xy (Vector2i p) { return p.x + "," + p.y; }

        static char Glyph (List<Piece> here, bool floor) {
            // The piece with the lowest Rank is drawn; OrderBy is stable, so equal ranks keep
            // their order in the list.
            Piece top = here.OrderBy(Rank).FirstOrDefault();
            switch(top) {
                case Locomotive _: return 'L';
                case Carriage c: return c.Slimy ? 'c' : 'C';
                // Passenger glyphs are lowercase and home glyphs uppercase, picked by the colour's
                // index into a three-letter string.
                case Passenger p: return p.secret ? 'q' : p.slimy ? 's' : "pog"[(int) p.color];
                case Home h: return h.color == PassengerColor.Wildcard ? '*' : h.secret ? 'Q' : "POG"[(int) h.color];
                case Door d: return d.IsOpen() ? 'd' : 'D';
                case Wormhole _: return '@';
                case Obstacle _: return '#';
                // A curve is drawn as '~' only while at least one child segment is active itself,
                // otherwise as a blank.
                case TrackCurve c: return c.transform.Cast<Transform>().Any(segment => segment.gameObject.activeSelf) ? '~' : ' ';
                // A blank is drawn only when the first child Renderer exists and is disabled; with
                // no Renderer the null-conditional gives null, which is not false, so the track
                // glyph is drawn.
                case Track t: return t.GetComponentInChildren<Renderer>()?.enabled == false ? ' ' : Track(t);
                case ColoredPlatform _: return '.';
                // An empty tile shows '.' where the level calls it valid, and a blank elsewhere.
                case null: return floor ? '.' : ' ';
                default: return '?';
            }
        }

        /// <summary>
        /// Train pieces rank 0, passengers 1, homes 2, doors 3, coloured platforms 5 and any other
        /// piece 4, so a platform only shows when nothing else is on its tile.
        /// </summary>
        static int Rank (Piece p) { return p is Locomotive || p is Carriage ? 0 : p is Passenger ? 1 : p is Home ? 2 : p is Door ? 3 : p is ColoredPlatform ? 5 : 4; }

        static char Track (Track t) {
            if(t.type == TrackType.Crossing) {
                return '┼';
            }
            // A track without connections is treated as having none.
            Vector2i[] c = t.Connections ?? new Vector2i[0];
            bool up = c.Contains(Vector2i.up), down = c.Contains(Vector2i.down), left = c.Contains(Vector2i.left), right = c.Contains(Vector2i.right);
            if(t.type == TrackType.Partial) {
                // A partial track shows one stub, toward the first of up, down, left and right
                // that it connects to, and '╶' when none match.
                return up ? '╵' : down ? '╷' : left ? '╴' : '╶';
            }
            // Up with right gives '└'; any set matching none of the earlier cases, including no
            // connections at all, gives '┌'.
            return up && down ? '│' : left && right ? '─' : up && left ? '┘' : up && right ? '└' : down && left ? '┐' : '┌';
        }
    }
}
