/*
 * Keeps a single TCP connection to a game server alive and passes decoded messages to subclasses.
 * A one-second timer drives a state machine through connecting, connected and disconnected: it
 * times out stalled connects, pings while connected and retries until a try limit is reached. The
 * socket calls _decodePacket to cut the byte stream into length-prefixed messages, and each
 * decoded message is queued by _internalOnPacket. An external caller drains that queue with
 * step(), which calls _onPacket for each message. networkParams must be set before startInternal
 * runs, because the first timer tick calls connect.
 */
using System;
using System.Collections.Generic;
using velleza;
using velleza.net;
using calrario.model;

namespace calrario.net {

	public class BaseNetwork
	{
		/// <summary>
		/// State values stored in the public state field; STATE_CHANGE_SERVER is set only by
		/// reconnect, so that _onDisconnect skips its teardown.
		/// </summary>
		public const int STATE_CONNECTING = 0;
		public const int STATE_CONNECTED = 1;
		public const int STATE_DISCONNECTED = 2;
		public const int STATE_KILLED = 3;
		public const int STATE_INITIALIZED = 4;
		public const int STATE_CHANGE_SERVER = 5;

		/// <summary>
		/// Command codes travel under the "c" key of every packet dictionary.
		/// </summary>
		public const int CMD_KILL = 200;
		public const int CMD_PING = 201;

        TCPSocket _client;
        Dynamic _loginPacket;
        /// <summary>
        /// Body length from the current frame header, or -1 while the next two-byte header has not
        /// been read yet.
        /// </summary>
        int _payload;
        /// <summary>
        /// Retry limit for the DISCONNECTED branch of _onTimer; a value of 0 or less means retries
        /// never stop, and the first successful ping tick raises it to 5.
        /// </summary>
        public int reconnectTryCount = -1;
        internal Timer _timer;
        private int _successfulConnectCount = 0;
        public int state;
        private int lastPortTried = -999;
        private int download, upload;

        /// <summary>
        /// _onTimer does nothing until at least _timerLimit milliseconds have passed since
        /// _lastTimerTick; each state branch sets the limit for its next run.
        /// </summary>
        private long _lastTimerTick;
        private int _timerLimit;

		/// <summary>
		/// Encoder and decoder each keep their own key table, and each clears it at the start of
		/// every message.
		/// </summary>
		private Codec decoder = new Codec();
		private Codec encoder = new Codec();
		protected bool _killed = false;

		private long _lastPingSentTime;
		private long _lastPingReceivedTime;
		private long _lastPingDuration;
		public bool isNetworkSlow;
		private int _reconnectTries = 0;
		private static Dynamic _pingPacket = new Dynamic(){{"c", CMD_PING}};
		protected Dynamic networkParams;
		/// <summary>
		/// Entries at indices below _packetCount wait to be handled; slots above it are reused
		/// rather than removed, so the list only grows.
		/// </summary>
		private List<Dynamic> _packetQueue = new List<Dynamic>();
		private bool hasEverConnected;
		private int goodPort;
		private int alternativePortIndex = 0;
		public bool hasAlternativePorts = false;
		private int _packetCount = 0;
		public bool isIdle;
		public bool hasFirstPacketReceived = false;
		public long connectedAt = 0;
		public bool selfKilled = false;

		public BaseNetwork() {
			state = STATE_INITIALIZED;
		}

		/// <summary>
		/// Sends the kill command but leaves state unchanged; the connection ends when the server's
		/// reply or the socket's disconnect is processed.
		/// </summary>
		public void kill() {
			sendPacket(new Dynamic() { {"c", CMD_KILL}});
			selfKilled = true;
			SocialNetwork.I.resetListRequests();
		}

		protected void startInternal() {
			// The timer fires every second, but no connection starts until its first tick sees
			// STATE_INITIALIZED.
			_timer = new Timer(1000);
			_timer.run = _onTimer;
        }

        protected virtual void _onDisconnect()
        {
            if (state == STATE_CHANGE_SERVER)
            {
                return;
            }

            // Queued messages are dispatched before destroy can discard them.
            step();

			if (_killed) {
				state = STATE_KILLED;
			} else {
				state = STATE_DISCONNECTED;
			}
			destroy ();
        }

        public virtual void destroy()
        {
            _packetCount = 0;
			DelayFrameCount = 0;
            dispose();
        }

		void tryConnect() {
            connect();
	    }

