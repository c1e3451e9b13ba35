using System.Collections.Generic;

namespace calrario.net {
    using velleza;
    using model;

    public class GameNetwork : BaseNetwork
    {
		/// <summary>
		/// Command codes sent and received under the "c" key.
		/// </summary>
		public const int GET = 0;
        public const int UPDATE = 1;
        public const int ERROR = 2;
        public const int EXECUTE = 3;
        public const int LOGOUT = 4;
        public const int CUSTOM = 5;

        /// <summary>
        /// Values of the "t" key that select what an UPDATE refers to.
        /// </summary>
        public const int TARGET_LOBBIES = 0;
        public const int TARGET_LOBBY = 1;
        public const int TARGET_TABLE = 2;
        public const int TARGET_PLAYER = 3;
        public const int TARGET_EVENT = 4;
        public const int TARGET_INVITE = 5;

        // error codes
        public const int ERR_NO_TABLE_FOUND = -1;
        public const int ERR_TABLE_FULL = 8;
        public const int ERR_LESSBET = 10;
        public const int ERR_LESSLOBBYENTRY = 11;
        public const int ERR_TIMEOUT = 12;
        public const int ERR_PLAYMOREGAMES = 100;
        public const int ERR_UNEXPECTED = 1;
        public const int ERR_NOSAMETABLE = 9;
        public const int ERR_NOSAMEIP = 3;
		
		public const int ERR_DAILYLIMIT = 101;
		public const int ERR_MONTHLYLIMIT = 102;
		
		GlobalModel globalModel;
		TableModel tableModel;

		/// <summary>
		/// Together with PacketSend, records when a logged table request was sent; both are cleared
		/// when a table update arrives or the connection drops.
		/// </summary>
		public static long PacketSendAt {
			get;
			internal set;
		}
		public static bool PacketSend {
			get;
			internal set;
		}

		/// <summary>
		/// Ensures the LoginSuccess event is sent only once per connection; _onDisconnect resets
		/// it.
		/// </summary>
		public bool loginSuccessRequested = false;

		public GameNetwork() {
			globalModel = Context.singleton<GlobalModel> ();
			tableModel = Context.singleton<TableModel> ();
		}

		public override void calculateNetworkQuality (int lastPingDuration)
		{
			base.calculateNetworkQuality (lastPingDuration);
			// Converts the round trip to a quality level in 200 ms steps; for example, 650 ms
			// gives 3.
			int quality = lastPingDuration / 200;
			GlobalModel.refreshNetworkQuality (quality);
		}

		public override void destroy ()
		{
			// Only closes the socket, so the base queue count and DelayFrameCount are left as they
			// were.
			dispose ();
		}

        protected override void _onDisconnect()
        {
			// Also runs after reconnect, where the base method returns early, so the controller is
			// told about the drop in both cases.
			base._onDisconnect ();
			PacketSend = false;
			loginSuccessRequested = false;
			CalrarioController.instance.networkDisconnected (_killed);

        }

		public static GameNetwork I;
        public static void start()
        {
			// Stops the previous instance's timer so that the old object no longer ticks or
			// reconnects.
			if (I != null && I._timer != null) {
				I._timer.stop ();
			}
			I = new GameNetwork ();
			Dynamic nparams = new Dynamic ().AddAll (GlobalModel.gameNetworkParams);
			// Works on a copy, so setting "mk" does not change GlobalModel.gameNetworkParams.
			nparams ["mk"] = Key.Value;
			I.networkParams = nparams;
			GlobalModel.myId = nparams.ToInt ("player");
			I.reconnectTryCount = 5; //default
			I.startInternal ();
        }

