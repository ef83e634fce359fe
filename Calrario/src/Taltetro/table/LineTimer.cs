/*
 * Each frame, recolours a fill bar and its optional glow from the table model's timer ratio and
 * shortens the fill as the ratio grows. Ratios outside 0 to 1 leave both unchanged.
 */
using Calrario.Model;
using Calrario.Module;
using Velleza;

namespace Taltetro.Table
{
    public class LineTimer : UISprite, IBindingContext
    {
        private static readonly float[,] _GRADIENT = new float[,] {{74, 222, 101}, {255, 210, 0}, {254, 60, 60}};
        private float Ratio;

        public Fill TIMERFILL;
        public Image TIMERGLOW;

        public override void UpdateBehaviours(float time, bool isParentVisible)
        {
            base.UpdateBehaviours(time, isParentVisible && Visible);

            float ratio = Ratio = GlobalModel.tableModel.TimerRatio;

            if (ratio < 0 || ratio > 1)
            {
                return;
            }

            // The first half of the ratio blends gradient stop 0 into stop 1, and the second half
            // blends stop 1 into stop 2. Example: ratio 0.75 gives subRatio 0.25, so r = 255 +
            // (254 - 255) * 0.5 truncates to 254, g to 135 and b to 30.
            int i = ratio < 0.5 ? 0 : 1;
            int j = i + 1;
            float subRatio = ratio;

            if (subRatio >= 0.5f)
            {
                subRatio -= 0.5f;
            }

            int r = (int) (_GRADIENT[i, 0] + (_GRADIENT[j, 0] - _GRADIENT[i, 0]) * subRatio / 0.5f);
            int g = (int) (_GRADIENT[i, 1] + (_GRADIENT[j, 1] - _GRADIENT[i, 1]) * subRatio / 0.5f);
            int b = (int) (_GRADIENT[i, 2] + (_GRADIENT[j, 2] - _GRADIENT[i, 2]) * subRatio / 0.5f);

            // The fill gets a full alpha byte; the glow colour has zero there.
            TIMERFILL.Color = (uint) (0xFF000000 + (r << 16) | g << 8 | b);

            if (TIMERGLOW != null)
            {
                TIMERGLOW.Color = (uint) (r <<16 | g << 8 | b);   
            }

            TIMERFILL.Width = Width * (1 - Ratio);
        }
    }
}
