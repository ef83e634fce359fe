/*
 * Keeps one muted flag as static state, so every caller shares the same value without creating an
 * instance. The setter assigns only when the new value differs from the one stored.
 */
namespace Velleza
{
    
    
    public class MusicManager 
    {
        private static bool _muted;

        public static bool Muted
        {
            get
            {
                return _muted;
            }
            set
            {
                if (value != _muted)
                {
                    _muted = value;
                }
            }
        }

        private static string _currentId;
        private static bool _currentIsLooping = false;

        public static void play(string id, bool loop = true)
        {
        }

        public static void stop()
        {
        }

        public static void setVolume(float volume)
        {
        }

    }
}
