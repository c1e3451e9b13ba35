/*
 * Receives the shared controller callbacks inherited from CalrarioController and turns them into
 * UI work. It dispatches model data to bound views by tag, switches scenes by layout file, and
 * forwards table events to the current scene when that scene is a TableScene; the null-conditional
 * calls drop the event otherwise. It also holds a pending level-up reward in _levelUpMoney.
 * refreshPlayer records the reward and keeps it out of the displayed money, and ClaimLevelUpBonus
 * later adds it back and plays the coin update.
 */
using System;
using System.Collections.Generic;
using calrario.model;
using calrario.net;
using velleza;
using calrario;
using velleza.binding;
using gin.dialogs;
using gin.model;
using gin.table;
using gin.ui;
using System.Linq;
using Calrario.Module;
using velleza.util;
using Velleza.Net;
using Plugin.Facebook;

namespace gin
{
	public class GinController : CalrarioController
	{
		public override void refreshLobbyList()
		{
			// Closes Connection first, then marks the scene as loaded and pushes both the lobby
			// list and the requested lobby to their bound views.
			Connection.Close();

			Scene2D.currentScene.Animation = "Scene:Loaded";
			Binding.DispatchByTag("LobbyListModule:LobbyList", calrario.model.GlobalModel.lobbyList);
			Binding.DispatchByTag("LobbyListModule:Lobby", GlobalModel.RequestedLobby);

		}

		/// <summary>
		/// Runs only for a Facebook login that granted user_friends, and an empty friend list skips
		/// the server merge. Because it is async void, callers don't wait for it.
		/// </summary>
		private async void MergeFacebookFriends()
		{
			if (UserPreferences.LastLoginType == LoginType.Facebook &&
			    FbHelper.HasAccessTo("user_friends"))
			{
				var fbFriends = await FbHelper.GetFriendList();
					
				if (!string.IsNullOrEmpty(fbFriends))
				{
					await Api.MergeFbFriends(fbFriends, GlobalModel.myId);
					SocialNetwork.sendFriendListRequest(null);
				}
			}
		}

		/// <summary>
		/// Tables whose "pl" flag is false come first, because descending order on the keys 1 and 0
		/// puts key 1 ahead. Ties are then ordered by how far each bet is from the player's money
		/// scaled by the lobby's tableListBetRatio percent. Example: a ratio of 10 gives 0.1, so
		/// with 50000 money the target is 5000, and a 4000 bet (distance 1000) comes before a 10000
		/// bet (distance 5000).
		/// </summary>
		List<object> SortTableListFunc(List<object> list)
		{
			var ratio = GlobalModel.lobbyParams.ToInt("tableListBetRatio") / 100.0f;
			return list
				// orderby player not zero
				.OrderByDescending(t => t.ToBool("pl") ? 0 : 1)
				// orderby bet distance
				.ThenBy(t => Mathf.Abs(t.ToLong("bet") - GlobalModel.myMoney * ratio))
				.ToList();
		}
		
		public override void refreshPollingTableList(List<object> list)
		{
			// Polled lists are sorted the same way as the full list in refreshTableList.
			Binding.DispatchByTag("TableList", SortTableListFunc(list));
			Binding.DispatchByTag("LobbyListModule:Lobby", GlobalModel.RequestedLobby);
		}

		public override void refreshTableList()
		{
			Binding.DispatchByTag("TableList", SortTableListFunc(calrario.model.GlobalModel.tableList));
			
			// Sends the current lobby id to friends as the player's "loc" property.
			SocialNetwork.sendPropertyUpdateForFriends(new Dynamic(){
				{"loc", calrario.model.GlobalModel.lobbyId}
			});

			// Changes scene only when the lobby is not already showing, so a refresh inside the
			// lobby just rebinds the list.
			if (!(Scene2D.currentScene is LobbyScene))
			{
				Scene2D.GotoByLayout("layout/lobby.scene.xml");
			}
		}

		public override void refreshTable()
		{
			TableScene tableScene = Scene2D.currentScene as TableScene;

			// A scene that is leaving is treated like no table scene at all, so the table layout
			// is loaded again instead of refreshing a scene on its way out.
			if (tableScene == null || tableScene.Leaving)
			{
				Scene2D.GotoByLayout("layout/table.scene.xml");
			}
			else
			{
				tableScene.Refresh(true);
			}
                       
			Connection.Close();
		}

		public void OpponentReady()
		{
			(Scene2D.currentScene as TableScene)?.OpponentReady();
		}

			
		public override void sitDown(int seatPos, int playerId, Dynamic seat)
		{
			(Scene2D.currentScene as TableScene)?.Refresh(false);
		}

		public override void standup(int seatPos, int playerId, string reason, Dynamic seat)
		{
			(Scene2D.currentScene as TableScene)?.Refresh(false);
		}

