/*
 * Shows the message thread with one friend, or with the contact channel when the friend id is 0,
 * and sends new messages to it. Setting FriendId resolves the friend, fills the avatar and friend
 * bindings, then calls Update. Update fetches the thread from Api, inserts day rows through
 * GenerateMessages and clears unread counts. A sent message goes to Api.Message, raises the
 * friend's unread count over SocialNetwork and is appended locally without a refetch. ActiveFriend
 * and FriendList dispatches keep the module in step with the other social screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrario.Model;
using Calrario.Net;
using Velleza;

namespace Calrario.Module
{
    public class ChatModule : ListModule
    {
        public const string ChatTag = "ChatModule:Chat";

        public Action<Sprite2D> OnMessageSent;
        public Action<Sprite2D> OnUpdate;
        public Action<Sprite2D> OnNotFriend;

        /// <summary>
        /// When a dispatch names another player's PlayerId, Update leaves this thread alone.
        /// </summary>
        public Binding ActiveFriend = new Binding(null, ChatTag);
        public Binding CurrentFriend = new Binding();
        public Binding FriendList = new Binding(GlobalModel.socialModel.friends, FriendListModule.FriendListTag);
        public Binding FriendAvatar = new Binding();
        public Binding MyAvatar = new Binding(GlobalModel.myAvatarId);
        public Binding MyNick = new Binding(GlobalModel.myNick);
        public Binding MessageCount = new Binding(0);
        
        /// <summary>
        /// Id of the fetch in flight; -1 when none is running.
        /// </summary>
        private long _currentFethingFriendId = -1;

        private List<MessageModel> _messages;
        /// <summary>
        /// Starts at -99 so the first assignment, even of 0, differs from it and is applied.
        /// </summary>
        private long _friendId = -99;

        public long FriendId
        {
            get => _friendId;
            set
            {
                if (value == _friendId)
                    return;

                // -1 and 0 are stored as 0 and a fetch starts without a friend lookup, so they open
                // the contact channel.
                if (value == -1 || value == 0)
                {
                    _friendId = 0;
                    Update();
                    return;
                }

                // An id that is not among the friends is ignored, and the earlier friend stays.
                var friend = GlobalModel.socialModel.findFriendById(value);

                if (friend != null)
                {
                    _friendId = friend.PlayerId;
                    FriendAvatar.Value = friend.AvatarId;
                    CurrentFriend.Value = friend;
                    Update();
                }
            }
        }

        public override void Init()
        {
            SetupListBinding();
            _messages = new List<MessageModel>();
            // Without a script argument the module opens the contact channel.
            FriendId = Script.Arg(0) == null ? 0 : Script.Arg(0).ToInt();

            ActiveFriend.OnChange += (sender, val, old) =>
            {
                Update();
                return true;
            };

            // Each dispatch of the friend list looks the current friend up again; if that friend
            // is gone, OnNotFriend fires.
            FriendList.OnChange += (sender, val, old) =>
            {
                var friend = GlobalModel.socialModel.findFriendById(FriendId);

                if (friend == null)
                {
                    OnNotFriend?.Invoke(this);
                    return true;
                }

                CurrentFriend.Value = friend;

                return true;
            };
        }

        async public void Update()
        {
            if (ActiveFriend.Value != null && ActiveFriend.Value.ToLong("PlayerId") != FriendId)
                return;

            // Only blocks a repeat fetch for the same id; switching friends mid-fetch starts
            // another fetch, and only the reply for the friend shown fills the list.
            if (_currentFethingFriendId == FriendId)
                return;

            var friendId = _currentFethingFriendId = FriendId;
            var messages = await Api.FetchFriendMessages(friendId);
            // A reply for a friend no longer shown is dropped and leaves the current fetch's marker.
            if (friendId != FriendId)
                return;
            _messages = messages;
            _currentFethingFriendId = -1;

            // Counts the fetched messages, before date rows are added.
            MessageCount.Value = _messages.Count;
            ListBinding.Value = GenerateMessages(_messages);

            OnUpdate?.Invoke(this);

            RefreshUnread();
        }

        /// <summary>
        /// Builds the rows to show: a date row before each run of one DaysAgo value, and MessageId
        /// 0 on a message whose sender matches the one before it within the same day. For Today
        /// from 5, Today from 5, Today from 7, the rows are date Today, the first message, the
        /// second with MessageId 0, then the third. Items are changed in place, so _messages sees
        /// the zeroed ids too; an empty list is returned as is.
        /// </summary>
        private List<MessageModel> GenerateMessages(List<MessageModel> list)
        {
            if (list.Count == 0)
                return list;

            var newList = new List<MessageModel>();
            var lastDate = "";

            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];

                if (lastDate == null || lastDate != list[i].DaysAgo)
                {
                    lastDate = list[i].DaysAgo;
                    newList.Add(new MessageModel
                    {
                        Text = list[i].DaysAgo,
                        IsDateRow = true
                    });
                }
                else if (i > 0 && (list[i - 1].SenderId == list[i].SenderId))
                {
                    item.MessageId = 0;
                }

                newList.Add(item);
            }

            return newList;
        }

        public void SendMessage(string value = "")
        {
            // The keyboard opens with value prefilled; on confirm, only text that is not blank is
            // sent.
            GetInput(value,
                () =>
                {
                    value = Keyboard.Text;
                    if (!string.IsNullOrWhiteSpace(value))
                        SendMessageCall(value);
                });
        }

        public void SendCustomMessage(string value = "")
        {
            if (!string.IsNullOrWhiteSpace(value))
                SendMessageCall(value);
        }

        public void ClearMessages()
        {
            // With nothing loaded nothing is sent; otherwise the server call is not awaited and
            // the list empties at once.
            if (_messages.Count < 1)
                return;

            Api.Message<object>(GlobalModel.myId, "dc", null, FriendId);
            ListBinding.Value = new List<MessageModel>();
            _messages = new List<MessageModel>();
        }

        private static void GetInput(string value, Action action)
        {
            Keyboard.Type = KeyboardType.Normal;
            Keyboard.Text = value;
            Keyboard.Show(action, null, true, null);
        }

        public void RefreshUnread()
        {
            // Zeroes the friend's count, or the contact count when FriendId is 0, then dispatches
            // the sorted friends again so friend lists redraw.
            var friend = GlobalModel.socialModel.findFriendById(FriendId);

            if (friend != null)
                friend.UnreadCount = 0;
            else if (FriendId == 0)
                GlobalModel.UnreadContactMessageCount = 0;

            Binding.DispatchByTag(FriendListModule.FriendListTag,
                GlobalModel.socialModel.SortedFriends);
        }

        public void SendMessageCall(string value)
        {
            Api.Message<object>(GlobalModel.myId, "nm", value.Trim(), FriendId);
            // Marks one unread message on the friend's f/<id> property.
            SocialNetwork.sendTargetPropertyUpdate("f/" + FriendId,
                new Dynamic()
                {
                    ["unreadcount"] = 1
                });

            // The message is built locally and dated today, so the list shows it without waiting
            // for the server.
            _messages.Add(new MessageModel
            {
                Date = DateTime.Now.ToString("dd.MM.yyyy"),
                UtcDate = DateTime.UtcNow.ToString(),
                Sender = new Dynamic() { ["id"] = GlobalModel.myId },
                MessageId = 1,
                Text = value.Trim(),
            });

            ListBinding.Value = GenerateMessages(_messages);

            OnMessageSent?.Invoke(this);
        }
    }
}
