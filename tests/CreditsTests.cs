// The credits, played from the example's input: from the options menu with the train running under the camera,
// and back to the level select by the exit button, by Cancel and when the last page is done; the saved final
// train, the driver gone after the four-monolith ending, and the warp when a level's train comes in.
using System;
using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;
using CarriageState = GameState.FinalTrainCarriageState;

namespace Tests {
    public class CreditsTests {
        // The options menu's credits button, under About.
        static void IntoCredits (Play play) {
            foreach(string name in new[] { "Menu", "About", "Credits" }) {
                play.player.Click(name);
                play.player.Wait(1.5f);
            }
            play.Arrive("Credits");
        }

        [Fact]
        public void FromTheMenuTheTrainRunsUnderTheCameraUntilExitCancelOrTheLastPage () {
            Play play = Play.AtLevelSelect();
            IntoCredits(play);
            MoveTrainAlongSpline move = Play.Find<MoveTrainAlongSpline>();
            Camera camera = Camera.main;
            Assert.Equal("Credits Camera", camera.name);
            Vector3 train = move.locomotive.transform.position, view = camera.transform.position;
            play.player.Wait(2f);
            Assert.Equal(TrainState.Moving, move.state);
            Assert.True(Vector3.Distance(train, move.locomotive.transform.position) > 3f);
            Assert.True(Vector3.Distance(view, camera.transform.position) > 3f);
            Assert.True(Vector2.Distance(camera.WorldToScreenPoint(move.locomotive.transform.position), new Vector2(Screen.width, Screen.height) / 2f) < 1f);
            Assert.Contains("train: LCCC at", play.player.Show());

            play.player.Click("Exit");
            play.Arrive("Level Select");
            Assert.Equal("Level Select Camera", Camera.main.name);
            Assert.Null(Play.Find<Credits>());

            IntoCredits(play);
            play.player.Tap("Cancel");
            play.Arrive("Level Select");

            IntoCredits(play);
            FadeBetweenCredits pages = Play.Find<FadeBetweenCredits>();
            play.WaitUntil(() => pages.credits[pages.credits.Length - 1].alpha == 1f);
            Assert.Equal("Credits", Play.Find<FatController>().Scene);
            play.Arrive("Level Select");
            play.NoErrors();
        }

        [Fact]
        public void OpenedOnTheTitleScreenTheCreditsTakeItsPlace () {
            Play play = Play.AtLevelSelect();
            Play.Find<FatController>().ShowTitleScreen();
            play.Arrive(null);
            Play.Find<FatController>().ShowCredits();
            play.Arrive("Credits");
            Assert.DoesNotContain("Press any key", play.player.Show());
        }

        [Fact]
        public void TheSavedFinalTrainShowsWithoutTheDriverAfterTheFourMonolithsAndALevelsTrainWarps () {
            Play play = Play.AtLevelSelect(s => {
                s.finalTrain = new List<CarriageState> { CarriageState.ShownAndSlimed, CarriageState.Hidden, CarriageState.Shown };
                s.finalLevelStage = GameState.FinalLevelStage.CompletedFourMonoliths;
            });
            IntoCredits(play);
            Credits credits = Play.Find<Credits>();
            Assert.True(credits.carriages[0].Slimy && !credits.carriages[2].Slimy);
            Assert.False(credits.carriages[1].gameObject.activeSelf);
            Assert.False(credits.locomotive.driver.gameObject.activeSelf);
            Assert.Contains("train: LcC (no driver) at", play.player.Show());
            play.NoErrors();

            // The final level's secret ending hands its train over with the warp: it runs on the credits track,
            // the carriage it lacks stays hidden, and the whole train warps away.
            play = new Play().IntoLevel();
            Train train = Play.Find<Simulator>().Trains[0];
            Locomotive locomotive = train.locomotive;
            Carriage[] carriages = train.carriages.ToArray();
            Credits.warp = true;
            Play.Find<Game>().GoingToShowCredits();
            play.WaitUntil(() => Play.Find<Credits>() != null);
            credits = Play.Find<Credits>();
            Assert.Same(locomotive, credits.locomotive);
            Assert.Same(locomotive, Play.Find<MoveTrainAlongSpline>().locomotive);
            Assert.False(Credits.warp);
            play.player.Wait(1f);
            Assert.Equal(carriages, Array.FindAll(credits.carriages, c => c.gameObject.activeSelf));
            Assert.True(Vector3.Distance(credits.transform.position, locomotive.transform.position) < 6f);
            play.WaitUntil(() => locomotive.transform.localScale.x > 0f && locomotive.transform.localScale.x < 0.3f, 10f);
            play.WaitUntil(() => !locomotive.gameObject.activeSelf && Array.TrueForAll(credits.carriages, c => !c.gameObject.activeSelf), 10f);
            Assert.Equal(credits.warpFinalScale, locomotive.transform.localScale);
            Assert.Equal("train_warp", credits.GetComponent<AudioSource>().lastOneShot.name);
            play.NoErrors();
        }
    }
}
