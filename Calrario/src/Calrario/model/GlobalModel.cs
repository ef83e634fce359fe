/*
 * Holds the client's shared static state and the checks built on it. The player's own record lives
 * in ME, filled by refreshPlayer as it merges server updates, and most of the my… properties below
 * read one key from it. Lobbies arrive through refreshLobbyList, which sorts and numbers them.
 * They are then found by id for the current lobby, for the requested lobby, and for the entry
 * checks that GetRequestedLobbyEntryStatus runs in a fixed order. Table lists and friend counts
 * are kept here too, and the refresh and update methods pass new data to
 * CalrarioController.instance so it can update what is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velleza;
using Calrario.Model;
using Calrario.Net;

namespace Calrario.Model
{
    public class GlobalModel
    {
        /// <summary>
        /// The own player record, merged from server updates. Its keys back myMoney, myXP, myNick
        /// and the other my… properties.
        /// </summary>
        public static Dynamic ME = new Dynamic();
        /// <summary>
        /// Set from the login response. refreshPlayer compares incoming ids with it to find the own
        /// player.
        /// </summary>
        public static int myId = 0;
        public static long myAvatarId = 0;
        public static long myFaceId = 0;
        public static long privacyId = 0;
        public static int GameMode = 0;
        public static long TableDuration = 0L;
        public static TableModel tableModel;
        public static SocialModel socialModel;
        
        public static string _requestedLobbyId;
        public static string _lobbyId;

        public static string _localeLobbyName;
        public static string lobbyName;
        public static Dynamic lobbyParams;
        public static int lobbyPlayerCount;
        public static List<object> tableList = new List<object>();
        public static List<object> sortedTableList = new List<object>();
        public static List<object> lobbyList = new List<object>();
        public static int onlineCount = 0;
        public static bool serverStatus = true;
        public static long nickPrice = 0;
        /// <summary>
        /// Built by Auth.Login from the login response. refreshPlayer replaces its session when the
        /// server sends a new psid.
        /// </summary>
        public static Dynamic gameNetworkParams;
        public static Dynamic socialNetworkParams;
        /// <summary>
        /// Holds 3 minus the raw quality capped at 3.
        /// </summary>
        public static int networkQuality = 0;
        /// <summary>
        /// Stays -1 until the first own player update that carries money, which sets it once.
        /// </summary>
        public static long startingMoney = -1;
        public static string productClickSource;
        public static bool chatBan;
        public static bool privateChatBan;
        public static bool createTableBan;
        public static bool fbPhotoBan;
        public static bool isNewPlayer = false;
        public static int UnreadContactMessageCount = 0;

        /// <summary>
        /// Percent of the way from minXP to maxXP, rounded up. For example, xp 150 between 100 and
        /// 300 gives 50 * 100 / 200 = 25, and xp 101 gives 0.5, which rounds up to 1.
        /// </summary>
        public static long levelPercent
        {
            get
            {
                return (int)Math.Ceiling((myXP - minXP) * 100 / (double)(maxXP - minXP));
            }
        }

        public static long myMoney {
            get {
                return ME.ToLong("money");
            }
        }

        public static int myXP
        {
            get
            {
                return ME.ToInt("xp");
            }
        }

        public static int minXP
        {
            get
            {
                return ME.ToInt("minxp");
            }
        }

        public static int maxXP
        {
            get
            {
                return ME.ToInt("maxxp");
            }
        }

        /// <summary>
        /// -1 stands for a record without a totem key.
        /// </summary>
        public static int myTotemId
        {
            get
            {
                if (!ME.ContainsKey("totem"))
                {
                    return -1;
                }

                return ME.ToInt("totem");
            }
        }

        public static int MyMaxProductGroupId
        {
            get
            {
                if (!ME.ContainsKey("playerMaxProductGroupId"))
                {
                    return -1;
                }

                return ME.ToInt("playerMaxProductGroupId");
            }
        }

        public static string myNick {
            get
            {
                return ME.ToString("name");
            }
        }

        public static string myReferral
        {
            get
            {
                return ME.ToString("referral");
            }
        }

        public static long myReferralBonus
        {
            get
            {
                return ME.ToLong("rfbns");
            }
        }

        public static int myLevelId
        {
            get
            {
                return ME.ToInt("level");
            }
        }

        public static long myNextLevelBonus
        {
            get
            {
                return ME.ToLong("nlb");
            }
        }

        public static Dynamic myPreferences
        {
            get
            {
                return ME["pref"] as Dynamic;
            }
        }

        public static string myCountry
        {
            get
            {
                return ME.ToString("ipcountry");
            }
        }

        /// <summary>
        /// Falls back to lobbyId while no lobby is requested. Setting it to null makes it follow
        /// lobbyId again.
        /// </summary>
        public static string RequestedLobbyId
        {
            get
            {
                return _requestedLobbyId ?? lobbyId;
            }
            set
            {
                _requestedLobbyId = value;
            }
        }

        public static string lobbyId
        {
            get
            {
                return _lobbyId;
            }
            // Also writes the requested id, so both ids agree until RequestedLobbyId is set on its
            // own.
            set
            {
                RequestedLobbyId = value;
                _lobbyId = value;
            }
        }

        public static string LocaleLobbyName
        {
            // Empty when no lobby is current. For locale tr the lobby's name is used. For any
            // other locale the params key is name_ plus the locale, such as name_en.
            get
            {
                string result = "";

                if (lobbyId != null)
                {
                    if (Locale.Current == "tr")
                    {
                        result += Lobby.ToString("name");
                    }
                    else
                    {
                        result += Lobby.ToDynamic("params").ToString("name_" + Locale.Current);
                    }
                }

                return result;
            }
            set
            {
                _localeLobbyName = value;
            }
        }

        /// <summary>
        /// Ignores input without an id. Only the own player's update is merged into ME. Updates for
        /// other players skip the merge, reach only the table model and the controller, and the
        /// controller gets a null oldPlayer for them.
        /// </summary>
        public static void refreshPlayer(Dynamic player, string reason)
        {
            if (player == null || !player.ContainsKey("id"))
            {
                return;
            }

            Dynamic oldPlayer = null;

            if (player.ToInt("id") == GlobalModel.myId)
            {
                // Snapshot taken before the merge, so the controller can compare old and new
                // values.
                oldPlayer = ME.Clone();

                ME.AddAll(player);
                // Computed after the merge, so levelPercent uses the new xp and bounds.
                ME["levelBonus"] = ME.ToLong("nlb");
                ME["levelPercent"] = levelPercent;

                if (startingMoney < 0 && player.ContainsKey("money"))
                {
                    startingMoney = player.ToLong("money");
                }

                if (player.ContainsKey("nickPrice"))
                {
                    nickPrice = player.ToLong("nickPrice");
                }

                if (player.ContainsKey("ban"))
                {
                    chatBan = player.ToDynamic("ban").ToBool("chat");
                    privateChatBan = player.ToDynamic("ban").ToBool("pChat");
                    createTableBan = player.ToDynamic("ban").ToBool("table");
                    fbPhotoBan = player.ToDynamic("ban").ToBool("fbphoto");
                }

                if (player.ContainsKey("avatar"))
                {
                    GlobalModel.myAvatarId = player.ToLong("avatar");
                }

                if (player.ContainsKey("faceId"))
                {
                    GlobalModel.myFaceId = player.ToLong("faceId");
                }

                // A new session id from the server replaces the stored one and clears
                // loginSuccessRequested. This reads gameNetworkParams, so it relies on Auth.Login
                // having set it.
                if (player.ContainsKey("psid") && gameNetworkParams.ToString("session") != player.ToString("psid"))
                {
                    gameNetworkParams["session"] = player.ToString("psid");
                    GameNetwork.I.loginSuccessRequested = false;
                }
            }

            if (tableModel != null)
            {
                tableModel.refreshPlayer(player, reason);
            }

            CalrarioController.instance.refreshPlayer(player, reason, oldPlayer);
        }

        public static void refreshLobbyList(List<object> list, int onlineCount, bool status)
        {
            // The controller receives the same list object that is sorted in place below, since
            // lobbyList becomes that reference.
            CalrarioController.instance.RefreshLobbyList(list);

            lobbyList = list;
            // Lobbies with a higher entry fee sort later. When fees are equal, a higher maxBet
            // sorts later. A free chat lobby adds 2, so it sorts after every lobby that is not
            // free chat. For example, a lobby with entry 100 against one with entry 50 and free
            // chat scores 1 against 2, so the free chat lobby sorts last. Two lobbies equal in all
            // three compare as 0.
            lobbyList.Sort(
                (a, b) =>
                {
                    Dynamic da = a.ToDynamic("params");
                    Dynamic db = b.ToDynamic("params");

                    int la = 0;
                    int lb = 0;

                    if (da.ToLong("entry") > db.ToLong("entry"))
                    {
                        la++;
                    }
                    else if (da.ToLong("entry") < db.ToLong("entry"))
                    {
                        lb++;
                    }
                    else if(da.ToLong("maxBet") > db.ToLong("maxBet"))
                    {
                        la++;
                    }
                    else if(da.ToLong("maxBet") < db.ToLong("maxBet"))
                    {
                        lb++;
                    }

                    if (da.ToBool("freeChat"))
                    {
                        la += 2;
                    }

                    if (db.ToBool("freeChat"))
                    {
                        lb += 2;
                    }

                    return la - lb;
                }
            );

            // After sorting, each lobby's index key holds its position in the sorted list.
            for (int i = 0; i < list.Count; i++)
            {
                (list[i] as Dynamic)["index"] = i;
            }
            
            GlobalModel.onlineCount = onlineCount;
            GlobalModel.serverStatus = status;

            CalrarioController.instance.refreshLobbyList();
        }

        public static object RequestedLobby
        {
            get
            {
                if (RequestedLobbyId == null)
                {
                    return null;
                }
                // Null when no lobby in the list has the requested id.
                return GlobalModel.lobbyList.Find(
                    (object l) => {
                        return 
                            l.ToString("id") == RequestedLobbyId;
                    }
                );
            }
        }

        public static object Lobby
        {
            get
            {
                if (GlobalModel.lobbyId == null)
                {
                    return null;
                }
                return GlobalModel.lobbyList.Find(
                    (object l) => {
                        return
                            l.ToString("id") == lobbyId;
                    }
                );
            }
        }

        /// <summary>
        /// Returns 0 when no lobby is current, but -1 when the current id is missing from the list.
        /// </summary>
        public static int LobbyIndex
        {
            get
            {
                if (GlobalModel.lobbyId == null)
                {
                    return 0;
                }
                return GlobalModel.lobbyList.FindIndex(
                    (object l) => {
                        return
                            l.ToString("id") == lobbyId;
                    }
                );
            }
        }

        /// <summary>
        /// Tables whose pl flag is false come first, since their key 1 sorts ahead of 0 in
        /// descending order. Within each group, tables are ordered by how far their bet is from
        /// tableListBetRatio percent of the player's money. For example, with ratio 10 and money
        /// 5000 the target is 500, so a 400 bet (off by 100) comes before a 1000 bet (off by 500).
        /// </summary>
        public static List<object> SortTableList(List<object> list)
        {
            float ratio = lobbyParams.ToInt("tableListBetRatio") / 100.0f;
            return list.OrderByDescending(t => t.ToBool("pl") ? 0 : 1).ThenBy(t => Mathf.Abs(t.ToLong("bet") - myMoney * ratio)).ToList();
        }

        /// <summary>
        /// Stores the lobby state before sorting, because SortTableList reads lobbyParams and
        /// myMoney. tableList keeps the given order, while sortedTableList is a new sorted copy.
        /// </summary>
        public static void refreshLobby(string id, string name, Dynamic args, List<object> tableList)
        {
            lobbyId = id;
            GlobalModel.lobbyName = name;
            GlobalModel.lobbyParams = args;
            GlobalModel.tableList = tableList;

            sortedTableList = SortTableList(tableList);

            CalrarioController.instance.refreshTableList();
            CalrarioController.instance.RefreshCurrentLobby(id, name, args, tableList);
        }

        /// <summary>
        /// Removes only the first table with the id, and notifies the controller only if one was
        /// found.
        /// </summary>
        public static void removeTableList(int id)
        {
            for (int i = 0; i < GlobalModel.tableList.Count; i++)
            {
                object listedTable = GlobalModel.tableList[i];

                if (listedTable != null && listedTable.ToInt("id") == id)
                {
                    GlobalModel.tableList.RemoveAt(i);

                    CalrarioController.instance.removeTableFromTableList(id);
                    break;
                }
            }
        }

        /// <summary>
        /// Ignores updates without an id. Otherwise it finds the table by a linear search on id.
        /// </summary>
        public static void updateTableList(Dynamic update)
        {
            if (update == null || !update.ContainsKey("id"))
            {
                return;
            }

            int id = update.ToInt("id");
            Dynamic table = null;
            for (int i = 0; i < GlobalModel.tableList.Count; i++)
            {
                object listedTable = GlobalModel.tableList[i];

                if (listedTable != null && listedTable.ToInt("id") == id)
                {
                    table = listedTable as Dynamic;
                    break;
                }
            }

            // A table that is not in the list is added as it is, and the object update is stored. A
            // known table has its fields merged in place.
            if (table == null)
            {
                GlobalModel.tableList.Add(update);

                CalrarioController.instance.addNewTableToTableList(update);
            }
            else
            {
                table.AddAll(update);

                CalrarioController.instance.updateTableInTableList(table);
            }
        }

        public static void refreshPollingTableList(List<object> list)
        {
            CalrarioController.instance.refreshPollingTableList(list);
        }

        public static void refreshPreview(Dynamic preview)
        {
            if (preview != null)
            {
                CalrarioController.instance.refreshPreview(preview);
            }
        }

        public static object getLobbyInfo(string lobbyId)
        {
            return lobbyList.Find(
                delegate (object lobby)
                {
                    return lobby.ToString("id") == lobbyId;
                }            
            );
        }

        /// <summary>
        /// Full when the total count reaches maxPlayers. False when the lobby is unknown.
        /// </summary>
        public static bool isLobbyFull(string lobbyId)
        {
            object lobby = getLobbyInfo(lobbyId);

            return lobby != null
                && lobby.ToInt("total") >= lobby.ToDynamic("params").ToInt("maxPlayers");
        }

        public static bool isLobbyFreeChat(string lobbyId)
        {
            object lobby = getLobbyInfo(lobbyId);

            return lobby != null
                && lobby.ToDynamic("params").ToInt("freeChat") == 1;
        }

        /// <summary>
        /// Compares ME's money with the lobby's entry fee. False when the lobby is unknown.
        /// </summary>
        public static bool hasEnoughMoneyForLobby(string lobbyId)
        {
            object lobby = getLobbyInfo(lobbyId);

            return lobby != null
                && ME.ToLong("money") >= lobby.ToDynamic("params").ToLong("entry");
        }

        /// <summary>
        /// Passes whenever the lobby has a minproductgroupid key, leaving such lobbies to
        /// HasEnoughLevelOrProduct. Otherwise the level must reach minlevel, unless minlevel is 0
        /// or less.
        /// </summary>
        public static bool HasEnoughLevelForLobby(string lobbyId)
        {
            object lobby = getLobbyInfo(lobbyId);
            if (lobby == null)
            {
                return false;
            }

            Dynamic lobbyParams = lobby.ToDynamic("params");

            long minLevel = lobbyParams.ToLong("minlevel");

            return lobbyParams.ContainsKey("minproductgroupid") || minLevel <= 0 || myLevelId >= minLevel;
        }

        /// <summary>
        /// Either route is enough: it passes when either threshold is 0 or less, or when the level
        /// or the product group reaches its threshold. For example, minlevel 10, minproductgroupid
        /// 3, level 5 and group 3 passes on the product.
        /// </summary>
        public static bool HasEnoughLevelOrProduct(string lobbyId)
        {
            object lobby = getLobbyInfo(lobbyId);
            if (lobby == null)
            {
                return false;
            }

            Dynamic lobbyParams = lobby.ToDynamic("params");

            long minProductGroupId = lobbyParams.ToLong("minproductgroupid");
            long minLevel = lobbyParams.ToLong("minlevel");

            return minProductGroupId <= 0 || minLevel <= 0 || myLevelId >= minLevel || MyMaxProductGroupId >= minProductGroupId;
        }

        /// <summary>
        /// Passes whenever the lobby has a minlevel key. Otherwise the player's max product group
        /// must reach minproductgroupid, unless that is 0 or less. A player with no group reads -1
        /// and fails any positive threshold.
        /// </summary>
        public static bool HasEnoughMaxProductForLobby(string lobbyId)
        {
            object lobby = getLobbyInfo(lobbyId);
            if (lobby == null)
            {
                return false;
            }

            Dynamic lobbyParams = lobby.ToDynamic("params");

            int minProductGroupId = lobbyParams.ToInt("minproductgroupid");

            return lobbyParams.ContainsKey("minlevel") || minProductGroupId <= 0 || MyMaxProductGroupId >= minProductGroupId;
        }

        /// <summary>
        /// Lobbies with maxMoney above 0 admit only players whose money does not exceed it.
        /// </summary>
        public static bool HasEnoughPoorness(string lobbyId)
        {
            object lobby = getLobbyInfo(lobbyId);
            if (lobby == null)
            {
                return false;
            }

            Dynamic lobbyParams = lobby.ToDynamic("params");

            long maxMoney = lobbyParams.ToLong("maxMoney");
            
            return maxMoney <= 0 || myMoney <= maxMoney;
        }

        public static bool hasEnoughXPForLobby(string lobbyId)
        {
            object lobby = getLobbyInfo(lobbyId);

            if (lobby == null)
            {
                return false;
            }

            Dynamic lobbyParams = lobby.ToDynamic("params");

            int xp = lobbyParams.ToInt("xp");

            return xp <= 0 || myXP >= xp;
        }

        /// <summary>
        /// Returns the code of the first check that fails, in this order: 2 level or product, 3
        /// product, 4 too much money, 5 level, 6 xp, 1 money, and 0 when all pass. A requested id
        /// not found in the list fails the first check and gives 2. A money shortfall is reported
        /// only after all other checks pass.
        /// </summary>
        public static int GetRequestedLobbyEntryStatus()
        {
            bool hasEnoughLevelOrProduct = HasEnoughLevelOrProduct(RequestedLobbyId);
            if (!hasEnoughLevelOrProduct)
            {
                return 2; //Level
            }

            if (hasEnoughLevelOrProduct && !HasEnoughMaxProductForLobby(RequestedLobbyId))
            {
                return 3; //Product
            }

            if (!HasEnoughPoorness(RequestedLobbyId))
            {
                return 4; //Poorness
            }

            if (hasEnoughLevelOrProduct && !HasEnoughLevelForLobby(RequestedLobbyId))
            {
                return 5; //Product and Level
            }

            if (!hasEnoughXPForLobby(RequestedLobbyId))
            {
                return 6; //xp
            }

            if (!hasEnoughMoneyForLobby(RequestedLobbyId))
            {
                return 1; //Money
            }

            return 0;
        }

        /// <summary>
        /// Caps the raw value at 3 and inverts it: 0 gives 3, 1 gives 2, and 3 or more gives 0.
        /// </summary>
        public static void refreshNetworkQuality(int quality)
        {
            quality = 3 - (quality > 3 ? 3 : quality);
            networkQuality = quality;

            CalrarioController.instance.refreshNetworkQuality();
        }

        public static int UnreadMessageCount
        {
            get
            {
                return socialModel.friends.Sum(friend => friend.UnreadCount);
            }
        }

        /// <summary>
        /// Only friends whose Online equals true are counted.
        /// </summary>
        public static int OnlineFriendCount
        {
            get
            {
                return socialModel.friends.Sum(friend => friend.Online == true ? 1 : 0);
            }
        }
        public static int OnlineNotPendingFriendCount
        {
            get
            {
                return socialModel.friends.Sum(friend => (friend.IsFriend && friend.Online == true) ? 1 : 0);
            }
        }

        /// <summary>
        /// Counts requested relations whose Online is not true. RequestedFriendCountAny counts them
        /// regardless.
        /// </summary>
        public static int RequestedFriendCount
        {
            get
            {
                return socialModel.friends.Sum(friend => (friend.RelationTypeId == RELATIONSHIP_TYPE.REQUESTED && friend.Online != true) ? 1 : 0);
            }
        }
        public static int RequestedFriendCountAny
        {
            get
            {
                return socialModel.friends.Sum(friend => (friend.RelationTypeId == RELATIONSHIP_TYPE.REQUESTED) ? 1 : 0);
            }
        }
    }
}
