/*
 * Runs the player's stone layer on the table: the rack with two rows of 13 slots, the face-down
 * board stack, the throw piles and the indicator drop zone. Pointer-down starts a drag, handles a
 * double-click or picks a stone into a rack slot, and updates the table model right away.
 * Pointer-up maps the drop point to a target with XYToTarget, commits moves through CompleteDrag
 * or CompleteGroupDrag, then StopDragging sends every stone to its slot. Each stone keeps a
 * committed slot (Order) and a provisional one (Anim); SaveDragChanges copies Anim into Order.
 * Init must run before pointer events, because the handlers use the cached scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrario;
using Calrario.Model;
using Velleza;
using Taltetro.table;

namespace Taltetro.Table
{
    public class StoneLayer : Group2D
    {
        #region "own events"
        /// <summary>
        /// Chooses the rack sort. SERI calls Sorter.SortStones and CIFTE calls
        /// Sorter.SortStonesTwin.
        /// </summary>
        public enum SortType
        {
            SERI = 0,
            CIFTE = 1
        }
        #endregion

        #region "constructor/deconstructors"
        /// <summary>
        /// Subscribes both pointer handlers and attaches one IstakaBehaviour that lasts for the
        /// life of the layer. Drag behaviours are added and removed per drag instead.
        /// </summary>
        public StoneLayer()
        {
            DraggingStones = new List<Stone>();
            // Holds the model cast to TaltetroTableModel. The model-based checks in the handlers
            // read from this field.
            _model = GlobalModel.tableModel as TaltetroTableModel;
            OnPointerDown += PointerDownHandler;
            OnPointerUp += PointerUpHandler;
            
            _istakaBehaviour = new IstakaBehaviour();
            AddBehaviour(_istakaBehaviour);
        }
        /// <summary>
        /// Walks the children in order and returns the first Stone whose Moving flag is set, or
        /// null.
        /// </summary>
        private Stone IdleMovingStone
        {
            get
            {
                Sprite2D child = FirstChild;
                while (child != null)
                {
                    Stone stone = child as Stone;
                    if (stone != null && stone.Moving) return stone;
                    child = child.Next;
                }
                return null;
            }
        }
        #endregion

        #region "public methods"
        /// <summary>
        /// Ends any drag. Each dragged stone is un-flagged: a source-3 stone flies back to throw
        /// position 3, and any other stone animates to its committed Order slot. The list, the drag
        /// behaviour and the board-pick timer are all cleared.
        /// </summary>
        public void StopDragging()
        {
            for(int i = 0; i < DraggingStones.Count; i++)
            {
                Stone dragstone = DraggingStones[i];
                dragstone.Dragging = false;
                if (dragstone.Source == 3)
                {
                    Point2D pos = _scene.GetThrowPosition(3);
                    dragstone.MoveTo(pos.x, pos.y);
                }
                else
                {
                    // The pick sound is deferred to arrival for the first stone only, because the
                    // flag is cleared as soon as it is consumed.
                    if (_isMePickedFromBoard)
                    {
                        dragstone.EffectWhenArrived = () => { Audio.StonePick(); };
                        _isMePickedFromBoard = false;
                    }
                    dragstone.MoveToOrder(false);
                }
            }
            // A new list is assigned instead of clearing the old one, so a caller still holding
            // the old list is not changed.
            DraggingStones = new List<Stone>();
            this.RemoveBehaviour<StoneDragBehaviour>();
            _boardPickTimer = 0;

        }
        /// <summary>
        /// Records the sort in analytics, then lets Sorter reassign the slots of every rack stone,
        /// using rows of 13.
        /// </summary>
        public void SortIstaka(SortType type)
        {

            #region TALTETRO_EVENT
            ((OkeyAnalytics)Analytics.Singleton).TrackSort(type);
            #endregion

            List<int> arr = new List<int>();

            bool sorted = false;

            List<Stone> stones = CollectStonesBySource(Stone.SRC_ISTAKA);

            stones.ForEach((Stone it) =>
            {
                arr.Add(it.No);
            });

            arr.Sort();
            switch (type)
            {
                case SortType.SERI: sorted = Sorter.SortStones(stones, 13); break;
                case SortType.CIFTE: sorted = Sorter.SortStonesTwin(stones, 13); break;
                default: break;
            }
        }
        private TaltetroTableModel _model;
        private IstakaBehaviour _istakaBehaviour;
        private TableScene _scene;
        private long _lastPointerDownTime;
        private static long _lastReport;

        /// <summary>
        /// Static top-left reference points of the two rack rows in layer coordinates, shared by
        /// all instances. CalculateIstakaCoordinates overwrites them, and XYToTarget and
        /// GetDeltaOffset read them.
        /// </summary>
        public static Point2D[] ISTAKA_ROWS = new Point2D[2] { new Point2D(142, 390), new Point2D(142, 488) };
        public const float BoardStoneScale = .84f;
        /// <summary>
        /// Slots per rack row. Every rack array is sized StonesPerRow * 2, which is 26 with the
        /// default.
        /// </summary>
        public static int StonesPerRow { get; set; } = 13;
        public static int StackHeight { get; set; } = 10;
        public static int StonesGap { get; set; } = -3;
        public static int StonesMarginLeft { get; set; } = 98;
        public static int StonesMarginTop { get; set; } = 80;
        public static int StonesRowHeight { get; set; } = 150;
        public static float IstakaStoneScale { get; set; } = 1;
        public List<Stone> DraggingStones;
        public int LastThrownStone;
        private const string _logAfterPickFromPlayer = "afterPickFromPlayer";
        private const string _logAfterThrow = "afterThrow";
        private const string _logAfterThrowAway = "pickAndThrowAway";
        private const string _logAfterPickBoard = "afterPickBoard";
        private const string _logAfterThrowTimeout = "afterThrowTimeout";

        #endregion

        #region "private methods"
        /// <summary>
        /// Compares the rack sprites with the model's MyStones as a multiset. A mismatch exists
        /// when any rack number is missing from the model, any model number is left unmatched, or
        /// the number of placed stones differs from expectedStoneCount. On a mismatch it sends a
        /// "validationError" report with the slot layout (-1 for an empty slot) and asks the scene
        /// for a forced refresh.
        /// </summary>
        private void ValidateMyStones(int expectedStoneCount, string reason)
        {
            bool mismatch = false;
            int count = 0;
            List<int> myStones = new List<int>(_model.MyStones);
            // Indexed by Order, so two stones that share an Order leave only the later child in
            // the slot. Stones with Order -1 are skipped. Dragging stones are not filtered out
            // here.
            Stone[] istakaStones = new Stone[StonesPerRow * 2];
            for (Sprite2D child = FirstChild; child != null; child = child.Next)
            {
                Stone stone = child as Stone;
                if (stone != null && stone.Source == Stone.SRC_ISTAKA && stone.Order != -1)
                {
                    istakaStones[stone.Order] = stone;
                }
            }

            List<int> debug = new List<int>();
            for (int i = 0; i < istakaStones.Length; i++)
            {
                if (istakaStones[i] == null)
                {
                    debug.Add(-1);
                }
                else
                {
                    int no = istakaStones[i].No;
                    // List.Remove takes out one occurrence at a time. For example, model [7,7]
                    // against a rack [7,7,7] fails on the third 7.
                    if (!myStones.Remove(no))
                    {
                        mismatch = true;
                    }
                    debug.Add(no);
                    count++;
                }
            }
            if (myStones.Count > 0)
            {
                mismatch = true;
            }
            if (count != expectedStoneCount)
            {
                mismatch = true;
            }
            if (mismatch)
            {
                Calrario.Net.Api.Error(GlobalModel.myId, "validationError", new Dynamic()
                {
                    ["stones"] = debug,
                    ["reason"] = reason,
                    ["model"] = _model.MyStones
                });
                _scene?.Refresh(true);
            }
        }
        /// <summary>
        /// Handles a press on any child. Pressing first ends any current drag. A spectator (mySeat
        /// -1) is ignored. Only sources 3 to 5 are acted on, and every other press clears the
        /// remembered click target.
        /// </summary>
        private void PointerDownHandler(Sprite2D sprite)
        { 
            StopDragging();

            if(_model.mySeat == -1)
            {
                return;
            }
            
            Stone stone = sprite as Stone;
            if(stone != null)
            {
                // While it is my turn, presses are ignored as long as any source-3 stone is still
                // animating.
                if (_model.isMyTurn && IdleMovingStone != null && IdleMovingStone.Source == 3)
                {
                    return;
                }
                int clicked = -1;
                if(stone.Source > 5 || stone.Source < 3)
                {
                    _lastClicked = 999;
                    return;
                }

                if(stone.Source != Stone.SRC_ISTAKA)
                {
                    if (!_model.isMyTurn)
                    {
                        _scene.GameLog(GameLog.NotTurn);
                        return;
                    }
                    if(_model.MyStones.Count == 15)
                    {
                        _scene.GameLog(GameLog.AlreadyPicked);
                        return;
                    }
                }

                long deltaTime = Platform.GetActualTimer() - _lastPointerDownTime;

                // Adds (54, 74) to the stone position to get the point used for hit-testing, the
                // same point GetDeltaOffset calls the center. The slot under that point identifies
                // the click.
                clicked = XYToTarget(stone.X + 54f, stone.Y + 74f);
                // A double-click needs a DoubleClickable stone, less than 500 timer units since
                // the last press, and the same target as the last press.
                bool doubleClick = stone.DoubleClickable && deltaTime < 500L && _lastClicked == clicked;
                _lastPointerDownTime = Platform.GetActualTimer();
                
                if (!doubleClick)
                {
                    // A stone that is still animating cannot be grabbed.
                    if (stone.Moving)
                    {
                        return;
                    }
                    DraggingStones.Add(stone);
                    AddBehaviour(new StoneDragBehaviour());

                    // Pressing the board stack takes the stone into the rack at once. It goes into
                    // the highest-numbered empty slot, gets its number from the model, and the
                    // model records the pick. The press also starts a drag.
                    if (stone.Source == Stone.SRC_BOARD)
                    {
                        Stone[] orderedHand = CollectOrderedHand();
                        stone.Source = Stone.SRC_ISTAKA;
                        // Scans from slot 25 downward, so the picked stone fills the free slot
                        // nearest the end of the second row.
                        for (int j = orderedHand.Length - 1; j >= 0; j--)
                        {
                            if (orderedHand[j] == null)
                            {
                                stone.Order = j;
                                break;
                            }
                        }
                        stone.No =_model.GetNextBoardStone();
                        _model.PickFromBoardToIstaka();

                        _isMePickedFromBoard = true; 
                        // Time of the board pick. CompleteDrag ignores a drop on the indicator
                        // within 500 units of it.
                        _boardPickTimer = Platform.RealTime;

                        #region VALIDATION
                        ValidateMyStones(15, _logAfterPickBoard); 
                        #endregion
                    }


                }
                else
                {
                    // Resetting the press time stops a third quick press from counting as another
                    // double-click.
                    _lastPointerDownTime = 0;
                    if (stone.Source == 3)
                    {
                        // Double-clicking a source-3 stone takes it into the highest-numbered
                        // empty rack slot, using the same scan as the board pick, and animates it
                        // there.
                        _model.PickFromPlayerToIstaka();
                        Stone[] orderedHand = CollectOrderedHand();
                        stone.Source = Stone.SRC_ISTAKA;
                        for (int j = orderedHand.Length - 1; j >= 0; j--)
                        {
                            if (orderedHand[j] == null)
                            {
                                stone.Order = j;
                                break;
                            }
                        }
                        stone.EffectWhenArrived = () => { Audio.StonePick(); };
                        stone.MoveToOrder(false);
                        BringToTop(stone);

                        #region VALIDATION
                        ValidateMyStones(15, _logAfterPickFromPlayer); 
                        #endregion
                    }
                    else if (stone.Source == Stone.SRC_ISTAKA)
                    {
                        // Double-clicking rack stone number 52 only turns it. Double-clicking any
                        // other rack stone throws it, but only on my turn and while holding 15
                        // stones.
                        if (stone.No == 52)
                        {
                            stone.TurnStone();
                        }
                        else
                        {
                            if (!_model.isMyTurn)
                            {
                                _scene.GameLog(GameLog.NotTurn);
                                return;
                            }
                            if (_model.MyStones.Count != 15)
                            {
                                _scene.GameLog(GameLog.PickStoneFirst);
                                return;
                            }
                            // The source is set to 0 before ThrowMyStone, which trims older stones
                            // that share this source.
                            stone.Source = 0;
                            _model.ThrowStone(stone.No);
                            // 1 tıklamayla atmak için:
                            ThrowMyStone(stone);

                            #region VALIDATION
                            ValidateMyStones(14, _logAfterThrow); 
                            #endregion
                        }

                    }

                }
                // Stored only when the press reaches this point, so the early returns above keep
                // the previous target.
                _lastClicked = clicked;
            }
            else
            {
                _lastClicked = 999;
            }

        }
        /// <summary>
        /// Commits the drop: a drag of more than one stone goes through the group path, and a
        /// single stone goes through CompleteDrag at its hit point. StopDragging then moves every
        /// stone to its committed slot.
        /// </summary>
        private void PointerUpHandler(Sprite2D sprite)
        {
            _istakaBehaviour.OpenPlaceOnIstaka(true);
            if (DraggingStones.Count > 1)
            {
                CompleteGroupDrag();
            }
            else if (DraggingStones.Count > 0)
            {
                CompleteDrag(XYToTarget(DraggingStones[0].X + 54f, DraggingStones[0].Y + 74f));
            }
            StopDragging();
        }
        /// <summary>
        /// Makes the provisional Anim slots of all rack stones their committed Order slots.
        /// </summary>
        public void SaveDragChanges()
        {
            List<Stone> stones = CollectStonesBySource(Stone.SRC_ISTAKA);

            stones.ForEach((stone) =>
            {
                stone.Order = stone.Anim;
            });
        }
        /// <summary>
        /// Places each dragged stone in the empty Anim slot under its hit point, shifted by
        /// GetDeltaOffset so the group stays inside the row. Stones whose target is not a rack slot
        /// are skipped.
        /// </summary>
        private void CompleteGroupDrag()
        {
            Stone[] animatedStonesPosion = CollectAnimatedHand();
            for (int i = 0; i < DraggingStones.Count; i++)
            {
                int target = XYToTarget(DraggingStones[i].X + 54f, DraggingStones[i].Y + 74f, DraggingStones.Count);
                if (target >= 0 && target < (StonesPerRow * 2))
                {
                    // The array already holds the stones placed earlier in this loop, so two
                    // dragged stones aiming at one slot also count as a collision.
                    if (animatedStonesPosion[target] == null)
                    {
                        DraggingStones[i].Anim = target;
                        animatedStonesPosion[target] = DraggingStones[i];
                    }
                    else
                    {
                        // On the first collision, every stone in the provisional layout is sent
                        // back through ResetPosition, and nothing is saved.
                        for (int j = 0; j < animatedStonesPosion.Length; j++)
                        {
                            if (animatedStonesPosion[j] != null)
                            {
                                animatedStonesPosion[j].ResetPosition();
                            }
                        }
                        return;
                    }
                }
            }
            SaveDragChanges();
        }
        /// <summary>
        /// Brings the stone to the top and walks its earlier siblings from the top down. Among
        /// those with the same Source, the three nearest the top are kept and older ones are
        /// removed. It then flies the stone to throw position 0, playing the full or empty throw
        /// sound depending on how many stones the model shows thrown by my seat.
        /// </summary>
        private void ThrowMyStone(Stone stone)
        {
            //throw my own stone
            BringToTop(stone);
            Sprite2D prev = stone.Prev;

            int count = 0;

            while (prev != null)
            {
                Sprite2D tmp = prev.Prev;
                Stone throwedStone = prev as Stone;

                if (throwedStone != null)
                {
                    if (throwedStone.Source == stone.Source)
                    {
                        // count reaches 3 only after three matching stones, so the fourth and any
                        // older match are removed.
                        if (count > 2)
                        {
                            prev.RemoveSelf();
                        }
                        count++;
                    }
                }
                prev = tmp;
            }

            Point2D throwPositionXY = _scene.GetThrowPosition(0);
            stone.EffectWhenArrived = () =>
            {
                if (_model.GetThrownStones(_model.mySeat).Count > 1) Audio.StoneThrowFull();
                else Audio.StoneThrowEmpty();
            };
            stone.MoveTo(throwPositionXY.x, throwPositionXY.y);

        }
        /// <summary>
        /// Maps a layer point to a drop target: rack slots 0 to 25, 40 for the throw zone, 50 for
        /// the indicator zone, or -999 for nothing and for spectators. For example, with step W =
        /// Stone.WIDTH + StonesGap, x = 142 + 2.5W on the second row gives column 2 and target 13 +
        /// 2 = 15.
        /// </summary>
        public int XYToTarget(float x, float y, int count = 1)
        {
            if (_model.mySeat == -1)
            {
                return -999;
            }

            int offset = 0;
            // For a group drag, the shift from GetDeltaOffset is taken off every stone's column,
            // so the group moves as one block.
            if (count > 1)
            {
                offset = GetDeltaOffset();
            }

            if (y >= ISTAKA_ROWS[0].y)
            {
                // Points beyond either end of the row are clamped to column 0 or 12 instead of
                // being rejected.
                int column = (int)System.Math.Floor((x - ISTAKA_ROWS[0].x) / (Stone.WIDTH + StonesGap)) - offset;
                if (column < 0)
                {
                    column = 0;
                }
                else if (column >= StonesPerRow)
                {
                    column = StonesPerRow - 1;
                }
                return y >= ISTAKA_ROWS[1].y ? StonesPerRow + column : column;
            }

            Point2D throwPosition = _scene.GetThrowPosition(0);
            // The throw zone reaches from 45 before to 150 past the throw position on both axes.
            // It is only tested for points above the rack's first row.
            if (x > throwPosition.x - 45f && x < throwPosition.x + 150f && y > throwPosition.y - 45f && y < throwPosition.y + 150f)
            {
                return 40;
            }

            Point2D gostergePosition = _scene.GetGostergePosition();
            if (x > gostergePosition.x - 165f && x < gostergePosition.x + 125f && y > gostergePosition.y - 45f && y < gostergePosition.y + 135f)
            {
                return 50;
            }
            return -999;
        }
        /// <summary>
        /// Finds how far the dragged group sticks out past the row ends and returns that overshoot
        /// as a column shift. For example, a stone in column 14 with 13 per row gives 14 - 13 + 1 =
        /// 2, so XYToTarget moves every stone two columns left. Column -2 gives -2, which shifts
        /// the stones right.
        /// </summary>
        private int GetDeltaOffset()
        {
            int extreme = 0;
            int offset = 0;
            for (int i = 0; i < DraggingStones.Count; i++)
            {
                float centerX = DraggingStones[i].X + 54f;
                float centerY = DraggingStones[i].Y + 74f;
                // Skips stones whose hit point is above the first rack row, because they do not
                // land on the rack.
                if (centerY < ISTAKA_ROWS[0].y && centerY < ISTAKA_ROWS[1].y)
                {
                    continue;
                }
                int column = (int)System.Math.Floor((centerX - ISTAKA_ROWS[0].x) / (Stone.WIDTH + StonesGap));
                if (column < 0 && column < extreme)
                {
                    extreme = column;
                    offset = column;
                }
                if (column >= StonesPerRow && column > extreme)
                {
                    extreme = column;
                    offset = column - StonesPerRow + 1;
                }
            }
            return offset;
        }
        /// <summary>
        /// Acts on a single-stone drop according to the target: a rack slot, the throw zone (40) or
        /// the indicator zone (50). A drop anywhere else changes nothing here, and StopDragging
        /// then returns the stone.
        /// </summary>
        private void CompleteDrag(int target)
        {
            Stone[] animatedPosition = CollectAnimatedHand();
            #region kendi taşımı istakaya koymaya çalıştığımda
            // The target slot is checked against the Anim layout of the stones that are not
            // dragging, so a drop can go to a slot that is free in that layout.
            if (target >= 0 && target <= StonesPerRow * 2 && animatedPosition[target] == null)
            {
                Stone stone = DraggingStones[0];
                // A stone with source 0 to 3 joins the hand through PickFromPlayerToIstaka before
                // it gets a slot. Only source 3 plays the pick sound here.
                if (stone.Source < 4 && stone.Source >= 0)
                {
                    _model.PickFromPlayerToIstaka();
                    if (stone.Source == 3)
                    {
                        Audio.StonePick();
                    }
                    stone.Source = Stone.SRC_ISTAKA;
                    stone.Order = target;

                    #region VALIDATION
                    ValidateMyStones(15, _logAfterPickFromPlayer); 
                    #endregion
                }

                // Plays the deferred pick sound for a stone just taken from the board, and clears
                // the flag so StopDragging does not play it again.
                if (_isMePickedFromBoard)
                {
                    Audio.StonePick();
                    _isMePickedFromBoard = false;
                }
                stone.Anim = target;
                SaveDragChanges();
            }
            #endregion

            #region kendi taşımı atmaya çalışırken
            else if (target == 40)
            {
                // Throwing needs exactly one dragged stone and my turn.
                if (DraggingStones.Count != 1)
                    return;

                if (!_model.isMyTurn)
                {
                    _scene.GameLog(GameLog.NotTurn);
                    return;
                }

                Stone stone = DraggingStones[0];
                Point2D throwPositionXY = _scene.GetThrowPosition(_model.mySeat);

                int sourceTmp = stone.Source;

                // A source-3 stone is picked and thrown in one move, allowed only while the rack
                // holds 14 stones. A source-5 stone is a plain throw, allowed only at 15 stones.
                // Both must end with 14.
                if (sourceTmp == 3)
                {
                    //throw away
                    if (_model.GetIstakaCount() != 14)
                    {
                        _scene.GameLog(GameLog.AlreadyPicked);
                        return;
                    }
                    stone.Source = 0;
                    _model.PickFromPlayerAndThrow();

                    ThrowMyStone(stone);

                    #region VALIDATION
                    ValidateMyStones(14, _logAfterThrowAway); 
                    #endregion

                }
                else if (sourceTmp == 5)
                {
                    if (_model.GetIstakaCount() != 15)
                    {
                        _scene.GameLog(GameLog.PickStoneFirst);
                        return;
                    }

                    stone.Source = 0;

                    // A turned stone 52 is turned back before it is thrown.
                    if (stone.No == 52 && stone.Turned)
                    {
                        stone.TurnStone();
                    }
                    _model.ThrowStone(stone.No);
                    ThrowMyStone(stone);

                    #region VALIDATION
                    ValidateMyStones(14, _logAfterThrow); 
                    #endregion
                }

                // Logs OkeyThrown for any stone numbered 52 that reaches this point, including a
                // drop that failed a count check above.
                if (stone.No == 52)
                {
                    _scene.GameLog(GameLog.OkeyThrown);
                }
            }
            #endregion

            #region sahne gösterge üzerinde bırakıldığında olaylar
            else if (target == 50)
            {
                Stone stone = DraggingStones[0];


                // A source-3 stone cannot be dropped on the indicator.
                if (stone.Source == 3)
                {
                    return;
                }

                // A rack stone dropped within 500 RealTime units of a board pick is ignored, so
                // the press that picked the stone cannot finish the game by accident.
                if (stone.Source == Stone.SRC_ISTAKA && _boardPickTimer != 0 && (Platform.RealTime - _boardPickTimer) < 500)
                {
                    return;
                }

                // Showing the indicator stone is allowed whenever the model permits it. It returns
                // before the turn and count checks.
                if (stone.Source == Stone.SRC_ISTAKA && stone.No == _model.Gosterge && _model.CanMakeGosterge)
                {
                    _model.SendGosterge(stone.No);
                    return;
                }

                if (!_model.isMyTurn)
                {
                    _scene.GameLog(GameLog.NotTurn);
                    return;
                }

                if (_model.GetIstakaCount() != 15)
                {
                    _scene.GameLog(GameLog.PickStoneFirst);
                    return;
                }

                // Finishing needs my turn, 15 stones and a winning rack. In twin mode only the
                // second-row pattern is accepted, and only after TurnsSinceTwinModeEnabled has
                // reached 0.
                int finishRow = CanFinishGame();

                if (finishRow == -1)
                {
                    _scene.GameLog(GameLog.CantFinish);
                    return;
                }
                if (_model.IsTwinMode(_model.mySeat) && finishRow == 0)
                {
                    _scene.GameLog(GameLog.HaveToFinishTwin);
                    return;
                }
                // Right after a player chooses pair mode, the pair pattern is refused too, until two
                // own throws have counted TurnsSinceTwinModeEnabled down to 0.
                if (_model.IsTwinMode(_model.mySeat) && _model.TurnsSinceTwinModeEnabled > 0 && finishRow == 1)
                {
                    _scene.GameLog(GameLog.HaveToFinishAfter);
                    return;
                }

                //bitirdiğimde bu koda giriyor
                int[] orderedHand = new int[StonesPerRow * 2];

                for (int j = 0; j < orderedHand.Length; j++)
                {
                    orderedHand[j] = -1;
                }

                // Builds the finish payload from committed Order slots of the stones that are not
                // dragging, with -1 for empty slots. The dropped stone itself is dragging, so it
                // is sent separately as the finishing stone.
                for (Sprite2D child = FirstChild; child != null; child = child.Next)
                {
                    Stone rackStone = child as Stone;
                    if (rackStone != null && rackStone.Source == Stone.SRC_ISTAKA && !rackStone.Dragging)
                    {
                        orderedHand[rackStone.Order] = rackStone.No;
                    }
                }

                _scene.Animation = "Table:Board:Checking";
                _model.Finish(stone.No, orderedHand);
            }

            #endregion
        }
        /// <summary>
        /// Checks whether the current rack can finish, returning -1 when the rack does not hold 15
        /// stones. A failed check is reported to the server with the layout, okey and indicator.
        /// </summary>
        private int CanFinishGame()
        {
            if (_model.GetIstakaCount() != 15)
            {
                return -1;
            }

            // Thirty cells are used instead of 26. Slots 13 to 25 are shifted two places, so cells
            // 13 and 14 stay -1 between the rows. For example, Order 13 lands in cell 15.
            int[] orderedHand = new int[30];

            for (int i = 0; i < orderedHand.Length; i++)
            {
                orderedHand[i] = -1;
            }

            for (Sprite2D child = FirstChild; child != null; child = child.Next)
            {
                Stone stone = child as Stone;
                if (stone != null && stone.Source == Stone.SRC_ISTAKA && !stone.Dragging)
                {
                    if (stone.Order > 12)
                    {
                        orderedHand[stone.Order + 2] = stone.No;
                    }
                    else
                    {
                        orderedHand[stone.Order] = stone.No;
                    }
                }
            }

            int result = OkeyCheck.CanFinishGame(orderedHand, _model.GetOkey());
            if (result == -1)
            {
                Calrario.Net.Api.Error(GlobalModel.myId, "endtry", new Dynamic()
                {
                    ["stones"] = orderedHand,
                    ["okey"] = _model.GetOkey(),
                    ["gosterge"] = _model.Gosterge
                });
            }
            return result;// -1: olmadı, 0:ilk sıra,1:ikinci sıra
        }
        /// <summary>
        /// Returns the stones with the given Source, in child order. Returns an empty list when
        /// there are none.
        /// </summary>
        public List<Stone> CollectStonesBySource(int source)
        {
            List<Stone> result = new List<Stone>();
            Sprite2D child = FirstChild;
            while (child != null)
            {
                Stone stone = child as Stone;
                if (stone != null && stone.Source == source)
                {
                    result.Add(stone);
                }
                child = child.Next;
            }
            return result;
        }
        /// <summary>
        /// Returns the rack stones that are not dragging, indexed by their provisional Anim slot. A
        /// passed-in array is cleared and reused. An Anim outside 0 to 25 would fall outside the
        /// array.
        /// </summary>
        public Stone[] CollectAnimatedHand(Stone[] result = null)
        {
            if (result == null)
            {
                result = new Stone[StonesPerRow * 2];
            }
            else
            {
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = null;
                }
            }
            Sprite2D child = FirstChild;
            while (child != null)
            {
                Stone stone = child as Stone;
                if (stone != null && stone.Source == Stone.SRC_ISTAKA && !stone.Dragging)
                {
                    result[stone.Anim] = stone;
                }
                child = child.Next;
            }
            return result;
        }
        /// <summary>
        /// Same as CollectAnimatedHand but indexed by committed Order. Empty slots stay null, which
        /// the pick code uses to find a free slot.
        /// </summary>
        public Stone[] CollectOrderedHand(Stone[] result = null)
        {
            if (result == null)
            {
                result = new Stone[StonesPerRow * 2];
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = null;
            }
            Sprite2D child = FirstChild;
            while (child != null)
            {
                Stone stone = child as Stone;
                if (stone != null && stone.Source == Stone.SRC_ISTAKA && !stone.Dragging)
                {
                    result[stone.Order] = stone;
                }
                child = child.Next;
            }
            return result;
        }
        /// <summary>
        /// Reused buffer for removal: matches are collected first and removed afterwards. It holds
        /// at most 212 stones per call.
        /// </summary>
        private Sprite2D[] _removeList = new Sprite2D[212];
        /// <summary>
        /// Removes every child stone with the given Source. Entries in the buffer are nulled after
        /// use so it keeps no references.
        /// </summary>
        public void RemoveStonesBySource(int source)
        {
            int ri = 0;
            Sprite2D child = FirstChild;
            while (child != null)
            {
                Sprite2D nextChild = child.Next;
                Stone stone = child as Stone;
                if (stone != null && stone.Source == source)
                {
                    _removeList[ri++] = stone;
                }
                child = nextChild;
            }
            for (int i = 0; i < ri; i++)
            {
                _removeList[i].RemoveSelf();
                _removeList[i] = null;
            }

        }
        /// <summary>
        /// Clears every stone sprite and the board-stack state, so the next RefreshBoardStones
        /// rebuilds the stack from the model.
        /// </summary>
        public void Reset()
        {
            RemoveAllStones();
            ResetBoardStones();
        }
        private void RemoveAllStones()
        {
            int ri = 0;
            Sprite2D child = FirstChild;
            while (child != null)
            {
                Sprite2D nextChild = child.Next;
                Stone stone = child as Stone;
                if (stone != null)
                {
                    _removeList[ri++] = stone;
                }
                child = nextChild;
            }
            for (int i = 0; i < ri; i++)
            {
                _removeList[i].RemoveSelf();
                _removeList[i] = null;
            }
        }

        /// <summary>
        /// Caches the current scene as TableScene. The handlers, StopDragging and XYToTarget all
        /// dereference it.
        /// </summary>
        public override void Init()
        {
            base.Init();
            _scene = Scene2D.currentScene as TableScene;
        } 

        /// <summary>
        /// Recomputes both rack row origins from the rack image position in this layer, plus
        /// StonesMarginLeft/Top, with the second row StonesRowHeight lower. Any drag is ended
        /// first.
        /// </summary>
        public void CalculateIstakaCoordinates(bool forced = false)
        {
            StopDragging();
            Image istaka = _scene.ISTAKA;
            if (istaka == null) return;

            // The parent's animation offset is subtracted, so a rack image in mid-animation still
            // gives its resting position.
            Point2D xy = istaka.Parent.ToCoordinateSystem(this, istaka.Left - istaka.Parent.AnimX, istaka.Top - istaka.Parent.AnimY);
            float x = StonesMarginLeft + xy.x;
            float y = StonesMarginTop + xy.y;
            ISTAKA_ROWS[0] = new Point2D(x, y);
            ISTAKA_ROWS[1] = new Point2D(x, y + StonesRowHeight);
            // With forced set, each rack stone's committed slot is taken from its Anim slot and
            // the stone is moved there with MoveToOrder(true).
            if (forced)
            {
                List<Stone> stones = CollectStonesBySource(Stone.SRC_ISTAKA);
                for (int i = 0; i < stones.Count; i++)
                {
                    stones[i].Order = stones[i].Anim;
                    stones[i].MoveToOrder(true);
                }
            }
        }

        /// <summary>
        /// The board stack is refreshed before the hand.
        /// </summary>
        public void Refresh()
        {
            RefreshBoardStones();
            RefreshHand();
        }
        /// <summary>
        /// Animates one seat's event. A throw moves a stone onto that seat's throw pile. A pick
        /// moves the top stone of its pick pile toward the seat and removes it there. Any dragged
        /// stones are then brought back above the animation.
        /// </summary>
        public void AnimateThrownStones(int seat, bool isThrow, bool isThrowAway = false, bool isPickFromBoard = false)
        {
            TableScene scene = Scene2D.currentScene as TableScene;
            bool timerOut = false;

            List<int> thrownStones = _model.GetThrownStones(seat);
            List<Stone> pickStones = CollectStonesBySource(scene.Seats[scene.FindPickSourceIndex(seat)].PickPos);
            List<Stone> thrownStonesList = CollectStonesBySource(scene.Seats[scene.FindPickSourceIndex(seat)].ThrowPos);
            Stone animStone = null;
            // Keeps only the last two stones of the throw pile in child order, so that with the
            // incoming stone at most three show.
            while (thrownStonesList.Count > 2)
            {
                thrownStonesList[0].RemoveSelf();
                thrownStonesList.RemoveAt(0);
            }

            if (isThrow)
            {
                if (isThrowAway)
                {
                    // A pick-and-throw animates the top stone of the pick pile.
                    animStone = pickStones[pickStones.Count - 1];
                }
                else
                {
                    int stoneNo;
                    stoneNo = thrownStones[thrownStones.Count - 1];

                    // For my own seat the thrown number must come from the rack, or from the board
                    // when the stone was picked from there. For another seat a new stone appears
                    // at that seat's position.
                    if (seat == _model.mySeat)
                    {
                        timerOut = true;
                        if (isPickFromBoard)
                        {
                            Point2D xyStart = scene.GetBoardStonePosition();
                            animStone = new Stone()
                            {
                                No = stoneNo,
                                X = xyStart.x,
                                Y = xyStart.y
                            };
                            AddChild(animStone);
                        }
                        else
                        {
                            Stone istakadakiAtilan = null;
                            Sprite2D child = FirstChild;
                            while (child != null)
                            {
                                Stone rackStone = child as Stone;
                                if (rackStone != null && rackStone.Source == Stone.SRC_ISTAKA && rackStone.No == stoneNo)
                                {
                                    // When several rack stones share the number, the one in the
                                    // highest slot is used. If none matches, the method returns
                                    // without animating.
                                    if (istakadakiAtilan == null || rackStone.Order > istakadakiAtilan.Order)
                                    {
                                        istakadakiAtilan = rackStone;
                                    }
                                }
                                child = child.Next;
                            }
                            if (istakadakiAtilan == null)
                            {
                                return;
                            }
                            animStone = istakadakiAtilan;
                            if (animStone.Dragging)
                            {
                                StopDragging();
                            }
                        }
                    }
                    else
                    {
                        Point2D seatXY = scene.GetSeatPosition(scene.FindPickSourceIndex(seat));
                        animStone = new Stone()
                        {
                            No = stoneNo,
                            X = seatXY.x,
                            Y = seatXY.y
                        };
                        AddChild(animStone);
                    }
                }

                // Changing Source moves the stone onto the throw pile, so it no longer counts as a
                // rack or pick stone. For my seat the rack is then checked to hold 14 stones.
                animStone.Source = scene.Seats[scene.FindPickSourceIndex(seat)].ThrowPos;
                if (timerOut)
                {

                    #region VALIDATION
                    ValidateMyStones(14, _logAfterThrowTimeout); 
                    #endregion
                }
                BringToTop(animStone);

                Point2D target = scene.GetThrowPosition(scene.Seats[scene.FindPickSourceIndex(seat)].ThrowPos);
                animStone.EffectWhenArrived = () =>
                {
                    if (_model.GetThrownStones(seat).Count > 1) Audio.StoneThrowFull();
                    else Audio.StoneThrowEmpty();
                };
                animStone.MoveTo(target.x, target.y);

            }
            else
            {
                // With no stone in the pick pile, only the thrown zones are refreshed.
                if (pickStones == null || pickStones.Count == 0)
                {
                    scene.RefreshThrownZones(false);
                    return;
                }

                animStone = pickStones[pickStones.Count - 1];
                // A source no other code here queries keeps the departing stone out of every
                // collection while it flies away.
                animStone.Source = 999999;
                Point2D pos = new Point2D(animStone.X, animStone.Y);
                animStone.RemoveWhenArrive = true;
                Point2D xy = scene.GetSeatPosition(scene.FindPickSourceIndex(seat));
                animStone.EffectWhenArrived = () => { Audio.StonePick(); };
                animStone.MoveTo(xy.x, xy.y);
            }

            if (DraggingStones != null && DraggingStones.Count > 0)
            {
                foreach (Stone stone in DraggingStones)
                {
                    BringToTop(stone);
                }
            }
            _lastReport = Platform.RealTime;
        }

        private string CheckNullSource(Stone o)
        {
            if (o == null)
                return "null";
            return $"Stone Source: {o.Source}, Stone No: {o.No}";
        }

        #region refresh personal istaka
        /// <summary>
        /// Syncs the rack sprites to the model's MyStones. A guest gets an empty rack. A change of
        /// indicator rebuilds the rack from scratch. Otherwise only the numbers that differ are
        /// removed or added.
        /// </summary>
        public void RefreshHand()
        {
            if (_model.amIGuest)
            {
                RemoveStonesBySource(Stone.SRC_ISTAKA);
                return;
            }

            List<Stone> visualIstaka = CollectStonesBySource(Stone.SRC_ISTAKA);
            if (_lastGosterge != _model.Gosterge)
            {
                for (int i = visualIstaka.Count - 1; i >= 0; i--)
                {
                    visualIstaka[i].RemoveSelf();
                    visualIstaka.RemoveAt(i);
                }
                _lastGosterge = _model.Gosterge;
            }

            // Multiset difference. For example, model [4,4,9] against sprites [4,7] keeps the 4,
            // removes the 7 and creates new 4 and 9 stones.
            List<int> requiredStones = new List<int>(_model.MyStones);
            visualIstaka.ForEach((stone) =>
            {
                if (!requiredStones.Remove(stone.No))
                {
                    stone.RemoveSelf();
                }
            });
            // Drops the removed sprites, which RemoveSelf left without a parent, from the list
            // passed to the sorter.
            visualIstaka.RemoveAll((stone) => stone.Parent == null);

            bool isRefreshed = false;
            requiredStones.ForEach((no) =>
            {
                // New stones start hidden and become visible only after sorting gives them a slot.
                Stone stone = new Stone()
                {
                    Source = Stone.SRC_ISTAKA,
                    No = no,
                    Visible = false
                };
                visualIstaka.Add(stone);
                AddChild(stone);
                isRefreshed = true;
            });

            // When nothing was added the current layout is kept, so removals never resort the
            // rack.
            if (!isRefreshed)
            {
                return;
            }

            // All rack stones are sorted together, so the player's own arrangement is replaced
            // whenever a stone is added.
            Sorter.SortStones(visualIstaka, 13, false, true);
            Stone[] orderedHand = CollectOrderedHand();
            foreach (Stone stone in orderedHand)
            {
                if (stone != null)
                {
                    stone.Visible = true;
                }
            }
            Audio.GameStart();
        }
        /// <summary>
        /// Clears the stack count, which forces the next RefreshBoardStones to rebuild, and clears
        /// any pending pick by another player.
        /// </summary>
        private void ResetBoardStones()
        {
            _lastBoardStoneCount = 0;
            TaltetroTableModel tableModel = GlobalModel.tableModel as TaltetroTableModel;
            tableModel.LastPlayerPickedBoardStone = -1;
        }
        #endregion
        #region Varmı olan stonelar incelenip yayıyor / Ortada çekilmesi için kalan
        /// <summary>
        /// Shows the board stack as at most five face-down stones plus a count label. It animates a
        /// pick made by another player, and makes only the top stone interactive.
        /// </summary>
        public void RefreshBoardStones()
        {
            TaltetroTableModel tableModel = (TaltetroTableModel)GlobalModel.tableModel;
            int boardCount = tableModel.GetBoardStoneCount();
            // Nothing happens while the count is unchanged and no pick by another player is
            // pending.
            if (boardCount == _lastBoardStoneCount && tableModel.LastPlayerPickedBoardStone == -1)
            {
                return;
            }
            _lastBoardStoneCount = boardCount;
            int showCount = Mathf.Min(boardCount, 5);

            TableScene scene = Scene2D.currentScene as TableScene;
            StoneLayer boardLayer = scene.StoneLayer;

            Sprite2D child = boardLayer.FirstChild;
            int current = 0;
            while (child != null)
            {
                Stone stone = child as Stone;
                if (stone != null && stone.Source == Stone.SRC_BOARD)
                {
                    _boardStack[current++] = stone;
                }
                child = child.Next;
            }

            // determine bottom stone position
            Point2D bottom = scene.GetBoardStonePosition().clone();
            // When another player picked from the board, the top stone is made inactive, flown to
            // that seat and removed on arrival. My own board pick already became a rack stone in
            // PointerDownHandler.
            if (tableModel.LastPlayerPickedBoardStone != -1 && tableModel.LastPlayerPickedBoardStone != tableModel.mySeat && current > 0)
            {
                Stone stone = _boardStack[current - 1];
                stone.Source = Stone.SRC_BOARD_INACTIVE;
                stone.Depth = DEPTH_TOOLTIP;
                stone.RemoveWhenArrive = true;

                Point2D target = scene.GetSeatPosition(scene.FindPickSourceIndex(tableModel.LastPlayerPickedBoardStone)).clone();
                stone.EffectWhenArrived = () => { Audio.StonePick(); };
                stone.MoveTo(target.x, target.y);
                current--;
                _boardStack[current] = null;
                tableModel.LastPlayerPickedBoardStone = -1;
            }

            // Extra stones beyond the display count are removed from the top.
            while (current > showCount)
            {
                _boardStack[--current].RemoveSelf();
            }

            // When one stone just left a full stack, the refill is animated.
            bool animation = current == 4 && showCount == 5;

            // New stones are placed with random x jitter of ±3 around the stack bottom.
            while (current < showCount) //rastgele üret tahtadaki boş taşları
            {
                Stone stone = new Stone()
                {
                    Source = Stone.SRC_BOARD,
                    No = 53,
                    X = bottom.x + Velleza.Util.Random.Float(-3, 3),
                    Interactive = false
                };
                stone.CheckPoint.x = stone.X;

                boardLayer.AddChild(stone);
                _boardStack[current++] = stone;
                 
            }

            if(current == 5)
            {
                // Runs from the top down, so each stone takes its lower neighbour's old x before
                // that neighbour changes, and the x pattern moves up one level. Only stone 0 gets
                // fresh jitter. Each level sits StackHeight higher than the one below.
                for (int i = 4; i >= 0; i--) //rastgele üretilen taşları dizmek için
                {
                    Stone stone = _boardStack[i];
                    stone.X = (stone.CheckPoint.x = i > 0 ? _boardStack[i - 1].CheckPoint.x : bottom.x + Velleza.Util.Random.Float(-3, 3));
                    stone.Y = (stone.CheckPoint.y = bottom.y - i * StackHeight);
                    if (animation)
                    {
                         
                        if (i > 0)
                        {
                            _boardStackAnimation.Play(stone);
                        }
                        else
                        {
                            _newBoardStoneAnimation.Play(stone);
                        }
                    }
                }
            }
            // The label shows the full board count even when only five stones are drawn, and it
            // sits on the top stone.
            Label label = boardLayer.GetChild<Label>();
            if (label != null)
            {
                label.Text = string.Format("{0}", boardCount);
                label.Visible = true;
            }
            if (current > 0)
            {
                Stone stone = _boardStack[current - 1];
               

                stone.Interactive = true;
                if (label != null)
                {
                    label.X = stone.X;
                    label.Y = stone.Y;
                    label.Depth = 100;
                    if (current == 5 & animation)
                    {
                        _boardStackAnimation.Play(label);
                    }
                }
                // Clears the stack array so it holds no references between refreshes.
                for (int i = 0; i < current; i++) //kalan taşları sil
                {
                    _boardStack[i] = null;
                }
            }
        }
        #endregion
        #endregion

        #region "private fields"  

        #region refresh personal 
        /// <summary>
        /// Last pressed target. 999 is never returned by XYToTarget, so the first press can never
        /// complete a double-click.
        /// </summary>
        private int _lastClicked = 999;
        /// <summary>
        /// Indicator seen by the last RefreshHand. It starts at -1.
        /// </summary>
        private int _lastGosterge = -1;

        private Stone[] _boardStack = new Stone[32];
        /// <summary>
        /// Position animation that starts StackHeight above and holds until 150, then eases to rest
        /// by 400. It is played on the stones moving down the stack and on the label.
        /// </summary>
        private Animation _boardStackAnimation = new Animation().
            AnimPosition().Key2(0, 0, StackHeight).Key2(150, 0, StackHeight).Key2(400, 0, 0, Ease.cubeOut).End();
        /// <summary>
        /// Alpha animation from -1 to 0 between 150 and 400, played on the new bottom stone.
        /// </summary>
        private Animation _newBoardStoneAnimation = new Animation().
            AnimAlpha().Key1(0, -1).Key1(150, -1).Key1(400, 0).End();
        #endregion

        /// <summary>
        /// Set by a board pick so that either CompleteDrag or StopDragging plays the pick sound
        /// once.
        /// </summary>
        private bool _isMePickedFromBoard = false;

        /// <summary>
        /// RealTime of the last board pick, reset to 0 by StopDragging.
        /// </summary>
        private float _boardPickTimer;
        private int _lastBoardStoneCount;

        #endregion
    }
}
