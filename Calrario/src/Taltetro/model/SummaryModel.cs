/*
 * Static store of the player's level data before and after a game, read by the XP and level bar
 * views. Setup records the two snapshots, and the getters derive level, percent, gained XP and
 * gift money from them. When a snapshot is missing, the getters fall back to GlobalModel's current
 * level and percent. Clear resets both snapshots so Ready turns false.
 */
using Taltetro.Ui;
using Velleza;
using Calrario;
using Velleza.Plugin.Billing;
using System;
using Calrario.Model;

namespace Taltetro.model
{
    public class SummaryModel
    {
        public static bool Ready {
            get 
            {
                return NewData != null && OldData != null;
            }
        }

        private static Dynamic NewData { get; set; }

        private static Dynamic OldData { get; set; }

        public static int OldLevel {
            get {
                if (OldData != null) {
                    return OldData.ToInt("level");
                }
                return GlobalModel.myLevelId;
            }
        }

        public static int OldPercent {
            get {
                if (OldData != null) {
                    // Percent within the level, rounded up: xp 150 between 100 and 300 gives 5000
                    // / 200 = 25, and xp 101 between 100 and 400 gives 0.33, which rounds to 1.
                    return (int)Math.Ceiling((double)((OldData.ToInt("xp") - OldData.ToInt("minxp")) * 100) / (OldData.ToInt("maxxp") - OldData.ToInt("minxp")));
                }
                return GlobalModel.levelPercent.ToInt();
            }
        }

        public static int NewLevel {
            get {
                if (NewData != null) {
                    return NewData.ToInt("level");
                }
                return GlobalModel.myLevelId;
            }
        }

        public static int GainedXp {
            get {
                if (NewData != null) {
                    return NewData.ToInt("gndxp");
                }
                return 0;
            }
        }

        public static int NewPercent {
            get {
                if (NewData != null) {
                    return (int)Math.Ceiling((double)((NewData.ToInt("xp") - NewData.ToInt("minxp")) * 100) / (NewData.ToInt("maxxp") - NewData.ToInt("minxp")));
                }
                return GlobalModel.levelPercent.ToInt();
            }
        }

        public static bool LevelUp {
            get {
                return NewLevel > OldLevel;
            }
        }

        public static long GiftMoney {
            get {
                // Gift money counts only when a level was gained.
                if (!LevelUp) {
                    return 0;
                }
                return NewData.ToLong("gift");
            }
        }

        public static void Setup(Dynamic oldData, Dynamic newData) {
            // When both snapshots are already stored, the first old snapshot is kept and the new
            // data replaces the newer snapshot, with the earlier gained XP and gift added on.
            // Several results before Clear therefore add up from one starting point, and the sums
            // are written into the passed newData object.
            if (NewData != null && OldData != null) {
                var tempNewData = NewData;
                NewData = newData;
                NewData["gndxp"] = NewData["gndxp"].ToInt() + tempNewData["gndxp"].ToInt();
                NewData["gift"] = NewData["gift"].ToLong() + tempNewData["gift"].ToLong();
            }
            else {
                OldData = oldData;
                NewData = newData;
            }
        }

        public static void Clear()
        {
            NewData = null;
            OldData = null;
        }
    }
}
