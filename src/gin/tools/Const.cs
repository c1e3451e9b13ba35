/*
 * Joins a table by lobby and table id or by a "lobby/table" location string, checking money and XP
 * before scheduling the sit-down. It returns 0 when the sit-down is scheduled or there is too
 * little to build a location, 1 when money is short, and 2 when XP is short.
 */
using System;
using calrario.model;
using calrario.net;
using velleza;

namespace gin.tools
{
    public class Const
    {
        public const string AppId = "com.wellevexgames.ginrummy";

        public static int Join(string lobbyId = null, string tableId = null, string tableBet = null, string loc = null, int seat = 0)
        {
            if (lobbyId == "current") lobbyId = GlobalModel.lobbyId;

            // Takes the lobby from the first part of loc, e.g. "L1/T7" gives "L1".
            if (lobbyId == null && loc != null) lobbyId = loc.Split('/')[0];
            if (lobbyId == null || tableId == null)
            {
                // Without a full lobby and table pair and without loc, it returns 0, the same code
                // as a scheduled join.
                if (loc == null) return 0;
            }

            string location = loc != null ? loc : lobbyId + '/' + tableId;

            // Fails with 1 either when the lobby's money check fails or when the table bet is
            // larger than the current money.
            if (!GlobalModel.hasEnoughMoneyForLobby(lobbyId) || tableBet.ToLong() > GlobalModel.myMoney) return 1;
            if (!GlobalModel.hasEnoughXPForLobby(lobbyId))
            {
                return 2;
            }
            Timer.delay(() =>
                {
                    GameNetwork.sendSitdownByLocation(location, seat);
                }, 150);
            return 0;
        }
    }
}
