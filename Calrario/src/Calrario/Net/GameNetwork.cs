using Velleza;
using System;
using System.Collections.Generic;

using Calrario.Model;
namespace Calrario.Net
{   
	public class GameNetwork : BaseNetwork
	{	
		public const int GET = 0;
		public const int UPDATE = 1;
		public const int ERROR = 2;
		public const int EXECUTE = 3;
		public const int LOGOUT = 4;
		public const int CUSTOM = 5;
		public const int TARGET_LOBBIES = 0;
		public const int TARGET_LOBBY = 1;
		public const int TARGET_TABLE = 2;
		public const int TARGET_PLAYER = 3;
		public const int ERR_LESSBET = 10;
		public const int ERR_UNEXPECTED = 1; 
		public const int ERR_NOSAMETABLE = 9;
		public const int ERR_NOSAMEIP = 3;
		public const int ERR_DAILYLIMIT = 101;
		public const int ERR_MONTHLYLIMIT = 102;
		public const int ERR_TABLE_FULL = 8;
		public const int ERR_LESSLOBBYENTRY = 11;
		public const int ERR_NO_TABLE_FOUND = -1;
		public const int TARGET_EVENT = 4;
		public const int TARGET_INVITE = 5;
		public const int ERR_TIMEOUT = 12;


		private GlobalModel globalModel;
		private TableModel tableModel;
		public bool loginSuccessRequested;
		public const int ERR_PLAYMOREGAMES = 100;

		/// <summary>
		/// Current connection; replaced by each start call and used by every static sender, which
		/// do nothing while it is null.
		/// </summary>
		public static GameNetwork I;

		public static long PacketSendAt {
			get;
			internal set;
		}

		public static bool PacketSend {
			get;
			internal set;
		}

	    public GameNetwork()
		{
			globalModel = Context.singleton<GlobalModel>();
			tableModel = Context.singleton<TableModel>();
		}

		public override void calculateNetworkQuality(int lastPingDuration)
		{
			base.calculateNetworkQuality(lastPingDuration);
			// Example: a 650 ms ping reports 650 / 200 = 3; the base class reports 4 on each
			// reconnect attempt.
			GlobalModel.refreshNetworkQuality(lastPingDuration / 200);
		}

		/// <summary>
		/// Only closes the socket; unlike the base version, queued packets and DelayFrameCount are
		/// kept.
		/// </summary>
		public override void destroy()
		{
			this.dispose();
		}

		protected override void _onDisconnect()
		{
			// Also runs during reconnect, where the base returns early, so the controller hears of
			// that disconnect too.
			base._onDisconnect();
			PacketSend = false;
			this.loginSuccessRequested = false;
			CalrarioController.instance.networkDisconnected(this._killed);
		}

		public static void start()
		{
			// The previous instance's timer is stopped so two state machines never run at once.
			if (I != null && I._timer != null)
			{
			  I._timer.stop();
			}
			I = new GameNetwork();
			I.reconnectTryCount = 5;
			// The settings are copied into a new Dynamic before the port and mk entries are
			// changed.
			Dynamic networkParams = new Dynamic().AddAll(GlobalModel.gameNetworkParams);
			List<string> portAlternatives = networkParams.ToList<string>("portAlternatives");
			if (portAlternatives != null && portAlternatives.Count > 0)
			{

				// The configured port joins the alternatives if it is missing, and the retry limit
				// becomes two rounds over them. Example: port 443 with alternatives 80 and 8080
				// gives three entries and 6 retries.
				if (!portAlternatives.Contains(networkParams.ToString("port")))
				   portAlternatives.Insert(0, networkParams.ToString("port"));
				I.hasAlternativePorts = true;
				I.reconnectTryCount = portAlternatives.Count * 2;
			}
			networkParams["mk"] = Key.Value;
			I.networkParams = networkParams;
			GlobalModel.myId = networkParams.ToInt("player");
			// Only starts the timer; the socket opens on its first run.
			I.startInternal();
		}