		public override void networkDisconnected(bool isKilled)
		{
			// A disconnect the game caused itself, flagged by selfKilled, shows nothing; otherwise
			// isKilled picks which error Connection.Open shows.
			if (!GameNetwork.I.selfKilled)
			{
				Connection.Open(
					isKilled ? 
						LoginError.onerrornetworksocketkill :
						LoginError.onerrornetworkdisconnectedmsg
				);
			}
		}

		public override void refreshFriendList()
		{
			Binding.DispatchByTag("FriendListModule:FriendList", GlobalModel.socialModel.SortedFriends);
		}

		public override void refreshFriend(object friend, Dynamic changedProperties)
		{
			// The friend notification shows unless "loc" changed to a value containing a slash:
			// "12" splits into one part and shows it, "12/34" splits into two and does not.
			if (!changedProperties.ContainsKey("loc") || changedProperties.ToString("loc").Split("/").Length <= 1)
			{
				Notification.Singleton.ShowFriend(changedProperties, friend);
			}

			Binding.DispatchByTag("FriendListModule:FriendList", GlobalModel.socialModel.SortedFriends);

			// The chat module hears about unread counts only when that property is among the
			// changes.
			if (changedProperties["unreadcount"] != null)
			{
				Binding.DispatchByTag("ChatModule:Chat", new Dynamic()
				{
					{"PlayerId", (friend as FriendModel).PlayerId},
					{"UnreadCount", (friend as FriendModel).UnreadCount}
				});
			}
		}

		public override void refreshLastPlayedList()
		{
			Binding.DispatchByTag("LastPlayedListModule:LastPlayed", GlobalModel.socialModel.lastPlayed);
		}

		public override void onError(int type, int message)
		{
			// Error types not listed below are ignored.
			switch (type)
			{
				case GameNetwork.ERR_NO_TABLE_FOUND:
					Notification.Singleton.ShowCustom(206);
					break;
				case GameNetwork.ERR_NOSAMEIP:
					Scene2D.currentScene.Animation = "Lobby:Error";
					Notification.Singleton.ShowCustom(208);
					break;
				case GameNetwork.ERR_TABLE_FULL:
					Notification.Singleton.ShowCustom(206);
					break;
				case GameNetwork.ERR_TIMEOUT:
					Prompt.Open(PromptMessage.TimeoutTurn);
					break;
				case GameNetwork.ERR_MONTHLYLIMIT:
					// The same message value is passed as both Data and Nick.
					Notification.Singleton.ShowError(new Dynamic(){
						{"Data", message},
						{"Nick", message},
						{"Type", type}
					});
					break;
			}
		}

		public void OpponentPassed()
		{
			(Scene2D.currentScene as TableScene)?.OpponentPassed();
		}

		public void refreshTurnTimer(bool timer = false)
		{
			(Scene2D.currentScene as TableScene)?.Refresh(false);
		}

		 public void throwCard(int seat, int card, bool timeout)
		 {
			(Scene2D.currentScene as TableScene)?.throwCard(seat, card, timeout);
		 }

		 public void pickFromBoard(int seat)
		{
			(Scene2D.currentScene as TableScene)?.pickFromBoard(seat);
		}

		 public void pickFromPlayer(int seat, int card)
		{
			(Scene2D.currentScene as TableScene)?.pickFromPlayer(seat, card);
		}

		public void refreshTableInfo()
		{
			(Scene2D.currentScene as TableScene)?.Refresh(false);
		}

		public void refreshButtonState() {
			(Scene2D.currentScene as TableScene)?.RefreshButtonState();
		}

		public override void refreshChat(Dynamic chat = null)
		{
			// Ordinary chat text goes to the table chat module; only text starting with "emoji-"
			// is handed to the table scene.
			if (!chat.ToString("text").StartsWith("emoji-"))
			{
				Binding.DispatchByTag(TableChatModule.TableChatTag, chat);
				return;
			}
			(Scene2D.currentScene as TableScene)?.RefreshChat(chat);
		}

		public override void receiveGift(Dynamic gift)
		{
			// Attaches the gift to the receiver's player entry under reason "gift" before the
			// table redraws.
			GlobalModel.tableModel.refreshPlayer(new Dynamic { { "id", gift.ToLong("receiver") }, { "gift", gift } }, "gift");
			(Scene2D.currentScene as TableScene)?.Refresh(false);
		}

		public override void receiveTableInvite(object source)
		{
			Notification.Singleton.ShowInvite(source);
		}

		public override void showAvailablePlayers(List<object> list)
		{
			Binding.DispatchByTag("TableInviteList", TableInviteModule.Refresh(list));
		}

		public void showWinnerInfo(bool skipToLayoff = false)
		{
			(Scene2D.currentScene as TableScene)?.FinishGame(skipToLayoff);
		}

		public override void receiveEvent(List<object> events, long startTime)
		{
			EventModel.Setup(events, startTime);
		}

