/*
 * Shows coin-change popups one at a time through a static queue. Update records each change, and
 * calls Start only when no Coins sprite is already on the stage. Start copies the queue head into
 * the static bindings and adds the popup layout. Finish drops the shown entry and starts the next
 * one, so later entries appear only after Finish is called.
 */
using System.Collections.Generic;
using Calrario.Model;
using Velleza;

namespace Taltetro
{
    public class Coins : UISprite
    {
        public static Binding NewCoins = new Binding();
        public static Binding OldCoins = new Binding();
        public static Binding Amount = new Binding();

        public static Binding Reason = new Binding();

        public static Binding Icon = new Binding();

        private static List<Dynamic> queue = new List<Dynamic>();

        public static void Update(long newcoins, long oldcoins, string reason = "bonus", long diff = 0) {
            // A positive diff overrides the passed balances: the current balance becomes the new
            // value and diff is subtracted for the old, e.g. myMoney 1200 with diff 200 shows 1000
            // going to 1200.
            if (diff > 0) {
                newcoins = GlobalModel.myMoney;
                oldcoins = newcoins - diff;
            }

            queue.Add(new Dynamic {
                ["newcoins"] = newcoins,
                    ["oldcoins"] = oldcoins,
                    ["reason"] = reason
            });

            var already = Stage2D.I.GetChild<Coins>();
            if (already == null && queue.Count > 0) {
                Start();
            }
        }

        private static void Start() {
            SetBindings(queue[0].ToLong("newcoins"), queue[0].ToLong("oldcoins"), queue[0].ToString("reason"));

            var sprite = XmlLoader.loadFromAsset("layout/coins.update.xml");
            Stage2D.I.AddChild(sprite);
        }

        private static void SetBindings(long newcoins, long oldcoins, string reason)
        {
            NewCoins.Value = newcoins;
            OldCoins.Value = oldcoins;
            // Amount is the difference, e.g. 1500 after 1000 gives 500.
            Amount.Value = newcoins - oldcoins;
            Reason.Value = reason;
        }

        public static void Finish() {
            if (queue.Count > 0) {
                queue.RemoveAt(0);
            }

            if (queue.Count > 0) {
                Start();
            }
        }
    }
}
