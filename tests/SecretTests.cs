// Secrets: the secret solution markers, the final level's stages and conditions, its secret ending, and the
// achievements that completing packs and the secret ending report.
using System;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests {
    /// <summary>
    /// Each test builds a fresh Play and seeds its saved GameState through the progress callback,
    /// so secret flags, the final-level stage and the met conditions are set by hand instead of by
    /// playing earlier levels.
    /// </summary>
    public class SecretTests {
        // level-2-1 (3) and level-2-2 (4): a secret passenger at 2,0 / 3,0, a purple home on the straight way
        // and a secret home off it. level-2-3 (5), the final level: three ways in from 1,3, each meeting its own
        // condition and each blocked by that condition's secret obstacle: along the bottom (obstacle at 1,4) the
        // purple at 6,5, one of the outer four, boards first; straight in (2,3) the slimy passenger at 4,4 boards
        // the first carriage; over the top (1,0) the orange at 6,3 boards the first carriage, the slimy one the second.
        const int FirstStage = 3, SecondStage = 4, Final = 5;
        /// <summary>
        /// Leaves row 1 at 3,1, runs along row 0 from 3,0 to 5,0 and rejoins row 1 at 5,1. The
        /// straight route in TheStraightWayCompletesWithoutTheSecret never touches row 0.
        /// </summary>
        const string FirstStageSecretRoute = "1,1 2,1 3,1 3,0 4,0 5,0 5,1 6,1 7,1 8,1";
        /// <summary>
        /// The bottom way in: it goes down from 1,3 through 1,4, snakes up and down columns 5, 7
        /// and 9, and only joins the other two routes at 9,3.
        /// </summary>
        const string OuterRoute = "1,3 1,4 1,5 1,6 2,6 3,6 4,6 5,6 5,5 5,4 5,3 5,2 5,1 5,0 6,0 7,0 7,1 7,2 7,3 7,4 7,5 7,6 8,6 9,6 9,5 9,4 9,3 10,3 11,3 12,3 13,3 14,3";
        /// <summary>
        /// The straight way in, through 2,3. From 5,3 on it shares its tail with OtherRoute, so the
        /// two routes differ only in how they reach column 5.
        /// </summary>
        internal const string SlimedRoute = "1,3 2,3 3,3 4,3 5,3 5,4 5,5 5,6 6,6 7,6 7,5 7,4 7,3 7,2 7,1 7,0 8,0 9,0 9,1 9,2 9,3 10,3 11,3 12,3 13,3 14,3";
        /// <summary>
        /// The top way in: it climbs from 1,3 to 1,0, then runs along row 0 to column 5.
        /// </summary>
        const string OtherRoute = "1,3 1,2 1,1 1,0 2,0 3,0 4,0 5,0 5,1 5,2 5,3 5,4 5,5 5,6 6,6 7,6 7,5 7,4 7,3 7,2 7,1 7,0 8,0 9,0 9,1 9,2 9,3 10,3 11,3 12,3 13,3 14,3";

        /// <summary>
        /// The progress callback may be null, which leaves the saved state at its defaults. The
        /// settings callback is passed on as Play's configure action.
        /// </summary>
        static Play Playing (int level, Action<GameState> progress, Action<Settings> settings = null) {
            return new Play(level: level, progress: progress, configure: settings).IntoLevel();
        }

        /// <summary>
        /// Draws the route, starts the train and waits up to 30 s for the Simulator to report
        /// Complete. The final level's long routes need that longer wait.
        /// </summary>
        static void Run (Play play, string route) {
            play.player.Drag(Play.Tiles(route));
            play.player.Tap("Play");
            play.WaitUntil(() => Play.Find<Simulator>().Complete, 30f);
        }

        /// <summary>
        /// includeInactive is true because a second-stage marker starts deactivated. Without it,
        /// Unity's lookup would skip the marker, and the activeSelf checks would get null.
        /// </summary>
        static SecretSolutionMarker Marker (Play play) { return play.Level.GetComponentInChildren<SecretSolutionMarker>(true); }

        /// <summary>
        /// Returns the name of the clip in lastOneShot on the component's AudioSource, or null when
        /// there is none. Tests use the null to tell that no clip has played.
        /// </summary>
        static string Sound (Component c) { AudioClip clip = c.GetComponent<AudioSource>().lastOneShot; return clip == null ? null : clip.name; }

        [Fact]
        public void TheSecretSolutionPulsesRaisesAndRecordsTheMarker () {
            Play play = Playing(FirstStage, null);
            SecretSolutionMarker marker = Marker(play);
            Assert.Contains("marker: peeking", play.player.Show());
            play.player.Drag(Play.Tiles(FirstStageSecretRoute));
            play.player.Tap("Play");
            // Waits for the pulse clip while the run is still going, so the Raised check that
            // follows sees the marker before the level completes.
            play.WaitUntil(() => Sound(marker) == "monolith_pulse");
            Assert.False(marker.Raised);
            play.WaitUntil(() => Play.Find<Simulator>().Complete);
            Assert.Contains("marker: raised", play.player.Show());
            Assert.Equal("monolith_raise", Sound(marker));
            Assert.True(Play.Find<Progress>().IsSecretCompleted(FirstStage));
        }

        [Fact]
        public void TheStraightWayCompletesWithoutTheSecret () {
            Play play = Playing(FirstStage, null);
            // The straight route stays on row 1 from 1,1 to 8,1. The level still completes, but
            // neither the marker nor the secret flag changes.
            Run(play, "1,1 2,1 3,1 4,1 5,1 6,1 7,1 8,1");
            Assert.False(Marker(play).Raised);
            Assert.False(Play.Find<Progress>().IsSecretCompleted(FirstStage));
            Assert.True(Play.Find<Progress>().IsCompleted(FirstStage));
        }

        [Fact]
        public void ADoneSecretShowsItsMarkerRaisedAtOnce () {
            // Seeding completedSecrets alone is enough: the marker is raised as soon as the level
            // loads, with no run.
            Play play = Playing(FirstStage, s => s.completedSecrets.Add(FirstStage));
            Assert.True(Marker(play).Raised);
        }

        [Fact]
        public void ASecondStageMarkerHidesUntilTheTwoMonolithEndingThenPeeksOnce () {
            Play play = Playing(SecondStage, null);
            // With no stage set, the second-stage marker exists but is deactivated, which is why
            // Marker searches inactive children.
            Assert.False(Marker(play).gameObject.activeSelf);

            // Reaching CompletedTwoMonoliths makes the marker appear. Its first showing plays the
            // peek clip and is recorded through HasShownSecret.
            play = Playing(SecondStage, s => s.finalLevelStage = GameState.FinalLevelStage.CompletedTwoMonoliths);
            Assert.True(Marker(play).gameObject.activeSelf);
            Assert.Equal("monolith_peek", Sound(Marker(play)));
            Assert.True(Play.Find<Progress>().HasShownSecret(SecondStage));

            // The restarted game loads the progress saved above, where the secret is already
            // marked shown. The marker is active again, but no clip has played, so Sound returns
            // null.
            play = play.Restart().IntoLevel();
            Assert.True(Marker(play).gameObject.activeSelf);
            Assert.Null(Sound(Marker(play)));
        }

        static FinalLevel TheFinalLevel () { return Play.Find<FinalLevel>(); }

        /// <summary>
        /// Enumerable.All is true for an empty array, so an empty obstacle group counts as both
        /// raised and buried.
        /// </summary>
        static bool Raised (SecretObstacle[] obstacles) { return obstacles.All(o => o.gameObject.activeSelf); }

        static bool Buried (SecretObstacle[] obstacles) { return obstacles.All(o => !o.gameObject.activeSelf); }

        // Each condition's secret obstacles, by the condition's number.
        static SecretObstacle[][] Obstacles (FinalLevel final) {
            // OnlyRaised indexes this array with the condition cast to int, so the order must
            // follow the enum's numbering. None must match no index, so that every group is
            // checked as buried.
            return new[] { final.obstaclesForOuterFourPassengers, final.obstaclesForFirstCarriageSlimed, final.obstaclesForOther };
        }

        /// <summary>
        /// For each of the three groups, the one whose index equals the condition must be fully
        /// raised and every other group fully buried. The failure message names the group by
        /// casting the index back to the enum.
        /// </summary>
        static void OnlyRaised (FinalLevel final, FinalLevel.SecretObstacleRaiseCondition condition) {
            for(int c = 0; c < 3; c++) {
                Assert.True(c == (int) condition ? Raised(Obstacles(final)[c]) : Buried(Obstacles(final)[c]), (FinalLevel.SecretObstacleRaiseCondition) c + " obstacles");
            }
        }

        [Theory]
        [InlineData(OuterRoute, FinalLevel.SecretObstacleRaiseCondition.OuterFourPassengers)]
        [InlineData(SlimedRoute, FinalLevel.SecretObstacleRaiseCondition.FirstCarriageSlimed)]
        [InlineData(OtherRoute, FinalLevel.SecretObstacleRaiseCondition.Other)]
        public void EachWayInRecordsItsConditionWhoseObstaclesThenBlockIt (string route, FinalLevel.SecretObstacleRaiseCondition condition) {
            // Both the first-stage secret and a completed final level are seeded.
            // WithoutTheFirstStageSecretsTheConditionIsOnlyRecorded shows that without the secret,
            // the obstacles stay buried.
            Play play = Playing(Final, s => { s.completedSecrets.Add(FirstStage); s.completedLevels.Add(Final); });
            // Before any run, no condition has been met, so all three groups must be buried.
            OnlyRaised(TheFinalLevel(), FinalLevel.SecretObstacleRaiseCondition.None);
            Run(play, route);
            Progress progress = Play.Find<Progress>();
            Assert.Equal(condition, progress.FinalLevelFirstConditionMet);
            Assert.True(progress.HasShownIntroForFinalLevelTwoMonoliths());
            OnlyRaised(TheFinalLevel(), condition);

            // After a restart, the saved condition alone raises the same group when the level
            // loads.
            play.Restart().IntoLevel();
            FinalLevel final = TheFinalLevel();
            OnlyRaised(final, condition);
            // Each raised obstacle sits on a tile of the route that met the condition, so the same
            // way in is blocked next time.
            Assert.All(Obstacles(final)[(int) condition], o => Assert.Contains(o.position, Play.Tiles(route)));
        }

        [Fact]
        public void WithoutTheFirstStageSecretsTheConditionIsOnlyRecorded () {
            // Only the completed final level is seeded. The slimed condition is still stored, but
            // no intro is shown and its obstacles stay buried.
            Play play = Playing(Final, s => s.completedLevels.Add(Final));
            Run(play, SlimedRoute);
            Assert.Equal(FinalLevel.SecretObstacleRaiseCondition.FirstCarriageSlimed, Play.Find<Progress>().FinalLevelFirstConditionMet);
            Assert.False(Play.Find<Progress>().HasShownIntroForFinalLevelTwoMonoliths());
            Assert.True(Buried(TheFinalLevel().obstaclesForFirstCarriageSlimed));
        }

        [Fact]
        public void TheFinalLevelsFirstCompletionTakesItsTrainThroughItsOuterExitIntoTheCredits () {
            Play play = Playing(Final, null);
            // The locomotive and first carriage are captured before the run, so the Credits scene
            // can be checked to hold the very same instances.
            Locomotive locomotive = play.Level.GetPiece<Locomotive>();
            Carriage first = play.Level.GetComponent<FinalLevel>().firstCarriage;
            Run(play, SlimedRoute);
            play.Arrive("Credits", 40f);
            Credits credits = Play.Find<Credits>();
            Assert.Same(locomotive, credits.locomotive);
            Assert.Same(first, credits.carriages[0]);
            Assert.True(first.Slimy);
            // Only the third carriage slot is checked, for being deactivated, because the saved
            // final train has two carriages.
            Assert.False(credits.carriages[2].gameObject.activeSelf, "the saved final train has two carriages");
            Assert.Contains("train: LcC", play.player.Show());
            play.player.Click("Exit");
            play.Arrive("Level Select");
        }

        [Fact]
        public void TheFourMonolithStageEndsInTheSecretEnding () {
            // The seeded state has both earlier secrets, the two-monolith stage and two met
            // conditions: slimed first, then other.
            Play play = Playing(Final, s => {
                s.completedSecrets.AddRange(new[] { FirstStage, SecondStage });
                s.completedLevels.Add(Final);
                s.finalLevelStage = GameState.FinalLevelStage.CompletedTwoMonoliths;
                s.finalLevelFirstConditionMet = FinalLevel.SecretObstacleRaiseCondition.FirstCarriageSlimed;
                s.finalLevelSecondConditionMet = FinalLevel.SecretObstacleRaiseCondition.Other;
            });
            FinalLevel final = TheFinalLevel();
            Progress progress = Play.Find<Progress>();
            Assert.True(progress.HasShownIntroForFinalLevelFourMonoliths());
            Assert.True(Raised(final.obstaclesForFirstCarriageSlimed) && Raised(final.obstaclesForOther));
            // At this stage the credits track curve replaces the regular one before the run
            // starts.
            Assert.True(final.creditsTrackCurve.gameObject.activeSelf);
            Assert.False(final.regularTrackCurve.gameObject.activeSelf);
            Assert.Contains("displays: level-2-2 raised, level-2-2 raised", play.player.Show());

            // Play.Output captures what the run writes, so the achievement report can be matched
            // while the route is played.
            Assert.Contains("Completed achievement achievement_monolith", Play.Output(() => Run(play, OuterRoute)));
            Assert.True(progress.HasCompletedFinalLevelWithFourMonoliths());
            Assert.False(Play.Find<LevelUI>().returnToLevelSelect.gameObject.activeSelf);
            play.WaitUntil(() => play.player.Show().Contains("displays: gone, gone"));
            // Each secret-solution display's monolith must end within 0.01 units of its
            // warpFinalPosition.
            Assert.All(final.secretSolutionDisplays, d => Assert.True(Vector3.Distance(d.GetComponent<Monolith>().warpFinalPosition, d.GetComponent<Monolith>().monolith.localPosition) < 0.01f));
            Assert.All(final.obstaclesForOther, o => Assert.Equal("monolith_warp", Sound(o)));
            Assert.True(Play.Find<FatController>().Transitioning, "on to the credits");
        }
    }
}
