/*
 * Lists players that can be invited to the table. Init asks the server for available players at
 * most once per CheckThreshold seconds and otherwise rebinds the cached static list. Refresh turns
 * a server reply into models, puts online friends first when IncludeFriends is set, skips
 * duplicates, and carries over last invite times from the cache. InviteToTable stamps the invite
 * time, rebinds the list and sends the invite.
 */
using System;
using System.Collections.Generic;
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;
using Calrario.model;

namespace Calrario.Module
{
    public class TableInviteModule : ListModule
    {
        public Binding Tab = new Binding(1);
        public const string TableInviteListTag = "TableInviteList";
        public Action<Sprite2D> OnLoaded;
        public Action<Sprite2D> OnError;
        /// <summary>
        /// Static cache shared by all instances; replaced each time the list binding changes.
        /// </summary>
        public static List<TableInviteModel> availableList = new List<TableInviteModel>();
        internal static float LastCheckTime = 0;
        private const int CheckThreshold = 10; //seconds
        public static bool IncludeFriends { get; set; }

        public override void Init() {
            SetupListBinding(TableInviteListTag);
            if (ListBinding != null) {
                ListBinding.OnChange = (sender, value, old) => {
                    OnLoaded?.Invoke(this);
                    availableList = value as List<TableInviteModel>;
                    return true;
                };
                // The timer difference is divided by 1000 before the comparison; e.g. a last check
                // at 5000 and now 17000 gives 12, which is above 10, so a new request goes out. A
                // LastCheckTime of 0 also requests.
                if ((Platform.GetActualTimer() - LastCheckTime) / 1000 > CheckThreshold || LastCheckTime == 0) {
                    GameNetwork.sendGetAvailablePlayers();
                    LastCheckTime = Platform.GetActualTimer();
                }
                else {
                    // Within the threshold, the cached list is bound again without a server
                    // request.
                    ListBinding.Value = availableList;
                }
            }
        }

        public static List<TableInviteModel> Refresh(List<object> list) {
            List<TableInviteModel> finalList = new List<TableInviteModel>();
            if (IncludeFriends) {
                // Only friends marked online are added, with IsFriend set and an invite time of 0.
                var friends = GlobalModel.socialModel.friends.FindAll(f => f.Online == true);
                for (int i = 0, cnt = friends.Count; i < cnt; ++i) {
                    TableInviteModel model = new TableInviteModel();
                    var friend = friends[i];

                    model.AvatarId = friend.AvatarId;
                    model.Nick = friend.Nick;
                    model.Money = friend.Money;
                    model.PlayerId = friend.PlayerId;
                    model.Country = friend.Country;
                    model.Level = friend.LevelId;
                    model.IsGinner = friend.IsGinner;
                    model.IsFriend = true;
                    model.LastInviteTime = 0;

                    finalList.Add(model);
                }
            }
            for (int i = 0, cnt = list.Count; i < cnt; ++i) {
                TableInviteModel model = new TableInviteModel();
                model.Decode(list[i]);
                bool isExists = false;
                // A server entry whose PlayerId is already listed, such as an online friend, is
                // skipped, so the friend's entry is kept.
                for (int j = 0; j < finalList.Count; ++j) {
                    if (finalList[j].PlayerId == model.PlayerId) {
                        isExists = true;
                        break;
                    }
                }
                if (!isExists) {
                    finalList.Add(model);
                }
            }

            // Copies last invite times from the previous list by PlayerId, so an invite sent
            // before a refresh is still remembered.
            for (int i = 0; i < availableList.Count; ++i) {
                for (int j = 0; j < finalList.Count; ++j) {
                    TableInviteModel model = finalList[j];
                    if (availableList[i].PlayerId == model.PlayerId) {
                        model.LastInviteTime = availableList[i].LastInviteTime;
                    }
                }
            }

            return finalList;
        }

        public void InviteToTable(TableInviteModel player){
            player.LastInviteTime = Platform.GetActualTimer();
            ListBinding.Value = availableList;
            GameNetwork.sendTableInvite(player.PlayerId);
        }
    }

}