        protected override void _onPacket(Dynamic message)
        {
            base._onPacket(message);
			// After a kill command, nothing else in the message is acted on.
			if (_killed) {
				return;
			}
            if (!message.ContainsKey("c"))
            {
                return;
            }
            int command = message.ToInt("c");

            // Commands of 232 and above belong to the social channel and skip the game routing
            // below.
            if (command >= 0xe8)
            {
                SocialNetwork.I.onPacket(message);
                return;
            }
			// Every game-channel message notifies SocialNetwork before it is handled.
			SocialNetwork.I.onConnect();

            switch (command)
            {
                case EXECUTE:
                    break;
                case UPDATE:
                    int target = message.ToInt("t");
                    switch (target)
                    {
                        case TARGET_PLAYER:
							if (message.ContainsKey ("player")) {
								GlobalModel.refreshPlayer (message.ToDynamic ("player"), message.ToString ("reason"));
							}
							// The first player update on a connection also triggers the
							// LoginSuccess event.
							if (!loginSuccessRequested) {
								sendLoginSuccessEvent ();
								loginSuccessRequested = true;
							}
                            break;
                        case TARGET_LOBBIES:
							GlobalModel.refreshLobbyList (message.ToList<object> ("list"), 0, message.ToBool ("status"));
                            break;
                        case TARGET_LOBBY:
							// Only the first of these keys found is acted on, checked in the order
							// l, r, u, preview, pl.
							if (message.ContainsKey ("l")) {
								GlobalModel.refreshLobby (message.ToString ("id"), message.ToString ("name"), message.ToDynamic ("params"), message ["l"] as List<object>);
							} else if (message.ContainsKey ("r")) {
								GlobalModel.removeTableList (message.ToInt ("r"));
							} else if (message.ContainsKey ("u")) {
								Dynamic displayTable = message.ToDynamic ("u");
								GlobalModel.updateTableList (displayTable);
							} else if (message.ContainsKey ("preview")) {
								GlobalModel.refreshPreview (message.ToDynamic ("preview"));
							} else if (message.ContainsKey ("pl")) {
								GlobalModel.refreshPollingTableList (message ["pl"] as List<object>);
							}
                            return;
                        case TARGET_TABLE:
							// Any table update clears the pending logged-request flag.
							PacketSend = false;
							if (message.ContainsKey("table")) {
								Dynamic table = message.ToDynamic ("table");
								bool tableChanged = false;
								// Because && binds tighter than ||, the table id is compared only
								// when a table model exists.
								if (GlobalModel.lobbyId != table.ToDynamic ("lobby").ToString ("id") || GlobalModel.tableModel != null && GlobalModel.tableModel.id != message.ToDynamic ("table").ToInt ("id")) {
									tableChanged = true;
								}
								GlobalModel.lobbyId = table.ToDynamic ("lobby").ToString ("id");
								GlobalModel.lobbyParams = table.ToDynamic ("lobby").ToDynamic ("params");
								GlobalModel.tableModel.refresh (message.ToDynamic ("table"), message.ToDynamic ("board"));
							} else if (message.ContainsKey ("seat")) {
								object seat = message ["seat"];
								// An int seat value means the player at that seat stood up; a
								// dictionary means someone sat down.
								if (seat is int) {
									GlobalModel.tableModel.standup ((int)seat, message);
								} else {
									GlobalModel.tableModel.sitdown ((Dynamic)seat, message);
								}
							} else if (message.ContainsKey ("guest")) {
								object guest = message ["guest"];
								// As with seats, an int removes a guest and a dictionary adds one.
								if (guest is int) {
									GlobalModel.tableModel.removeGuest ((int)guest, message);
								} else {
									GlobalModel.tableModel.addGuest ((Dynamic)guest, message);
								}
							} else if (message.ContainsKey ("chat")) {
								GlobalModel.tableModel.refreshChat (message.ToDynamic ("chat"));
							} else if (message.ContainsKey ("gift")) {
								CalrarioController.instance.receiveGift (message.ToDynamic ("gift"));
							} else {
								GlobalModel.tableModel.updateGame (message);
							}
                            break;
						case TARGET_EVENT:
							// A message with "TYPE" goes to the generic event handler, even if it
							// also carries badge or bonus data.
							if (message.ContainsKey("TYPE")) {
								CalrarioController.instance.processEvent (message.ToString ("TYPE"), message);
							} else if (message.ContainsKey ("badge")) {
								CalrarioController.instance.receiveBadge (message.ToDynamic ("badge"));
							} else if (message.ContainsKey ("event")) {
								CalrarioController.instance.receiveEvent (message.ToList<object> ("event"), message.ToLong ("start"));
							} else if (message.ContainsKey ("bonus")) {
								CalrarioController.instance.receiveBonusList (message.ToList<object> ("bonus"), message.ToInt ("index"));
							} else if (message.ContainsKey ("bonusinfo")) {
								BonusModel.Refresh (message.ToDynamic ("bonusinfo"));
							}
							break;
						case TARGET_INVITE:
							if (message.ContainsKey ("list")) {
								CalrarioController.instance.showAvailablePlayers (message.ToList<object> ("list"));
							} else if (message.ContainsKey ("from")) {
								CalrarioController.instance.receiveTableInvite (message.ToDynamic ("from"));
							}
							break;
                    }
                    break;
                case ERROR:
                    int errCode = message.ToInt("n");
                    CalrarioController.instance.onError(errCode, message.ToInt("m"));
                    break;
                case LOGOUT:
                    // A logout from the server triggers a fresh connect to the same parameters.
                    reconnect();
                    break;
                case CUSTOM:
                    CalrarioController.instance.handleCustomEvent(message.ToString("type"), message.ToDynamic("m"));
                    break;
                default:
                    break;
            }
        }

