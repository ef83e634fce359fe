/*
 * Keeps one TCP game connection alive through a timer-driven state machine: _onTimer moves between
 * the STATE_ constants to open connections, time out silent ones, send pings and retry on other
 * ports. Outgoing messages are encoded by sendPacket. Incoming bytes are framed by _decodePacket
 * and queued by _internalOnPacket, and step hands them to _onPacket one at a time, so step must be
 * called regularly. The last port that worked is stored per service host so later sessions try it
 * first. networkParams must be set before startInternal, since connect does nothing without it.
 */
using System.Collections.Generic;
using Velleza;
using Calrario.Model;
namespace Calrario.Net
{
	public class BaseNetwork
	{
		/// <summary>
		/// Retry limit for the DISCONNECTED state; it is checked only when positive, so -1 means
		/// unlimited. It becomes 5 after the first connection that receives a packet.
		/// </summary>
		public int reconnectTryCount = -1;
		public const int STATE_CONNECTING = 0;
		public const int STATE_CONNECTED = 1;
		public const int STATE_DISCONNECTED = 2;
		public const int STATE_KILLED = 3;
		public const int STATE_INITIALIZED = 4;
		public const int STATE_CHANGE_SERVER = 5;
		public const int CMD_KILL = 200;
		public const int CMD_PING = 201;
		private int lastPortTried = -999;
		private TCPSocket _client;
		private Dynamic _loginPacket;
		private List<Dynamic> _packetQueue = new List<Dynamic>();
		/// <summary>
		/// Length of the frame being read, or -1 while the next 2-byte length header is still
		/// unread.
		/// </summary>
		private int _payload;
		internal Timer _timer;
		private Codec decoder = new Codec();
		private Codec encoder = new Codec();
		private int _successfulConnectCount;
		public int state;
		private int download;
		private int upload;
		/// <summary>
		/// _onTimer acts only once _timerLimit ms have passed since _lastTimerTick; sendPacket also
		/// refreshes the tick, so outgoing traffic postpones pings.
		/// </summary>
		private long _lastTimerTick;
		private int _timerLimit;
		protected bool _killed;
		private long _lastPingSentTime;
		private long _lastPingReceivedTime;
		private long _lastPingDuration;
		public bool isNetworkSlow;
		private int _reconnectTries;
		protected Dynamic networkParams;
		private bool hasEverConnected;
		private const string _successfulPortKey = "pKey:";
		private int goodPort;
		private int alternativePortIndex;
		public bool hasAlternativePorts;
		public bool isIdle;
		public bool hasFirstPacketReceived;
		public long connectedAt;
		public bool selfKilled;
		public int DelayFrameCount;
		private static Dynamic _pingPacket = new Dynamic { {"c", BaseNetwork.CMD_PING} };

		/// <summary>
		/// Kept across sessions under the pKey: prefix plus serviceHost; 0 means no port is stored.
		/// </summary>
		private int _lastSuccessfulPort
		{
			get
			{
				return Storage.Load<int>(_successfulPortKey + networkParams.ToString("serviceHost"), 0);
			}
			set
			{
				Storage.Save(_successfulPortKey + networkParams.ToString("serviceHost"), value);
			}
		}

		public BaseNetwork()
		{
			this.state = BaseNetwork.STATE_INITIALIZED;
		}

		public void kill()
		{
			// Sent while the state is still CONNECTED, because sendPacket drops messages in other
			// states; _killed turns the next disconnect into STATE_KILLED.
			this.sendPacket(new Dynamic { {"c", BaseNetwork.CMD_KILL} });
			this.selfKilled = true;
			this._killed = true;
			SocialNetwork.I.resetListRequests();
		}

		protected void startInternal()
		{
			// With _timerLimit still 0, the first timer run acts at once in STATE_INITIALIZED.
			this._timer = new Timer(1000, false);
			this._timer.run = this._onTimer;
		}

		protected virtual void _onDisconnect()
		{
			// reconnect sets STATE_CHANGE_SERVER so the socket can be swapped without teardown
			// here.
			if (this.state == BaseNetwork.STATE_CHANGE_SERVER)
			{
				return;
			}
			// Handles one more queued packet before destroy empties the queue.
			this.step();
			if (this._killed)
			{
				this.state = BaseNetwork.STATE_KILLED;
			}
			else
			{
				this.state = BaseNetwork.STATE_DISCONNECTED;
			}
			this.destroy();
		}

		public virtual void destroy()
		{
			this._packetQueue.Clear();
			this.DelayFrameCount = 0;
			this.dispose();
		}

		private void tryConnect()
		{
			this.connect();
		}

