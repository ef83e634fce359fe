/*
 * Moves one particle system of the parent ParticleSprite in a straight line from Source to Target
 * over Duration.
 */
namespace Velleza
{
    public class ParticleSystemMoveBehaviour : Behaviour
    {
        public Point2D Source;
        public Point2D Target;
        public float Duration = 1000f;

        public int System;

        private ParticleSprite.ParticleSystem Sys;
      
        public override void Init()
        {
            base.Init();
            // Parent must be a ParticleSprite, and System must be a valid index into its Systems.
            Sys = (Parent as ParticleSprite).Systems[System];
            Sys.Position = new ParticleSprite.ParticleVec2(Source.x, Source.y);
        }
        
        public override bool Update(float time)
        {
            if (Sys == null || time > Duration) return false;
            // Progress is linear: time 250 of 1000 places it a quarter of the way, and past
            // Duration the behaviour returns false.
            float perc = time / Duration;

            Sys.Position.X = Source.x + (Target.x - Source.x) * perc;
            Sys.Position.Y = Source.y + (Target.y - Source.y) * perc;
            return true;
        }
    }

}
