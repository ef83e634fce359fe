/*
 * Plays the post-game XP animation from SummaryModel. The level bar thumb fills to full once for
 * each level gained, then grows to the new percentage. After that, Animation switches to the
 * level-up view or closes, and the summary data is cleared. Claim asks the controller for the
 * level-up bonus.
 */
using Velleza;
using Velleza.Plugin.Billing;
using System.Dynamic;
using Calrario.Model;
using Taltetro.model;
using Calrario;
using static Calrario.CalrarioController;

namespace Taltetro.Ui
{
    public class XP : Group2D
    {
        public Binding NewLevel = new Binding();
        public override void Init()
        {
            float delay = 2400;
            int animcount = (SummaryModel.NewLevel - SummaryModel.OldLevel);
            int oldPercent = Mathf.Clamp((SummaryModel.OldPercent * LevelBar.Max / 100), LevelBar.Min, LevelBar.Max);
            float newPercent = Mathf.Clamp((SummaryModel.NewPercent * LevelBar.Max / 100), LevelBar.Min, LevelBar.Max);

            NewLevel.Value = new Dynamic {
                ["Level"] = SummaryModel.NewLevel,
                ["XP"] = SummaryModel.GainedXp,
                ["Money"] = SummaryModel.GiftMoney
            };
            LevelBar.NewLevel = NewLevel;

            // Each level gained adds a 700-long fill starting where the previous one ended: the
            // first starts from the old width, the rest from Min, and each finish adds one to the
            // shown level. For example, going from level 3 at 40% to level 5 at 25% fills at 2400
            // and 3100 from widths 80 and 5, then grows from 5 to 50 between 3800 and 4400.
            for (var i = 0; i < animcount; i++) {
                new Animation()
                    .Width()
                                    .Key1(delay, (i == 0 ? oldPercent.ToFloat() : LevelBar.Min))
                                    .Key1(delay + 700, LevelBar.Max)
                    .End()
                    .Play(LevelBar.THUMB, () => {
                        LevelBar.Level.Value = LevelBar.Level.Value.ToInt() + 1;
                    });
                delay += 700;
            }

            var duration = animcount == 0 ? 1000 : 600;
            new Animation()
                .Width()
                    .Key1(delay, (animcount > 0 ? LevelBar.Min.ToFloat() : oldPercent))
                    .Key1(delay + duration, newPercent)
                .End()
                .Play(LevelBar.THUMB, () => {
                    Animation = animcount > 0 ? "LevelUpShow" : "XpUpClose";
                    SummaryModel.Clear();
                });

            Animation = "XpUpShow";

        }
        public void Claim() {
            (Calrario.CalrarioController.instance as TaltetroController).ClaimLevelUpBonus();
        }
    }
}
