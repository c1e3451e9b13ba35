using System.Collections.Generic;

using velleza;

using calrario.model;
using calrario.net;

namespace calrario
{
    public class CalrarioController
    {
        public static CalrarioController instance;
        public static void Setup(CalrarioController controller, TableModel tableModel, SocialModel socialModel = null)
        {
            instance = controller;
            GlobalModel.tableModel = tableModel;
            GlobalModel.socialModel = (socialModel == null) ? new SocialModel() : socialModel;
        }

        virtual public void refreshPlayer(Dynamic player, string reason, Dynamic oldPlayer = null)
        {
        }
        virtual public void refreshLobbyList()
        {
        }
        virtual public void refreshPollingTableList(List<object> list)
        {
        }
        virtual public void refreshTableList()
        {
        }
        virtual public void addNewTableToTableList(Dynamic table)
        {
        }
        virtual public void removeTableFromTableList(int tableId)
        {
        }
        virtual public void updateTableInTableList(Dynamic table)
        {
        }
        virtual public void refreshPreview(Dynamic preview)
        {
        }
        virtual public void refreshTableState()
        {
        }
        virtual public void processEvent(string type, Dynamic args)
        {
        }
        virtual public void networkDisconnected(bool isKilled)
        {
        }

        /**
         *
         * This method is for indicating that user is sitting on bad condition network
         * And also it notifies when user signed back to good network
         *
         **/
        virtual public void onSlowConnection()
        {
        }
        virtual public void onError(int type, int message)
        {
        }
        virtual public void refreshTable()
        {
        }
        virtual public void standup(int seatPos, int playerId, string reason, Dynamic seat)
        {
        }
        virtual public void sitDown(int seatPos, int playerId, Dynamic seat)
        {
        }
        virtual public void guestEntered(int playerId, Dynamic guest)
        {
        }
        virtual public void guestLeft(int playerId, Dynamic guest)
        {
        }
        virtual public void refreshChat(Dynamic chat = null)
        {
        }
        virtual public void showAvailablePlayers(List<object> list)
        {
        }
        virtual public void receiveTableInvite(object source)
        {
        }
        virtual public void receiveGift(Dynamic gift)
        {
        }
        virtual public void receiveBadge(Dynamic badge)
        {
        }
        virtual public void receiveEvent(List<object> events, long startTime)
        {
        }
        virtual public void receiveBonusList(List<object> bonusList, int index)
        {
        }
        virtual public void UpdatePlayBonus(List<object> list, int index)
        {
        }
        virtual public void UpdateDailyBonus(List<object> list, long money, int remaining)
        {
        }
        virtual public void refreshNetworkQuality()
        {
        }


        #region CustomMessages

        virtual public void handleCustomEvent(string type, Dynamic message)
        {

        }
        #endregion

        #region Ads
        virtual public void displayOffer(float offerId, Dynamic message)
        {

        }
        #endregion

        virtual public void refreshLastPlayedList()
        {
        }

        virtual public void refreshFriendList()
        {
        }

        virtual public void refreshFriend(object friend, Dynamic changedProperties)
        {
        }

        virtual public void refreshBlockedList() 
        {
        }
    }
}
