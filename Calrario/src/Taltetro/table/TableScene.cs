/*
 * Drives the okey table screen from the shared table model. TableScene.Refresh turns model state
 * into named UI states, collected between Begin and End of a StateManager and queued as the scene
 * animation. It then refreshes the four Seat views, which map model seats to screen slots rotated
 * around the local player. Thrown piles and stone movement go through StoneLayer, whose Stone
 * sprites tween toward a target point each frame in UpdateBehaviours. The public action methods
 * forward pick, throw, gift and puff events to seats and StoneLayer animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velleza;
using Calrario;
using Calrario.Model;
using Calrario.Net;
using Taltetro.Table;

namespace Taltetro.Table
{
	public class TableScene : Scene2D, IBindingContext
	{
		public Binding LobbyName = new Binding(null, Array.Empty<string>());

		public Binding IsMyTurn = new Binding(null, Array.Empty<string>());

		public Binding BoardStoneCount = new Binding(null, Array.Empty<string>());

		public Binding GostergeStoneNo = new Binding(null, Array.Empty<string>());

		public Binding AvailableWidth = new Binding(null, Array.Empty<string>());

		public Binding TableLog = new Binding(null, Array.Empty<string>());

		public Binding Table = new Binding(null, Array.Empty<string>());

		public Binding STATE = new Binding(null, Array.Empty<string>());

		/// <summary>
		/// Listens on the TableChat key; InitCompleted attaches its OnChange handler.
		/// </summary>
		public Binding ChatNewMessage = new Binding(new Dynamic(), "TableChat");

		public Binding IsTablet = new Binding(null, Array.Empty<string>());

		/// <summary>
		/// Being static readonly, this casts GlobalModel.tableModel once when the type initializes
		/// and keeps that instance afterwards, whereas Seat and Stone read the global when each
		/// instance is created.
		/// </summary>
		private static readonly TaltetroTableModel _tableModel = (TaltetroTableModel)GlobalModel.tableModel;

		private const string GAMECOUNTKEY = "__gamecountkey__";

		private const string LASTPLAYTYPEKEY = "__lastplaytypekey__";

		public static int SuccessType;

		public static int PlayType;

		public Seat[] Seats;

		public Seat SEATME;

		public Sprite2D GAMELOG;

		public StoneLayer StoneLayer;

		public Image ISTAKA;

		public Image SMALLISTAKA;

		public int LastSeat = -1;

		public AllThrownStones AllThrown;

		private int _refreshCount;

		private readonly StateManager<string> _tableStateManager = new StateManager<string>();

		/// <summary>
		/// Persisted through Storage and 0 when nothing is saved; each get and set goes to storage.
		/// </summary>
		public static int GameCount
		{
			get
			{
				return Storage.Load(GAMECOUNTKEY, 0);
			}
			set
			{
				Storage.Save(GAMECOUNTKEY, value);
			}
		}

		public static int LastPlayType
		{
			get
			{
				return Storage.Load(LASTPLAYTYPEKEY, 0);
			}
			set
			{
				Storage.Save(LASTPLAYTYPEKEY, value);
			}
		}

		public override void Init()
		{
			base.Visible = false;
			SuccessType = 0;
			// Any stored nonzero count collapses to 1, and a count of 0 stays 0.
			if (GameCount != 0)
			{
				GameCount = 1;
			}
		}

		public override void InitCompleted()
		{
			// Half of the horizontal screen space left after the scaled design width, in design
			// units; a screen of 1280, a design width of 1000 and a scale of 1 give (1280 - 1000)
			// / 1 * 0.5 = 140 per side.
			int availableWidth = (int)((Device.screenWidth - Stage2D.I.designSize.x * Stage2D.I.scaleFactor) / Stage2D.I.scaleFactor * 0.5f);
			AvailableWidth.Value = availableWidth;
			ChatNewMessage.OnChange = (Sprite2D sender, object value, object old) =>
			{
				long senderId = TypeExtensions.ToLong(TypeExtensions.ToDynamic(value, "sender"), "id");
				// Messages from blocked senders are dropped, as are all messages while table chat
				// is off; the handler returns true either way.
				if (BlockManager.IsBlocked(senderId) || !UserPreferences.TableChat)
				{
					return true;
				}
				// Turns the sender's model seat into a visual slot so the bubble over the right
				// on-screen seat is used; a bubble that is not found is skipped.
				int seatIndex = FindPickSourceIndex(GlobalModel.tableModel.getSeatNoByPlayerId(senderId));
				ChatBubble chatBubble = GetChildByNameRecursive($"CHATBUBBLE{seatIndex}") as ChatBubble;
				chatBubble?.Refresh(TypeExtensions.ToString(value, "text"));
				return true;
			};
			_tableModel.ClearTableGifts();
			StoneLayer.CalculateIstakaCoordinates(true);
			// Plays an alpha animation keyed at 0 and 250 on the scene, then runs the first full
			// Refresh.
			new Animation().AnimAlpha().Key1(0f, -1f).Key1(250f, 0f)
				.End()
				.Play(this);
			Refresh();
		}

		/// <summary>
		/// Restarts the log group's Table:Log animation and publishes the entry as a Dynamic with
		/// Data (a nick or preformatted text) and Type (the GameLog value).
		/// </summary>
		public void GameLog(GameLog type, string nick = null)
		{
			((Group2D)GAMELOG).Animation = "Table:Log";
			TableLog.Value = new Dynamic { ["Data"] = nick, ["Type"] = (int)type };
		}

		public void Refresh(bool fullRefresh = true)
		{
			// Runs once per change of the model's RefreshCount: stones are reset, JustFinished is
			// cleared, and the count is cached so later refreshes skip this.
			if (_tableModel.RefreshCount != _refreshCount)
			{
				StoneLayer?.Reset();
				_tableModel.JustFinished = false;
				_refreshCount = _tableModel.RefreshCount;
			}
			// Each Add between Begin and End contributes a state name, and End's result becomes
			// the queued animation, so every branch below adds its states before End.
			_tableStateManager.Begin();
			Table.Value = _tableModel;
			// The condition reduces to !amIGuest: a seated player gets Table:Available and a guest
			// gets Table:NotAvailable.
			_tableStateManager.Add(((!_tableModel.IsFull || !_tableModel.amIGuest) && !_tableModel.amIGuest) ? "Table:Available" : "Table:NotAvailable");
			// Guests keep the not-playing look until the game finishes; other players only before
			// STATE_PLAYING.
			if (_tableModel.State < TaltetroTableModel.STATE_PLAYING || (_tableModel.State < TaltetroTableModel.STATE_FINISH && _tableModel.amIGuest))
			{
				SuccessType = 0;
				_tableStateManager.Add("Table:NotPlaying");
				if (_tableModel.State == TaltetroTableModel.STATE_WAITING_TIMER_START)
				{
					_tableStateManager.Add("Table:Starting");
				}
			}
			else if (_tableModel.State == TaltetroTableModel.STATE_FINISH)
			{
				GameCount = 1;
				LastPlayType = PlayType;
				// Jackpot when FinishType is 1 or the last thrown stone is 52. Otherwise Finish,
				// prefixed with Table:Revenge, in a revenge round.
				string key = (_tableModel.FinishType == 1 || _tableModel.ThrownStone == 52) ? "Table:Jackpot" : (((_tableModel.IsRevenge && _tableModel.RevengeRound) ? "Table:Revenge," : "") + "Table:Finish");
				// Every seat plays its finish reaction, and the seat whose model seat matches
				// WinnerSeat also shows the winning rack.
				for (int i = 0; i < Seats.Length; i++)
				{
					Seat seat = Seats[i];
					seat.RefreshFinish();
					if (seat.No == _tableModel.WinnerSeat)
					{
						Seats[i].WinSeat();
					}
				}
				_tableStateManager.Add(key);
			}
			else
			{
				_tableStateManager.Add("Table:Playing");
				if (LastPlayType == 2 || GameCount != 0)
				{
					GameCount = 1;
				}
				SuccessType = 1;
			}
			QueueAnimation = _tableStateManager.End();
			RefreshSeats();
			LobbyName.Value = GlobalModel.LocaleLobbyName;
			// Light refreshes skip rebuilding thrown piles and the rack; while waiting for players
			// the rack is cleared.
			if (fullRefresh)
			{
				RefreshThrownZones();
				if (_tableModel.isPlaying())
				{
					StoneLayer?.Refresh();
				}
				if (_tableModel.State == TaltetroTableModel.STATE_WAITING_PLAYERS)
				{
					StoneLayer?.Reset();
				}
			}
		}

		/// <summary>
		/// Fills visual slot i with model seat (mySeat + i) % 4, so the local player sits at slot
		/// 0: with mySeat 2 the slots show seats 2, 3, 0, 1. A mySeat outside 0..3 is treated as 0.
		/// Seat children are looked up again on each call, and a missing SEATi leaves null in its
		/// slot.
		/// </summary>
		public void RefreshSeats(string reason = null)
		{
			if (Seats == null)
			{
				Seats = new Seat[4];
			}
			int seatNo = _tableModel.mySeat;
			if (seatNo < 0 || seatNo > 3)
			{
				seatNo = 0;
			}
			for (int i = 0; i < 4; i++)
			{
				Seats[i] = GetChildByNameRecursive<Seat>($"SEAT{i}");
				if (Seats[i] != null)
				{
					Seats[i].No = seatNo;
					if (_tableModel.isSeatEmpty(seatNo))
					{
						// Clears the bubble at visual slot i, the slot now showing this empty
						// seat.
						GetChildByNameRecursive<ChatBubble>($"CHATBUBBLE{i}")?.Clear();
					}
					Seats[i].VisualPosition = i;
					Seats[i].Refresh();
				}
				seatNo = (seatNo + 1) % 4;
			}
		}

		/// <summary>
		/// Clears the piles at sources 0..3 before rebuilding, so repeated calls do not stack
		/// stones; when not playing the piles stay empty. All four Seats entries must be non-null.
		/// </summary>
		public void RefreshThrownZones(bool force = false)
		{
			for (int i = 0; i < 4; i++)
			{
				StoneLayer.RemoveStonesBySource(i);
			}
			if (!_tableModel.Playing)
			{
				return;
			}
			for (int j = 0; j < 4; j++)
			{
				List<int> thrownStones = _tableModel.GetThrownStones(Seats[j].No);
				int throwPos = Seats[j].ThrowPos;
				Point2D throwPosition = GetThrowPosition(throwPos);
				if (!_tableModel.isSeatEmpty(Seats[j].No))
				{
					// Shows at most the last two thrown stones of each occupied seat: with 5
					// thrown, indices 3 and 4.
					int count = Mathf.Min(2, thrownStones.Count);
					for (int k = 0; k < count; k++)
					{
						Stone stone = new Stone
						{
							X = throwPosition.x,
							Y = throwPosition.y,
							Source = throwPos,
							No = thrownStones[thrownStones.Count - count + k]
						};
						// The stone is created at its target, so MoveTo only records that target
						// and snaps without starting a tween.
						stone.MoveTo(throwPosition.x, throwPosition.y);
						StoneLayer.AddChild(stone);
					}
				}
			}
		}

		/// <summary>
		/// Refreshes only the first seat view whose No equals the given model seat; if none
		/// matches, nothing happens.
		/// </summary>
		public void RefreshSeat(int seat, string reason = null)
		{
			for (int i = 0; i < Seats.Length; i++)
			{
				if (Seats[i] != null && Seats[i].No == seat)
				{
					Seats[i].Refresh(reason);
					break;
				}
			}
		}

		public void GostergeAction(int seat)
		{
			foreach (Seat item in Seats)
			{
				if (item.No == seat)
				{
					item.MakeGosterge();
				}
			}
		}

		public void PuffSeat(int seatPos, long playerId, Dynamic seatData)
		{
			// Own puffs are tracked in analytics and logged without a nick; other players' puffs
			// are logged with the name from seatData when it has one.
			int seatIndex = FindPickSourceIndex(seatPos);
			string nick = ((seatData != null && seatData["name"] != null) ? seatData["name"].ToString() : null);
			GameLog gameLog = (playerId == GlobalModel.myId) ? Taltetro.Table.GameLog.PuffSelf : Taltetro.Table.GameLog.PuffThem;
			if (playerId == GlobalModel.myId)
			{
				Analytics.Singleton.TrackPuff();
			}
			GameLog(gameLog, (playerId == GlobalModel.myId) ? null : nick);
			Seats[seatIndex]?.PuffSeat();
		}

		/// <summary>
		/// The arguments are model seats and are converted to visual slots before reaching the
		/// receiver's Seat view; the seats are refreshed afterwards. A self-gift logs the sender's
		/// name, and any other gift logs a localized text naming sender and receiver.
		/// </summary>
		public void ReceiveGift(int receiver, int sender)
		{
			int receiverIndex = FindPickSourceIndex(receiver);
			int senderIndex = FindPickSourceIndex(sender);
			Seats[receiverIndex]?.ReceiveGift(receiverIndex, senderIndex);
			RefreshSeats();
			if (receiver == sender)
			{
				GameLog(Taltetro.Table.GameLog.GiftSelf, TypeExtensions.ToString(GlobalModel.tableModel.seats[sender], "name"));
				return;
			}
			string nick = Locale.get("tableSceneLog206", TypeExtensions.ToString(GlobalModel.tableModel.seats[sender], "name"), TypeExtensions.ToString(GlobalModel.tableModel.seats[receiver], "name"));
			GameLog(Taltetro.Table.GameLog.GiftThem, nick);
		}

		/// <summary>
		/// Updates IsMyTurn, then performs a full Refresh that includes thrown piles and the rack.
		/// </summary>
		public void RefreshTurnTimer()
		{
			IsMyTurn.Value = _tableModel.isMyTurn;
			Refresh();
		}

		/// <summary>
		/// A pick from the board only refreshes the board stack; the StoneLayer calls below differ
		/// only in the three flags passed to AnimateThrownStones.
		/// </summary>
		public void PickFromBoard(int seat)
		{
			StoneLayer.RefreshBoardStones();
		}

		public void PickFromPlayer(int seat, int stone)
		{
			StoneLayer.AnimateThrownStones(seat, false, false, false);
		}

		public void PickFromBoardAndThrow(int seat, int stone, bool timeout)
		{
			StoneLayer.RefreshBoardStones();
			RefreshSeats();
			StoneLayer.AnimateThrownStones(seat, true, false, true);
		}

		public void PickFromPlayerAndThrow(int seat, int stone, bool timeout)
		{
			RefreshSeats();
			StoneLayer.AnimateThrownStones(seat, true, true, false);
		}

		public void ThrowStone(int seat, int stone, bool timeout)
		{
			RefreshSeats();
			StoneLayer.AnimateThrownStones(seat, true, false, false);
		}

		/// <summary>
		/// type must be a valid StoneLayer.SortType value, since the int is cast without a check.
		/// </summary>
		public void SortIstaka(int type)
		{
			StoneLayer.SortIstaka((StoneLayer.SortType)type);
		}

		/// <summary>
		/// Returns the center of the THROW zone for this slot in StoneLayer coordinates, where
		/// stones are placed; a missing zone throws NullReferenceException, as in the other
		/// position getters.
		/// </summary>
		public Point2D GetThrowPosition(int seat)
		{
			UISprite throwZone = GetChildByNameRecursive<UISprite>($"THROW{seat}");
			if (throwZone == null)
			{
				throw new NullReferenceException("Throw zone cannot be null!");
			}
			return throwZone.ToCoordinateSystem(StoneLayer, throwZone.GetNaturalWidth() / 2f, throwZone.GetNaturalHeight() / 2f);
		}

		/// <summary>
		/// Uses the position of the seat sprite's first child rather than its center, so each SEAT
		/// sprite needs at least one child.
		/// </summary>
		public Point2D GetSeatPosition(int seat)
		{
			Sprite2D seatSprite = GetChildByNameRecursive($"SEAT{seat}");
			if (seatSprite == null)
			{
				throw new NullReferenceException("Seat " + seat + " cannot be null!");
			}
			return seatSprite.ToCoordinateSystem(StoneLayer, seatSprite.FirstChild.X, seatSprite.FirstChild.Y);
		}

		public Point2D GetBoardStonePosition()
		{
			Sprite2D boardStoneZone = GetChildByNameRecursive("BOARDSTONEZONE");
			if (boardStoneZone == null)
			{
				throw new NullReferenceException("Board stone zone cannot be null!");
			}
			return boardStoneZone.ToCoordinateSystem(StoneLayer, boardStoneZone.GetNaturalWidth() / 2f, boardStoneZone.GetNaturalHeight() / 2f);
		}

		public Point2D GetGostergePosition()
		{
			Sprite2D gostergeZone = GetChildByNameRecursive("GOSTERGEZONE");
			if (gostergeZone == null)
			{
				throw new NullReferenceException("Gosterge zone cannot be null!");
			}
			return gostergeZone.ToCoordinateSystem(StoneLayer, gostergeZone.GetNaturalWidth() / 2f, gostergeZone.GetNaturalHeight() / 2f);
		}

		/// <summary>
		/// Leaves by requesting to join the current lobby.
		/// </summary>
		public static void LeaveTable()
		{
			GameNetwork.sendJoinLobby(GlobalModel.lobbyId);
		}

		/// <summary>
		/// Sends the twin action for the table, then sets the local counter to 2 without waiting
		/// for a reply.
		/// </summary>
		public void TwinMode()
		{
			GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic { ["t"] = GameNetwork.TARGET_TABLE, ["a"] = TaltetroTableModel.ACTION_TWIN }, false);
			_tableModel.TurnsSinceTwinModeEnabled = 2;
		}

		/// <summary>
		/// Returns the visual slot showing the given model seat, or -1 when Seats is null or no
		/// slot matches.
		/// </summary>
		public int FindPickSourceIndex(int seat)
		{
			if (Seats != null)
			{
				return Array.FindIndex(Seats, (Seat p) => p != null && p.No == seat);
			}
			return -1;
		}

		/// <summary>
		/// Adds a shake of amount 2 lasting 200 that starts at once.
		/// </summary>
		public void AddShakeBehaviour()
		{
			AddBehaviour(new ShakeBehaviour
			{
				Amount = 2f,
				Duration = 200f,
				Delay = 0f
			});
		}
	}
	/// <summary>
	/// View for one table seat: VisualPosition is the on-screen slot and No the model seat it
	/// shows, both assigned by TableScene.RefreshSeats before Refresh runs. The On* callbacks let
	/// layouts react to gifts, gosterge, finish, puff and win.
	/// </summary>
	public class Seat : UISprite, IBindingContext
	{
		public Binding Gift = new Binding(null, Array.Empty<string>());

		public Binding Player = new Binding(null, Array.Empty<string>());

		public Binding Pos = new Binding(null, Array.Empty<string>());

		public Binding FinishStone = new Binding(-1, Array.Empty<string>());

		public int VisualPosition;

		private bool _firstRefresh = true;

		public int No;

		public int PickPos;

		public int ThrowPos;

		public int GiftVersion;

		public ListBinding StoneList;

		public Sprite2D StoneContainer;

		public Action<Sprite2D> OnGiftReceive;

		public Action<Sprite2D> OnGosterge;

		public Action<Sprite2D> OnFinish;

		public Action<Sprite2D> OnPuff;

		public Action<Sprite2D> OnWin;

		private StateManager<string> _seatStateManager = new StateManager<string>();

		private readonly TaltetroTableModel _tableModel = (TaltetroTableModel)GlobalModel.tableModel;

		public override void Init()
		{
			base.Init();
			// StoneContainer is captured here, so it must be assigned before Init runs.
			StoneList = new ListBinding(Array.Empty<string>())
			{
				Container = StoneContainer,
				XmlPath = "layout/table/finish.stone.row.xml"
			};
		}

		public void Refresh(string reason = null)
		{
			_seatStateManager.Begin();
			if (_tableModel.isSeatEmpty(No))
			{
				Gift.Value = null;
				// An empty seat is hidden for model seats 1 and 3 in versus play, during play, or
				// at a revenge-round finish; otherwise it is shown as empty.
				_seatStateManager.Add(((No == 1 || No == 3) && _tableModel.IsVersus) || _tableModel.isPlaying() || (_tableModel.State == TaltetroTableModel.STATE_FINISH && _tableModel.RevengeRound) ? "Seat:Hidden" : "Seat:Empty");
			}
			else
			{
				// The gift display is cleared only on the first refresh of an occupied seat, so a
				// later gift stays visible across refreshes.
				if (_firstRefresh)
				{
					Gift.Value = null;
					_firstRefresh = false;
				}
				_seatStateManager.Add("Seat:Full");
			}
			_seatStateManager.Add((_tableModel.isPlaying() && _tableModel.currentTurn == No && !_tableModel.isSeatEmpty(No)) ? "Seat:Turn" : "Seat:NotTurn");
			_seatStateManager.Add((_tableModel.IsTwinMode(No) && _tableModel.isPlaying()) ? "Seat:Twin" : "Seat:NotTwin");
			// Added on every seat view while it is the local player's turn, not only on the local
			// seat.
			if (_tableModel.isPlaying() && _tableModel.isMyTurn)
			{
				_seatStateManager.Add("Seat:MyTurn");
			}
			QueueAnimation = _seatStateManager.End();
			// The seat whose GetPickPosition result equals the local player's throws into zone 3
			// unless the local player is a guest; other seats throw into their own visual slot.
			ThrowPos = ((No == _tableModel.GetPickPosition(_tableModel.mySeat) && !_tableModel.amIGuest) ? 3 : VisualPosition);
			// The local seat picks from zone 3; other seats get the visual slot of their pick
			// source, or the raw model seat when the local player is a guest.
			PickPos = ((No == _tableModel.mySeat) ? 3 : ((!_tableModel.amIGuest) ? ((TableScene)Scene2D.currentScene).FindPickSourceIndex(_tableModel.GetPickPosition(No)) : _tableModel.GetPickPosition(No)));
			// A No of -1 uses GlobalModel.ME. The isMe, No and IsBlocked flags are written onto
			// that Dynamic before binding, and the blocked lookup reads the id as a float.
			Dynamic player = ((No == -1) ? GlobalModel.ME : _tableModel.seats[No]) as Dynamic;
			player["isMe"] = No == _tableModel.mySeat;
			player["No"] = No;
			player["IsBlocked"] = No != -1 && BlockManager.IsBlocked(_tableModel.seats[No].ToFloat("id"));
			Player.Value = player;
			Pos.Value = VisualPosition;
		}

		public void ReceiveGift(int receiver, int sender)
		{
			// Binds the seat's gift data with sender set to the visual slot that
			// TableScene.ReceiveGift passes in.
			Dynamic gift = _tableModel.seats[No].ToDynamic("gift");
			gift["sender"] = sender;
			Gift.Value = gift;
			OnGiftReceive?.Invoke(this);
		}

		public void PuffSeat()
		{
			OnPuff?.Invoke(this);
		}

		/// <summary>
		/// Shows the winner's rack and the finishing stone, then fires OnWin.
		/// </summary>
		public void WinSeat()
		{
			StoneList.Value = _tableModel.WinnerIstaka;
			FinishStone.Value = _tableModel.ThrownStone;
			OnWin?.Invoke(this);
		}

		/// <summary>
		/// Fires OnGosterge only while playing and once a gosterge maker seat is set (not -1).
		/// </summary>
		public void MakeGosterge()
		{
			if (_tableModel.isPlaying() && _tableModel.GostergeMakerSeat != -1)
			{
				OnGosterge?.Invoke(this);
			}
		}

		/// <summary>
		/// Returns a state name for the caller to apply; a No of -1 counts as not blocked.
		/// </summary>
		public string RefreshBlockedState()
		{
			if (No == -1 || !BlockManager.IsBlocked(_tableModel.seats[No].ToFloat("id")))
			{
				return "Seat:NotBlocked";
			}
			return "Seat:Blocked";
		}

		public void RefreshFinish()
		{
			OnFinish?.Invoke(this);
		}
	}
	/// <summary>
	/// A stone sprite. TableScene uses sources 0..3 for throw zones, and the SRC_ constants name
	/// the other places a stone can sit. Moves are tweened toward CheckPoint in UpdateBehaviours.
	/// </summary>
	public class Stone : TextureSprite
	{
		public const int SRC_THROWN = 3;

		public const int SRC_BOARD = 4;

		public const int SRC_ISTAKA = 5;

		public const int SRC_BOARD_INACTIVE = 6;

		public const int SRC_BOARD_GOSTERGE = 7;

		public const int SRC_UI = 8;

		public const int WIDTH = 108;

		public const int HEIGHT = 148;

		private TaltetroTableModel Model;

		public bool RemoveWhenArrive;

		public Action EffectWhenArrived;

		public bool Dragging;

		public bool ForceUI;

		internal Point2D CheckPoint = new Point2D();

		private float _duration;

		private float _startTime;

		private Point2D _startPosition;

		private Func<float, float> _easing = Ease.CubicBezier(0.4f, 0.87f, 0.33f, 1.02f);

		private int _Order = -1;

		private int _Anim = -1;

		private int _No = -1;

		private int _Source;

		public int Source
		{
			get
			{
				return _Source;
			}
			set
			{
				_Source = value;
				// Board, gosterge, inactive-board and throw-zone stones (0..3) use
				// BoardStoneScale, and all others use IstakaStoneScale.
				Scale = ((_Source == SRC_BOARD || _Source == SRC_BOARD_GOSTERGE || (_Source >= 0 && _Source < 4) || _Source == SRC_BOARD_INACTIVE) ? StoneLayer.BoardStoneScale : StoneLayer.IstakaStoneScale);
			}
		}

		public bool Turned { get; internal set; }

		public int Order
		{
			get
			{
				return _Order;
			}
			set
			{
				// Order is accepted only for SRC_ISTAKA stones and also resets Anim, so Source
				// must be set first.
				if (Source == SRC_ISTAKA)
				{
					_Order = value;
					_Anim = Order;
				}
			}
		}

		public int Anim
		{
			get
			{
				return _Anim;
			}
			set
			{
				if (Source == SRC_ISTAKA && _Anim != value)
				{
					_Anim = value;
				}
			}
		}

		public int No
		{
			get
			{
				return _No;
			}
			set
			{
				if (_No != value)
				{
					_No = value;
					// Turned stones and code 53 use the stone53 texture, while other codes go
					// through Model.GetStoneId; assigning the same code again does nothing.
					int stoneId = ((!Turned) ? ((value == 53) ? 53 : Model.GetStoneId(value)) : 53);
					Src = $"stone{stoneId}";
				}
			}
		}

		public bool DoubleClickable
		{
			get
			{
				if (!Dragging)
				{
					return !Moving;
				}
				return false;
			}
		}

		public bool Moving
		{
			get
			{
				// The stone counts as moving while it is 10 or more units from its target on
				// either axis.
				if (Math.Abs(Y - CheckPoint.y) >= 10f)
				{
					return true;
				}
				return Math.Abs(X - CheckPoint.x) >= 10f;
			}
		}

		public Stone()
		{
			Model = GlobalModel.tableModel as TaltetroTableModel;
			base.Interactive = true;
		}

		public override float GetNaturalWidth()
		{
			return WIDTH;
		}

		public override float GetNaturalHeight()
		{
			return HEIGHT;
		}

		public void TurnStone()
		{
			Turned = !Turned;
			int stoneId = ((No != 53) ? Model.GetStoneId(No) : 53);
			Src = (Turned ? "stone53" : $"stone{stoneId}");
		}

		public void ResetPosition()
		{
			_Anim = Order;
			MoveToOrder();
		}

		public void MoveTo(float x, float y)
		{
			CheckPoint.x = x;
			CheckPoint.y = y;
			float dx = X - x;
			float dy = Y - y;
			// Within 1 unit on both axes the stone snaps to the target and no tween starts.
			// Otherwise the tween lasts 0.9 time units per unit of distance, clamped to 250..850:
			// a distance of 500 gives 450, and a distance of 100 gives 250.
			if (Mathf.Abs(dx) <= 1f && Mathf.Abs(dy) <= 1f)
			{
				X = x;
				Y = y;
				return;
			}
			_startPosition = new Point2D(X, Y);
			_startTime = Platform.GameTime;
			_duration = Mathf.Clamp((float)(Math.Sqrt(dx * dx + dy * dy) * 0.9), 250f, 850f);
		}

		/// <summary>
		/// Changes only the target x: no tween starts, but a tween already in progress ends at the
		/// new x.
		/// </summary>
		public void MoveToX(float x)
		{
			CheckPoint.x = x;
		}

		public void MoveToOrder(bool noAnim = false)
		{
			if (Source != SRC_ISTAKA)
			{
				return;
			}
			// The column is Order % StonesPerRow and the row is Order / StonesPerRow, with every
			// row using row 0's x. If StonesPerRow were 15, Order 17 would land in row 1, column
			// 2, at ISTAKA_ROWS[0].x + 2 * (WIDTH + StonesGap).
			float x = StoneLayer.ISTAKA_ROWS[0].x + (Order % StoneLayer.StonesPerRow * (WIDTH + StoneLayer.StonesGap));
			float y = StoneLayer.ISTAKA_ROWS[Order / StoneLayer.StonesPerRow].y;
			if (noAnim)
			{
				CheckPoint.x = (X = x);
				CheckPoint.y = (Y = y);
			}
			else
			{
				MoveTo(x, y);
			}
		}

		public void MoveToAnim()
		{
			if (Source != SRC_ISTAKA)
			{
				return;
			}
			float x = StoneLayer.ISTAKA_ROWS[0].x + (Anim % StoneLayer.StonesPerRow * (WIDTH + StoneLayer.StonesGap));
			float y = StoneLayer.ISTAKA_ROWS[Anim / StoneLayer.StonesPerRow].y;
			MoveTo(x, y);
		}

		public override void UpdateBehaviours(float time, bool isParentVisible)
		{
			base.UpdateBehaviours(time, isParentVisible && base.Visible);
			// No tweening for UI stones, ForceUI stones, or when no move is in flight
			// (_startPosition null).
			if (Source == SRC_UI || ForceUI || !(_startPosition != null))
			{
				return;
			}
			float elapsed = time - _startTime;
			// On arrival the stone snaps to its target, drops its scale pulse, removes itself if
			// asked, and runs its arrival callback once.
			if (elapsed >= _duration)
			{
				_startPosition = null;
				base.X = CheckPoint.x;
				base.Y = CheckPoint.y;
				AnimScale = 0f;
				if (RemoveWhenArrive)
				{
					RemoveSelf();
				}
				EffectWhenArrived?.Invoke();
				EffectWhenArrived = null;
				return;
			}
			float distanceX = CheckPoint.x - _startPosition.x;
			float distanceY = CheckPoint.y - _startPosition.y;
			float progress = elapsed / _duration;
			// elapsed is reused to hold the eased progress.
			elapsed = _easing(progress);
			X = _startPosition.x + elapsed * distanceX;
			Y = _startPosition.y + elapsed * distanceY;
			// Stones outside the rack that are not being dragged swell by up to 0.2 AnimScale at
			// mid-flight: progress 0.25 gives 0.1, 0.5 gives 0.2 and 0.75 gives 0.1.
			if (!Dragging && Source != SRC_ISTAKA)
			{
				if (progress < 0.5f)
				{
					AnimScale = progress * 0.4f;
				}
				else
				{
					AnimScale = (1f - progress) * 0.4f;
				}
			}
		}
	}
}
