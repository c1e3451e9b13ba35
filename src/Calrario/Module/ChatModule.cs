/*
 * Shows the message thread with one friend, or with contact when FriendId is 0, and sends new
 * messages. Setting FriendId looks the friend up, fills the friend bindings and calls Update.
 * Update downloads the thread, inserts date rows through GenerateMessages and clears the unread
 * counters. The ActiveFriend binding, tagged with ChatTag, and the shared friend-list binding call
 * back into Update and CurrentFriend when they change elsewhere. Sent messages are appended to
 * _messages locally and the list is regenerated, with no refetch.
 */
using System;
using System.Collections.Generic;
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class ChatModule : ListModule
    {
        #region BindingList

        public Binding ActiveFriend = new Binding(null, "ChatModule:Chat");
        public Binding CurrentFriend = new Binding();
        public Binding FriendList = new Binding(GlobalModel.socialModel.friends, "FriendListModule:FriendList");
        public Binding FriendAvatar = new Binding();
        public Binding MyAvatar = new Binding(GlobalModel.myAvatarId);

        public Binding MessageCount = new Binding(0);

        #endregion
        
        public const string ChatTag = "ChatModule:Chat";
        public Action<Sprite2D> OnMessageSent;
        public Action<Sprite2D> OnUpdate;
        /// <summary>
        /// Id whose fetch is in flight, or -1 when none is; it stops the same thread from being
        /// requested twice at once.
        /// </summary>
        private long _currentFetchingFriendId = -1;
        /// <summary>
        /// Starts at -99 so that the first assignment always differs from the current value.
        /// </summary>
        private long _friendId = -99;
        private List<calrario.model.MessageModel> _messages;

        public long FriendId
        {
            get { return _friendId; }

            set
            {
                // -1 is mapped to 0 and updates at once. Any other id is applied only if the
                // friend is found, so an unknown id leaves the current friend and thread
                // unchanged.
                if (value != _friendId)
                {
                    if (value == -1)
                    {
                        _friendId = 0;
                        Update();
                        return;
                    }
                    
                    var f = GlobalModel.socialModel.findFriendById(value);
                    if(f!=null)
                    {
                        _friendId = f.PlayerId;
                        FriendAvatar.Value = f.AvatarId;
                        CurrentFriend.Value = f;
                        Update();
                    }
                }
            }
        }

        public override void Init()
        {
            SetupListBinding();
            _messages = new List<calrario.model.MessageModel>();
            // A missing argument selects id 0, which RefreshUnread treats as the contact thread
            // when no friend has that id.
            FriendId = Script.Arg(0) == null ? 0 : Script.Arg(0).ToInt();
            
            ActiveFriend.OnChange += delegate(Sprite2D sender, dynamic val, dynamic old)
            {
                Update();

                return true;
            };
            // Replaces CurrentFriend with the fresh friend object whenever the shared friend list
            // is dispatched.
            FriendList.OnChange += delegate(Sprite2D sender, dynamic val, dynamic old)
            {
                var f = GlobalModel.socialModel.findFriendById(FriendId);
                if(f == null)
                {
                    return true;
                }
                CurrentFriend.Value = f;
                return true;
            };
        }

        public async void Update()
        {
            // When another chat is marked active under ChatTag, this instance does not fetch for a
            // different friend.
            if (ActiveFriend.Value != null && ActiveFriend.Value.ToLong("PlayerId") != FriendId)
                return;

            if (_currentFetchingFriendId == FriendId)
                return;

            long friendId = _currentFetchingFriendId = FriendId;
            var messages = await Api.FetchFriendMessages(friendId);
            // A reply that arrives after FriendId has changed is thrown away, so an older fetch
            // cannot overwrite a newer thread.
            if (friendId != FriendId)
                return;
            _messages = messages;
            _currentFetchingFriendId = -1;
            
            MessageCount.Value = _messages.Count;
            ListBinding.Value = GenerateMessages(_messages);

            OnUpdate?.Invoke(this);
            RefreshUnread();
        }

        /// <summary>
        /// Builds the display list: a date row goes before each run of messages with the same
        /// DaysAgo value. Within a run, a message from the same sender as the one before it gets
        /// MessageId 0. For example A and A today, then B today, gives [today row, A, A with id 0,
        /// B]. The input messages themselves are changed, not copied.
        /// </summary>
        private List<MessageModel> GenerateMessages(List<MessageModel> list)
        {
            // An empty list is returned as it is, with no date rows.
            if (list.Count == 0)
                return list;
            var messages = new List<MessageModel>();

            string lastDay = "";

            for (var i = 0; i < list.Count; i++)
            {
                MessageModel message = list[i];

                if (lastDay == null || lastDay != list[i].DaysAgo)
                {
                    lastDay = list[i].DaysAgo;
                    messages.Add(new MessageModel
                    {
                        Text = list[i].DaysAgo,
                        IsDateRow = true,
                    });
                }
                else if (i > 0 && list[i - 1].SenderId == list[i].SenderId)
                {
                    message.MessageId = 0;
                    
                }

                messages.Add(message);
            }

            return messages;
        }

        public virtual void SendMessage(string value = "")
        {
            GetInput(value,
                () =>
                {
                    value = Keyboard.Text;

                    // The callback reads Keyboard.Text after input ends; empty or whitespace-only
                    // text sends nothing.
                    if (!string.IsNullOrWhiteSpace(value))
                        SendMessageCall(value);
                });
        }

        public virtual void ClearMessages()
        {
            // Nothing is sent when the local thread is already empty.
            if (_messages.Count < 1) return;

            Api.Message<object>(GlobalModel.myId, "dc", null, FriendId);
            ListBinding.Value = new List<MessageModel>();
            _messages = new List<calrario.model.MessageModel>();
        }

        private static void GetInput(string value, Action action)
        {
            Keyboard.Type = KeyboardType.Normal;
            Keyboard.Text = value;
            Keyboard.Show(action, null, true);
        }

        /// <summary>
        /// Zeroes the unread count for the open thread. The sorted friends are then re-dispatched
        /// under FriendListTag, which triggers the OnChange handlers bound to that tag.
        /// </summary>
        public void RefreshUnread()
        {
            var friend = GlobalModel.socialModel.findFriendById(FriendId);
            if (friend!=null)
            {
                friend.UnreadCount = 0;
            }
            else if (FriendId == 0)
            {
                GlobalModel.UnreadContactMessageCount = 0;
            }
            Binding.DispatchByTag(FriendListModule.FriendListTag, GlobalModel.socialModel.SortedFriends);
        }

        public void SendMessageCall(string value)
        {
            Api.Message<object>(GlobalModel.myId, "nm", value.Trim(), FriendId);

            // Raises the receiver's unread count through the social network in addition to the
            // message API call.
            SocialNetwork.sendTargetPropertyUpdate("f/" + FriendId, new Dynamic {["unreadcount"] = 1});

            // Appended locally so the message shows at once; MessageId 1 keeps it from being
            // treated as a continuation until GenerateMessages resets it.
            _messages.Add(new MessageModel()
            {
                Date=DateTime.Now.ToString("dd.MM.yyyy"),
                UtcDate = DateTime.UtcNow.ToString(),
                Sender = new Dynamic {["id"] = GlobalModel.myId},
                MessageId = 1,
                Text = value.Trim()
            });

            ListBinding.Value = GenerateMessages(_messages);

            OnMessageSent?.Invoke(this);
        }
    }
}
