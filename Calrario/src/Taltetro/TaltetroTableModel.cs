/*
 * Keeps the local view of one four-seat table on top of TableModel: the player's own stones, each
 * seat's discard pile inside the raw "game" data, board and indicator values, and the winner
 * details of the last hand. Local moves (picks, throws, indicator, finish) update this state at
 * once where they can and send an UPDATE message to the table. updateGame then applies the
 * server's broadcast of actions, skipping echoes of moves already applied here, and forwards each
 * to TaltetroController so the UI can follow. refreshBoard resets the per-hand state when a new
 * hand's board arrives.
 */
using Taltetro;
using System.Collections.Generic;
using System.Linq;
using Calrario;
using Calrario.Model;
using Calrario.Net;
using Velleza;
using Debug = Velleza.Debug;
using Taltetro.Table;

namespace Taltetro
{
    public class TaltetroTableModel : TableModel
    {
        /// <summary>
        /// Bit values tested against the "fl" table parameter; a table can carry several at once,
        /// so fl = 6 is both versus and fast.
        /// </summary>
        public static readonly int FLAG_REV = 1;
        public static readonly int FLAG_TEK = 2;
        public static readonly int FLAG_FAST = 4;

        public bool AmIWon { get; internal set; }
        public List<int> WinnerIstaka { get; internal set; }
        public int WinnerSeat { get; internal set; }
        public int ThrownStone { get; internal set; }  //last thrown stone (and the finishing as well)
        public int FinishType { get; internal set; } // 1 = Normal , 2 = Diger , 3 = Suiste 
        public long WinnerMoney { get; internal set; }
        public long WinnerAvatar { get; internal set; }
        public long WinnerOldMoney { get; internal set; }
        public string WinnerName { get; internal set; }
        public bool RevengeRound { get; internal set; }
        /// <summary>
        /// Set only when a finish is handled while a TableScene is shown, and cleared by the next
        /// non-null refreshBoard.
        /// </summary>
        public bool JustFinished = false;

        /// <summary>
        /// Decremented by one on each of my throws, local or timeout-driven, and never taken below
        /// zero here.
        /// </summary>
        public int TurnsSinceTwinModeEnabled;
        public bool IsLastActionThrowAway;
        public int LastPlayerThrowAway;
        /// <summary>
        /// Seat of the last board draw reported by the server; -1 until one arrives.
        /// </summary>
        public int LastPlayerPickedBoardStone = -1;


        public const int STATE_FINISH = 4;

        public const int ACTION_PICKFROMBOARD = 1;
        public const int ACTION_PICKFROMPLAYER = 2;
        public const int ACTION_THROWSTONE = 3;
        public const int ACTION_OUTOFSTONES = 4;
        public const int ACTION_FINISH = 5;
        public const int ACTION_GOSTERGE = 6;
        public const int ACTION_TWIN = 7;
        public const int ACTION_SET_TURN = 8;

        public const int STATE_SHOW_WINNER = 4;

        /// <summary>
        /// Number of hands dealt per player id; only the local player's id is written, once per
        /// non-null refreshBoard.
        /// </summary>
        private Dictionary<int, int> _playCount = new Dictionary<int, int>();



