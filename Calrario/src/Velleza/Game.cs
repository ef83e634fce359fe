/*
 * Base class of empty lifecycle hooks for a game to override. BackPressed answers false unless
 * overridden.
 */
namespace Velleza
{
    public class Game
    {
        public virtual void Init() { }
        public virtual void Begin() { }
        public virtual void Resize() { }
        public virtual void Update() { }
        public virtual void Render() { }
        public virtual void Pause() { }
        public virtual void Resume() { }
        public virtual bool BackPressed() { return false; }

    }
}
