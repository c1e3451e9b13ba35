using System;
using System.Linq;
using System.Threading.Tasks;

namespace velleza {
    // audio manager helper playing sounds from the sound folder. Sound effects are loaded
	// asynchronously once, then kept in a memory cache for the next calls. Music settings
	// are remembered so the current music can be resumed.
	public static class AudioManager {
        private static Map<string, SoundEffect> EffectCache = new Map<string, SoundEffect>();

        // functions used to determine if effects or music should be played
        public static Func<bool> SoundEffectsEnabledProvider;
        public static Func<bool> MusicEnabledProvider;
        public static Func<bool> VibrateEnabledProvider;
        private static string _currentMusic;
        private static float _currentMusicVolume;
        private static bool _currentMusicLooping;

        /// <summary>
        /// The path "vibrate" only vibrates and returns null. Otherwise the result is null when
        /// paused, when effects are off, or when loading fails.
        /// </summary>
        public async static Task<SoundEffect> PlayEffect(string path, float volume=1) {
			if (path == "vibrate") {
                Vibrate();
                return null;
            }
            if (Platform.Paused || (SoundEffectsEnabledProvider!=null && !SoundEffectsEnabledProvider()))
                return null;

            var effect = await GetEffect(path);
            effect?.Play(volume, false, 1, 0);
            return effect;
        }


        public async static Task<SoundEffect> GetEffect(string path) {
            // A null result means not cached yet. Failed loads are not stored, so the next call
            // tries again.
            var effect = EffectCache[path];
            if (effect == null) {
                effect = await Audio.LoadEffectAsync("sound/" + path);
                if (effect != null) {
                    EffectCache[path] = effect;
                }
            }
            return effect;
        }

        /// <summary>
        /// The path, volume and loop flag are stored before the paused or disabled check, so
        /// ResumeMusic can start the track later.
        /// </summary>
        public static void PlayMusic(string path, float volume, bool loop) {
			if (path == "vibrate") {
                Vibrate();
                return;
            }
            // Any current music stops even when the new track is not started.
            Audio.StopMusic();
            _currentMusic = "sound/" + path;
            _currentMusicLooping = loop;
            _currentMusicVolume = volume;
            if (Platform.Paused || (MusicEnabledProvider != null && !MusicEnabledProvider()))
                return;

            Audio.PlayMusic("sound/" + path, volume, loop);
        }

        public static void PauseMusic() {
            // Keeps _currentMusic, so ResumeMusic can restart the same track.
            Audio.StopMusic();
        }

        // essentially call start music to resume playback
        public static void ResumeMusic() {
            // Only the music setting is checked here, not Platform.Paused.
            if (MusicEnabledProvider != null && !MusicEnabledProvider())
                return;

            if (_currentMusic != null) {
                Audio.PlayMusic(_currentMusic, _currentMusicVolume, _currentMusicLooping);
            }
        }

        public static void StopMusic() {
            Audio.StopMusic();
            // Clearing the path makes a later ResumeMusic do nothing.
            _currentMusic = null;
        }

        public static void Vibrate() {
            if (Platform.Paused || (VibrateEnabledProvider != null && !VibrateEnabledProvider()))
                return;
            Device.Vibrate();
        }

    }
}