        /// <summary>
        /// Returns 0 before the first dealt hand.
        /// </summary>
        public int GetPlayCount() {
            int value;
            if (_playCount.TryGetValue(GlobalModel.myId, out value)) {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Reads the next board stone the server published through updateGame; -1 if none is known
        /// yet.
        /// </summary>
        public int GetNextBoardStone()
        {
            return intGameProperty("ns", -1);
        }

        public int GetBoardStoneCount()
        {
            return intGameProperty("sc", 0);
        }

        public bool AmIWinner
        {
            get { return WinnerSeat == mySeat; }
        }

        public int GetIstakaCount()
        {
            return MyStones.Count;
        }
        /// <summary>
        /// Finds the seat whose discards this seat draws from: starting one index below seat and
        /// wrapping 0 to 3, it returns the first occupied seat. Example: seat 0 with seat 3 empty
        /// and seat 2 taken gives 2. The fourth step lands on seat itself; -1 comes back when raw
        /// is null or all four are empty.
        /// </summary>
        public int GetPickPosition(int seat)
        {
            if (raw == null)
            {
                return -1;
            }

            //NOTE: From the server's perspective, the seats are ordered in clockwise fashion
            seat--;
            if (seat < 0)
            {
                seat = 3;
            }

            for (var i = 0; i < 4; i++)
            {
                if (!isSeatEmpty(seat))
                {
                    return seat;
                }

                seat--;
                if (seat < 0)
                {
                    seat = 3;
                }
            }

            return -1;
        }

        /// <summary>
        /// Each seat owns one bit of the "twin" property, so seat 2 is in twin mode when bit value
        /// 4 is set.
        /// </summary>
        public bool IsTwinMode(int seat)
        {
            return (intGameProperty("twin", 0) & (1 << seat)) != 0;
        }

        public bool IsMyTwin
        {
            get { return IsTwinMode(mySeat); }
        }

        public long Bonus
        {
            get { return longGameProperty("bonus", 0); }
        }

        public int Gosterge
        {
            get { return intGameProperty("gosterge", -1); }
        }

        public bool IsVersus
        {
            get { return (IntTableParameter("fl") & FLAG_TEK) == FLAG_TEK; }
        }

        public bool IsRevenge
        {
            get { return (IntTableParameter("fl") & FLAG_REV) == FLAG_REV; }
        }

        public bool IsFast
        {
            get { return (IntTableParameter("fl") & FLAG_FAST) == FLAG_FAST; }
        }

        /// <summary>
        /// A versus table is full with two players; any other table needs all four.
        /// </summary>
        public bool IsFull
        {
            get { return playerCount == 4 || (IsVersus && playerCount == 2); }
        }

        public bool IsMenuAvailable
        {
            get { return !amIGuest && isPlaying(); }
        }

        public bool IsMenuTwinButtonAvailable
        {
            get { return IsMyTwin; }
        }

        public int GetThrowPosition(int seat)
        {
            return seat;
        }

        public int GetVisualThrowPosition(int seat)
        {
            if (raw == null)
            {
                return -1;
            }


            //NOTE: From the server's perspective, the seats are ordered in clockwise fashion
            seat++;
            if (seat > 3)
            {
                seat = 3;
            }

            for (var i = 0; i < 4; i++)
            {
                if (!isSeatEmpty(seat))
                {
                    return seat - 1;
                }

                seat++;
                if (seat > 3)
                {
                    return seat - 1;
                }
            }



            return -1;
        }

        /// <summary>
        /// Builds a fresh int list from the seat's raw pile, treating a null slot as empty, so
        /// changes to the result do not reach raw.
        /// </summary>
        public List<int> GetThrownStones(int seat)
        {

            var seats = raw.ToDynamic("game").ToList<object>("thrown");
            var stoneList = (List<object>)seats[seat];

            if (stoneList == null)
            {
                stoneList = new List<object>();
            }

            var result = new List<int>();

            for (var i = 0; i < stoneList.Count; i++)
            {
                result.Add(stoneList[i].ToInt());
            }

            return result;
        }

        /// <summary>
        /// Appends straight into the raw pile, so later GetThrownStones calls see the stone.
        /// </summary>
        public void PushThrownStone(int seat, int stone)
        {
            if (raw == null)
            {
                return;
            }


            var seats = raw.ToDynamic("game").ToList<object>("thrown");
            var stoneList = (List<object>)seats[seat];

            stoneList.Add(stone);
        }

        /// <summary>
        /// Because GetThrownStones returns a copy, the shortened list is written back into the
        /// seat's slot; without that the removal would be lost. Returns -1 for an empty pile or
        /// missing raw data.
        /// </summary>
        public int PopThrownStone(int seat)
        {
            if (raw == null)
            {
                return -1;
            }

            var list = GetThrownStones(seat);

            if (list.Count == 0)
            {
                return -1;
            }

            var result = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);

            var seats = raw.ToDynamic("game").ToList<object>("thrown");
            seats[seat] = list.Cast<object>().ToList();

            return result;
        }



        /// <summary>
        /// Maps an invited player id to the timer value at which the invitation was recorded.
        /// </summary>
        public Dictionary<long, long> invitedPlayers = new Dictionary<long, long>();

        /// <summary>
        /// A player never invited yields 0, the default that TryGetValue leaves in result.
        /// </summary>
        public long GetLastInviteTime(long playerId)
        {
            long result;
            invitedPlayers.TryGetValue(playerId, out result);

            return result;
        }

        public void SetInviteTime(long playerId)
        {
            invitedPlayers[playerId] = Platform.GetActualTimer();
        }

        public bool CanMakeGosterge = true;
        public int GostergeMakerSeat = -1;

        /// <summary>
        /// Moves the turn to the next occupied seat in increasing index order, wrapping 3 to 0.
        /// Example: turn 1 with seat 2 empty and seat 3 taken ends on 3. On an all-empty table the
        /// four checks bring it back to one past the start. The seats are then redrawn and the turn
        /// timer is set to end 50000 timer units from now.
        /// </summary>
        public void AdvanceNextPlayer()
        {
            currentTurn = (currentTurn + 1) % 4;
            for (var i = 0; i < 4; i++)
            {
                if (!isSeatEmpty(currentTurn))
                {
                    break;
                }
                else
                {
                    currentTurn = (currentTurn + 1) % 4;
                }
            }

            (Scene2D.currentScene as TableScene)?.RefreshSeats();
            currentTimerEndsAt = Platform.GetActualTimer() + 50000;
        }

        /// <summary>
        /// Takes the top stone of the pile GetPickPosition selects into my hand and tells the
        /// server; an empty pile (-1) sends nothing. The turn does not advance here.
        /// </summary>
        public void PickFromPlayerToIstaka()
        {
            var stone = PopThrownStone(GetPickPosition(mySeat));
            if (stone == -1)
            {
                return;
            }

            MyStones.Add(stone);

            CanMakeGosterge = false;
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic
            {
                    {"t", GameNetwork.TARGET_TABLE},
            {"a", ACTION_PICKFROMPLAYER}
            });
        }

