/*
 * Wraps the game's HTTP backend in static calls that build a Dynamic parameter set and hand it to
 * one of three senders. HttpCall sends without waiting and only logs replies that are not JSON.
 * HttpCall<T> and LeagueHttpCall<T> add the client version and type, parse the reply into T and
 * resolve a task, falling back to a new T when parsing gives nothing. Achievement, ShowOffer and
 * ShowAgreement instead return the raw text and call ErrorHandler on an empty reply. All senders
 * share the cached base URL and the InternetFiltered flag that each reply updates.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using calrario.model;
using velleza;
using velleza.net;
using Microsoft.AppCenter.Crashes;

namespace calrario.net
{
    public static class Api
    {
        /// <summary>
        /// apiUrl caches ApiUrl, and loadedFromStorage makes the getter read storage only on its
        /// first use, even when that read returns null.
        /// </summary>
        static string apiUrl;
        const string ApiUrlStorageKey = "__api_url__";
        static bool loadedFromStorage;

        /// <summary>
        /// Cleared when any reply reaches HttpCall or HttpCall&lt;T&gt;, or when a league reply
        /// parses. Set when a reply fails to parse and starts with '&lt;', which marks markup
        /// rather than JSON.
        /// </summary>
        public static bool InternetFiltered { get; internal set; }
        /// <summary>
        /// Uses ApiUrl and falls back to DefaultApiUrl when ApiUrl is null: a base of B and the
        /// action "profile" give B/api/profile.
        /// </summary>
        static string BuildUrl(string action)
        {
            return (ApiUrl ?? DefaultApiUrl) + "/api/" + action;
        }

        public static string LeagueApiUrl { get; set; }
        public static string DefaultApiUrl { get; set; }
        public static string DefaultStaticUrl { get; set; }

        public static string ApiUrl {
            get {
                if (!loadedFromStorage) {
                    apiUrl = Storage.Load<string>(ApiUrlStorageKey);
                    loadedFromStorage = true;
                }
                return apiUrl;
            } 
            // The setter writes both the cache and the same storage key that the getter reads.
            set {
                apiUrl = value;
                Storage.Save(ApiUrlStorageKey, value);
            }
        }

        /// <summary>
        /// Sent as clienttype by AddClientInfo and by the offer calls that build their own
        /// parameters.
        /// </summary>
        public static int ClientType
        {
            get
            {
                return 1;
            }
        }

        public static Action ErrorHandler { get; set; }

        /// <summary>
        /// Writes clientversion and clienttype into the given Dynamic itself and returns that same
        /// object, so the caller's parameters change too.
        /// </summary>
        static Dynamic AddClientInfo(Dynamic oldParams)
        {
            var clientInfo = new Dynamic
            {
                { "clientversion", GameInfo.Build },
                { "clienttype", ClientType },
            };
            oldParams.AddAll(clientInfo);
            return oldParams;
        }

        /// <summary>
        /// Fire-and-forget: parameters go out as given, without AddClientInfo. The reply is parsed
        /// only to report a non-JSON body through Crashes.TrackError, and nothing is returned to
        /// the caller.
        /// </summary>
        static void HttpCall(string api, Dynamic @params) 
        {
            Http.load<string>(BuildUrl(api), (response) => {
                object data = null;
                if (response != null) {
                    data = Json.parse(response);
                    InternetFiltered = false;
                    if (data == null) {
                        var ex = new JsonModelParseException("InvalidJsonFormat");
                        var properties = new Dictionary<string, string>
                        {
                            {"Api", api ?? ""},
                            {"Params", string.Format("{0}", @params)},
                            {"Response", response ?? ""},
                        };
                        Crashes.TrackError(ex, properties);
                    }
                }
            }, @params, false);
        }

        /// <summary>
        /// Turns the callback-based Http.load into a Task: the callback resolves the
        /// TaskCompletionSource once, with either the parsed model or a fallback.
        /// </summary>
        static Task<T> HttpCall<T>(string api, Dynamic @params)
        {
            var tcs = new TaskCompletionSource<T>();

            @params = AddClientInfo(@params);

            Http.load<string>(BuildUrl(api), (response) => {
                var obj = default(T);
                if (response != null) {
                    obj = JsonModel.Deserialize<T>(Json.parse(response));
                    // Any body that arrives clears the filter flag, even when the parse check
                    // below then sets it again.
                    InternetFiltered = false;
                    if (obj == null) {
                        var ex = new JsonModelParseException("JsonModelParse");
                        var properties = new Dictionary<string, string>
                        {
                            {"Api", api ?? ""},
                            {"Params", string.Format("{0}", @params)},
                            {"Response", response ?? ""},
                        };
                        Crashes.TrackError(ex, properties);

                        // A body that trims to text starting with '<' is treated as markup, e.g. "
                        // <html>" sets InternetFiltered. An empty body is skipped, so indexing [0]
                        // stays in range.
                        response = response.Trim();
                        if (response != string.Empty && response[0] == '<') {
                            InternetFiltered = true;
                        }
                    }
                }
                // No response or a failed parse yields a new T from its parameterless constructor,
                // so reference-type callers get an empty model instead of null. For a value type
                // such as int, obj is never null, so a missing response resolves to 0.
                if (obj == null) {
                    obj = (T)Activator.CreateInstance(typeof(T));
                }
                tcs.TrySetResult(obj);
            }, @params, false);

            return tcs.Task;
        }

        /// <summary>
        /// Same flow as HttpCall&lt;T&gt; but against LeagueApiUrl, which has no fallback. Failure
        /// is detected by an exception from parsing rather than by a null result.
        /// </summary>
        static Task<T> LeagueHttpCall<T>(string api, Dynamic @params)
        {
            var tcs = new TaskCompletionSource<T>();

            @params = AddClientInfo(@params);
            var url = LeagueApiUrl + "/api/" + api;
            Http.load<string>(url, (response) => {
                var obj = default(T);
                if (response != null) {
                    // A parse that returns null without throwing is neither logged nor flagged,
                    // but it still gets the new-T fallback below.
                    try {
                        obj = JsonModel.Deserialize<T>(Json.parse(response));
                        InternetFiltered = false;
                    } catch(Exception ex) {
                        var properties = new Dictionary<string, string>
                        {
                            {"Api", api ?? ""},
                            {"Params", string.Format("{0}", @params)},
                            {"Response", response ?? ""},
                        };
                        Crashes.TrackError(ex, properties);

                        response = response.Trim();
                        if (response != string.Empty && response[0] == '<') {
                            InternetFiltered = true;
                        }
                    }
                }
                if (obj == null) {
                    obj = (T)Activator.CreateInstance(typeof(T));
                }
                tcs.TrySetResult(obj);
            }, @params, false);

            return tcs.Task;
        }

        /// <summary>
        /// Sends both the stored and the current device key, the platform tokens, the install
        /// source and whether the device is virtual; the reply becomes a LoginModel.
        /// </summary>
        public static Task<LoginModel> Login(LoginType type, string storedDeviceKey, string deviceKey, string fbToken, string appleAuthCode)
        {
            return HttpCall<LoginModel>("auth/mobile", new Dynamic
            {
                { "logintype", type },
                { "mbname", "Oyuncu" },
                { "source", UserPreferences.InstallSource },
                { "devicekey", deviceKey },
                { "sdevicekey", storedDeviceKey },
                { "fbtoken", fbToken },
                { "onesignalid", UserPreferences.OneSignalUserId },
                { "issim", Device.IsVirtual },
                { "appleauthcode", appleAuthCode },
            });
        }

        /// <summary>
        /// NotifyClick and PagePostClick post the same player and code pair to different actions
        /// and expect no reply.
        /// </summary>
        public static void NotifyClick(long myId, string code)
        {
            HttpCall("notifyClick", new Dynamic
            {
                { "player", myId },
                { "code", code }
            });
        }

        public static void PagePostClick(long myId, string code)
        {
            HttpCall("pagePostClick", new Dynamic
            {
                { "player", myId },
                { "code", code }
            });
        }

        /// <summary>
        /// source is the current player from GlobalModel and target is the profile being requested;
        /// T lets the caller choose a ProfileModel subtype to deserialize into.
        /// </summary>
        public static Task<T> Profile<T>(long target) where T : ProfileModel
        {
            return HttpCall<T>("profile", new Dynamic
            {
                { "source", GlobalModel.myId },
                { "target", target }
            });
        }

        public static Task<T> GetEventDescriptions<T>() where T : List<EventDescModel>
        {
            return HttpCall<T>("getEvents", new Dynamic
            {
                { "player", GlobalModel.myId }
            });
        }

        public static Task<T> Product<T>() where T : List<ProductModel>
        {
            return HttpCall<T>("payment/product", new Dynamic
            {
                { "player", GlobalModel.myId },
                { "channel", 4 },
            });
        }

        public static Task<T> ReferralCode<T>() where T : Calrario.model.ReferralCodeModel
        {
            return HttpCall<T>("playerReferralCode", new Dynamic
            {
                { "player", GlobalModel.myId }
            });
        }

        /// <summary>
        /// The code is sent together with the last stored device key, under machineKey.
        /// </summary>
        public static Task<T> InviteCode<T>(string inviteCode) where T : InviteCodeModel
        {
            return HttpCall<T>("addRefer", new Dynamic
            {
                { "player", GlobalModel.myId },
                { "code", inviteCode },
                { "machineKey", UserPreferences.LastDeviceKey},
            });
        }

        /// <summary>
        /// Sends an image hash for the given player and expects no reply.
        /// </summary>
        public static void Nudity(long myId, string imagehash)
        {
            HttpCall("nudity", new Dynamic 
                {
                    {"imagehash", imagehash},
                    {"playerid", myId}
                });
        }

        /// <summary>
        /// list is a string built by the caller and sent unchanged.
        /// </summary>
        public static Task<Calrario.model.MergeFbFriendsModel> MergeFbFriends(string list, long myId)
        {
            return HttpCall<Calrario.model.MergeFbFriendsModel>("social/mergefbfriends", new Dynamic {
                    {"list", list},
                    {"player", myId}
                });
        }

        /// <summary>
        /// The error Dynamic is serialized to a JSON string and sent under err, so it travels as
        /// one field.
        /// </summary>
        public static void Error(long myId, string type, Dynamic error)
        {
            HttpCall("error", new Dynamic {
                    { "player", myId },
                    { "type", type },
                    { "err", Json.stringify(error)},
                });
        }

        /// <summary>
        /// Both transaction calls send the device key last stored in UserPreferences; source is
        /// optional and is passed as null when omitted.
        /// </summary>
        internal static Task<StartTransactionModel> StartTransaction(string productId, long playerId, string source = null)
        {
            var api = "payment/androidstartpay";
            return HttpCall<StartTransactionModel>(api, new Dynamic
            {
                { "player", playerId },
                { "devicekey", UserPreferences.LastDeviceKey },
                { "product", productId },
                { "source", source },
            });
        }

        /// <summary>
        /// Adds the purchase receipt and the transaction id, plus an error code that defaults to 0.
        /// </summary>
        internal static Task<EndTransactionModel> EndTransaction(string purchaseReceipt, long playerId , long transactionId, int errorCode = 0)
        {
            var api = "payment/androidendpay";
            return HttpCall<EndTransactionModel>(api, new Dynamic
            {
                { "player", playerId },
                { "devicekey", UserPreferences.LastDeviceKey },
                { "receipt", purchaseReceipt },
                { "errorcode", errorCode },
                { "transactionid", transactionId },
            });
        }

        public static Task<List<float>> GetBlockedPlayerIds()
        {
            return HttpCall<List<float>>("filterbytype", new Dynamic {
                { "type", 2 },
                { "player", GlobalModel.myId }
            });
        }

        /// <summary>
        /// Shared by the messaging calls, which each pick an action constant. target defaults to -1
        /// when no friend is involved, and message may stay null.
        /// </summary>
        public static Task<T> Message<T>(long player, string action, string message = null, long target = -1)
        {
            return HttpCall<T>("msg", new Dynamic {
                    {"p", player},
                    {"a", action},
                    {"m", message},
                    {"t", target},
                });
        }

        public static Task<List<FriendModel>> FetchMessageBuddies()
        {
            return Message<List<FriendModel>>(GlobalModel.myId, MessageModel.ACTION_LIST);
        }

        /// <summary>
        /// Passes the friend's id as target, with no message text.
        /// </summary>
        public static Task<List<MessageModel>> FetchFriendMessages(long friendId)
        {
            return Message<List<MessageModel>>(GlobalModel.myId, MessageModel.ACTION_FETCH, null, friendId);
        }

        public static Task<int> UnreadMessageCount()
        {
            return Message<int>(GlobalModel.myId, MessageModel.ACTION_UNREAD, null);
        }

        /// <summary>
        /// The subject goes under s and the numeric type under p; ss and subject are optional and
        /// are passed as null when omitted.
        /// </summary>
        public static void Contact(long player, string email, string msg, int type, string ss = null, string subject = null)
        {
            HttpCall("contact", new Dynamic
                {
                    {"player", player},
                    {"email", email},
                    {"msg", msg},
                    {"s", subject},
                    {"p", type},
                    {"ss", ss}
                });
        }

        public static Task<T> LeaderBoard<T>() where T : Calrario.model.LeaderBoardModel
        {
            return HttpCall<T>("leaderboard", new Dynamic {
                    { "player", GlobalModel.myId }
                });
        }

        public static Task<List<AvatarModel>> Avatar()
        {
            return HttpCall<List<AvatarModel>>("listavatar", new Dynamic {
                { "player", GlobalModel.myId },
                { "size", "large" }
            });
        }

        /// <summary>
        /// Reads the badge list from DefaultStaticUrl rather than from the API base, with no
        /// parameters. An empty or null body triggers ErrorHandler and is still returned as is, so
        /// callers can receive null.
        /// </summary>
        public static Task<string> Achievement()
        {
            var url = DefaultStaticUrl + "/i18n/badges.json";
            var tcs = new TaskCompletionSource<string>();
            Http.load<string>(url, (response) => {
                if (response == null || response == "") {
                    if (ErrorHandler != null) ErrorHandler();
                }
                tcs.TrySetResult(response);
            }, null, false);

            return tcs.Task;
        }

        /// <summary>
        /// Gift and RadioList send empty parameter sets that AddClientInfo fills with the client
        /// version and type.
        /// </summary>
        public static Task<List<Calrario.model.GiftModel>> Gift()
        {
            return HttpCall<List<Calrario.model.GiftModel>>("listgift", new Dynamic{});
        }

        /// <summary>
        /// tableId and message are optional and are passed as null when omitted.
        /// </summary>
        public static void ReportPlayer(long player, long target, string tableId = null, string message = null)
        {
            HttpCall("complain", new Dynamic {
                    { "player", player },
                    { "target", target },
                    { "table", tableId },
                    { "message", message }
                });
        }

        /// <summary>
        /// Called by Rate.OnResume after the player comes back from the page that RateUs opened.
        /// </summary>
        public static void Rate()
        {
            HttpCall("social/mobilerate", new Dynamic {
                { "player", GlobalModel.myId },
                { "n", 1 },
            });
        }

        /// <summary>
        /// Bypasses HttpCall&lt;T&gt;, so it lists clienttype and clientversion itself, along with
        /// lobby, money and locale. An empty reply becomes "-1" after ErrorHandler runs, giving
        /// callers a sentinel string instead of null.
        /// </summary>
        public static Task<string> ShowOffer(int OfferId)
        {
            var tcs = new TaskCompletionSource<string>();
            Http.load<string>(BuildUrl("offer"), (response) => {
                if (response == null || response == "") {
                    response = "-1";
                    if (ErrorHandler != null) ErrorHandler();
                }
                tcs.TrySetResult(response);
            }, new Dynamic {
                { "id", OfferId },
                { "player", GlobalModel.myId },
                { "clienttype", ClientType },
                { "roomid", GlobalModel.lobbyId },
                { "money", GlobalModel.myMoney },
                { "clientversion", GameInfo.Build },
                { "locale", UserPreferences.Language}
            }, false);

            return tcs.Task;
        }

        /// <summary>
        /// Sends the same context fields as ShowOffer, but goes through HttpCall&lt;T&gt;, so the
        /// reply is parsed into a list.
        /// </summary>
        public static Task<List<Calrario.model.OfferListModel>> OfferList() 
        {
            return HttpCall<List<Calrario.model.OfferListModel>>("getOfferList", new Dynamic {
                { "player", GlobalModel.myId },
                { "clienttype", ClientType },
                { "roomid", GlobalModel.lobbyId },
                { "money", GlobalModel.myMoney },
                { "clientversion", GameInfo.Build },
                { "locale", UserPreferences.Language}
            });
        }

        /// <summary>
        /// listVersion goes as its own field, while the player's id, nick and avatar are packed
        /// into one JSON string under playerdata.
        /// </summary>
        public static Task<Calrario.model.LeagueModel> LeagueList(int listVersion)
        {
            var playerdata = new Dynamic
            {
                { "player", GlobalModel.myId },
                { "nick", GlobalModel.myNick},
                { "avatar", GlobalModel.myAvatarId}
            };
            var playerDataStr = Json.stringify(playerdata);
            return LeagueHttpCall<Calrario.model.LeagueModel>("getLeaguePlayer", new Dynamic
            {
                { "playerdata", playerDataStr },
                {"listVersion", listVersion}
            });
        }

        public static Task<List<Calrario.model.InfoModel>> LeagueInfo()
        {
            return LeagueHttpCall<List<Calrario.model.InfoModel>>("leagueInfo", new Dynamic
            {
                { "player", GlobalModel.myId }
            });
        }

        /// <summary>
        /// Rate.Setup uses this to learn whether the player has rated before; a failed call yields
        /// a new Ask2RateModel.
        /// </summary>
        public static Task<Ask2RateModel> Ask2Rate(long playerId)
        {
            return HttpCall<Ask2RateModel>("social/ask2rate", new Dynamic {
                { "player", playerId }
            });
        }

        /// <summary>
        /// Like ShowOffer, turns an empty reply into "-1" after calling ErrorHandler, but sends no
        /// parameters.
        /// </summary>
        public static Task<string> ShowAgreement()
        {
            var tcs = new TaskCompletionSource<string>();
            Http.load<string>(BuildUrl("showAgreement"), (response) => {
                if (response == null || response == "") {
                    response = "-1";
                    if (ErrorHandler != null) ErrorHandler();
                }
                tcs.TrySetResult(response);
            }, null, false);

            return tcs.Task;
        }

        public static Task<T> AcceptAgreement<T>() where T : Calrario.model.AgreementModel
        {
            return HttpCall<T>("acceptAgreement", new Dynamic {
                { "player", GlobalModel.myId }
            });
        }

        public static Task<List<RadioModel>> RadioList() 
        {
            return HttpCall<List<RadioModel>>("radiolist", new Dynamic());
        }
    }
}
