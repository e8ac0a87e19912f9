/*
 * Runs a real Game1 one frame at a time without a fixed time step. Keys are fed by editing the
 * list that Keyboard.GetState reads, reached by reflection. Screens are found among the game's
 * components by type, and exactly one of each is expected. Shows means enabled and visible.
 * Drawing is skipped after the title unless DrawAll is set, and Exiting reads the platform's
 * private exit flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ma.Game.LR.Tests
{
    /// <summary>
    /// Program.Main と同じく Game1 を作り、1 フレームずつ進めてキーを与えるテスト用の手段
    /// </summary>
    internal sealed class Play : IDisposable
    {
        public readonly Game1 Game = new Game1();

        /// <summary>タイトル画面以外も描画するか（描画はソフトウェア描画で遅いため通常は省く）</summary>
        public bool DrawAll;

        public Play()
        {
            Game.IsFixedTimeStep = false;
            // One frame is run at construction so that the screen components exist before
            // Screen<T> is called.
            Game.RunOneFrame();
        }

        /// <summary>SDL の入力処理がキーを書き込むリスト（Keyboard.GetState() が読む）</summary>
        public static List<Keys> Keys =>
            (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Single throws if a screen type is absent or present more than once.
        /// </summary>
        public T Screen<T>() => Game.Components.OfType<T>().Single();

        public bool Shows<T>() where T : DrawableGameComponent => Screen<T>().Enabled && Screen<T>().Visible;

        /// <summary>Exit() が呼ばれ、プラットフォームが終了に向かっているか</summary>
        public bool Exiting
        {
            get
            {
                object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
                return 0 < (int)platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(platform);
            }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // SuppressDraw skips only the next Draw, so it is asked for again before every
                // frame.
                if (!DrawAll && !Shows<TitleScreen>())
                    Game.SuppressDraw();
                Game.RunOneFrame();
            }
        }

        /// <summary>条件が成り立つまで（最大 max フレーム）進めます。</summary>
        public bool Until(Func<bool> condition, int max = 3000)
        {
            // The condition is checked once more after the loop, so the result reflects the last
            // frame whether or not max was reached.
            for (int i = 0; i < max && !condition(); i++)
                Frames(1);
            return condition();
        }

        /// <summary>タイトルの演出が終わり、キーが離されたフレームをタイトル画面が見るまで（キーを受け付けるまで）進めます。</summary>
        public void PastTitleVideo()
        {
            // With no real frame limit, this loops until the title screen's private flag becomes
            // true.
            Until(() => GameFixture.Field<bool>(Screen<TitleScreen>(), "_prevEscapeUpped"), int.MaxValue);
        }

        public static void Hold(Keys key) => Keys.Add(key);

        /// <summary>
        /// RemoveAll drops every copy, so a key held twice is released in one call.
        /// </summary>
        public static void Release(Keys key) => Keys.RemoveAll(k => k == key);

        /// <summary>キーを数フレーム押して離します。</summary>
        public void Press(Keys key, int frames = 2)
        {
            // Holds the key for two frames by default, then releases it and runs one more frame so
            // the release is seen before the next key.
            Hold(key);
            Frames(frames);
            Release(key);
            Frames(1);
        }

        public void Dispose()
        {
            // Clearing the static key list stops a held key from carrying over into the next test.
            Keys.Clear();
            Game.Dispose();
        }
    }
}
