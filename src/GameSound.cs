/*
 * Keeps static, name-keyed caches of sound effects and background songs loaded through the game's
 * content manager, and plays them at one shared volume. A name must be loaded before it is played,
 * because playback indexes the dictionary directly and an unknown name throws
 * KeyNotFoundException. Effects played with mustStop go into a single tracked instance, which a
 * later mustStop play or StopSoundEffect cuts off. Other effects play without a handle. Songs go
 * through the global MediaPlayer and loop until StopBgm.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using System.IO;

namespace Ma.Game.LR {
    public class GameSound
    {
        /// <summary>
        /// 音量
        /// </summary>
        private static float _soundVolume = 0.5f;
        /// <summary>
        /// 音量　を取得または設定
        /// </summary>
        public static float Volume
        {
            get
            {
                return (_soundVolume);
            }
            // Only the field changes here; sounds already playing keep their level until the next
            // PlaySoundEffect or PlayBgm call reads it.
            set
            {
                _soundVolume = value;
            }
        }   // Volume

        public static void LoadSound(Microsoft.Xna.Framework.Game game, string contentsRoot, string seName)
        {
            // Removing the old entry first lets Add below succeed on a repeated name, so the
            // newest load replaces it.
            if (_soundEffects.ContainsKey(seName))
            {
                _soundEffects.Remove(seName);
            }

            // The asset path is contentsRoot, then SE, then seName, e.g. default/SE/StartingStage.
            SoundEffect content = game.Content.Load<SoundEffect>(Path.Combine(contentsRoot, "SE", seName));

            _soundEffects.Add(seName, content);
        }   // LoadSound

        public static void LoadBgm(Microsoft.Xna.Framework.Game game, string contentsRoot, string bgmName)
        {
            if (_bgms.ContainsKey(bgmName))
            {
                _bgms.Remove(bgmName);
            }

            Song content = game.Content.Load<Song>(Path.Combine(contentsRoot, "BGM", bgmName));

            _bgms.Add(bgmName, content);
        }   // LoadBgm

        public static void PlaySoundEffect(string seName)
        {
            _soundEffects[seName].Play(_soundVolume, 0.0f, 0.0f);
        }   // PlaySoundEffect

        public static void PlayBgm(string bgmName)
        {
            MediaPlayer.Volume = _soundVolume;
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(_bgms[bgmName]);
        }   // PlayBgm

        public static void StopBgm()
        {
            MediaPlayer.Stop();
        }   // StopBgm

        private static Dictionary<string, SoundEffect> _soundEffects = new Dictionary<string, SoundEffect>();
        private static Dictionary<string, Song> _bgms = new Dictionary<string, Song>();

        // Sound Effect のストップのため
        private static SoundEffectInstance _soundEffectInstance = null;

        public static void PlaySoundEffect(string seName, bool mustStop)
        {
            if (mustStop)
            {
                StopSoundEffect();
                // The previous tracked instance is stopped and disposed first, so only the newest
                // one can be stopped later.
                _soundEffectInstance = _soundEffects[seName].CreateInstance();
                _soundEffectInstance.Volume = _soundVolume;
                _soundEffectInstance.Pitch = 0.0f;
                _soundEffectInstance.Pan = 0.0f;
                _soundEffectInstance.Play();
            }
            else
            {
                PlaySoundEffect(seName);
            }
        }   // PlaySoundEffect

        public static void StopSoundEffect()
        {
            if (_soundEffectInstance != null)
            {
                _soundEffectInstance.Stop();
                // Clearing the field makes a second call do nothing.
                _soundEffectInstance.Dispose();
                _soundEffectInstance = null;
            }
        }   // StopSoundEffect
    }
}
