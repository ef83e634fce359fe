/*
 * Sends game-specific analytics events through LogAppCenterEvent. One is a "SortClick" event whose
 * Type parameter names the sort kind. The other is a matchmaking event in which the PlayType
 * constant is both the event name and the key that carries the chosen play type name.
 */
using System.Collections.Generic;
using Calrario;
using Velleza;
using static Taltetro.Table.StoneLayer;

namespace Taltetro
{
    public class OkeyAnalytics : Analytics
    {
        public const string PlayType = "Play Type";

        public void TrackSort(SortType type)
        {
            var screenName = "SortClick";
            var param = new Dictionary<string, string>();
            // Only SortType.SERI sends "Seri"; every other sort type sends "Cift".
            param.Add("Type", type == SortType.SERI ? "Seri" : "Cift");
            LogAppCenterEvent(screenName, param);
        }

        public void TrackMatchMaking(string playTypeName)
        {
            var screenName = PlayType;
            var param = new Dictionary<string, string>();
            param.Add(PlayType, playTypeName);
            LogAppCenterEvent(screenName, param);
        }
    }
}
