// Playing a level from the example's input: drawing, erasing and re-routing track with the pointer and the
// keys, undo, redo and reset, the run itself, failing, stopping, fast-forwarding and completing.
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests {
    /// <summary>
    /// Each test starts the game through Play in its own data folder and drives it with taps,
    /// clicks, drags and axis input. It then checks the level's pieces, the text rendered by Show
    /// or the saved progress, and most end by asserting that nothing was logged as an error.
    /// </summary>
    public class PlayTests {
        // level-1-1 ("Ursa 1"): entry at 0,1, exit at 6,1, floor 1..5 x 0..2, a purple passenger at 2,2 and its home at 4,2.
        // level-1-2 ("Ursa 2"): a crossing at 4,1, wormholes at 2,2 and 7,2, a secondary exit below 6,3.
        // level-1-3 ("Ursa 3"): two orange passengers facing each other at 2,0 and 2,2, orange homes at 6,0 and 6,2, a
        // slimy passenger at 7,0 over its home at 7,2 and a purple passenger at 8,0 over a wildcard home at 8,2; the way
        // that turns up right after the bounce takes both oranges.
        const int First = 0, Crossings = 1, Passengers = 2;
        /// <summary>
        /// Space-separated x,y tiles, read by Play.Tiles; internal so that other tests can drive
        /// the same route through level-1-3.
        /// </summary>
        internal const string PassengersRoute = "1,1 2,1 3,1 3,0 4,0 5,0 5,1 6,1 7,1 8,1 9,1 10,1";

        /// <summary>
        /// Finds the line that starts with board in the rendered text and skips it plus y more, so
        /// row 0 is the first line after that header; First throws if the board has fewer rows.
        /// </summary>
        static string Row (Play play, int y) {
            return play.player.Show().Split('\n').SkipWhile(l => !l.StartsWith("board")).Skip(1 + y).First();
        }

        /// <summary>
        /// Returns a nullable type so an empty tile can be checked with Assert.Null.
        /// </summary>
        static TrackType? TrackAt (Level level, int x, int y) {
            Track track = level.GetPieceAt<Track>(new Vector2i(x, y));
            return track == null ? (TrackType?) null : track.type;
        }

        /// <summary>
        /// WaitUntil fails the test with the rendered screen if the simulator reports neither
        /// Complete nor Failed within the given seconds.
        /// </summary>
        static Play Run (Play play, float seconds = 14f) {
            play.player.Tap("Play");
            play.WaitUntil(() => Play.Find<Simulator>().Complete || Play.Find<Simulator>().Failed, seconds);
            return play;
        }

        [Fact]
        public void DraggingDrawsErasesAndReroutesTrack () {
            Play play = new Play().IntoLevel();
            // Each check reads the right end of a rendered row: the first drag lays straight track
            // from the entry up to the exit, and dragging back over 5,1 to 3,1 erases those tiles.
            play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1"));
            Assert.EndsWith("d─────D─D", Row(play, 1));
            play.player.Drag(Play.Tiles("5,1 4,1 3,1"));
            Assert.EndsWith("d──╴.╶D─D", Row(play, 1));
            // A drag that leaves the row at 2,1 and rejoins it at 5,1 re-routes the track through
            // row 0.
            play.player.Drag(Play.Tiles("2,1 2,0 3,0 4,0 5,0 5,1"));
            Assert.EndsWith(".┌──┐", Row(play, 0));
            Assert.EndsWith("d─┘..└D─D", Row(play, 1));
            play.player.Drag(Play.Tiles("2,1 2,2"));
            Assert.EndsWith("d─╴..└D─D", Row(play, 1));
            play.NoErrors();
        }

        [Fact]
        public void TrackRunsThroughACrossingAndAPairOfWormholes () {
            Play play = new Play(level: Crossings).IntoLevel();
            // The crossing tile keeps its Crossing type while the track on either side of it
            // becomes straight.
            play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1 6,1"));
            Assert.Equal(TrackType.Straight, TrackAt(play.Level, 5, 1));
            Assert.Equal(TrackType.Crossing, TrackAt(play.Level, 4, 1));
            play.player.Tap("Undo");
            // After that drag is undone, track into the wormhole at 2,2 continues from its
            // partner: a partial end appears at 8,2, while 3,2 next to the entered wormhole stays
            // empty.
            play.player.Drag(Play.Tiles("1,1 1,2 2,2"));
            Assert.Equal(TrackType.Curved, TrackAt(play.Level, 1, 2));
            Assert.Equal(TrackType.Partial, TrackAt(play.Level, 8, 2));
            Assert.Null(TrackAt(play.Level, 3, 2));
            play.NoErrors();
        }

        [Fact]
        public void ADragThatStartsUnderAButtonStillDraws () {
            Play play = new Play().IntoLevel();
            play.player.Drag(Play.Tiles("1,1 1,2"));
            RectTransform button = (RectTransform) Player.Find("Level Select").transform;
            Rect rect = new Rect((Vector2) button.TransformPoint(button.rect.min), button.rect.size);
            Vector2i end = new Vector2i(1, 2);
            // Holding PageUp scrolls the board until the screen point of tile 1,2 lies inside the
            // Level Select button's rectangle, so the next drag begins under the button.
            play.player.Press("PageUp", true);
            play.WaitUntil(() => rect.Contains(play.player.TileOnScreen(end)), 10f);
            play.player.Press("PageUp", false);
            play.player.Drag(Play.Tiles("1,2 1,1"));
            // The drag erases back to 1,1 instead of pressing the button: the scene stays
            // level-1-1 and no transition starts.
            Assert.Equal(TrackType.Partial, TrackAt(play.Level, 1, 1));
            Assert.Null(TrackAt(play.Level, 1, 2));
            Assert.Equal("level-1-1", Play.Find<FatController>().Scene);
            Assert.False(Play.Find<FatController>().Transitioning);
        }

        [Fact]
        public void TheHoverIndicatorFollowsThePointerOverTrack () {
            Play play = new Play().IntoLevel();
            GameObject indicator = play.Level.GetComponent<Build>().activeTileIndicator;
            // The indicator is expected over 5,1, both in the rendered text and where its position
            // falls in the level container, and it is hidden over 3,0.
            play.player.Pointer(play.player.TileOnScreen(new Vector2i(5, 1)));
            Assert.True(indicator.activeSelf);
            Assert.Contains("indicator: 5,1", play.player.Show());
            Assert.Equal(new Vector2i(5, 1), Vector2i.FromVector3(play.Level.container.InverseTransformPoint(indicator.transform.position)));
            play.player.Pointer(play.player.TileOnScreen(new Vector2i(3, 0)));
            Assert.False(indicator.activeSelf);
        }

        [Fact]
        public void ArrowAxesBuildTrackFromTheActiveEnd () {
            Play play = new Play().IntoLevel();
            foreach(string axis in new[] { "Horizontal 1", "Horizontal 1", "Vertical -1" }) {
                string[] words = axis.Split(' ');
                // Each pulse holds the axis for 0.05 s and releases it for 0.2 s, so each counts
                // as one step: right, right, then -1 vertical give straight track at 2,1, a curve
                // at 3,1 and a partial end at 3,0.
                Input.SetAxis(words[0], float.Parse(words[1]));
                play.player.Wait(0.05f);
                Input.SetAxis(words[0], 0f);
                play.player.Wait(0.2f);
            }
            Assert.Equal(TrackType.Straight, TrackAt(play.Level, 2, 1));
            Assert.Equal(TrackType.Curved, TrackAt(play.Level, 3, 1));
            Assert.Equal(TrackType.Partial, TrackAt(play.Level, 3, 0));
            // The same track is there after a restart, so track built with the axes is saved.
            play = play.Restart().IntoLevel();
            Assert.Equal(TrackType.Partial, TrackAt(play.Level, 3, 0));
        }

        [Fact]
        public void UndoRedoAndResetFromTheButtonsAndKeys () {
            Play play = new Play().IntoLevel();
            play.player.Drag(Play.Tiles("1,1 2,1 3,1"));
            play.player.Drag(Play.Tiles("3,1 4,1 5,1"));
            Assert.True(Player.Find("Play").activeSelf);
            // The two drags are two undo steps; undoing the second leaves 3,1 as a partial end,
            // and Undo with LeftShift held redoes it.
            play.player.Click("Undo");
            Assert.Equal(TrackType.Partial, TrackAt(play.Level, 3, 1));
            play.player.Press("LeftShift", true);
            play.player.Tap("Undo");
            play.player.Press("LeftShift", false);
            Assert.Equal(TrackType.Straight, TrackAt(play.Level, 4, 1));

            // Holding Undo for half a second repeats it until nothing is left, back to the bare
            // partial at 1,1.
            play.player.Press("Undo", true);
            play.player.Wait(0.5f);
            play.player.Press("Undo", false);
            Assert.False(play.Level.CanUndo(), "holding Undo repeats it");
            Assert.Equal(TrackType.Partial, TrackAt(play.Level, 1, 1));

            play.player.Drag(Play.Tiles("1,1 2,1 3,1"));
            // Reset returns the level to its start and is recorded in progress as pressed.
            play.player.Click("Reset");
            Assert.Equal(TrackType.Partial, TrackAt(play.Level, 1, 1));
            Assert.False(play.Level.CanResetChanges());
            Assert.True(Play.Find<Progress>().HasPressedResetButton());
            play.NoErrors();
        }

        [Fact]
        public void PassengersBoardAlightBounceRefuseAndSlime () {
            Play play = new Play(level: Passengers).IntoLevel();
            Simulator simulator = Play.Find<Simulator>();
            List<Carriage> boarded = new List<Carriage>();
            int alighted = 0, slimed = 0;
            // The listeners record each boarding by carriage, so the order can be checked as
            // carriage indices once the run ends.
            simulator.onPassengerBoarded.AddListener((p, c) => boarded.Add(c));
            simulator.onPassengerAlighted.AddListener((p, h) => alighted++);
            simulator.onCarriageSlimed.AddListener(c => slimed++);
            play.player.Drag(Play.Tiles(PassengersRoute));
            Level level = play.Level;
            Passenger[] oranges = level.GetPieces<Passenger>().Where(p => p.color == PassengerColor.Orange).ToArray();
            play.player.Tap("Play");
            // GetParameter returns an object, so true.Equals also copes with a missing or non-bool
            // value; both oranges jump before anyone boards.
            play.WaitUntil(() => oranges.All(o => true.Equals(o.GetComponentInChildren<Animator>().GetParameter("trigger_jump"))));
            Assert.Empty(boarded);
            play.WaitUntil(() => simulator.Complete);

            List<Carriage> carriages = simulator.Trains[0].carriages;
            // The expected order is carriage 0, 2, 0, 1, with four passengers alighting and one
            // carriage slimed, and the first carriage stays slimy.
            Assert.Equal("0 2 0 1", string.Join(" ", boarded.Select(c => carriages.IndexOf(c))));
            Assert.Equal("4 1", alighted + " " + slimed);
            Assert.True(carriages[0].Slimy, "the purple refused the slimed first carriage for the second");
            Assert.All(oranges, o => Assert.Equal(PassengerColor.Orange, level.GetPieceAt<Home>(o.position).color));
            Assert.Equal(PassengerColor.Wildcard, level.GetPieceAt<Home>(level.GetPieces<Passenger>().Single(p => p.color == PassengerColor.Purple).position).color);
            Assert.Equal(PassengerColor.Green, level.GetPieceAt<Home>(level.GetPieces<Passenger>().Single(p => p.slimy).position).color);
            Assert.True(Play.Find<Progress>().IsCompleted(Passengers));
            play.NoErrors();
        }

        [Fact]
        public void AFailedRunFlashesTheDoorThenStopRestoresTheBoard () {
            Play play = new Play(level: Passengers).IntoLevel();
            // A straight route through level-1-3 without the turn into row 0 is expected to fail
            // with a slimed carriage.
            play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1 6,1 7,1 8,1 9,1 10,1"));
            Door exit = play.Level.GetPieces<Door>().Single(d => d.Type == DoorType.InnerExit);
            Material lights = exit.skinnedMeshRenderer.material;
            Run(play);
            Assert.Contains(play.Level.GetPieces<Carriage>(), c => c.Slimy);
            Assert.Equal(2f, lights.GetFloat("_Lights"));
            play.player.Wait(1f);
            Assert.True(Player.Find("Reset").activeSelf);

            // Edit returns the board to its build state: the locomotive back at -1,1, building
            // enabled, carriages clean with no stink lines, the Play button shown and every
            // passenger back under the level container.
            play.player.Tap("Edit");
            Locomotive locomotive = play.Level.GetPiece<Locomotive>();
            Assert.Equal(new Vector2i(-1, 1), locomotive.position);
            Assert.True(play.Level.GetComponent<Build>().enabled);
            Assert.All(play.Level.GetPieces<Carriage>(), c => Assert.False(c.Slimy || c.stinkLines.isPlaying));
            Assert.True(Player.Find("Play").activeSelf);
            Assert.True(play.Level.GetPieces<Passenger>().All(p => p.transform.parent == play.Level.container));
            play.NoErrors();
        }

        [Fact]
        public void FastForwardSpeedsTheRunAndResumeSlowsIt () {
            Play play = new Play().IntoLevel();
            play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1"));
            play.player.Click("Play");
            // Fast Forward sets the time scale to 3 and shows Resume; the Fast Forward key then
            // drops it back to 1, and Stop during fast forward also restores 1.
            play.player.Click("Fast Forward");
            Assert.Equal(3f, Time.timeScale);
            Assert.True(Player.Find("Resume").activeSelf);
            play.player.Tap("Fast Forward");
            Assert.Equal(1f, Time.timeScale);
            play.player.Click("Fast Forward");
            play.player.Click("Stop");
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void CompletingByThePrimaryExitShowsItsTrackRunsTheOutroAndReturnsToTheLevelSelect () {
            Play play = new Play().IntoLevel();
            play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1"));
            ExitTrack exit = play.Level.GetPieces<ExitTrack>().Single();
            Locomotive locomotive = play.Level.GetPiece<Locomotive>();
            // The text mark for the exit's half track is absent before the run and present once
            // the level is completed through this exit.
            Assert.DoesNotContain("─~", play.player.Show());
            Run(play);
            Assert.True(Play.Find<Progress>().IsCompleted(First));
            Assert.True(exit.halfTrack.activeSelf);
            Assert.Contains("─~", play.player.Show());
            TrackCurve curve = play.Level.GetPieces<TrackCurve>().Single(c => c.position.x > 5);
            // Waits until the locomotive is within 3 units of the curve beyond x 5, then for the
            // level select and its completion message.
            play.WaitUntil(() => Vector3.Distance(locomotive.transform.position, curve.transform.position) < 3f);
            play.Arrive("Level Select");
            play.WaitUntil(() => play.player.Show().Contains("level-1-1 completed"), 3f);
            play.NoErrors();
        }

        [Fact]
        public void LeavingForTheLevelSelectAndComingBackKeepsTheTrack () {
            Play play = new Play().IntoLevel();
            play.player.Drag(Play.Tiles("1,1 2,1 3,1"));
            play.player.Click("Level Select");
            play.Arrive("Level Select");
            // On the level select no level counts as being played, and going back into level-1-1
            // restores the drawn track; Cancel leaves for the level select again.
            Assert.False(Play.Find<Progress>().IsPlaying());
            play.player.Click("level-1-1");
            play.Arrive("level-1-1");
            Assert.Equal(TrackType.Straight, TrackAt(play.Level, 2, 1));
            Assert.Equal(TrackType.Partial, TrackAt(play.Level, 3, 1));
            play.player.Tap("Cancel");
            play.Arrive("Level Select");
            play.NoErrors();
        }

        [Fact]
        public void CompletingBySecondaryExitRecordsItAndShowsItsExitTrack () {
            Play play = new Play(level: Crossings).IntoLevel();
            // This route turns off at 5,1 and runs to 6,3, the secondary exit; completing there
            // sets only the secondary flag, not the ordinary completion.
            play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1 5,2 5,3 6,3"));
            ExitTrack secondary = play.Level.GetPieces<ExitTrack>().Single(t => play.Level.GetPieceAt<Door>(t.position).exitType == DoorExitType.Secondary);
            Assert.False(secondary.halfTrack.activeSelf);
            Run(play);
            Progress progress = Play.Find<Progress>();
            Assert.True(progress.IsSecondaryCompleted(Crossings));
            Assert.False(progress.IsCompleted(Crossings));
            Assert.True(secondary.halfTrack.activeSelf);
        }
    }
}
