/*
 * Shares one Game1 across the tests of the "game" collection and starts stages on its GameScreen.
 * A stage comes either from a given working folder or from a stagemap.xml written to a new
 * temporary folder. Stage loading reads the current directory, so StartStageIn changes to the
 * folder only for the StartStage call. Frames updates the GameScreen alone, not the other
 * components.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace Ma.Game.LR.Tests
{
    /// <summary>
    /// Game1 を 1 つ作り、その GameScreen にステージを読ませる（効果音もここで読み込まれる）テスト用の手段
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        internal readonly Play Play = new Play();

        public GameScreen Screen => Play.Screen<GameScreen>();

        public GameFixture()
        {
            // Stage 1 is started from the test's current directory when the fixture is built.
            Screen.StartStage(1);
        }

        /// <summary>指定したフォルダを作業フォルダにしてステージを始めます。</summary>
        public void StartStageIn(string folder, int stageNo = 1)
        {
            string saved = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                Screen.StartStage(stageNo);
            }
            finally
            {
                // This is done in finally so that a load which throws, as StageMapTests expects
                // for a bad contents folder, does not leave later tests in the wrong folder.
                Directory.SetCurrentDirectory(saved);
            }
        }

        /// <summary>行で与えたマップだけを持つ stagemap.xml を一時フォルダに書き、その 1 面を始めます。</summary>
        public void StartMap(params string[] rows)
        {
            string folder = NewFolder();
            // The rows become the text of a single map element for stage 1, one per line, wrapped
            // in the elements the loader reads.
            File.WriteAllText(Path.Combine(folder, "stagemap.xml"),
                "<maGame><staticData><stageMaps><map stage='1'>\n" + string.Join("\n", rows) + "\n</map></stageMaps></staticData></maGame>");
            StartStageIn(folder);
        }

        /// <summary>GameScreen を 1 フレーム更新します。</summary>
        public void Frames(int count)
        {
            // A new GameTime is passed each frame, and only the screen's Update runs.
            for (int i = 0; i < count; i++)
                Screen.Update(new GameTime());
        }

        public static string NewFolder()
        {
            // A GUID in the name makes a new, empty folder on every call.
            string folder = Path.Combine(Path.GetTempPath(), "tantan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>非公開のフィールドを読みます。</summary>
        public static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        public void Dispose() => Play.Dispose();
    }

    /// <summary>
    /// Every test class marked with this collection name gets the same fixture instance, so they
    /// all share one game and run one at a time.
    /// </summary>
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