		protected override void _onPacket(Dynamic message)
		{
			base._onPacket(message);
			// Once a kill has been handled, all later messages are ignored until connect clears
			// the flag.
			if (this._killed)
			{
				return;
			}
			if (message.ContainsKey("c") == false)
			{
				return;
			}
			int commandCode = message.ToInt("c");
			// Codes 232 and above go only to SocialNetwork; every other message first triggers its
			// onConnect.
			if (commandCode >= 232)
			{
				SocialNetwork.I.onPacket(message);
				return;
			}
			SocialNetwork.I.onConnect();
			switch (commandCode)
			{
				case GET:
					break;
				case UPDATE:
					switch (message.ToInt("t"))
					{
						case GameNetwork.TARGET_PLAYER:
							if (message.ContainsKey("player"))
							{
								GlobalModel.refreshPlayer(message.ToDynamic("player"),message.ToString("reason"));
							}
							// The first player update on each connection sends LoginSuccess once;
							// _onDisconnect clears the flag again.
							if (!this.loginSuccessRequested)
							{
								sendLoginSuccessEvent();
								this.loginSuccessRequested = true;
							}
							break;
						case GameNetwork.TARGET_LOBBIES:
							GlobalModel.refreshLobbyList(message.ToList<object>("list"), 0, message.ToBool("status"));
							break;
						case GameNetwork.TARGET_LOBBY:
							// Only the first matching key is handled: full lobby, removed table,
							// table update, preview or polling list.
							if (message.ContainsKey("l"))
							{
								GlobalModel.refreshLobby(message.ToString("id"), message.ToString("name"), message.ToDynamic("params"), message["l"] as List<object>);
							}
							else if (message.ContainsKey("r"))
							{
								GlobalModel.removeTableList(message.ToInt("r"));
							}
							else if (message.ContainsKey("u"))
							{
								GlobalModel.updateTableList(message.ToDynamic("u"));
							}
							else if (message.ContainsKey("preview"))
							{
								GlobalModel.refreshPreview(message.ToDynamic("preview"));
							}
							else if (message.ContainsKey("pl"))
							{
								GlobalModel.refreshPollingTableList(message["pl"] as List<object>);
							}
							break;
						case GameNetwork.TARGET_TABLE:
							// Any table update ends the pending state set by a logged
							// sendByInstance call.
							PacketSend = false;
							if (message.ContainsKey("table"))
							{
								bool refreshDialogs = false;
								if (GlobalModel.lobbyId != message.ToDynamic("table").ToDynamic("lobby").ToString("id") || (GlobalModel.tableModel != null && GlobalModel.tableModel.id != message.ToDynamic("table").ToInt("id")))
								{
									refreshDialogs = true;
								}
								GlobalModel.lobbyId = message.ToDynamic("table").ToDynamic("lobby").ToString("id");
								GlobalModel.lobbyParams = message.ToDynamic("table").ToDynamic("lobby").ToDynamic("params");
								GlobalModel.tableModel.refresh(message.ToDynamic("table"), message.ToDynamic("board"));
							}
							else if (message.ContainsKey("seat"))
							{
								object seat = message["seat"];
								// An int seat or guest leaves by number; a Dynamic carries the
								// newcomer's data.
								if (seat is int)
								{
									GlobalModel.tableModel.standup((int)seat, message);
								}
								else
								{
									GlobalModel.tableModel.sitdown((Dynamic)seat, message);
								}
							}
							else if (message.ContainsKey("guest"))
							{
								object guest = message["guest"];
								if (guest is int)
								{
									GlobalModel.tableModel.removeGuest((int)guest, message);
								}
								else
								{
									GlobalModel.tableModel.addGuest((Dynamic)guest, message, true);
								}
							}
							else if(message.ContainsKey("chat"))
							{
								GlobalModel.tableModel.refreshChat(message.ToDynamic("chat"));
							}
							else if(message.ContainsKey("gift"))
							{
								CalrarioController.instance.receiveGift(message.ToDynamic("gift"));
							}
							else if(message.ContainsKey("gifttable"))
							{
								CalrarioController.instance.ReceiveGiftToTable(message.ToDynamic("gifttable"));
							}
							else
							{
								// A table message with none of the keys above is passed on as a
								// game update.
								GlobalModel.tableModel.updateGame(message);
							}
							break;
						case GameNetwork.TARGET_EVENT:
							if (message.ContainsKey("TYPE"))
							{
								CalrarioController.instance.processEvent(message.ToString("TYPE"), message);
							}
							else if (message.ContainsKey("badge"))
							{  
								CalrarioController.instance.receiveBadge(message.ToDynamic("badge"));
							}
							else if (message.ContainsKey("event"))
							{
								CalrarioController.instance.receiveEvent(message.ToList<object>("event"), message.ToLong("start"));
							}
							else if (message.ContainsKey("bonus"))
							{
								CalrarioController.instance.receiveBonusList(message.ToList<object>("bonus"), message.ToInt("index"));
							}
							else if (message.ContainsKey("bonusinfo"))
							{
								BonusModel.Refresh(message.ToDynamic("bonusinfo"));
							}

							// This check is separate from the one above, so spininfo or
							// missioninfo can come in the same message as one of those keys.
							if (message.ContainsKey("spininfo"))
							{
								CalrarioController.instance.RefreshSpinBonus(message.ToDynamic("spininfo"));
							}
							else if (message.ContainsKey("missioninfo"))
							{
								CalrarioController.instance.receiveMission(message.ToDynamic("missioninfo"));
							}
							break;
						case GameNetwork.TARGET_INVITE:
							if (message.ContainsKey("list"))
							{
								CalrarioController.instance.showAvailablePlayers(message.ToList<object>("list"));
							}
							else if (message.ContainsKey("from"))
							{
								CalrarioController.instance.receiveTableInvite(message.ToDynamic("from"));
							}
							break;

						default:
							break;
					}
					break;

				case ERROR:
					CalrarioController.instance.onError(message.ToInt("n"), message.ToString("m"));
					break;
				case EXECUTE:
					break;
				case LOGOUT:
					// A logout from the server leads straight to a new connection.
					this.reconnect();
					break;
				case CUSTOM:
					string type = message.ToString("type");
					// For "ftbl" the m payload is read as a list; for every other type it is read
					// as a Dynamic.
					if (type == "ftbl")
					{
                        CalrarioController.instance.handleCustomEvent(message.ToString("type"),message.ToList<object>("m"));
                    }
					else
					{
						CalrarioController.instance.handleCustomEvent(message.ToString("type"), message.ToDynamic("m"));
					}
					break;
				default:
					break;
			}
		}

