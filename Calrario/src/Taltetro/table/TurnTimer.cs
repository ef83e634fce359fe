/*
 * Each frame while visible, feeds the table model's timer ratio into bindings for a colour, the
 * ratio and an x offset. It also shows the particle and plays the out-of-time sound once when
 * under 3000 remain. Hiding turns the particle off and re-arms the sound.
 */
using System;
using Calrario.Model;
using Calrario.Module;
using Velleza;

namespace Taltetro.Table
{
    public class TurnTimer : UISprite, IBindingContext
    {
        private float Ratio;

        public Image MASK;
        public string Colors { get; set; } = "#44fd3c,#fee846,#ff3d3d";
        private string[] ColorArray;

        public Binding TimerColor = new Binding();
        public Binding TimerRatio = new Binding();
        public Binding TimerX = new Binding();

        public ParticleSprite TIMERPARTICLE;

        private bool _soundEffectPlayed;

        private int _lastWidth;

        public override void Init()
        {
            base.Init();
            // Colors must hold at least three comma-separated entries, because the code below
            // indexes up to ColorArray[2].
            ColorArray = Colors.Split(",");
            TimerColor.Value = ColorArray[0];
        }

        public override void UpdateBehaviours(float time, bool isParentVisible)
        {
            base.UpdateBehaviours(time, isParentVisible && Visible);

            if (!Visible)
            {
                _soundEffectPlayed = false;

                if (TIMERPARTICLE != null)
                {
                    TIMERPARTICLE.Active = false;
                    TIMERPARTICLE.Visible = false;
                }

                return;
            }

            float ratio = GlobalModel.tableModel.TimerRatio;

            if (ratio < 0 || ratio > 1)
            {
                return;
            }

            // Example: ratio 0.3 picks the first colour, 0.5 the second, and 0.65 or above the
            // third.
            TimerColor.Value = ratio <= 0.4f ? ColorArray[0] : ratio < 0.65f ? ColorArray[1] : ColorArray[2];
            TimerRatio.Value = ratio;

            int newWidth = (int) (Width * (1 - ratio));

            // The binding is written only when the whole-number width changes; _lastWidth starts
            // at 0, so an initial width of 0 is not written.
            if (newWidth != _lastWidth)
            {
                TimerX.Value = _lastWidth = newWidth;
            }

            if (TIMERPARTICLE != null)
            {
                TIMERPARTICLE.Visible = TIMERPARTICLE.Active = true;
            }

            if (!_soundEffectPlayed && GlobalModel.tableModel.TimerRemaining < 3000)
            {
                _soundEffectPlayed = true;
                Audio.OutOfTime();
            }
        }
    }
}
