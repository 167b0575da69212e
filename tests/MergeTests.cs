// The rules of GameState.MergeIn and ProfilesState.MergeIn.
using System;
using System.Collections.Generic;
using Xunit;

namespace Tests {
    /// <summary>
    /// Each test builds a local state and a second copy by hand, calls MergeIn on the local one and
    /// checks the returned result and the fields the merge changed or left alone.
    /// </summary>
    public class MergeTests {
        /// <summary>
        /// Sets only id and modified; the tests add to completedLevels, ignored and the other
        /// collections directly, so these start as empty collections rather than null.
        /// </summary>
        static GameState State (long id, DateTime modified) {
            return new GameState { id = id, modified = modified };
        }

        /// <summary>
        /// Only the order matters: early is older than late, and that decides which copy counts as
        /// newer.
        /// </summary>
        static readonly DateTime early = new DateTime(2020, 1, 1), late = new DateTime(2021, 1, 1);

        [Fact]
        public void GameStateIgnoresNullAndIgnoredCopies () {
            // A null copy and a copy whose id is in local.ignored both give Ignore, and Ignore
            // leaves local untouched: level 3 from the ignored copy never reaches completedLevels.
            GameState local = State(5, early);
            Assert.Equal(GameState.MergeResult.Ignore, local.MergeIn(null));
            local.ignored.Add(7);
            GameState other = State(7, late);
            other.completedLevels.Add(3);
            Assert.Equal(GameState.MergeResult.Ignore, local.MergeIn(other));
            Assert.Empty(local.completedLevels);
        }

        [Fact]
        public void GameStateIsReplacedByACopyThatIgnoresIt () {
            // Local is the newer copy here, yet other lists local's id 5 in its ignored list, and
            // that alone makes the result Replace.
            GameState local = State(5, late);
            local.completedLevels.Add(1);
            local.ignored.Add(2);
            GameState other = State(7, early);
            other.ignored.Add(5);
            other.completedLevels.Add(4);
            other.finalLevelStage = GameState.FinalLevelStage.TwoMonoliths;
            Assert.Equal(GameState.MergeResult.Replace, local.MergeIn(other));
            Assert.Equal(7, local.id);
            Assert.Equal(new List<int> { 4 }, local.completedLevels);
            Assert.Equal(GameState.FinalLevelStage.TwoMonoliths, local.finalLevelStage);
            // Replace takes the copy's id, levels and stage but joins the ignored lists, local
            // entries first: 2, then 5.
            Assert.Equal(new List<long> { 2, 5 }, local.ignored);
        }

        [Fact]
        public void GameStateMergeUnionsListsAndKeepsTheNewerAndFurther () {
            GameState local = State(500, early);
            local.completedLevels.AddRange(new[] { 1, 2 });
            local.lastPlayed = 2;
            local.finalLevelStage = GameState.FinalLevelStage.FourMonoliths;
            local.finalLevelFirstConditionMet = FinalLevel.SecretObstacleRaiseCondition.None;
            local.finalLevelSecondConditionMet = FinalLevel.SecretObstacleRaiseCondition.FirstCarriageSlimed;
            local.levelStates["a"] = new LevelState { id = 1, modified = late };
            local.levelStates["b"] = new LevelState { id = 1, modified = early };

            GameState other = State(300, late);
            other.completedLevels.AddRange(new[] { 2, 5 });
            other.lastPlayed = 5;
            other.unlockAllLevels = true;
            other.finalLevelStage = GameState.FinalLevelStage.TwoMonoliths;
            other.finalLevelFirstConditionMet = FinalLevel.SecretObstacleRaiseCondition.Other;
            other.finalLevelSecondConditionMet = FinalLevel.SecretObstacleRaiseCondition.Other;
            LevelState olderA = new LevelState { id = 2, modified = early }, newerB = new LevelState { id = 2, modified = late };
            other.levelStates["a"] = olderA;
            other.levelStates["b"] = newerB;

            // Ids 500 and 300 differ and neither ignores the other, so the two are merged; the
            // copy is newer, so its id 300 wins and the old 500 goes into merged.
            Assert.Equal(GameState.MergeResult.Merge, local.MergeIn(other));
            Assert.Equal(300, local.id);
            Assert.Equal(new List<long> { 500 }, local.merged);
            // Union without duplicates in local order: 1 and 2 from local, then 5, with the shared
            // 2 kept once.
            Assert.Equal(new List<int> { 1, 2, 5 }, local.completedLevels);
            Assert.Equal(5, local.lastPlayed);
            Assert.True(local.unlockAllLevels);
            // FourMonoliths is kept over the copy's TwoMonoliths; a local None condition gives way
            // to Other, while a local FirstCarriageSlimed is kept against Other.
            Assert.Equal(GameState.FinalLevelStage.FourMonoliths, local.finalLevelStage);
            Assert.Equal(FinalLevel.SecretObstacleRaiseCondition.Other, local.finalLevelFirstConditionMet);
            Assert.Equal(FinalLevel.SecretObstacleRaiseCondition.FirstCarriageSlimed, local.finalLevelSecondConditionMet);
            // Per level key the newer entry wins: a keeps local's late entry, and b takes the
            // copy's late object itself.
            Assert.NotSame(olderA, local.levelStates["a"]);
            Assert.Same(newerB, local.levelStates["b"]);
        }

        [Fact]
        public void GameStateKeepsLocalLastPlayedWhenTheCopyIsNotNewer () {
            GameState local = State(5, late);
            local.lastPlayed = 1;
            GameState other = State(5, late);
            other.lastPlayed = 4;
            // The same id and the same modified time still merge rather than ignore; with no
            // strictly newer copy the local lastPlayed 1 stays, and merged stays empty because no
            // id changed.
            Assert.Equal(GameState.MergeResult.Merge, local.MergeIn(other));
            Assert.Equal(1, local.lastPlayed);
            Assert.Empty(local.merged);
        }

        [Fact]
        public void ProfilesMergeTakesNewerEntriesAndAddsUnknownOnes () {
            Profiles.ProfilesState local = new Profiles.ProfilesState();
            local.profiles.Add(new Profiles.Profile("profile_1", "1/6", early));
            local.profiles.Add(new Profiles.Profile("profile_2", "2/6", late));
            Profiles.ProfilesState other = new Profiles.ProfilesState();
            Profiles.Profile newer = new Profiles.Profile("profile_1", "4/6", late) { fresh = false };
            Profiles.Profile older = new Profiles.Profile("profile_2", "0/6", early);
            Profiles.Profile unknown = new Profiles.Profile("profile_3", "3/6", early);
            other.profiles.AddRange(new[] { newer, older, unknown });

            Assert.False(local.MergeIn(null));
            // MergeIn returns whether anything changed; profiles match by name, the newer
            // profile_1 replaces description and fresh, the older profile_2 is skipped and the
            // unknown profile_3 is appended as the same object.
            Assert.True(local.MergeIn(other));
            Assert.Equal("4/6", local.profiles[0].description);
            Assert.False(local.profiles[0].fresh);
            Assert.Equal("2/6", local.profiles[1].description);
            Assert.Same(unknown, local.profiles[2]);

            Profiles.ProfilesState same = new Profiles.ProfilesState();
            same.profiles.Add(new Profiles.Profile("profile_2", "9/6", late));
            Assert.False(local.MergeIn(same), "a tie keeps the local entry");
        }
    }
}
