// Stats messages: what Logger queues while playing reaches the stats server (run in-process on a free port),
// and messages queued while the server is down are saved when the game goes to the background and go once it
// is up, after a restart.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using StatsServer;
using Xunit;

namespace Tests {
    public class StatsTests {
        // Logger's coroutine runs in game frames while WWW completes on a real thread: frames are stepped until
        // the condition holds, for at most this long in real time.
        static void UntilServerHas (Play play, Func<bool> condition, double seconds = 30) {
            Stopwatch clock = Stopwatch.StartNew();
            while(!condition() && clock.Elapsed.TotalSeconds < seconds) {
                play.player.Frame();
                Thread.Sleep(1);
            }
            Assert.True(condition(), "the stats server waited " + seconds + " s in vain");
        }

        static string LogFile () { return Directory.CreateDirectory(Play.NewFolder("stats")).FullName + "/stats.log"; }

        [Fact]
        public void PlayingALevelSendsNewUserOpenedAndCompletedWithItsSolution () {
            Server server = new Server();
            string log = LogFile();
            server.Start(0, log, echo: false);
            try {
                Play play = new Play(configure: s => s.statsUrl = "http://127.0.0.1:" + server.Port).IntoLevel();
                int level = Play.Find<Progress>().LastPlayed;
                play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1"));
                play.player.Tap("Play");
                UntilServerHas(play, () => server.Messages.Any(m => !m.NewUser && m.State == 1));

                StatsMessage[] messages = server.Messages;
                Assert.True(messages[0].NewUser);
                Assert.Equal("W", messages[0].Platform);
                string uid = Assert.Single(messages, m => m.NewUser).User;
                StatsMessage[] sent = messages.Where(m => !m.NewUser).ToArray();
                Assert.All(sent, m => Assert.Equal(uid, m.User));
                Assert.All(messages, m => Assert.Equal(6, m.Version));
                Assert.Equal(new[] { (level, 0), (level, 1) }, sent.Select(m => (m.Level, m.State)));
                Assert.Null(sent[0].Solution);
                Assert.False(string.IsNullOrEmpty(sent[1].Solution));
                Assert.Contains($"u={uid} l={level} s=1 v=6 a={sent[1].Solution}", File.ReadAllText(log));
                play.NoErrors();
            }
            finally {
                server.Stop();
            }
        }

        [Fact]
        public void MessagesQueuedWhileTheServerIsDownAreSavedInTheBackgroundAndGoAfterARestartOnceItIsUp () {
            Server server = new Server();
            server.Start(0, null, echo: false);
            int port = server.Port;
            server.Stop();

            Play play = new Play(configure: s => s.statsUrl = "http://127.0.0.1:" + port).IntoLevel();
            int level = Play.Find<Progress>().LastPlayed;
            play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1"));
            play.player.Tap("Play");
            play.Arrive("Level Select");
            play.player.Background();
            play = play.Restart();
            play.player.Tap("Space");

            server = new Server();
            server.Start(port, null, echo: false);
            try {
                // Only the saved queue holds the completion with its solution: a restart with a saved log queues nothing more.
                UntilServerHas(play, () => server.Messages.Any(m => m.Level == level && m.State == 1 && !string.IsNullOrEmpty(m.Solution)));
                StatsMessage[] messages = server.Messages;
                Assert.True(messages[0].NewUser);
                Assert.Equal(messages.Last(m => m.NewUser).User, messages.Last().User);
            }
            finally {
                server.Stop();
            }
        }
    }
}