        public void sendCommand(int command, Dynamic args = null)
        {
            // While idle, only UPDATE commands are sent; everything else is silently dropped.
            if (isIdle && command != UPDATE)
            {
                return;
            }

            if (args == null)
            {
				args = new Dynamic();
            }
            // The command code is written into the caller's dictionary itself.
            args["c"] = command;
            sendPacket(args);
        }

		public static void sendByInstance (int command, Dynamic args, bool logNetwork = false) {
			GameNetwork n = I;
			if (n != null) {
				// When logNetwork is set for a table-target call, the send time is recorded until
				// the server's table update clears it.
				if (args != null && logNetwork && args.ToInt("t") == GameNetwork.TARGET_TABLE) {
					PacketSendAt = Platform.RealTime;
					PacketSend = true;
				}
				n.sendCommand (command, args); 
			}
		}

		/// <summary>
		/// Requests go out as GET with a path-like target; "/" is used for the hall.
		/// </summary>
		public static void sendJoinLobby (string lobbyId) {
			sendByInstance (GET,
				new Dynamic() {
					{"target", lobbyId}
				});
		}

		/// <summary>
		/// For example, lobby "L" and table 12 give the target "L/12".
		/// </summary>
		public static void sendJoinTable (string lobbyId, int tableId) {
			sendByInstance (GET,
				new Dynamic() {
					{"target", lobbyId+"/"+tableId}
				});
		}

		public static void sendPreviewCommand (string lobbyId, int tableId) {
			sendByInstance (GET,
				new Dynamic() {
					{"target", lobbyId+"/"+tableId+"/preview"}
				});
		}

		public static void sendJoinHall () {
			sendJoinLobby ("/");
		}

		public static void sendPlayNow (Dynamic args = null) {
			sendByInstance (GET,
				new Dynamic() {
					{"params", args},
					{"target", "*"}
				});
		}

		public static void sendGetAvailablePlayers () {
			sendByInstance (GET,
				new Dynamic() {
					{"target", "invite-list"}
				});
		}

		/// <summary>
		/// The float id is truncated to a whole number when the codec encodes it.
		/// </summary>
		public static void sendTableInvite (float playerId) {
			sendByInstance (UPDATE, new Dynamic () {
				{"t", TARGET_INVITE},
				{"player", playerId}
			});
		}

		/// <summary>
		/// Only sent after the server has answered at least once; earlier calls do nothing.
		/// </summary>
		public static void sendGetLobbyList (){
            if (I != null)
            {
                if (I.hasFirstPacketReceived)
                {
					sendByInstance (GET,
						new Dynamic () {
							{ "target", "lobby-list" }
						});
                }
            }
		}

        public static void sendGetTableList()
        {
            if(I != null)
            {
                if(I.hasFirstPacketReceived)
                {
					sendByInstance (GET,
						new Dynamic () {
							{ "target", "table-list" }
						});
                }
            }
		}

        /// <summary>
        /// A null args value is replaced with an empty dictionary, so "params" is always a
        /// dictionary.
        /// </summary>
        public static void sendSitdown(string lobbyId, int tableId, int seat, object args)
        {
			if (args == null) {
				args = new Dynamic ();
			}
			sendByInstance(GET,
				new Dynamic() {
					{"target", lobbyId+"/"+tableId+"/"+seat},
					{"params", args}
				});
        }

		public static void sendSitdownByLocation(string loc, int seat, object args = null)
		{
			if (args == null) {
				args = new Dynamic ();
			}
			sendByInstance(GET,
				new Dynamic() {
				{"target", loc+"/"+seat},
				{"params", args}
				});
		}

        public static void sendCreateTable(string lobbyId, object args)
        {
			sendByInstance(GET,
				new Dynamic() {
					{"target", lobbyId+"/create"},
					{"params", args}
				});
        }

        public static void sendStandUp(string lobbyId)
        {
			sendByInstance(GET,
				new Dynamic() {
					{"target", lobbyId+"/standup"}
				});
        }

        public static void sendStartGame()
        {
			sendByInstance(UPDATE,
				new Dynamic() {
					{"a", 0},
					{"t", TARGET_TABLE}
				});
        }

        /// <summary>
        /// Parameters left null are still sent as keys with the NULL tag.
        /// </summary>
        public static void sendPlayerEvent(string eventType, string param1 = null, string param2 = null, string param3 = null)
        {
			sendByInstance(UPDATE,
				new Dynamic() {
					{"p1", param1},
					{"p2", param2},
					{"p3", param3},
					{"t", TARGET_EVENT},
					{"y", eventType}
				});
        }

        public static void sendLoginSuccessEvent()
        {
			GameNetwork.sendPlayerEvent("LoginSuccess");
        }

        /// <summary>
        /// Sent as a LOGOUT command with the target "close-conn".
        /// </summary>
        public static void sendLogout()
        {
			sendByInstance(LOGOUT, new Dynamic() { { "target", "close-conn" } });
        }
    }
}
