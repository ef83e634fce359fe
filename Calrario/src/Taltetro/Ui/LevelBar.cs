/*
 * Level display bar: SetValues puts a level into the static Level binding and sizes the static
 * THUMB to the matching percentage. Refresh opens the XP level-up layout once the summary model
 * holds both old and new data. THUMB must be set before Init, because Init calls SetValues.
 */
using System.Dynamic;
using Calrario;
using Calrario.Model;
using Velleza;
using Velleza.Plugin.Billing;

namespace Taltetro.Ui
{
    public class LevelBar : Group2D
    {
        public static Image THUMB;

        public static Binding Level = new Binding();

        public static Binding NewLevel = new Binding();

        public static int Min = 5;
        public static int Max = 200;

        public override void Init() {
            SetValues();
        }

        public void SetValues(bool forced = false) {
                if (forced) {
                    Level.Value = GlobalModel.myLevelId;
                    // Width is the percent of Max, clamped to Min..Max: 40% gives 80, and 1% gives
                    // 2, which is raised to 5.
                    THUMB.Width = Mathf.Clamp((GlobalModel.levelPercent * Max / 100), Min, Max);
                }
                else {
                    Level.Value = model.SummaryModel.OldLevel;
                    THUMB.Width = Mathf.Clamp((model.SummaryModel.OldPercent * Max / 100), Min, Max);
                }
            
        }

        public void Refresh()
        {
            if (model.SummaryModel.Ready) {
                var sprite = XmlLoader.loadFromAsset("layout/lobby/level.xp.up.xml");
                Stage2D.I.AddChild(sprite);
            }
        }
    }
}
