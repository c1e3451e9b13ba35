/*
 * Keeps the client's friend list and a locally persisted list of recently played opponents, and
 * tells CalrarioController after each change. The friend list is rebuilt in full from server lists
 * and is also patched one entry at a time from friend-channel updates. After a game, each opponent
 * is merged into the recent list with running win and loss counts. That list is capped, saved back
 * to UserPreferences, and then has names, avatars and relations copied over from matching friends.
 */
using System;
using System.Collections.Generic;
using velleza;
using System.Linq;

namespace calrario.model
{
    public class SocialModel
    {
        public const int REL_REQUESTED = 0;

        // relation type unknown still nothing
        public const int REL_FRIEND = 1;
        // accept/reject arkadaslik istegi
        public const int REL_BLOCKED = 2;
        // act as banned
        public const int REL_PENDING = 3;
        // request pending from player
        public const int REL_NOTHING = 4;

        // this is for display only fb friends
        public List<Dynamic>    nonAppFriends;
        /// <summary>
        /// The friend list starts empty and is only filled by refreshFriendList, TryAddFriend or
        /// updateChannelProperty.
        /// </summary>
        public List<FriendModel> friends = new List<FriendModel>();
        /// <summary>
        /// The recent list is loaded from user preferences when the object is built, and
        /// setLastPlayed reloads it. addToLastPlayed writes it back after each change.
        /// </summary>
        public List<FriendModel> lastPlayed = UserPreferences.LastPlayed;
        /// <summary>
        /// The recent list is trimmed before each insert, so it never grows past this many entries.
        /// </summary>
        public int LastPlayedStoreLimit = 99;

        public List<FriendModel> SortedFriends//fillCacheFriends
        {
            get
            {
                // Pending friends come first, then online before offline, then earlier LastLogin
                // first, then higher UnreadCount first. Each call builds a new list and leaves the
                // friends field untouched.
                return
                    friends.OrderBy(fr => fr.IsPending? 0 : 1)
                    .ThenBy(fr => fr.Online.ToBool()? 0 : 1)/// this may cause reorder pendings
                    .ThenBy(fr => fr.LastLogin)/// its for last visit of offlines
                    .ThenByDescending(fr => fr.UnreadCount) // for unreads
                    .ToList();
            }
        }

        public void refreshFriendList(List<object> list)
        {
            // The existing list is cleared before decoding, so the result holds only the entries
            // in the given list.
            this.friends.Clear();

            list.ForEach (o => {
                FriendModel f = new FriendModel();
                f.Decode(o);
                this.friends.Add(f);
            });
            CalrarioController.instance.refreshFriendList();
        }

        [Obsolete("son oynananlar listesi onceden oyun sunucudan geliyordu, artik kullanilmiyor")]
        public void refreshLastPlayedList(List<object> list, bool partial = false)
        {
        }

