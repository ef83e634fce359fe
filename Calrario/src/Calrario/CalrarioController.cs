/*
 * Base set of game callbacks that other code, BlockManager for one, calls through the static
 * instance; nearly every method is an empty virtual, so a game subclass overrides only the events
 * it handles. Setup must run first: it stores the subclass as instance and fills GlobalModel with
 * the table model and a social model, creating an empty SocialModel when none is passed. The few
 * non-empty defaults push values to UI bindings through Binding.DispatchByTag, so a subclass that
 * overrides them without calling base stops those dispatches.
 */
using System.Collections.Generic;
using Velleza;
using Calrario.Model;

namespace Calrario {
    public class CalrarioController {

        /// <summary>
        /// Null until Setup runs, so any call made through it before then throws
        /// NullReferenceException.
        /// </summary>
        public static CalrarioController instance;

        /// <summary>
        /// Calling Setup again replaces instance and both models; passing no socialModel installs a
        /// new empty SocialModel rather than keeping the previous one.
        /// </summary>
        public static void Setup(CalrarioController controller, TableModel tableModel, SocialModel socialModel = null) {
            instance = controller;
            GlobalModel.tableModel = tableModel;
            GlobalModel.socialModel = socialModel ?? new SocialModel();
        }

        #region Player

        /// <summary>
        /// oldPlayer defaults to null, so overrides must accept calls that carry no previous player
        /// state.
        /// </summary>
        public virtual void refreshPlayer (Dynamic player, string reason, Dynamic oldPlayer = null) {}

        #endregion

        #region LobbyList

        public virtual void refreshLobbyList(){}

        public virtual void RefreshLobbyList(List<object> list){}

        public virtual void RefreshCurrentLobby(string id, string name, Dynamic lobbyParams, List<object> tableList) { }

        #endregion

        #region Polling

        public virtual void refreshPollingTableList(List<object> list) { }

        #endregion

        #region TableList
        /// <summary>
        /// By default publishes the current lobby's Id and Name, read from GlobalModel at call
        /// time, to the LobbyListModule:CurrentLobby binding tag.
        /// </summary>
        public virtual void refreshTableList(){ Velleza.Binding.DispatchByTag("LobbyListModule:CurrentLobby", new Dynamic { ["Id"] = GlobalModel.LobbyIndex, ["Name"] = GlobalModel.lobbyName }); }
        public virtual void addNewTableToTableList(Dynamic table){}
        public virtual void removeTableFromTableList(int id){}
        public virtual void updateTableInTableList(Dynamic table){}
        #endregion

        #region Preview

        public virtual void refreshPreview(Dynamic preview){}

        #endregion

        #region Table

        public virtual void refreshTableState(){}
        public virtual void processEvent(string type, Dynamic args){}
        public virtual void networkDisconnected(bool isKilled){}
        public virtual void onSlowConnection(){}
        public virtual void onError(int type, string message){}
        public virtual void refreshTable(){}
        public virtual void standup(int seatPos, int playerId, string reason, Dynamic seat){}
        public virtual void sitDown(int seatPos, int playerId, Dynamic seat){}
        public virtual void guestEntered(int playerId, Dynamic guest){}
        public virtual void guestLeft(int playerId, Dynamic guest){}
        #endregion

        #region Chat

        public virtual void refreshChat(Dynamic chat = null) {}
        
        #endregion

        #region Friend

		public virtual void showAvailablePlayers (List<object> list) { }
		public virtual void receiveTableInvite (object source) {}
		public virtual void receiveGift (Dynamic gift) {}
		public virtual void ReceiveGiftToTable (Dynamic gift){}
        public virtual void receiveBadge(Dynamic badge) { }
        public virtual void receiveEvent(List<object> events, long startTime) { }
        public virtual void receiveBonusList(List<object> bonusList, int index){ }
        public virtual void UpdatePlayBonus(List<object> list, int index) { }
        public virtual void UpdateDailyBonus(List<object> list, long money, int remaining) { }

        #endregion

        #region General

        public virtual void refreshNetworkQuality(){}
        /// <summary>
        /// Two overloads share this name; the argument's static type, Dynamic or
        /// List&lt;object&gt;, selects which one runs, so a subclass handling both payload shapes
        /// overrides both.
        /// </summary>
        public virtual void handleCustomEvent(string type, Dynamic message){}
        public virtual void handleCustomEvent(string type, List<object> message){}
        public virtual void displayOffer(float offerId, Dynamic message){}
        public virtual void refreshLastPlayedList(){}
        public virtual void refreshFriendList(){}
        public virtual void RefreshBlockedFriendList() {}
        #endregion

        #region New Style Model Events
        public virtual void refreshFriend(object friend, Dynamic changedProperties){}
        public virtual void refreshBlockedList(){}
        /// <summary>
        /// Dispatches to the tag "bonusinfo:" plus bonusId, so bonusId "daily" gives
        /// "bonusinfo:daily"; claimInfo defaults to null and is dispatched as given.
        /// </summary>
        public virtual void RefreshBonus(string bonusId, BonusClaimInfo claimInfo = null) {
            Binding.DispatchByTag("bonusinfo:" + bonusId, claimInfo);
        }
        /// <summary>
        /// Dispatches value to the league tag, for example "LeagueModule:MyScore".
        /// </summary>
        public virtual void RefreshLeagueInfo(string tag, object value) {
            Binding.DispatchByTag(tag, value);
        }
        public virtual void receiveMission(Dynamic missions) {}
        public virtual void RefreshSpinBonus(Dynamic spinInfo) {}
        #endregion
    }
}