		private void _onTimer()
		{
			if (Platform.RealTime - this._lastTimerTick >= this._timerLimit)
			{
				switch (this.state)
				{
					case STATE_CONNECTING:
						// A connect with no callback after 4000 ms is dropped; the 500 ms limit
						// makes the retry come soon.
						if (Platform.RealTime - this._lastTimerTick > 4000)
						{
							if (this._client != null)
							{
								this._client.close();
							}
							this._client = null;
							this.state = BaseNetwork.STATE_DISCONNECTED;
							this._lastTimerTick = Platform.RealTime;
							this._timerLimit = 500;
						}
						break;
					case BaseNetwork.STATE_CONNECTED:
						this._timerLimit = 2000;
						if (this.hasFirstPacketReceived)
						{
							// Example: a ping sent at 0 and still unanswered at the 15000 ms check
							// gives 15000 - 0, which counts as slow; a reply at 400 gives 400 and
							// does not.
							this._timerLimit = 15000;
							// The last ping's wait: until its reply, or until now while no reply has come.
							this.isNetworkSlow = ((this._lastPingReceivedTime >= this._lastPingSentTime ? this._lastPingReceivedTime : Platform.RealTime) - this._lastPingSentTime) >= this._timerLimit;
							if (this.isNetworkSlow)
							{
								this._lastPingDuration = this._timerLimit;
								CalrarioController.instance.refreshNetworkQuality();
								CalrarioController.instance.onSlowConnection();
							}
							this._lastPingSentTime = Platform.RealTime;
							this.sendPacket(_pingPacket);
							// A live, answering connection resets the retries and records its port
							// for changePort and for later sessions.
							this._reconnectTries = 0;
							if (!this.hasEverConnected)
							{
								this.reconnectTryCount = 5;
								this.hasEverConnected = true;
							}
							this._lastSuccessfulPort = this.lastPortTried = this.goodPort = this.networkParams.ToInt("port");
						}
						else if (!this.hasFirstPacketReceived)
						{
							// Connected but silent for 5000 ms, such as an unanswered login, so
							// the socket is dropped.
							if (Platform.RealTime - this.connectedAt >= 5000)
							{
								if (this._client != null)
								{
									this._client.close();
								}
								this._client = null;
								this.state = BaseNetwork.STATE_DISCONNECTED;
								this._timerLimit = 500;
							}
						}
						this._lastTimerTick = Platform.RealTime;
						break;
					case BaseNetwork.STATE_INITIALIZED:
						this._timerLimit = 4000;
						// A stored good port is moved to the front of the list returned for
						// portAlternatives; without one, the first alternative is used.
						if (this._lastSuccessfulPort != 0)
						{
							this.networkParams["port"] = this._lastSuccessfulPort;
							if (this.hasAlternativePorts)
							{
								List<string> portAlternatives = this.networkParams.ToList<string>("portAlternatives");
								portAlternatives.Remove(_lastSuccessfulPort.ToString());
								portAlternatives.Insert(0, _lastSuccessfulPort.ToString());
							}
						}
						else if (this.hasAlternativePorts)
						{
							this.networkParams["port"] = this.networkParams.ToList<string>("portAlternatives")[0];
						}
						this.state = BaseNetwork.STATE_CONNECTING;
						this.tryConnect();
						this._lastTimerTick = Platform.RealTime;
						break;
					case BaseNetwork.STATE_DISCONNECTED:
						this._reconnectTries++;
						// Example: with reconnectTryCount 5, the sixth failure in a row stops the
						// timer and runs the full disconnect as a kill.
						if (this.reconnectTryCount > 0 && this._reconnectTries > this.reconnectTryCount)
						{
							this._timer.stop();
							this._killed = true;
							this._onDisconnect();
						}
						else
						{
							this._timerLimit = 4000;
							this.state = BaseNetwork.STATE_CONNECTING;
							// Before any success, each retry moves to the next alternative port.
							if(!hasEverConnected)
							{
							   ++alternativePortIndex;
							}
							if (this.hasAlternativePorts)
								this.changePort();
							this.tryConnect();
						}
						this._lastTimerTick = Platform.RealTime;
						GlobalModel.refreshNetworkQuality(4);
						break;
					case BaseNetwork.STATE_KILLED:
						this._timer.stop();
						this._lastTimerTick = Platform.RealTime;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Callbacks are detached first so the closed socket cannot call back into this instance.
		/// </summary>
		public void dispose()
		{
			if (this._client != null)
			{
				this._client.onConnect = null;
				this._client.onDisconnect = null;
				this._client.onPacket = null;
				this._client.close();
				this._client = null;
			}
		}

		public void connect()
		{
			if (this.networkParams == null)
			{
				return;
			}
			this.selfKilled = false;
			this._killed = false;
			this._loginPacket = new Dynamic
				{
					{"c", 0},
					{"player", this.networkParams["player"]},
					{"session", this.networkParams["session"]},
					{"mk", this.networkParams["mk"]},
					{"list", -1},
					{"extra", this.networkParams["extra"]},
					{"version", GameInfo.Build},
				};

			this._loginPacket["device"] = 1;
			if (this._client == null)
			{
				this._client = new TCPSocket();
			}
			this._client.onConnect = this._onConnect;
			this._client.onDisconnect = this._onDisconnect;
			this._client.decodePacket = this._decodePacket;
			this._client.onPacket = this._internalOnPacket;
			// All timing restarts now, so the timeouts and ping checks count from this attempt.
			this._lastTimerTick = this._lastPingSentTime = this._lastPingReceivedTime = Platform.RealTime;
			this._client.connect(this.networkParams.ToString("host"), this.networkParams.ToInt("port"));
			this.state = BaseNetwork.STATE_CONNECTING;
			this.lastPortTried = this.networkParams.ToInt("port");
		}

		public void reconnect()
		{
			// Expects a live client. The base _onDisconnect then returns early while an override's
			// own steps still run, and connect opens a new socket.
			this._client.close();
			this._client = null;
			this.state = BaseNetwork.STATE_CHANGE_SERVER;
			this._onDisconnect();
			this.connect();
		}

		public void changePort()
		{
			if (!hasAlternativePorts)
			{
				lastPortTried = networkParams.ToInt("port");
				return;
			}

			if (_reconnectTries == 0 && !hasEverConnected)
			{
				this.lastPortTried = this.networkParams.ToInt("port");
				return;
			}

			// After a success the last good port is reused. Before one, the index wraps: with
			// three alternatives, index 3 becomes 3 % 3 = 0.
			if (hasEverConnected)
				this.networkParams["port"] = this.lastPortTried;
		  	else 
			{
				List<string> portAlternatives = this.networkParams.ToList<string>("portAlternatives");
				this.alternativePortIndex %= portAlternatives.Count;
				this.networkParams["port"] = this.lastPortTried = int.Parse(portAlternatives[this.alternativePortIndex]);
			}
		}

		

		public void sendPacket(Dynamic message)
		{
			if (message == null)
			{
				return;
			}
			// Outside STATE_CONNECTED the message is encoded but dropped, not queued.
			ByteArray bytes = this.encoder.encode(message);
			if (this.state == BaseNetwork.STATE_CONNECTED && this._client != null && bytes != null)
			{
				this._client.write(bytes);
				this._lastTimerTick = Platform.RealTime;
			}
		}

		private void _onError(string err)
		{
		}

		private void _onConnect()
		{
			// A fresh queue and frame header for the new socket; the state must be CONNECTED
			// before the login packet, or sendPacket would drop it.
			this._packetQueue.Clear();
			this.hasFirstPacketReceived = false;
			this.connectedAt = Platform.RealTime;
			this._successfulConnectCount++;
			this.DelayFrameCount = 0;
			this._payload = -1;
			this.state = BaseNetwork.STATE_CONNECTED;
			this._loginPacket["c"] = 0;
			this.sendPacket(this._loginPacket);
		}

		public void step()
		{
			// Example: DelayFrameCount 3 makes two calls return (3 to 2, 2 to 1) and lets the
			// third proceed; each call handles at most one packet.
			if (--this.DelayFrameCount > 0)
			{
				return;
			}
			if (this._packetQueue.Count > 0)
			{
				this._onPacket(this._packetQueue[0]);
				this._packetQueue.RemoveAt(0);
			}

		}

		private void _internalOnPacket(Dynamic message)
		{
			this._packetQueue.Add(message);
		}

		protected virtual void _onPacket(Dynamic message)
		{
			// Any packet marks the connection live, which ends the first-packet timeout.
			this.state = BaseNetwork.STATE_CONNECTED;
			this.hasFirstPacketReceived = true;
			if (message == null || message.ContainsKey("c") == false)
			{
				return;
			}
			switch (message.ToInt("c"))
			{
				case CMD_KILL:
					this._killed = true;
					this.state = BaseNetwork.STATE_KILLED;
				break;
			
				case CMD_PING:
					this._lastPingReceivedTime = Platform.RealTime;
					// A reply of 1000 ms or more shortens the wait before the next ping check to
					// 3000 ms.
					this._lastPingDuration = Platform.RealTime - this._lastPingSentTime;
					if (this.hasFirstPacketReceived && this.state == STATE_CONNECTED && this._lastPingDuration >= 1000)
						this._timerLimit = 3000;
					this.calculateNetworkQuality((int)this._lastPingDuration);
					break;
			}
		}

		private object _decodePacket(ByteArray input)
		{
			// Returns null until a whole frame is buffered. Example: header 5 with 3 bytes
			// available keeps _payload at 5; once 5 bytes are there, the message is decoded and
			// _payload goes back to -1.
			if (this._payload == -1)
			{
				if (input.Available < 2)
				{
					return null;
				}
				this._payload = input.readShort();
			}
			if (input.Available >= this._payload)
			{
				this._payload = -1;
				return this.decoder.decode(input);
			}
			return null;
		}

		/// <summary>
		/// Hook given each ping round trip in milliseconds; the base does nothing.
		/// </summary>
		public virtual void calculateNetworkQuality(int lastPingDuration)
		{

		}

		public bool IsConnected()
		{
			return this.state == BaseNetwork.STATE_CONNECTED;
		}

		public bool IsKilled()
		{
			return this.state == BaseNetwork.STATE_KILLED;
		}
	}

}
