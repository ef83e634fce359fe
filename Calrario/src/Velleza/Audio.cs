using System.Threading.Tasks;

namespace Velleza
{
    /// <summary>
    /// Sound output. This build has no audio device: effects are loaded from the assets and play
    /// silently, and music is not played.
    /// </summary>
    public static class Audio
    {
        /// <summary>
        /// Gives null when the asset is missing.
        /// </summary>
        public static Task<SoundEffect> LoadEffectAsync(string path)
        {
            return Task.FromResult(Asset.Load<byte[]>(path) != null ? new SoundEffect() : null);
        }

        public static void PlayMusic(string path, float volume, bool loop)
        {
        }

        public static void StopMusic()
        {
        }
    }
}
