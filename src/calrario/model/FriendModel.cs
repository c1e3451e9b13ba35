/*
 * Holds a friend or other player row, with relation flags derived from RelationTypeId and
 * ChannelId. Presence is encoded in Loc as slash-separated parts: the lobby, then optional table,
 * then optional bet. The getters re-derive LobbyId, TableId and TableBet from Loc on every read
 * while the player is online, and LobbyName and Location look up the lobby via
 * GlobalModel.getLobbyInfo and pick a name by Locale.Current. Deserialize overwrites every field,
 * whereas Decode updates only the keys present in any IDictionary. Serialize writes the same keys
 * that both readers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static calrario.model.ProfileModel;
using velleza;
using velleza.util;

namespace calrario.model
{
	public class FriendModel : JsonModel
	{
		public long PlayerId;
		public long FacebookId;
		public string Nick;
		public long AvatarId;
		public long Money;
		public int LevelId;
		public ProfileModel.RelationType RelationTypeId;
		public string Country;
		public int ChannelId;
		public int UnreadCount;
		public long LastLogin;
		public bool IsGinner;
		public string LastLoginDate
		{
			get;
			set;
		}
		public string LastPlayed
		{
			get;
			set;
		}
		public int WinCount
		{
			get;
			set;
		}
		public int LostCount
		{
			get;
			set;
		}
		public bool IsFriend
		{
			get { return this.RelationTypeId == ProfileModel.RelationType.Friend; }
		}
		public bool IsFacebookFriend
		{
			get { return this.ChannelId == (int)ChannelType.Facebook; }
		}
		public bool IsRemoveFriend
		{
			// True only for friends outside the Facebook channel.
			get { return this.RelationTypeId == ProfileModel.RelationType.Friend && (this.ChannelId == (int)ChannelType.Facebook) == false; }
		}
		public bool IsAddFriend
		{
			get { return this.RelationTypeId == ProfileModel.RelationType.Nothing; }
		}
		public bool IsAcceptFriend
		{
			get { return this.RelationTypeId == ProfileModel.RelationType.Pending; }
		}
		public bool IsPending
		{
			get { return this.RelationTypeId == ProfileModel.RelationType.Requested; }
		}
		public bool IsInvitable
		{
			get { return this.RelationTypeId == ProfileModel.RelationType.Invitable; }
		}
		public bool? Online
		{
			get;
			set;
		}
		public string Loc
		{
			get;
			set;
		}
		private string _lobbyName { get; set; }
		public string LobbyName
		{
			get
			{
				// While a lobby is known the name is rebuilt from lobby info and cached; otherwise
				// the last cached or assigned value is returned. The "tr" locale reads the
				// top-level name, other locales read "name_" plus the locale code under params.
				if (LobbyId != null)
				{
					var result = "";
					var lobby = GlobalModel.getLobbyInfo(LobbyId);
					if (Locale.Current == "tr")
					{
						result += lobby.ToString("name");
					}
					else
					{
						result += lobby.ToDynamic("params").ToString("name_" + Locale.Current);
					}
					_lobbyName = result;
				}
				return _lobbyName;
			}
			set
			{
				_lobbyName = value;
			}
		}
		private string _lobbyId;
		public string LobbyId
		{
			get
			{
				// Only an online player with a Loc gets a lobby id; any value assigned through the
				// setter is overwritten on the next read. For Loc "12/345/1000" this returns "12".
				if (Loc != null && Online == true)
				{
					String[] arr = Loc.Split('/');
					_lobbyId = arr[0];
				}
				else
				{
					_lobbyId = null;
				}
				return _lobbyId;
			}
			set
			{
				_lobbyId = value;
			}
		}
		private string _tableId;
		public string TableId
		{
			get
			{
				if (LobbyId != null)
				{
					// Requires a second part in Loc: "12/345/1000" gives "345", while "12" alone
					// gives null.
					String[] arr = Loc.Split('/');
					if (arr.Length > 1)
					{
						_tableId = arr[1];
					}
					else
					{
						_tableId = null;
					}
				}
				else
				{
					_tableId = null;
				}
				return _tableId;
			}
			set
			{
				_tableId = value;
			}
		}
		private string _tableBet;
		public string TableBet
		{

			get
			{
				if (TableId != null)
				{
					// Returns the third part, "1000" for the example above, and null whenever
					// TableId is null.
					String[] arr = Loc.Split('/');
					if (arr.Length > 2)
					{
						_tableBet = arr[2];
					}
					else
					{
						_tableBet = null;
					}
				}
				else
				{
					_tableBet = null;
				}
				return _tableBet;
			}
			set
			{
				_tableBet = value;
			}
		}
		private string _location;
		public string Location
		{
			get
			{
				if (LobbyId != null)
				{
					var result = "";
					var lobby = GlobalModel.getLobbyInfo(LobbyId);
					if (Locale.Current == "tr")
					{
						result += lobby.ToString("name");
					}
					else
					{
						result += lobby.ToDynamic("params").ToString("name_" + Locale.Current);
					}
					// Adds the localized at-table text only when the player sits at a table.
					if (TableId != null)
					{
						result += Locale.get("friendRowAtTable");
					}
					_location = result;
				}
				return _location;
			}
			set
			{
				_location = value;
			}
		}

		public override void Deserialize(object json)
		{
			if (json == null) return;
			base.Deserialize(json);
			Loc = json.ToString("loc");
			// The cast requires json to be a Dynamic. When "online" is absent, Online keeps its
			// current value, which is null on a new instance.
			if (((Dynamic)json).ContainsKey("online"))
			{
				Online = json.ToBool("online");
			}
			LobbyName = json.ToString("lobbyName");
			
			LastPlayed = json.ToString("LastPlayed");
			WinCount = json.ToInt("WinCount");
			LostCount = json.ToInt("LostCount");
			PlayerId = json.ToLong("id");
			FacebookId = json.ToLong("fbid");
			Nick = json.ToString("name");
			AvatarId = json.ToLong("avatar");
			Money = json.ToLong("money");
			LevelId = json.ToInt("level");
			RelationTypeId = (ProfileModel.RelationType)json.ToInt("rel");
			ChannelId = json.ToInt("channel");
			// Adds to the existing count instead of replacing it, so repeated reads of the same
			// data keep increasing UnreadCount.
			UnreadCount += json.ToInt("unreadcount");
			// The login value is read as an int and widened into the long field.
			LastLogin = json.ToInt("login");
			Country = json.ToString("country");
			IsGinner = json.ToBool("isGinner");
		}
		public override object Serialize()
		{
			// LobbyName goes through its getter, so a live lobby lookup happens here for online
			// players.
			var o = new Dynamic
			{
				["loc"] = this.Loc,
				["online"] = this.Online,
				["lobbyName"] = this.LobbyName,
				["LastPlayed"] = this.LastPlayed,
				["WinCount"] = this.WinCount,
				["LostCount"] = this.LostCount,
				["id"] = this.PlayerId,
				["fbid"] = this.FacebookId,
				["name"] = this.Nick,
				["avatar"] = this.AvatarId,
				["money"] = this.Money,
				["level"] = this.LevelId,
				["rel"] = (int)this.RelationTypeId,
				["channel"] = this.ChannelId,
				["unreadcount"] = this.UnreadCount,
				["login"] = this.LastLogin,
				["country"] = this.Country,
				["isGinner"] = this.IsGinner
			};
			return o;
		}
		public void Decode(Object source)
		{
			// Non-dictionary input is ignored entirely; fields whose keys are missing keep their
			// values, and unreadcount is added as in Deserialize.
			var o = source as System.Collections.IDictionary;
			if (o != null)
			{
				if (o.Contains("loc"))
				{
					this.Loc = o.ToString("loc");
				}
				if (o.Contains("online"))
				{
					this.Online = o.ToBool("online");
				}
				if (o.Contains("lobbyName"))
				{
					this.LobbyName = o.ToString("lobbyName");
				}
				if (o.Contains("LastPlayed"))
				{
					this.LastPlayed = o.ToString("LastPlayed");
				}
				if (o.Contains("WinCount"))
				{
					this.WinCount = o.ToInt("WinCount");
				}
				if (o.Contains("LostCount"))
				{
					this.LostCount = o.ToInt("LostCount");
				}
				if (o.Contains("id"))
				{
					this.PlayerId = o.ToLong("id");
				}
				if (o.Contains("fbid"))
				{
					this.FacebookId = o.ToLong("fbid");
				}
				if (o.Contains("name"))
				{
					this.Nick = o.ToString("name");
				}
				if (o.Contains("avatar"))
				{
					this.AvatarId = o.ToLong("avatar");
				}
				if (o.Contains("money"))
				{
					this.Money = o.ToLong("money");
				}
				if (o.Contains("level"))
				{
					this.LevelId = o.ToInt("level");
				}
				if (o.Contains("country"))
				{
					this.Country = o.ToString("country");
				}
				if (o.Contains("rel"))
				{
					this.RelationTypeId = (ProfileModel.RelationType)o.ToInt("rel");
				}
				if (o.Contains("channel"))
				{
					this.ChannelId = o.ToInt("channel");
				}
				if (o.Contains("unreadcount"))
				{
					this.UnreadCount += o.ToInt("unreadcount");
				}
				if (o.Contains("login"))
				{
					this.LastLogin = o.ToInt("login");
				}
				if (o.Contains("isGinner"))
				{
					this.IsGinner = o.ToBool("isGinner");
				}
			}
		}
	}
}
