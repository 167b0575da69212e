// Drawing and removing track through Level.Connect and Disconnect, with undo and redo, and the track layout
// saved and restored.
using UnityEngine;
using Example;
using Xunit;

namespace Tests {
    public class BoardTests {
        static readonly Vector2i right = Vector2i.right;

        /// <summary>
        /// Gives null when no Track piece stands on the tile and its type otherwise, so tests can
        /// tell empty ground from a track end.
        /// </summary>
        static TrackType? At (Level level, int x, int y) {
            Track track = level.GetPieceAt<Track>(new Vector2i(x, y));
            return track == null ? (TrackType?) null : track.type;
        }

        /// <summary>
        /// Each Connect joins a tile to its right neighbour, so four calls from x = 1 lay track on
        /// x = 1 to 5. Only then can a train move, and the Play button shows after a frame.
        /// </summary>
        [Fact]
        public void ConnectingAcrossTheBoardLaysTrackThatTheTrainCanTake () {
            Play play = new Play().IntoLevel();
            Level level = play.Level;
            Assert.False(play.Level.GetComponent<Simulator>().CanATrainMove());
            for(int x = 1; x < 5; x++) {
                Assert.True(level.Connect(new Vector2i(x, 1), right));
            }
            Assert.Equal(TrackType.Straight, At(level, 1, 1));
            Assert.Equal(TrackType.Straight, At(level, 5, 1));
            Assert.True(level.GetComponent<Simulator>().CanATrainMove());
            play.player.Frame();
            Assert.True(Player.Find("Play").activeSelf);
            Assert.False(level.Connect(new Vector2i(2, 1), Vector2i.down), "a passenger blocks");
            play.NoErrors();
        }

        /// <summary>
        /// Three undo groups are built: (1,1) to (3,1), then (3,1) to (4,1), then the disconnect of
        /// (2,1) from (3,1), which leaves both tiles as Partial ends.
        /// </summary>
        [Fact]
        public void DisconnectLeavesTrackEndsAndUndoRedoStepThroughGroups () {
            Play play = new Play().IntoLevel();
            Level level = play.Level;
            level.Connect(new Vector2i(1, 1), right);
            level.Connect(new Vector2i(2, 1), right);
            level.PushUndoGroup();
            level.Connect(new Vector2i(3, 1), right);
            level.PushUndoGroup();
            Assert.Equal(TrackType.Straight, At(level, 3, 1));

            Assert.True(level.Disconnect(new Vector2i(2, 1), right));
            level.PushUndoGroup();
            Assert.Equal(TrackType.Partial, At(level, 2, 1));
            Assert.Equal(TrackType.Partial, At(level, 3, 1));

            level.Undo();
            Assert.Equal(TrackType.Straight, At(level, 2, 1));
            // Undoing the second group leaves (3,1) as the end of the first group's track and
            // (4,1) empty; Redo puts both back.
            level.Undo();
            Assert.Equal(TrackType.Partial, At(level, 3, 1));
            Assert.Null(At(level, 4, 1));
            level.Redo();
            Assert.Equal(TrackType.Straight, At(level, 3, 1));
            Assert.Equal(TrackType.Partial, At(level, 4, 1));

            // With both groups undone, (1,1) still holds a Partial piece, the same one
            // ResetChanges leaves below, so it belongs to the level as loaded.
            level.Undo();
            level.Undo();
            Assert.False(level.CanUndo());
            Assert.Equal(TrackType.Partial, At(level, 1, 1));
            level.Connect(new Vector2i(1, 1), Vector2i.up);
            level.PushUndoGroup();
            Assert.False(level.CanRedo(), "a new change drops what could be redone");
            play.NoErrors();
        }

        /// <summary>
        /// The board is captured in edit mode and the level is reset; the saved solution string
        /// must then rebuild exactly that board.
        /// </summary>
        [Fact]
        public void ASolutionStringRebuildsItsTrackOnAResetLevel () {
            Play play = new Play(level: 1).IntoLevel();
            play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1 5,2 5,3 6,3"));
            play.player.Tap("Play");
            Level level = play.Level;
            string solution = level.GetSolution();
            Assert.False(string.IsNullOrEmpty(solution));
            play.player.Tap("Edit");
            string drawn = play.player.Show();
            level.ResetChanges();
            Assert.Equal(TrackType.Partial, At(level, 1, 1));
            level.LoadSolution(solution);
            Assert.Equal(drawn, play.player.Show());
            Assert.Equal(TrackType.Curved, At(level, 5, 1));
            // This passes only when (4,1) is a Crossing and (3,1) is Straight; any other type at
            // (4,1) compares Straight with null.
            Assert.Equal(TrackType.Straight, At(level, 4, 1) == TrackType.Crossing ? At(level, 3, 1) : null);
        }
    }
}
