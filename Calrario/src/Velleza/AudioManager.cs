using System;
using System.Threading.Tasks;

namespace Velleza
{
    /// <summary>
    /// 에셋 오디오 파일을 캐시하고 재생, 정지 등의 컨트롤을 담당하는 오디오 매니저
    /// </summary>
    public static class AudioManager
    {
        static Map<String, SoundEffect> EffectCache = new Map<string, SoundEffect>();

        /// <summary>
        /// SFX 사용 가능 여부 확인
        /// </summary>
        public static Func<Boolean> SoundEffectsEnabledProvider;

        /// <summary>
        /// Music 사용 가능 여부 확인
        /// </summary>
        public static Func<Boolean> MusicEnabledProvider;

        /// <summary>
        /// Vibrate 사용 가능 여부 확인
        /// </summary>
        public static Func<Boolean> VibrateEnabledProvider;


        static String _currentMusic;
        static float _currentMusicVolume;
        static bool _currentMusicLooping;

        /// <summary>
        /// id에 해당하는 SFX 재생
        /// </summary>
        /// <param name="path">재생할 에셋 파일명</param>
        /// <param name="volume">볼륨</param>
        /// <returns></returns>
		public static async Task<SoundEffect> PlayEffect(string path, float volume = 1.0f)
        {
            // The special path "vibrate" is routed to Vibrate and obeys the vibration setting
            // instead of the sound setting.
            if (path == "vibrate") { Vibrate(); return null; }
            if (Platform.Paused || (SoundEffectsEnabledProvider != null && !SoundEffectsEnabledProvider())) return null;
            var effect = await GetEffect(path);

            effect?.Play(volume);
            return effect;
        }

        public static async Task<SoundEffect> GetEffect(string path)
        {
            // A missing key is expected to yield null here, which triggers the load below.
            var effect = EffectCache[path];
            if (effect == null)
            {
                effect = await Audio.LoadEffectAsync("sound/" + path);
                // Failed loads are not cached, so the next call for the same path retries the
                // load.
                if (effect != null)
                {
                    EffectCache[path] = effect;
                }
            }
            return effect;

        }
        /// <summary>
        /// id에 해당하는 BGM 재생
        /// </summary>
        /// <param name="path">재생할 에셋 음원 파일명</param>
        /// <param name="volume">볼륨</param>
        /// <param name="loop">루프 여부</param>
		public static void PlayMusic(string path, float volume, bool loop)
        {
            
            if (path == "vibrate") { Vibrate(); return; }
            Audio.StopMusic();
            // The track is remembered even when playback is suppressed below, so ResumeMusic can
            // start it later once music is enabled or the game unpauses.
            _currentMusic = "sound/" + path;
            _currentMusicLooping = loop;
            _currentMusicVolume = volume;
            if (Platform.Paused || (MusicEnabledProvider != null && !MusicEnabledProvider())) return;
            Audio.PlayMusic("sound/" + path, volume, loop);
        }

        /// <summary>
        /// BGM 일시정지
        /// </summary>
        public static void PauseMusic()
        {
            // Pausing only stops playback and keeps the remembered track, unlike StopMusic, which
            // clears it.
            Audio.StopMusic();
        }

        /// <summary>
        /// BGM 재개
        /// </summary>
        public static void ResumeMusic()
        {
            // Resume checks the music setting but not Platform.Paused, so it should be called
            // after unpausing.
            if (MusicEnabledProvider != null && !MusicEnabledProvider()) return;
            if (_currentMusic != null)
            {
                Audio.PlayMusic(_currentMusic, _currentMusicVolume,_currentMusicLooping);
            }

        }

        /// <summary>
        /// BGM 정지
        /// </summary>
        public static void StopMusic()
        {
            Audio.StopMusic();
            // Clearing the track makes a later ResumeMusic do nothing.
            _currentMusic = null;
        }

        /// <summary>
        /// 진동 발생
        /// </summary>
        public static void Vibrate()
        {
            if (Platform.Paused || (VibrateEnabledProvider != null && !VibrateEnabledProvider())) return;
            Device.Vibrate();
        }

    }
}