		public void sendCommand(int command, Dynamic args = null)
		{
			// While idle, only UPDATE commands go out. Example: sendCommand(GET, args) writes
			// args["c"] = 0 into the caller's own Dynamic and sends it.
			if (this.isIdle && command != GameNetwork.UPDATE)
			{
				return;
				 
			}
			if (args == null)
			{
				args = new Dynamic();
			}
			args["c"] = command;
			this.sendPacket(args);
		}
		public static void sendByInstance(int command,Dynamic args,bool logNetwork = false)
		{
			GameNetwork instance = GameNetwork.I;
			if (instance != null)
			{
				// Only messages with t equal to TARGET_TABLE and logNetwork set are marked as
				// pending, with the send time in PacketSendAt.
				if(args != null && logNetwork == true && args.ToInt("t") == GameNetwork.TARGET_TABLE)
				{
					GameNetwork.PacketSendAt = Platform.RealTime;
					GameNetwork.PacketSend = true;
				}
				instance.sendCommand(command, args);
			}
		}
		/// <summary>
		/// GET requests name what they want by a target path; sendJoinHall uses "/".
		/// </summary>
		public static void sendJoinLobby(string lobbyId)
		{
			Dynamic req = new Dynamic
			{
				{ "target",lobbyId }
			};
			GameNetwork.sendByInstance(GameNetwork.GET,req);
		}
		/// <summary>
		/// Example: lobby "a" and table 12 give "a/12" here and "a/12/preview" in
		/// sendPreviewCommand.
		/// </summary>
		public static void sendJoinTable(string lobbyId, int tableId)
		{
			Dynamic req = new Dynamic
			{
				{ "target",lobbyId + "/" + tableId .ToString()}
			};
			GameNetwork.sendByInstance(GameNetwork.GET,req);
		}
		public static void sendPreviewCommand(string lobbyId, int tableId)
		{
			Dynamic req = new Dynamic
			{
				{ "target",lobbyId + "/" + tableId .ToString() + "/preview"},
			};
			GameNetwork.sendByInstance(GameNetwork.GET,req);
		}
		public static void sendJoinHall()
		{
			GameNetwork.sendJoinLobby("/");
		}
		public static void sendPlayNow(Dynamic args=null)
		{
			Dynamic req = new Dynamic
			{
				{ "params",args},
				{ "target","*" }
			};
			GameNetwork.sendByInstance(GameNetwork.GET,req);
		}
		public static void sendGetAvailablePlayers()
		{
			Dynamic req = new Dynamic
			{
				{ "target","invite-list" }
			};
			GameNetwork.sendByInstance(GameNetwork.GET,req);
		}
		/// <summary>
		/// The float id goes through Codec, which truncates it to a whole number.
		/// </summary>
		public static void sendTableInvite(float playerId)
		{
			Dynamic req = new Dynamic
			{
				{ "t",GameNetwork.TARGET_INVITE},
				{ "player",playerId}
			};
			GameNetwork.sendByInstance(GameNetwork.UPDATE,req);
		}
		public static void sendGetLobbyList()
		{
			// Skipped until the server has answered on the current connection.
			if (I != null && I.hasFirstPacketReceived)
			{
				Dynamic req = new Dynamic
				{
					{ "target","lobby-list" }
				};
				GameNetwork.sendByInstance(GET,req);
			}
		}
		
