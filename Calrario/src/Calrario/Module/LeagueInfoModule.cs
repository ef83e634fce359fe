/*
 * Fills list bindings for a league information page: dot, league, division and two test lists,
 * each built only when both its container sprite and XML path are set. Init creates the bindings,
 * loads the two test lists from a fixed JSON literal, then calls UpdateLeagueInfo, which copies
 * the shared LeagueInfoModel.LeagueInfo into the league and division lists. The list bindings and
 * LeagueCount are static, so every instance shares them, and the last Init to build one replaces
 * it for all.
 */
using Velleza;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using static Calrario.Model.LeagueModel;
using static Calrario.Model.LeagueInfoModel;
using static Calrario.Model.MyLeagueModel;
using OpenTK.Input;
using Calrario.Model;
using static Velleza.TimerLabel;

namespace Calrario.Module
{
    public class LeagueInfoModule : Group2D, IBindingContext
    {
        public const string MyLeagueIdTag = "LeagueModule:MyLeague";

        public int Page { get; set; }
        /// <summary>
        /// Parsed groupList entries from MockData, set in Init; TestGroupList and YukselList both
        /// receive this same list.
        /// </summary>
        List<GroupInfoModel> List;
        
        /// <summary>
        /// Starts from MyLeagueModel.LeagueId at construction and is refreshed in UpdateLeagueInfo
        /// only when a division list exists and the league id is positive.
        /// </summary>
        public Binding MyLeagueId = new Binding(MyLeagueModel.LeagueId, MyLeagueIdTag);
        public static Binding LeagueCount = new Binding(0);
        public Binding DivisionCount = new Binding(0);
        public string LeagueXml;
        public Sprite2D LeagueContainer;
        public string DivisionXml;
        public Sprite2D DivisionContainer;
        public string TestXml;
        public Sprite2D TestContainer;
        public Sprite2D ContainerYuksel;
        public string DotXml;
        public Sprite2D DotContainer;

        public static ListBinding LeagueListBinding;
        public static ListBinding DivisionListBinding;
        public static ListBinding TestGroupList;
        public static ListBinding YukselList;
        public static ListBinding DotListBinding;

        /// <summary>
        /// Fixed JSON holding one groupList array of 14 player entries (nick, score, avatar,
        /// playerid); after Init deserializes it, MockPlayerCount becomes 14.
        /// </summary>
        string MockData = "{\"groupList\": [{\"nick\": \"Beyza\",\"score\": 300000,\"avatar\": 35,\"playerid\": 1},{\"nick\": \"Kaan\",\"score\": 290000,\"avatar\": 27,\"playerid\": 2},{\"nick\": \"Elif\",\"score\": 280000,\"avatar\": 37,\"playerid\": 3},{\"nick\": \"Furkan\",\"score\": 270000,\"avatar\": 25,\"playerid\": 4},{\"nick\": \"Emre\",\"score\": 260000,\"avatar\": 38,\"playerid\": 5},{\"nick\": \"Nazlı\",\"score\": 250000,\"avatar\": 45,\"playerid\": 6},{\"nick\": \"Simge\",\"score\": 240000,\"avatar\": 37,\"playerid\": 7},{\"nick\": \"İlker\",\"score\": 230000,\"avatar\": 6,\"playerid\": 8},{\"nick\": \"Arzu\",\"score\": 220000,\"avatar\": 19,\"playerid\": 9},{\"nick\": \"Halil\",\"score\": 210000,\"avatar\": 30,\"playerid\": 10},{\"nick\": \"Arda\",\"score\": 200000,\"avatar\": 4,\"playerid\": 11},{\"nick\": \"Selin\",\"score\": 190000,\"avatar\": 29,\"playerid\": 12},{\"nick\": \"Gökçe\",\"score\": 180000,\"avatar\": 20,\"playerid\": 13},{\"nick\": \"Mert\",\"score\": 170000,\"avatar\": 24,\"playerid\": 14}]}";

        public Binding MockRank = new Binding(8);
        public Binding MockScore = new Binding(245000);
        public Binding MockPromotionZone = new Binding(5);
        public Binding MockRelegationZone = new Binding(5);
        public Binding MockPlayerCount = new Binding(0);
        public Binding MockPromotionRank = new Binding(2);
        public Binding MockSafeRank = new Binding(7);
        public Binding MockRelegationRank = new Binding(12);

        const string LeagueInfoPageTag = "LeagueInfoPage";

        public override void Init()
        {
            if (DotContainer != null && DotXml != null)
            {
                DotListBinding = new ListBinding(LeagueInfoPageTag)
                {
                    Container = DotContainer,
                    XmlPath = DotXml
                };
            }
            // Checked apart from the creation above, so a binding left by an earlier instance is
            // still refilled with 0, 1, 2 even when this instance has no dot container.
            if (DotListBinding != null)
            {
                DotListBinding.Value = Enumerable.Range(0, 3).ToList();
            }

            if (LeagueContainer != null && LeagueXml != null)
            {
                LeagueListBinding = new ListBinding()
                {
                    XmlPath = LeagueXml,
                    Container = LeagueContainer,
                };
            }

            if (TestContainer != null && TestXml != null)
            {
                TestGroupList = new ListBinding()
                {
                    Container = TestContainer,
                    XmlPath = TestXml
                };
                YukselList = new ListBinding()
                {
                    Container = ContainerYuksel,
                    XmlPath = TestXml
                };
            }

            // Also runs for a TestGroupList built by another instance; YukselList is used
            // unchecked because the block above always creates both together.
            if (TestGroupList != null)
            {
                List = JsonModel.Deserialize<List<GroupInfoModel>>(Json.parse(MockData).ToObject("groupList"));
                TestGroupList.Value = List;
                YukselList.Value = List;
                MockPlayerCount.Value = List.Count;
            }

            if (DivisionContainer != null && DivisionXml != null)
            {
                DivisionListBinding = new ListBinding()
                {
                    XmlPath = DivisionXml,
                    Container = DivisionContainer,
                };
            }

            // Runs last so the league and division bindings built above exist before data is
            // assigned to them.
            UpdateLeagueInfo();
        }

        public void UpdateLeagueInfo()
        {
            // LeagueId is 1-based: with three leagues, LeagueId 3 passes and later reads index 2,
            // while LeagueId 4 returns here without touching any binding or LeagueCount.
            if (LeagueInfoModel.LeagueInfo.Count == 0 || LeagueInfoModel.LeagueInfo.Count < MyLeagueModel.LeagueId) return;

            if (LeagueListBinding != null)
            {
                LeagueListBinding.Value = LeagueInfoModel.LeagueInfo;
            }

            // A LeagueId of 0 leaves the division list and MyLeagueId as they were.
            if (DivisionListBinding != null && MyLeagueModel.LeagueId > 0)
            {
                MyLeagueId.Value = MyLeagueModel.LeagueId;
                DivisionListBinding.Value = LeagueInfoModel.LeagueInfo[MyLeagueModel.LeagueId - 1].Divisions;
            }

            LeagueCount.Value = LeagueInfoModel.LeagueInfo.Count;
        }

    }
}
