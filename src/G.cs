using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.OneSignal;

using calrario;
using calrario.model;
using calrario.net;

using OpenTK;

using velleza;


public class G
{
    public static int IsTableScene()
    {
        return (Scene2D.currentScene is gin.table.TableScene) ? 1 : 0;
    }
    public static int IsLobbyScene()
    {
        return (Scene2D.currentScene is gin.LobbyScene) ? 1 : 0;
    }

    public static void ConnectingPlayers(int OpCode, int targetId)
    {
        SocialNetwork.ConnectingPlayers(OpCode, targetId);
    }

    public static void OpenStoreUrl()
    {
        Device.OpenStoreUrl("com.obdeno.ginrummy");
    }

    public static int PlayNow(Dynamic bot = null)
    {
        if (GlobalModel.myMoney < GlobalModel.lobbyParams.ToLong("minBet")) {
        	return 0;
        }
        
        (Analytics.Singleton as gin.GinAnalytics).TrackPlayClick("PlayNowClick");

        var timer = Timer.delay(() => {
            GameNetwork.sendPlayNow(bot);
        }, 150);
        return 1;
    }

    public static void LeaderBoardClick(int type)
    {
        LeaderBoardOpenType UIType = (LeaderBoardOpenType)type;

        Analytics.Singleton.TrackLeaderBoard(UIType.ToString());
    }

    public static void PlayTypeHandler(int playType)
    {
        gin.table.TableScene.LastPlayType = gin.table.TableScene.PlayType = playType;
    }

    public static void LeaveTable()
    {
        if (gin.table.TableScene.GameCount > 0) {
            gin.table.TableScene.SuccessType = (gin.table.TableScene.IsRound == true) ? (int)MatchMakingSuccess.RoundCanceled : (int)MatchMakingSuccess.GameCanceled;
            gin.table.TableScene.PlayType = gin.table.TableScene.LastPlayType;
        }

        GamePlayLeaveHandler(gin.table.TableScene.PlayType, gin.table.TableScene.SuccessType);

        gin.table.TableScene.GameCount = 0;
        gin.table.TableScene.LastPlayType = 0;

        GameNetwork.sendJoinLobby(GlobalModel.lobbyId); 
    }

    public static void MissionsCompleteHandler(int eventId)
    {
        string UIType = "";
        var missionId = (GinRummyMissions)eventId;
        if (Scene2D.currentScene is gin.table.TableScene)
        {
            UIType = "Table Scene";    
        } else {
            UIType = "Lobby Scene";
        }
        var name = missionId.ToString();

        (Analytics.Singleton as gin.GinAnalytics).TrackMissionComplete(UIType, name);
    }

    public static int CheckRate()
    {
        if (calrario.Rate.Singleton.Check() && gin.model.EndGameModel.AmIWinner)
            return 1;
        else 
            return 0;
    }

    public static int CheckNotif()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (gin.model.EndGameModel.AmIWinner && !UserPreferences.IsNotificationEnabled
            && (UserPreferences.LastPushNotifAskTime == 0 || now - UserPreferences.LastPushNotifAskTime >= 604800)) {
            return 1;
        }
        else
            return 0;
    }

    public static void SetNewPlayer()
    {
        if (GlobalModel.isNewPlayer) {
            gin.GinController.IsNewPlayer = GlobalModel.isNewPlayer;
        }
    }

    public static void ClaimLevelUpBonus()
    {
        (CalrarioController.instance as gin.GinController).ClaimLevelUpBonus();
    }

    public static void UpdateNotifTime()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        UserPreferences.LastPushNotifAskTime = now;
    }

    public static void LogNotifDecision(bool decision)
    {
        Analytics.Singleton.TrackOpenPushNotification(decision);
    }

    public static void Rate(bool decision)
    {
        Analytics.Singleton.TrackRateSeen();
        Analytics.Singleton.TrackRate(decision);
        calrario.Rate.Singleton.RateUs(decision, "com.obdeno.ginrummy", false);
    }


    /**
     * Join to specified table, given by lobbyId and tableId or by loc
     *
     * @param lobbyId "current" stands for the current lobby
     * @param tableId
     * @param loc location as lobbyId/tableId, used instead of lobbyId and tableId when given
     * @param seat wants to join specified seat at specified table
     * @return 0 if everything is ok, 1 if player does not have enough money and 2 if player does not have enough xp
     */
    public static int Join(string lobbyId = null, string tableId = null, string loc = null, int seat = 0)
    {
        if (lobbyId == "current") {
            lobbyId = GlobalModel.lobbyId;
        }
        if (lobbyId == null && loc != null) {
            lobbyId = loc.Split('/')[0];
        }
        if ((lobbyId == null || tableId == null) && loc == null) {
            return 0;
        }

        String location = (loc != null) ? loc : lobbyId + "/" + tableId;

        //hasEnoughMoneyForLobby
        if (!GlobalModel.hasEnoughMoneyForLobby(lobbyId) || 
            (IsTableScene() == 1 && GlobalModel.tableModel.Bet > GlobalModel.myMoney)) {
            return 1;
        }

        //hasEnoughXPForLobby
        if (!GlobalModel.hasEnoughXPForLobby(lobbyId)) {
            return 2;
        }
        Timer.delay(() => {
            GameNetwork.sendSitdownByLocation(location, seat);
        }, 150);

        return 0;
    }

    public static void GamePlayLeaveHandler(int playType, int successType)
    {
        MatchMakingSuccess end = (MatchMakingSuccess)successType;
        PlayType start = (PlayType)playType;

        Analytics.Singleton.TrackMatchMaking(start.ToString(), end.ToString());
    }

    public static int Sitdown(int tableId, int seat)
    {
        if (tableId == -1) {
            var previousBet = UserPreferences.LastTablePercent * (GlobalModel.lobbyParams.ToLong("maxBet") - GlobalModel.lobbyParams.ToLong("minBet")) + GlobalModel.lobbyParams.ToLong("minBet");
            var timer = Timer.delay(() => {
                GameNetwork.sendCreateTable(GlobalModel.lobbyId, new Dynamic{
                    ["bet"] = previousBet,
                    ["fl"] = UserPreferences.LastTableFlags,
                });
            }, 150);

            return 0;
        }
        return Join(GlobalModel.lobbyId, tableId.ToString(), null, seat);
    }
}