		public static void sendGetTableList()
		{
			if(I != null && I.hasFirstPacketReceived)
			{
				Dynamic req = new Dynamic
				{
					{"target","table-list"}
				};
				GameNetwork.sendByInstance(GET,req);
			}
		}
		
		/// <summary>
		/// A null args becomes an empty Dynamic so params is never null; the target is
		/// lobby/table/seat.
		/// </summary>
		public static void sendSitdown(string lobbyId, int tableId, int seat, object args)
		{
			if (args == null)
			{
				args = new Dynamic();
			}
			Dynamic req = new Dynamic
			{
				{ "target",lobbyId + "/" + tableId .ToString()+ "/" + seat.ToString()},
				{ "params",args }
			};
			GameNetwork.sendByInstance(GET,req);
		}
		public static void sendSitdownByLocation(string loc, int seat, object args)
		{
			if (args == null)
			{
				args = new Dynamic();
			}
			Dynamic req = new Dynamic
			{
				{ "target",loc + "/" + seat.ToString()},
				{ "params",args }
			};
			GameNetwork.sendByInstance(GameNetwork.GET,req);
		}
		public static void sendCreateTable(string lobbyId, object args)
		{
			Dynamic req = new Dynamic
			{
				{ "target",lobbyId + "/create"},
				{ "params",args }
			};
			GameNetwork.sendByInstance(GameNetwork.GET,req);
		}
		public static void sendStandUp(string lobbyId)
		{
			Dynamic req = new Dynamic
			{
				{ "target",lobbyId + "/standup"}
			};
			GameNetwork.sendByInstance(GameNetwork.GET,req);
		}
		public static void sendStartGame()
		{
			Dynamic req = new Dynamic
			{
				{ "a",0},
				{ "t",GameNetwork.TARGET_TABLE}
			};
			GameNetwork.sendByInstance(GameNetwork.UPDATE,req);
		}
		/// <summary>
		/// Unused parameters stay null and are encoded with the NULL tag.
		/// </summary>
		public static void sendPlayerEvent(string eventType, string param1 = null, string param2 = null, string param3 = null)
		{
			Dynamic req = new Dynamic
			{
				{ "p1",param1},
				{ "p2",param2},
				{ "p3",param3},
				{ "t",GameNetwork.TARGET_EVENT},
				{ "y",eventType}
			};
			GameNetwork.sendByInstance(GameNetwork.UPDATE,req);
		}
		
		public static void SendCustomEvent(string type, Dynamic param)
		{
			Dynamic req = new Dynamic
			{
				{ "type",type},
				{ "m",param}
			};
			GameNetwork.sendByInstance(GameNetwork.CUSTOM,req);
		}
		/// <summary>
		/// Same message as the Dynamic overload, but m is encoded as a string.
		/// </summary>
		public static void SendCustomEvent(string type, string param)
		{
			Dynamic req = new Dynamic
			{
				{ "type",type},
				{ "m",param}
			};
			GameNetwork.sendByInstance(GameNetwork.CUSTOM,req);
		}
		public static void sendLoginSuccessEvent()
		{
			GameNetwork.sendPlayerEvent("LoginSuccess");
		}
		public static void sendLogout()
		{
			Dynamic req = new Dynamic
			{
				{ "target","close-conn"}
			};
			GameNetwork.sendByInstance(GameNetwork.LOGOUT,req);
		}
	}
	 
}