		public override void receiveBonusList(List<object> bonusList, int index)
		{
			// The bonus entry at index is used as the money amount, and remaining is fixed at 0.
			UpdateDailyBonus(bonusList, bonusList[index].ToLong(), 0);
		}

		public override void UpdatePlayBonus(List<object> list, int index)
		{

		}

		public override void UpdateDailyBonus(List<object> list, long money, int remaining)
		{
			ClaimableBonusModel.Setup(list, money, remaining);
		}
		
		/// <summary>
		/// Level-up reward kept out of the shown balance until ClaimLevelUpBonus; a positive value
		/// means it is still unclaimed.
		/// </summary>
		private static long _levelUpMoney;
		public static bool IsNewPlayer = false;
		public override void refreshPlayer(Dynamic player, string reason, Dynamic oldPlayer = null)
		{
			// Updates for other players are ignored; everything below concerns only the local
			// player.
			if (player.ToInt("id") != GlobalModel.myId) {
				return;
			}

			Calrario.Module.BuyModule.Initialize();

			(Scene2D.currentScene as TableScene)?.Refresh(false);

			// In the lobby, a money change re-dispatches the lobby list so its bound views redraw.
			if (Scene2D.currentScene is LobbyScene && player.ContainsKey("money"))
			{
				Binding.DispatchByTag("LobbyListModule:LobbyList", GlobalModel.lobbyList);
			}

			switch (reason)
			{
				case "buynickoravatar":
					if (!player.ContainsKey("id")) break;
					(Scene2D.currentScene as TableScene)?.Refresh(false);
					break;
				case "ClaimBonus":
				case "gameback":
					// This case and the money cases below read oldPlayer, so these reasons need it
					// supplied; the gain is formatted with numberFormatRound.
					var bet = velleza.util.Format.numberFormatRound(player.ToLong("money") - oldPlayer.ToLong("money"));
					calrario.Notification.Singleton.ShowCustom(new Dynamic() { { "Bet", bet } }, 207);
					break;
				case "purchase":
					OfferModule.Refresh(true);
					Coins.Update(player.ToLong("money"), oldPlayer.ToLong("money"), reason);
					break;
				case "xpup":
					// Level analytics are sent only when the level actually rose; every xpup still
					// sets up the summary.
					if (player.ToInt("level") > oldPlayer.ToInt("level"))
					{
						Analytics.Singleton.SendLevel(player.ToInt("level"));
					}
					SummaryModel.Setup(oldPlayer, player);
					break;
				case "LevelUp":
					// Only records the gain here, with no Coins update; the display is adjusted at
					// the end of this method and settled by ClaimLevelUpBonus.
					_levelUpMoney = player.ToLong("money") - oldPlayer.ToLong("money");
					break;
				case "pagepost":
				case "referral":
				case "pushnotification":
				case "rate":
					Coins.Update(player.ToLong("money"), oldPlayer.ToLong("money"), reason);
					break;
			}
			
			// While a reward is pending, its amount is taken off ME's money before dispatch. For
			// example, 12000 with 2000 pending is shown as 10000.
			if (_levelUpMoney > 0)
			{
				var oldMoney = GlobalModel.myMoney;
				GlobalModel.ME.Remove("money");
				GlobalModel.ME.Add("money", oldMoney - _levelUpMoney);
			}
							
			Binding.DispatchByTag("ME", GlobalModel.ME);
		}
		
		public void ClaimLevelUpBonus()
		{
			// With nothing pending this returns early, and zeroing the field after adding means a
			// second claim adds nothing.
			if (_levelUpMoney <= 0) return;

			var oldMoney = GlobalModel.myMoney;
			GlobalModel.ME.Remove("money");
			GlobalModel.ME.Add("money", oldMoney + _levelUpMoney);
			_levelUpMoney = 0;

			// Animates the coins from the balance before the claim to the balance after it.
			Coins.Update(GlobalModel.myMoney, oldMoney, "LevelUp");
						
			Binding.DispatchByTag("ME", GlobalModel.ME);
		}

		public override void processEvent(string type, Dynamic args)
		{
			switch (type)
			{
				case "ClaimDailyBonus":
					Binding.DispatchByTag("ClaimableBonus:Claim", null);
					break;
				case NetEvent.LoginSuccess:
					
					//refresh friends 
					GlobalModel.socialModel.setLastPlayed();
					// Not awaited, so the rest of login handling continues while friends are
					// merged.
					MergeFacebookFriends();
					
					Stage2D.I.Animation = "LevelBar:UpdateLevel";

					G.SetNewPlayer();
					// Rating is set up only when the login event carried both RFDS and RSDS.
					if (args.ContainsKey("RFDS") && args.ContainsKey("RSDS"))
					{
						Rate.Singleton.Setup(args.ToInt("RFDS"), args.ToInt("RSDS"), 7, GlobalModel.myId, IsNewPlayer);
					}
						
					break;
			}
		}

	}

}