        void _onTimer()
        {
			// Throttles work to one run per _timerLimit, even though the timer fires every second.
			if (Platform.RealTime - _lastTimerTick < _timerLimit) {
				return;
			}
			switch (state) {
				case STATE_KILLED:
					_timer.stop ();
					_lastTimerTick = Platform.RealTime;
					break;
				case STATE_CONNECTING:
                    // Because entering CONNECTING sets the limit to 4000, a connect that has not
                    // completed after more than 4 s is dropped, and a retry follows after 500 ms.
                    if (Platform.RealTime - _lastTimerTick > 4000)
                    {
                        if (_client != null)
                        {
                            _client.close();
                        }
                        _client = null;
                        state = STATE_DISCONNECTED;
                        _lastTimerTick = Platform.RealTime;
                        _timerLimit = 500;
                    }
					break;
				case STATE_CONNECTED:
					_timerLimit = 2000;
					// Once the server has answered, a ping goes out after every 15 s without other
					// outgoing traffic, since sendPacket also moves _lastTimerTick forward.
					if (hasFirstPacketReceived) {
						_timerLimit = 15000;
						// The connection counts as slow when no ping reply has come back since the
						// previous ping was sent.
						isNetworkSlow = _lastPingReceivedTime < _lastPingSentTime;
						if (isNetworkSlow) {
							_lastPingDuration = _timerLimit;
							CalrarioController.instance.refreshNetworkQuality ();
							CalrarioController.instance.onSlowConnection ();
						}
						_lastPingSentTime = Platform.RealTime;
						sendPacket (_pingPacket);
						_reconnectTries = 0;
						if (!hasEverConnected) {
							reconnectTryCount = 5;
							hasEverConnected = true;
						}
                        // Records the port that just worked, so that changePort can go back to it
                        // after a later drop.
                        goodPort = lastPortTried = networkParams.ToInt("port");
					} else if (!hasFirstPacketReceived) {
						// A socket that connects but sends nothing within 5 s is closed and
						// retried after 500 ms.
						if (Platform.RealTime - connectedAt >= 5000) {
							if (_client != null) {
								_client.close ();
							}
							_client = null;
							state = STATE_DISCONNECTED;
							_timerLimit = 500;
						}
					}
					_lastTimerTick = Platform.RealTime;
					break;
				case STATE_INITIALIZED:
                    _timerLimit = 4000;
                    state = STATE_CONNECTING;
                    tryConnect();
					_lastTimerTick = Platform.RealTime;
					break;
				case STATE_DISCONNECTED:
					_reconnectTries++;
                    // With reconnectTryCount 5, the sixth consecutive disconnected tick stops the
                    // timer and ends with the state set to KILLED by _onDisconnect.
                    if (reconnectTryCount > 0 && _reconnectTries > reconnectTryCount)
                    {
                        _timer.stop();
                        _killed = true;
						_onDisconnect();
                    }
                    else {
                        _timerLimit = 4000;
						state = STATE_CONNECTING;
						if (hasAlternativePorts) {
							changePort ();
						}
                        tryConnect();
						if (!hasEverConnected) {
							alternativePortIndex++;
						}
                    }
                    _lastTimerTick = Platform.RealTime;
					// Disconnected ticks report a fixed network quality of 4.
					GlobalModel.refreshNetworkQuality (4);
					break;
			}
        }

        public void dispose()
        {
			if (_client != null)
			{
				// The callbacks are cleared before close, so the discarded socket no longer holds
				// handlers into this object.
				_client.onConnect = null;
				_client.onDisconnect = null;
				_client.onPacket = null;
				_client.close();
				_client = null;
			}
        }

		public void connect()
        {
			if (networkParams == null) {
				return;
			}
            selfKilled = false;
            _killed = false;
            // The login packet is built from networkParams on each connect and is sent by
            // _onConnect once the socket is open.
            _loginPacket = new Dynamic() {{"c", 0}, {"player", networkParams["player"]}, {"session", networkParams["session"]}, {"mk", networkParams["mk"]}, {"list", -1}, {"extra", networkParams["extra"]}};
			_loginPacket["device"] = 1;
            if (_client == null) {
                _client = new TCPSocket();
            }
            _client.onConnect = _onConnect;
            _client.onDisconnect = _onDisconnect;
            _client.decodePacket = _decodePacket;
            _client.onPacket =  _internalOnPacket;
            // Setting both ping timestamps to the same value keeps isNetworkSlow false until a
            // real ping goes unanswered.
            _lastTimerTick = _lastPingSentTime = _lastPingReceivedTime = Platform.RealTime;

            _client.connect(networkParams.ToString("host"), networkParams.ToInt("port"));
            state = STATE_CONNECTING;
            lastPortTried = networkParams.ToInt("port");
        }

