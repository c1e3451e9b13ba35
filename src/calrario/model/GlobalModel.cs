/*
 * Holds the app-wide static state for the signed-in player, the lobby list, the current lobby and
 * its tables. Network handlers push data in through the refresh and update methods. Those methods
 * change the static fields and then notify CalrarioController, and for player data also the table
 * model, so views can redraw. Player data lives in the ME bag, which is merged on each update, and
 * most player properties read typed values from it on each access. Lobbies are looked up by their
 * "id" string with a linear search of lobbyList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velleza;
using velleza.binding;
using calrario.model.enums;
using static velleza.Dynamic;

namespace calrario.model
{
    public class GlobalModel
    {
        /// <summary>
        /// Compared against each incoming player's "id" in refreshPlayer to decide whether an
        /// update belongs to the local player; Auth.Login assigns it from the login response.
        /// </summary>
        public static int myId = 0;

        public static long myAvatarId = 0;
        public static long myFaceId = 0;

        public static long privacyId = 0;

        public static TableModel tableModel;
        public static SocialModel socialModel;

        /// <summary>
        /// Merged with every local-player update in refreshPlayer, so the properties below always
        /// return the latest merged values rather than a copy taken at login.
        /// </summary>
        public static Dynamic ME = new Dynamic();

        public static long myMoney
        {
            get { return ME.ToLong("money"); }
        }

        public static int myXP
        {
            get { return ME.ToInt("xp"); }
        }

        public static int minXP
        {
            get { return ME.ToInt("minxp"); }
        }

        public static int maxXP
        {
            get { return ME.ToInt("maxxp"); }
        }

        /// <summary>
        /// Returns -1 when the "totem" key is absent, so callers can tell "no totem" apart from a
        /// totem with id 0.
        /// </summary>
        public static int myTotemId
        {
            get { return ME.ContainsKey("totem") ? ME.ToInt("totem") : -1; }
        }

        /// <summary>
        /// Progress inside the current level, rounded up: with minXP 100, maxXP 300 and myXP 150
        /// this is ceil(50*100/200) = 25, and myXP 101 gives ceil(0.5) = 1. The multiplication by
        /// 100 is done in int before the cast to double.
        /// </summary>
        public static long levelPercent
        {
            get { return (int)Math.Ceiling((double)((myXP - minXP) * 100) / (maxXP - minXP)); }
        }

        public static string myNick
        {
            get { return ME.ToString("name"); }
        }

        public static string myReferral
        {
            get { return ME.ToString("referral"); }
        }

        public static long myReferralBonus
        {
            get { return ME.ToLong("rfbns"); }
        }

        public static int myLevelId
        {
            get { return ME.ToInt("level"); }
        }

        public static long myNextLevelBonus
        {
            get { return ME.ToLong("nlb"); }
        }

        public static int GameMode = (int)GameModes.MULTI;

        public static long TableDuration = 0;

        public static List<object> tableList = new List<object>();
        public static List<object> lobbyList = new List<object>();

        public static bool serverStatus = true;

        /// <summary>
        /// Yields null when "pref" is missing or is not a Dynamic, because of the "as" cast.
        /// </summary>
        public static Dynamic myPreferences
        {
            get { return ME["pref"] as Dynamic; }
        }

        public static long nickPrice = 0;
        public static int networkQuality = 0;

        /// <summary>
        /// A value of -1 means no money has been seen yet; refreshPlayer records the first "money"
        /// value it receives and never overwrites it afterwards.
        /// </summary>
        public static long startingMoney = -1;
        public static bool isNewPlayer = false;

        public static string _requestedLobbyId;
        /// <summary>
        /// Falls back to lobbyId while no separate request has been stored. Setting lobbyId also
        /// overwrites the stored request, so a request only differs from the current lobby between
        /// a set of this property and the next lobby change.
        /// </summary>
        public static string RequestedLobbyId
        {
            get { return _requestedLobbyId ?? lobbyId; }
            set { _requestedLobbyId = value; }
        }

        public static string _lobbyId;
        public static string lobbyId
        {
            get { return _lobbyId; }
            set {
                _lobbyId = RequestedLobbyId = value;
            }
        }

        /// <summary>
        /// For locale "tr" this uses the lobby's top-level "name"; for other locales it uses
        /// "name_&lt;locale&gt;" from the lobby's "params". It returns "" when no lobby is current.
        /// The lobby must be present in lobbyList for Lobby to resolve.
        /// </summary>
        public static string LocaleLobbyName
        {
            get {
                var lobbyName = "";
                if (lobbyId != null)
                {
                    if (Locale.Current == "tr")
                    {
                        lobbyName += Lobby.ToString("name");
                    }
                    else
                    {
                        lobbyName += Lobby.ToDynamic("params").ToString("name_" + Locale.Current);
                    }
                }
                return lobbyName;
            }
            set {
                _localeLobbyName = value;
            }
        }
        public static string _localeLobbyName;
        public static string lobbyName;
        public static Dynamic lobbyParams = null;

        public static int lobbyPlayerCount;
        public static int onlineCount;

        public static Dynamic gameNetworkParams;
        public static Dynamic socialNetworkParams;

        public static string productClickSource;

        public static bool chatBan;
        public static bool privateChatBan;
        public static bool createTableBan;

        /// <summary>
        /// Ignores null players and players without an "id". For the local player it snapshots ME,
        /// merges the update, then recomputes levelBonus and levelPercent after the merge so they
        /// use the new XP values. Every accepted update is then forwarded to the table model, when
        /// one exists, and to the controller. oldPlayer stays null for other players.
        /// </summary>
        public static void refreshPlayer(Dynamic player, string reason)
        {
            if (player == null || !player.ContainsKey("id")) return;

            Dynamic oldPlayer = null;

            if (player.ToInt("id") == myId)
            {
                oldPlayer = ME.Clone();
                ME.AddAll(player);

                ME["levelBonus"] = ME.ToLong("nlb");
                ME["levelPercent"] = levelPercent;

                // Only the first update that carries money sets startingMoney, because of the -1
                // sentinel.
                if (startingMoney < 0 && player.ContainsKey("money"))
                {
                    startingMoney = player.ToLong("money");
                }

                if (player.ContainsKey("nickPrice"))
                {
                    nickPrice = player.ToLong("nickPrice");
                }

                // The three ban flags are replaced together whenever a "ban" object arrives. Each
                // flag not present in that object is read through ToBool.
                if (player.ContainsKey("ban"))
                {
                    var banObject = player.ToDynamic("ban");
                    chatBan = banObject.ToBool("chat");
                    privateChatBan = banObject.ToBool("pChat");
                    createTableBan = banObject.ToBool("table");
                }

                if (player.ContainsKey("avatar"))
                {
                    myAvatarId = player.ToLong("avatar");
                }

                if (player.ContainsKey("faceId"))
                {
                    myFaceId = player.ToLong("faceId");
                }

                // A changed "psid" replaces the game session and clears loginSuccessRequested.
                // gameNetworkParams must already be set, as Auth.Login does, before any update
                // carrying "psid" arrives.
                if (player.ContainsKey("psid") && gameNetworkParams.ToString("session") != player.ToString("psid"))
                {
                    gameNetworkParams["session"] = player.ToString("psid");
                    calrario.net.GameNetwork.I.loginSuccessRequested = false;
                }
            }

            if (GlobalModel.tableModel != null)
            {
                GlobalModel.tableModel.refreshPlayer(player, reason);
            }

            CalrarioController.instance.refreshPlayer(player, reason, oldPlayer);
        }

        /// <summary>
        /// Sorts the incoming list in place and then writes each lobby's position into its "index"
        /// key. lobbyList and list are the same object, so the indices match the sorted order.
        /// </summary>
        public static void refreshLobbyList(List<object> list, int onlineCount, bool status)
        {
            lobbyList = list;

            // Scoring: the side with the higher "entry" gets +1 and each freeChat side gets +2.
            // Free-chat lobbies therefore sort after the others, and within the same freeChat
            // state lobbies sort by ascending entry. Example: A(entry 100, freeChat) vs B(entry
            // 500, not) gives ax = 2, bx = 1, so A goes after B.
            lobbyList.Sort((a, b) =>
            {
                var x = a.ToDynamic("params");
                var y = b.ToDynamic("params");
                var ax = 0;
                var bx = 0;
                if (x.ToLong("entry") > y.ToLong("entry")) ax++;
                else if (x.ToLong("entry") < y.ToLong("entry")) bx++;
                if (x.ToBool("freeChat")) ax += 2;
                if (y.ToBool("freeChat")) bx += 2;
                return ax - bx;
            });

            for (int i = 0; i < list.Count; i++)
            {
                (list[i] as Dynamic)["index"] = i;
            }

            GlobalModel.onlineCount = onlineCount;
            serverStatus = status;
            CalrarioController.instance.refreshLobbyList();
        }

        public static object RequestedLobby
        {
            get { return RequestedLobbyId == null ? null : lobbyList.Find(l => l.ToString("id") == RequestedLobbyId); }
        }

        public static object Lobby
        {
            get { return lobbyId == null ? null : lobbyList.Find(l => l.ToString("id") == lobbyId); }
        }

        /// <summary>
        /// Returns 0 when no lobby is current and -1 when lobbyId is not found in lobbyList.
        /// </summary>
        public static int LobbyIndex
        {
            get { return lobbyId == null ? 0 : lobbyList.FindIndex(l => l.ToString("id") == lobbyId); }
        }

        /// <summary>
        /// Assigning lobbyId here also resets RequestedLobbyId. LobbyIndex is read after the
        /// assignment, so the dispatched "Id" refers to the new lobby.
        /// </summary>
        public static void refreshLobby(string id, string name, Dynamic args, List<object> tableList)
        {
            lobbyId = id;
            lobbyName = name;
            lobbyParams = args;

            GlobalModel.tableList = tableList;
            CalrarioController.instance.refreshTableList();
            Binding.DispatchByTag("LobbyListModule:CurrentLobby", new Dynamic { ["Id"] = LobbyIndex, ["Name"] = lobbyName }, null);
        }

        /// <summary>
        /// Removes only the first table whose "id" matches and notifies the controller. Nothing is
        /// sent if no table matches.
        /// </summary>
        public static void removeTableList(int id)
        {
            for (int n = 0; n < tableList.Count; n++)
            {
                var current = tableList[n];
                if (current != null && current.ToInt("id") == id)
                {
                    tableList.RemoveAt(n);
                    CalrarioController.instance.removeTableFromTableList(id);
                    break;
                }
            }
        }

        /// <summary>
        /// Works as an upsert. An unknown id is appended and reported as new; a known table has the
        /// update merged into it with AddAll, so fields absent from u keep their old values.
        /// </summary>
        public static void updateTableList(Dynamic u)
        {
            if (u == null || u.ContainsKey("id") == false) return;

            var p_id = u.ToInt("id");
            Dynamic table = null;

            for (int n = 0; n < tableList.Count; n++)
            {
                var current = tableList[n];
                if (current != null && current.ToInt("id") == p_id)
                {
                    table = current as Dynamic;
                    break;
                }
            }

            if (table == null)
            {
                tableList.Add(u);
                CalrarioController.instance.addNewTableToTableList(u);
            }
            else
            {
                table.AddAll(u);
                CalrarioController.instance.updateTableInTableList(table);
            }
        }

        public static void refreshPollingTableList(List<object> list)
        {
            CalrarioController.instance.refreshPollingTableList(list);
        }

        public static void refreshPreview(Dynamic preview)
        {
            if (preview != null) CalrarioController.instance.refreshPreview(preview);
        }

        public static object getLobbyInfo(string lobbyId)
        {
            return lobbyList.Find(lobby => lobby.ToString("id") == lobbyId);
        }

        /// <summary>
        /// A lobby counts as full when its "total" reaches "maxPlayers" in its params. An unknown
        /// lobby id returns false.
        /// </summary>
        public static bool isLobbyFull(string lobbyId)
        {
            var lobbyInfo = getLobbyInfo(lobbyId);

            return lobbyInfo != null && lobbyInfo.ToInt("total") >= lobbyInfo.ToDynamic("params").ToInt("maxPlayers");
        }

        public static bool isLobbyFreeChat(string lobbyId)
        {
            var lobbyInfo = getLobbyInfo(lobbyId);

            return lobbyInfo != null && lobbyInfo.ToDynamic("params").ToInt("freeChat") == 1;
        }

        /// <summary>
        /// Compares the player's money against the lobby's "entry" fee; equal amounts pass, and an
        /// unknown lobby id returns false.
        /// </summary>
        public static bool hasEnoughMoneyForLobby(string lobbyId)
        {
            var lobbyInfo = getLobbyInfo(lobbyId);
            return lobbyInfo != null && ME.ToLong("money") >= lobbyInfo.ToDynamic("params").ToLong("entry");
        }

        /// <summary>
        /// Reads the limit from the lobby's top-level "xp", not from "params". A limit of 0 or
        /// less, or an unknown lobby id, returns true. Otherwise XP must be strictly greater, so a
        /// limit of 500 with myXP 500 fails.
        /// </summary>
        public static bool hasEnoughXPForLobby(string lobbyId)
        {
            for (int n = 0; n < lobbyList.Count; n++)
            {
                object current = lobbyList[n];
                if (lobbyList[n].ToString("id") == lobbyId)
                {
                    int limit = current.ToInt("xp");

                    if (limit > 0)
                    {
                        return myXP > limit;
                    }

                }
            }

            return true;
        }

        public static void refreshNetworkQuality(int quality)
        {
            // Clamps the value to at most 3 and inverts it: 0 becomes 3, 1 becomes 2, and 3 or any
            // larger value becomes 0.
            quality = 3 - (quality > 3 ? 3 : quality);
            networkQuality = quality;

            CalrarioController.instance.refreshNetworkQuality();
        }

        /// <summary>
        /// All three friend counts require socialModel to be assigned and recompute the sum over
        /// the friend list on every read.
        /// </summary>
        public static int UnreadMessageCount
        {
            get { return socialModel.friends.Sum((friend) => friend.UnreadCount); }
        }

        public static int OnlineFriendCount
        {
            get { return socialModel.friends.Sum((friend) => ((friend.Online ?? false) ? 1 : 0) ); }
        }

        public static int RequestedFriendCount
        {
            // Counts friends in the requested relation who are not online; a null Online value
            // counts as offline.
            get { return socialModel.friends.Sum((friend) => ((int)friend.RelationTypeId == SocialModel.REL_REQUESTED && (friend.Online ?? false) == false ) ? 1 : 0); }
        }

        public static int UnreadContactMessageCount;
    }
}