        /// <summary>
        /// A seat counts as an opponent only when it has a name and its id is not the local
        /// player's. When the local player won, every opponent gets one loss. Otherwise only the
        /// winner's seat gets one win, and other opponents get no count.
        /// </summary>
        public void addToLastPlayed(List<object> seats, int mySeat, int winnerSeat)
        {
            for (int i = 0; i < seats.Count; i++)
            {
                if (seats[i].ToString("name") != null && seats[i].ToLong("id") != GlobalModel.myId)
                {
                    FriendModel f = new FriendModel
                    {
                        PlayerId = seats[i].ToLong("id"),
                        AvatarId = seats[i].ToLong("avatar"),
                        Nick = seats[i].ToString("name"),
                        LastPlayed = System.DateTime.Now.ToString(),
                        RelationTypeId = ProfileModel.RelationType.Nothing,
                    };
                    if (mySeat == winnerSeat)
                    {
                        f.LostCount = 1;
                    }
                    else if (i == winnerSeat)
                        f.WinCount = 1;
                    // If the opponent is already in the list, the old counts are added to the new
                    // entry and the old entry is removed. The player therefore appears once, at
                    // the front, with running totals. For example, a previous 2 wins plus this
                    // game's 1 win gives 3.
                    for (int j = 0; j < lastPlayed.Count; j++ )
                    {
                        if (lastPlayed[j].PlayerId == f.PlayerId)
                        {
                            f.WinCount += lastPlayed[j].WinCount;
                            f.LostCount += lastPlayed[j].LostCount;
                            lastPlayed.RemoveAt(j);
                            break;
                        }
                    }
                    // With the limit at 99, a full list of 99 entries drops its last, oldest entry
                    // down to 98. The insert below then brings it back to 99.
                    if (lastPlayed.Count > LastPlayedStoreLimit-1)
                    {
                        lastPlayed.RemoveAt(lastPlayed.Count - 1);
                    }
                    lastPlayed.Insert(0, f);
                }
            }
            // The list is saved once after all seats are processed, and then refreshed from the
            // friend list.
            UserPreferences.LastPlayed = lastPlayed;
            updateLastPlayed();
        }
        public void updateLastPlayed()
        {
            // A recent entry whose player id matches a friend takes that friend's nick, avatar and
            // relation. Entries with no matching friend keep what they had.
            for (int i = 0; i < lastPlayed.Count; i++)
            {
                for (int j = 0; j < friends.Count; j++)
                {
                    if (lastPlayed[i].PlayerId == friends[j].PlayerId)
                    {
                        lastPlayed[i].Nick = friends[j].Nick;
                        lastPlayed[i].AvatarId = friends[j].AvatarId;
                        lastPlayed[i].RelationTypeId = friends[j].RelationTypeId;
                        break;
                    }
                }
            }
            CalrarioController.instance.refreshLastPlayedList();
        }
        public void setLastPlayed()
        {
            lastPlayed = UserPreferences.LastPlayed;
        }

        public FriendModel findFriendById(long id)
        {
            return friends.Find(f => f.PlayerId == id);
        }

        public bool isMyFriend(long id)
        {
            return findFriendById(id) != null;
        }

        public void removeFriendById(long id)
        {
            // The controller is notified only when an entry was actually removed, so an unknown id
            // changes nothing and raises no refresh.
            int i = friends.FindIndex (f => f.PlayerId == id);
            if (i != -1) {
                friends.RemoveAt (i);
                CalrarioController.instance.refreshFriendList ();
            }
        }

        public void TryAddFriend(Dynamic props)
        {
            // Ids already in the list are ignored, so a second call for the same player never adds
            // a duplicate.
            if (isMyFriend(props.ToLong("id")))
                return;

            FriendModel newFriend = new FriendModel();
            newFriend.Decode(props);

            friends.Add(newFriend);

            CalrarioController.instance.refreshFriend(newFriend, props);
        }

        public void updateChannelProperty(string channelId, Dynamic props)
        {
            if (channelId == null)
                return;

            // The channel id must have exactly two slash-separated parts, a type and a numeric
            // player id. For example, "f/123" is handled, while "f" or "f/1/2" returns without any
            // change.
            string[] res = channelId.Split('/');
            if (res.Length != 2)
                return;

            string type = res[0];
            if (type == "f") // its just for friends channel
            {
                // A null payload on a friend channel means the friendship ended. The friend is
                // removed, and the controller gets a null model plus a small record whose relation
                // is REL_NOTHING.
                if (props == null)
                {
                    int id = int.Parse(res[1]);
                    Dynamic f = new Dynamic { {"rel", REL_NOTHING}, {"id", id} };
                    removeFriendById(id);
                    CalrarioController.instance.refreshFriend(null, f);
                }
                else
                {
                    FriendModel friend = findFriendById(int.Parse(res[1]));
                    if (friend != null)
                    {
                        // When a payload has no "online" key, online is taken from whether it has
                        // a "loc" key, and login is set to 0 before decoding. This changes the
                        // caller's props object.
                        if (!props.ContainsKey("online"))
                        {
                            props.Add("online", props.ContainsKey("loc"));
                            props.Add("login", 0);
                        }
                        friend.Decode(props);
                        CalrarioController.instance.refreshFriend(friend, props);
                    }
                    else
                    {
                        // An update for an id that is not yet a friend creates and adds a new
                        // friend, not an ignore.
                        friend = new FriendModel();
                        friend.Decode(props);

                        friends.Add(friend);
                        CalrarioController.instance.refreshFriend(friend, props);
                    }
                }
                // Every friend-channel change, removal included, ends by syncing the recent list
                // so its names and relations match.
                updateLastPlayed();
            }
        }
    }
}