        public void reconnect()
        {
            _client.close();
            _client = null;
            // STATE_CHANGE_SERVER makes the base _onDisconnect return at once, so the state is not
            // set to DISCONNECTED and nothing is destroyed before connect opens the new socket.
            state = STATE_CHANGE_SERVER;
			_onDisconnect();
            connect();
        }

		public void changePort() {
			if (!hasAlternativePorts) {
				lastPortTried = networkParams.ToInt ("port");
				return;
			}
			// Before the first success, the first try keeps the configured port; after any
			// success, the port is set back to the last one that worked.
			if (_reconnectTries == 0 && !hasEverConnected) {
				lastPortTried = networkParams.ToInt ("port");
				return;
			}
			if (hasEverConnected) {
				networkParams ["port"] = lastPortTried;
			}
		}

		public void sendPacket(Dynamic message)
        {
			if (message == null) {
				return;
			}
			ByteArray b = encoder.encode(message);
            // Packets are encoded, then dropped unless the socket is open and in CONNECTED state.
            if (state == STATE_CONNECTED && _client != null && b != null)
            {
                _client.write(b);
				_lastTimerTick = Platform.RealTime;
            }
        }

        private void _onError(string err)
        {
        }

        private void _onConnect()
        {
            _packetCount = 0;
			hasFirstPacketReceived = false;
			connectedAt = Platform.RealTime;
            ++_successfulConnectCount;
            DelayFrameCount = 0;
            _payload = -1;
            // The state must be CONNECTED before the login is sent, or sendPacket would drop it.
            state = STATE_CONNECTED;

            _loginPacket["c"] = 0;
            sendPacket(_loginPacket);

        }

		private void _internalOnPacket (Dynamic message) {
			if (_packetCount >= _packetQueue.Count) {
				_packetQueue.Add (null);
			}
			_packetQueue[_packetCount++] = message;
		}

		public int DelayFrameCount = 0;

		/// <summary>
		/// DelayFrameCount is decremented on every call; processing resumes only once it reaches 0
		/// or below.
		/// </summary>
		public void step() {
			-- DelayFrameCount;
			if (DelayFrameCount > 0) {
				return;
			}
			if (_packetCount <= 0) {
				return;
			}
			for (int i=0; i < _packetCount; ++i) {
				_onPacket (_packetQueue [i]);
				// A handler that sets DelayFrameCount pauses the queue: with 5 queued messages and
				// a delay of 3 set while handling index 1, both handled entries are removed and 3
				// remain, and the third later call to step handles them.
				if (DelayFrameCount > 0) {
					int j = i + 1;
					_packetCount -= j;
					if (_packetCount < 0) {
						_packetCount = 0;
					}
					for (int k=0; k < j && _packetQueue.Count > 0; ++k) {
						_packetQueue.RemoveAt (0);
					}
					return;
				}
			}
			_packetCount = 0;
		}
		
		protected virtual void _onPacket(Dynamic message)
        {
            // Any incoming message marks the connection as live and stops the 5 s first-packet
            // timeout.
            state = STATE_CONNECTED;
			hasFirstPacketReceived = true;
            if (message != null && message.ContainsKey("c"))
            {
                int command = message.ToInt("c");
                switch (command)
                {
                    case CMD_KILL:
                        _killed = true;
                        state = STATE_KILLED;
                        break;
                    case CMD_PING:
						_lastPingReceivedTime = Platform.RealTime;
						_lastPingDuration = Platform.RealTime-_lastPingSentTime;
						if (hasFirstPacketReceived && state == STATE_CONNECTED && _lastPingDuration >= 1000) {
							// A round trip of 1 s or more shortens the next timer interval to 3 s,
							// so the next ping check comes sooner.
							_timerLimit = 3000;
						}
						calculateNetworkQuality ((int)_lastPingDuration);
                        break;
                    default:
                        break;
                }
            }
        }

        private object _decodePacket(ByteArray input)
        {
            // Returning null means the frame is not complete yet; the length read here is kept in
            // _payload across calls. For example, a header giving 5 with only 3 body bytes
            // buffered returns null, and the message is decoded once 5 bytes are available.
            if (_payload == -1)
            {
                if (input.Available < 2)
                {
                    return null;
                }

                _payload = input.readShort();
            }

            if (input.Available >= _payload)
            {
                _payload = -1;
                return decoder.decode(input);
            }

            return null;
        }

		/// <summary>
		/// Hook that receives each measured ping round trip in milliseconds.
		/// </summary>
		public virtual void calculateNetworkQuality(int lastPingDuration) {
		}

		public bool isConnected() {
			return state == STATE_CONNECTED;
		}
    }
}
