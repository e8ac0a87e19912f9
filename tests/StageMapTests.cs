/*
 * Loads stages into the shared GameScreen and reads its private map, runner and robot list by
 * reflection to check what loading produced. The cases are the shipped first stage, a stage number
 * absent from the file, a contents attribute naming the content folder, and a missing
 * stagemap.xml. The missing-file case puts a notepad script first on PATH, then checks the error
 * log and the file handed to that program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Ma.Game.Action.Logic;
using Ma.Game.Action.Logic.LodeRunner;
using Xunit;

namespace Ma.Game.LR.Tests
{
    /// <summary>
    /// GameScreen.LoadStageMap が stagemap.xml からステージを読むテスト
    /// </summary>
    [Collection("game")]
    public class StageMapTests
    {
        private readonly GameFixture _game;

        public StageMapTests(GameFixture game)
        {
            _game = game;
        }

        private BlockMap<Block> Map => GameFixture.Field<BlockMap<Block>>(_game.Screen, "_stageMap");

        private SpriteCharacter Runner => GameFixture.Field<SpriteCharacter>(_game.Screen, "_runner");

        private List<RobotCharacter> Robots => GameFixture.Field<List<RobotCharacter>>(_game.Screen, "_robots");

        [Fact]
        public void ShippedStageLoadsBlocksItemsRunnerAndRobots()
        {
            // The build output folder becomes the working folder, so the stagemap.xml found there
            // is read.
            _game.StartStageIn(AppContext.BaseDirectory, 1);

            Assert.Equal(26, Map.XLength);
            Assert.Equal(14, Map.YLength);
            // The runner and robot start on their cells, and the robot's cell reads Blank, so the
            // characters are not written into the map.
            Assert.Equal((2.0, 11.0), (Runner.Position.X, Runner.Position.Y));
            Assert.Equal((18.0, 11.0), (Robots[0].Position.X, Robots[0].Position.Y));
            Assert.Single(Robots);
            Assert.Equal(Block.Concrete, Map[0, 0]);
            Assert.Equal(Block.Bric, Map[1, 4]);
            Assert.Equal(Block.Ladder, Map[3, 3]);
            Assert.Equal(Block.Bar, Map[9, 7]);
            Assert.Equal(Block.Pitfall, Map[11, 4]);
            Assert.Equal(Block.ExtraLadder, Map[24, 0]);
            Assert.Equal(Block.Gold, Map[2, 3]);
            Assert.Equal(Block.Blank, Map[18, 11]);
            // Items are read from the item layer with GetItem, not with the indexer.
            Assert.Equal(Block.AllBricDigger, Map.GetItem(15, 11));
            Assert.Equal(Block.RunnerRunningSpeedUp, Map.GetItem(10, 11));
            Assert.Equal(Block.RunnerDigSpeedUp, Map.GetItem(21, 5));
            Assert.Equal(Block.RobotSpeedDown, Map.GetItem(21, 7));
            Assert.Equal(GameScreen.PlayStatus.Playing, _game.Screen.Status);
        }

        [Fact]
        public void StageMissingFromFilePlaysBuiltInMap()
        {
            _game.StartStageIn(AppContext.BaseDirectory, 3);

            AssertBuiltInMap();
        }

        [Fact]
        public void ContentsAttributeIsTakenAsContentFolder()
        {
            string folder = GameFixture.NewFolder();
            File.WriteAllText(Path.Combine(folder, "stagemap.xml"),
                "<maGame><staticData><stageMaps><map stage='1' contents='nowhere'>2092</map></stageMaps></staticData></maGame>");

            // The thrown message names nowhere/Sprites, which shows the attribute became the
            // content folder; the fixture still restores the working folder after the throw.
            var e = Assert.Throws<ContentLoadException>(() => _game.StartStageIn(folder));
            Assert.Contains(Path.Combine("nowhere", "Sprites"), e.Message);
        }

        [Fact]
        public void MissingStageFileIsLoggedShownWithNotepadAndBuiltInMapIsPlayed()
        {
            // 渡されたファイルを写し取るだけの notepad を PATH の先頭に置く
            string folder = GameFixture.NewFolder();
            string notepad = Path.Combine(folder, "notepad");
            // The script copies the file passed as its first argument to shown.txt, relative to
            // the folder it runs in.
            File.WriteAllText(notepad, "#!/bin/sh\ncp \"$1\" shown.txt\n");
            // Setting the Unix file mode makes the script executable, so this test needs a system
            // with /bin/sh.
            File.SetUnixFileMode(notepad, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            // On this system PATH entries are separated by ':', and putting the folder first means
            // this notepad is found before any other.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                _game.StartStageIn(folder);
            }
            finally
            {
                // PATH is restored even if starting the stage throws.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            AssertBuiltInMap();
            // ErrorLog.txt is written in the working folder during loading.
            Assert.Contains("Unable to load stage map.", File.ReadAllText(Path.Combine(folder, "ErrorLog.txt")));
            string shown = Path.Combine(folder, "shown.txt");
            // Notepad may still be running when StartStageIn returns, so the test waits up to 100
            // times 50 ms, five seconds in all, for shown.txt.
            for (int i = 0; i < 100 && !File.Exists(shown); i++)
                Thread.Sleep(50);
            Assert.Contains("FileNotFoundException", File.ReadAllText(shown));
        }

        private void AssertBuiltInMap()
        {
            // The built-in map is 31 by 14 with the runner at (28,1) and no robots, and it starts
            // in Playing.
            Assert.Equal(31, Map.XLength);
            Assert.Equal(14, Map.YLength);
            Assert.Equal((28.0, 1.0), (Runner.Position.X, Runner.Position.Y));
            Assert.Empty(Robots);
            Assert.Equal(GameScreen.PlayStatus.Playing, _game.Screen.Status);
        }
    }
}