        /// <summary>
        /// Adds the stone named by the last "ns" value to my hand before the server confirms the
        /// draw.
        /// </summary>
        public void PickFromBoardToIstaka()
        {
            var stone = GetNextBoardStone();

            MyStones.Add(stone);

            CanMakeGosterge = false;
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic
            {
                    {"t", GameNetwork.TARGET_TABLE},
            {"a", ACTION_PICKFROMBOARD}
            });
        }

        /// <summary>
        /// Draws the top stone of the pick pile and puts it straight onto my own pile, marks the
        /// last action as a throw-away, counts down the twin counter and passes the turn, all
        /// before the server answers; the message sets "ta" to set it apart from a plain draw.
        /// </summary>
        public void PickFromPlayerAndThrow()
        {
            var stone = PopThrownStone(GetPickPosition(mySeat));
            IsLastActionThrowAway = true;
            PushThrownStone(mySeat, stone);
            CanMakeGosterge = false;
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic
            {
                    {"t", GameNetwork.TARGET_TABLE},
            {"a", ACTION_PICKFROMPLAYER},
            {"ta", true}
            });


            if (TurnsSinceTwinModeEnabled > 0)
            {
                TurnsSinceTwinModeEnabled--;
            }

            AdvanceNextPlayer();
        }

        public void ThrowStone(int stone)
        {

            // The local model updates before the server confirms, and updateGame skips the echoed
            // throw.
            MyStones.Remove(stone);
            PushThrownStone(mySeat, stone);

            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic
            {
                    {"t", GameNetwork.TARGET_TABLE},
            {"a", ACTION_THROWSTONE},
            {"s", stone}
            });

            // Twin turns count down on each local throw, matching what updateGame does for a throw
            // the server makes for me.
            if (TurnsSinceTwinModeEnabled > 0)
            {
                TurnsSinceTwinModeEnabled--;
            }

            AdvanceNextPlayer();
        }

        public void SendGosterge(int stone)
        {
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic
            {
                    {"t", GameNetwork.TARGET_TABLE},
            {"a", ACTION_GOSTERGE},
            {"s", stone}
            });
        }

        /// <summary>
        /// Only sends the finishing stone and the arranged rack; the local winner state is filled
        /// when the server's ACTION_FINISH comes back through updateGame.
        /// </summary>
        public void Finish(int stone, int[] istaka)
        {
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic
            {
                    {"t", GameNetwork.TARGET_TABLE},
            {"a", ACTION_FINISH},
            {"s", stone},
            {"fn", true},
            {"tbl", istaka}
            });
        }

        /// <summary>
        /// Keeps only name, id, avatar and faceId of each seat, giving the snapshot that
        /// ACTION_FINISH later passes to the social model.
        /// </summary>
        protected override List<object> CopySeats(List<object> seats)
        {
            var result = new List<object>();

            for (var i = 0; i < seats.Count; i++)
            {
                var o = new Dynamic
                {
                        { "name", seats[i].ToString("name") },
                {"id", seats[i].ToLong("id")},
                {"avatar", seats[i].ToLong("avatar")},
                {"faceId", seats[i].ToLong("faceId")}
                };

                result.Add(o);
            }

            return result;
        }

        List<object> _lastPlayedList;

        public List<int> MyStones = new List<int>();

        /// <summary>
        /// A null board means no hand is dealt, so only the hand is cleared. Otherwise it counts
        /// the hand for me, snapshots the seats, re-enables the indicator, clears JustFinished and
        /// takes the new hand from "stones".
        /// </summary>
        public override void refreshBoard(Dynamic val)
        {
            if (val == null) {
                MyStones = new List<int>();
                return;
            }


            var count = 1;
            int value;
            if (_playCount.TryGetValue(GlobalModel.myId, out value)) {
                count = value + 1;
                // Remove then Add replaces the count; Add alone would throw on the existing key.
                // Example: a stored 2 becomes 3.
                _playCount.Remove(GlobalModel.myId);
            }

            _playCount.Add(GlobalModel.myId, count);
            _lastPlayedList = CopySeats(this.seats);
            CanMakeGosterge = true;

            JustFinished = false;
            MyStones = val.ToIntList("stones");
        }

        /// <summary>
        /// Expects four seat entries, each a Dynamic.
        /// </summary>
        public void ClearTableGifts()
        {
            for (var i = 0; i < 4; i++)
            {
                (seats[i] as Dynamic)["gift"] = null;
            }
        }

        /// <summary>
        /// The indicator is split into a colour block of 13 and a number 0 to 12; the result is the
        /// next number in the same block, wrapping 12 to 0. Example: indicator 25 gives colour 1,
        /// number 12, so 13. Returns -1 while no indicator is set.
        /// </summary>
        public int GetOkey()
        {
            var gosterge = Gosterge;
            if (gosterge == -1)
            {
                return -1;
            }

            var color = gosterge / 13;
            var number = gosterge % 13;

            return color * 13 + (number + 1) % 13;
        }

        /// <summary>
        /// Swaps the okey id and 52 and leaves every other id as is. Example: indicator 3 makes
        /// okey 4, so 4 maps to 52 and 52 maps to 4. Returns -1 when there is no okey.
        /// </summary>
        public int GetStoneId(int no)
        {
            var okey = GetOkey();
            if (okey == -1)
            {
                return -1;
            }

            if (no == okey)
            {
                return 52;
            }

            if (no == 52)
            {
                return okey;
            }

            return no;
        }

        /// <summary>
        /// Lets the base model apply the update first, then handles the action code, changing raw
        /// piles and the hand before calling the matching controller method.
        /// </summary>
        public override void updateGame(Dynamic val)
        {
            base.updateGame(val);

            var action = val.ToInt("action");
            var controller = (TaltetroController)CalrarioController.instance;

            switch (action)
            {
                case ACTION_PICKFROMBOARD:
                    var game2 = raw.ToDynamic("game");
                    var played = val.ToInt("played");

                    //NOTE: It's important to set these before the mySeat/playerSeat Takes the thing
                    game2["ns"] = val.ToInt("ns");
                    game2["sc"] = val.ToInt("sc");




                    LastPlayerPickedBoardStone = played;

                    // With "thr" the drawn stone was thrown at once; the controller receives it
                    // together with the timeout flag.
                    if (val.ToBool("thr"))
                    {
                        //HACK: Server here seems to assume that we still have access to the stone we drew from the board
                        if (val.ToBool("timeout") || played != mySeat)
                        {
                            PushThrownStone(played, val.ToInt("stone"));
                        }

                        controller.PickFromBoardAndThrow(played, val.ToInt("stone"), val.ToBool("timeout"));
                    }
                    else
                    {
                        controller.PickFromBoard(played);
                    }

                    break;

                case ACTION_PICKFROMPLAYER:
                    var played2 = val.ToInt("played");
                    // My own draw was applied when it was sent, so its echo changes nothing; a
                    // draw the server made for me on a timeout is applied here.
                    if (played2 == mySeat && !val.ToBool("timeout"))
                    {
                        break;
                    }

                    // Removes the drawn stone from the pile this player draws from, keeping the
                    // local pile in step with the server.
                    PopThrownStone(GetPickPosition(played2));

                    // A thrown-away draw lands on the player's own pile and is recorded as the
                    // last throw-away.
                    if (val.ToBool("thr"))
                    {
                        LastPlayerThrowAway = played2;
                        IsLastActionThrowAway = true;
                        PushThrownStone(played2, val.ToInt("stone"));
                        controller.PickFromPlayerAndThrow(played2, val.ToInt("stone"), val.ToBool("timeout"));
                    }
                    else
                    {
                        controller.PickFromPlayer(played2, val.ToInt("stone"));
                    }

                    break;

                case ACTION_THROWSTONE:
                    var played3 = val.ToInt("played");
                    var stone = val.ToInt("stone");
                    // A stone of -1 means nothing was thrown, so neither the state nor the UI
                    // changes. My own throw was applied when it was sent, so only a throw the
                    // server made for me on a timeout is applied here.
                    if (stone != -1 && (played3 != mySeat || val.ToBool("timeout")))
                    {
                        PushThrownStone(played3, stone);

                        if (played3 == mySeat)
                        {
                            MyStones.Remove(stone);
                            if (TurnsSinceTwinModeEnabled > 0)
                            {
                                TurnsSinceTwinModeEnabled--;
                            }
                        }

                        controller.ThrowStone(played3, stone, val.ToBool("timeout"));
                    }

                    break;

                case ACTION_OUTOFSTONES:
                    MyStones = new List<int>();  //need to refresh the row array because of desync issues.
                    controller.OutOfStones();
                    break;

                // Records the table in the last-played list only once a board was dealt, since the
                // snapshot comes from refreshBoard.
                case ACTION_FINISH:
                    var game = raw.ToDynamic("game");

                    if (_lastPlayedList != null) {
                        GlobalModel.socialModel.addToLastPlayed(_lastPlayedList, mySeat, val.ToInt("winner"));
                    }
                    if (raw != null && game != null)
                    {
                        CanMakeGosterge = true;
                        GostergeMakerSeat = -1;
                    }


                    var scene = Scene2D.currentScene as TableScene;
                    // Winner details, state change and scores are applied only while a TableScene
                    // is current; otherwise the finish only resets the indicator fields.
                    if (scene != null)
                    {
                        WinnerIstaka = val.ToIntList("tbl");
                        WinnerSeat = val.ToInt("winner");
                        ThrownStone = val.ToInt("s");
                        FinishType = val.ToInt("fn");
                        WinnerMoney = val.ToLong("money");
                        RevengeRound = val.ToBool("rv");

                        // A winner seat outside 0 to 3, or an empty seat, leaves WinnerName empty
                        // and the other winner fields unchanged.
                        var winner = WinnerSeat >= 0 && WinnerSeat < 4 ? seats[WinnerSeat] : null;

                        if (WinnerSeat >= 0 && WinnerSeat < 4 && winner != null)
                        {
                            WinnerName = winner.ToString("name");
                            WinnerAvatar = winner.ToLong("avatar");
                            WinnerOldMoney = winner.ToLong("money");
                        }
                        else
                        {
                            WinnerName = "";
                        }

                        Game["bonus"] = val.ToLong("bonus");
                        setState(STATE_FINISH);
                        scene.Refresh(true);
                        AmIWon = AmIWinner;

                        JustFinished = true;

                        if (!amIGuest)
                        {
                            Analytics.Singleton.SendPlayed();
                            Rate.Singleton.IncrementPlayScore(AmIWon && (FinishType == 1 || ThrownStone == 52) ? 25 : 1);
                            LeagueModel.League.IncreasePlayCount();
                        }
                    }

                    break;

                case ACTION_GOSTERGE:
                    var game3 = raw.ToDynamic("game");
                    if (raw == null)
                    {
                        return;
                    }

                    // Stores the new bonus and the seat that showed the indicator, and stops any
                    // further indicator this hand.
                    game3["bonus"] = val.ToLong("bonus");
                    GostergeMakerSeat = val.ToInt("st");

                    CanMakeGosterge = false;
                    controller.MakeGosterge(val.ToInt("st"));
                    break;

                case ACTION_TWIN:
                    var game4 = raw.ToDynamic("game");
                    // A seat of -1 sets no bit, but the controller is still told to refresh.
                    if (val.ToInt("st") != -1)
                    {
                        game4["twin"] = game4.ToInt("twin") | (1 << val.ToInt("st"));
                    }
                    controller.RefreshTwinInfo(val.ToInt("st"));
                    break;
            }
        }
    }
}
