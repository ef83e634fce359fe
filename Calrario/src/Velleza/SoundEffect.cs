namespace Velleza
{
    /// <summary>
    /// A loaded sound effect (see Audio.LoadEffectAsync); with no audio device it plays silently.
    /// </summary>
    public class SoundEffect
    {
        public void Play(float volume)
        {
        }
    }
}
