// Achievements: completing every enabled level of a pack reports that pack's achievement, all packs the
// all-packs one; without Steam they are only logged, and what was earned before Steam came up is reported
// once it is up.
using UnityEngine;
using Xunit;

namespace Tests {
    public class AchievementTests {
        /// <summary>
        /// Starts at the given level with the listed levels already completed and Steam on or off.
        /// It then draws the route, presses Play and waits up to 30 seconds for the simulator to
        /// finish.
        /// </summary>
        static Play Complete (int level, string route, int[] completed, bool steam) {
            Play play = new Play(level: level, progress: s => s.completedLevels.AddRange(completed), configure: s => s.steam = steam).IntoLevel();
            play.player.Drag(Play.Tiles(route));
            play.player.Tap("Play");
            play.WaitUntil(() => Play.Find<Simulator>().Complete, 30f);
            return play;
        }

        [Fact]
        public void WithSteamRunningThePackAndAllPacksAreSetAndStored () {
            // Levels 0, 1, 3, 4 and 5 are done, so finishing level 2 completes the first pack and
            // with it every pack; each achievement is set and then stored.
            string output = Play.Output(() => Complete(2, PlayTests.PassengersRoute, new[] { 0, 1, 3, 4, 5 }, true));
            Assert.Contains("[steam] SetAchievement ACH_PACK_1\n[steam] StoreStats", output);
            Assert.Contains("[steam] SetAchievement ACH_ALL_PACKS\n[steam] StoreStats", output);
        }

        [Fact]
        public void WithoutSteamAnAchievementIsOnlyLogged () {
            // With 3 and 4 done, finishing 5 completes the second pack only, so the all-packs
            // achievement must not appear.
            string output = Play.Output(() => Complete(5, SecretTests.SlimedRoute, new[] { 3, 4 }, false));
            Assert.Contains("Completed achievement achievement_perseus", output);
            Assert.DoesNotContain("achievement_cosmos", output);
            Assert.DoesNotContain("[steam]", output);
        }

        [Fact]
        public void WhatWasEarnedBeforeSteamCameUpIsReportedOnceItIsUp () {
            Play play = null;
            string before = Play.Output(() => {
                // The whole second pack is completed on load while Steam is not running, and two
                // seconds pass with no Steam call.
                play = new Play(level: 5, progress: s => s.completedLevels.AddRange(new[] { 3, 4, 5 })).IntoLevel();
                play.player.Wait(2f);
            });
            Assert.DoesNotContain("[steam]", before);
            string after = Play.Output(() => {
                // Once the flag turns on mid-run, the earned pack is reported within 1.5 seconds;
                // the first pack, never completed, is not.
                Steamworks.SteamAPI.running = true;
                play.player.Wait(1.5f);
            });
            Assert.Contains("[steam] SetAchievement ACH_PACK_2", after);
            Assert.DoesNotContain("ACH_PACK_1", after);
        }
    }
}
