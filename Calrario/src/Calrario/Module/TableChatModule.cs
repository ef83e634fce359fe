/*
 * Shows table chat. A message dispatched to the TableChat tag is dropped when table chat is off or
 * the sender is blocked; otherwise it is appended to the list with the sender's nick and a
 * per-table player index. Outgoing messages go to the table through GameNetwork. Quick and typed
 * messages are refused while the player is chat-banned outside a free-chat lobby, or when sent
 * sooner than FloodTime after the last one. Init must run before messages arrive, since it builds
 * the list binding and attaches the Chat handler.
 */
using System;
using System.Collections.Generic;
using Calrario.Model;
using Calrario.Net;
using Velleza;

namespace Calrario.Module
{
    public class TableChatModule : UISprite
    {
        public Action<Sprite2D> OnUpdate;

        public const string TableChatTag = "TableChat";
        public Binding Chat = new Binding(new Dynamic(), TableChatTag);
        public ListBinding ListBinding;

        public Sprite2D Container;
        public string Xml { get; set; }

        public long FloodTime { get; set; }

        /// <summary>
        /// Every change assigns this same list to the binding again so the layout redraws.
        /// </summary>
        internal List<Dynamic> _chatMessages = new List<Dynamic>();
        private int _playerIndex;
        /// <summary>
        /// Each sender gets the next index the first time they appear: players 42, 17 and 42 get 0,
        /// 1 and 0.
        /// </summary>
        private Map<long, int> _playerIndexes = new Map<long, int>();

        private long _sentTime;

        public override void Init()
        {
            base.Init();
            OnUpdate?.Invoke(this);

            // Returns only when both Container and Xml are missing, leaving no list and no chat
            // handler.
            if (Container == null && Xml == null)
                return;

            // A FloodTime of 0 becomes 2500, in the units of Platform.GetActualTimer.
            FloodTime = FloodTime == 0 ? 2500 : FloodTime;
            ListBinding = new ListBinding()
            {
                Container = Container,
                XmlPath = Xml
            };

            ListBinding.Value = _chatMessages;


            Chat.OnChange = (sender, value, old) =>
            {
                var playerId = value.ToDynamic("sender").ToLong("id");


                // Filtered messages return before an index is handed out, so a blocked player
                // takes none.
                if (UserPreferences.TableChat == false || BlockManager.IsBlocked(playerId))
                    return true;

                if (!_playerIndexes.TryGetValue(playerId, out var playerIndex))
                {
                    _playerIndexes[playerId] = playerIndex = _playerIndex;
                    _playerIndex++;
                }

                var chatMessage = value.ToString("text");
                // Hook for subclasses; here the text passes unchanged.
                chatMessage = ReplaceChatMessages(chatMessage);

                _chatMessages.Add(new Dynamic()
                {
                    ["PlayerId"] = playerId,
                    ["Nick"] = value.ToDynamic("sender").ToString("name"),
                    ["Message"] = chatMessage,
                    ["PlayerIndex"] = _playerIndexes[playerId]
                });

                ListBinding.Value = _chatMessages;

                OnUpdate?.Invoke(this);

                return true;
            };
        }

        public bool CheckBan()
        {
            // A chat ban holds unless the current lobby allows free chat.
            return GlobalModel.chatBan && !GlobalModel.isLobbyFreeChat(GlobalModel.lobbyId);
        }

        public void SendQuickMessage(int i)
        {
            if (CheckBan()) return;

            // With FloodTime 2500 and the last send at 10000, a call at 11000 gives 1000 < 2500
            // and is dropped.
            if (Platform.GetActualTimer() - _sentTime < FloodTime)
                return;
            _sentTime = Platform.GetActualTimer();

            var chat = Locale.get("tableChatQuickMessage" + i);

            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic()
            {
                ["t"] = GameNetwork.TARGET_TABLE,
                ["chat"] = chat
            });

        }

        /// <summary>
        /// Adds a game-log row with no PlayerId or index; it skips the preference and block checks
        /// and relies on the ListBinding that Init builds.
        /// </summary>
        public virtual void AddLocalMessage(string str)
        {
            _chatMessages.Add(new Dynamic()
            {
                ["Nick"] = ">>>>>>",
                ["Message"] = str,
                ["IsGameLog"] = true
            });

            ListBinding.Value = _chatMessages;
        }

        public void SendMessage()
        {
            if (CheckBan()) return;

            if (Platform.GetActualTimer() - _sentTime < FloodTime)
                return;
            // The send time is stamped when the keyboard opens, so a cancelled entry still starts
            // the flood interval.
            _sentTime = Platform.GetActualTimer();

            var value = "";

            GetInput(value,
                () =>
                {
                    value = Keyboard.Text;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic()
                        {
                            ["t"] = GameNetwork.TARGET_TABLE,
                            ["chat"] = value.Trim()
                        });
                    }
                    // Restores a limit of 0 after the 80 that GetInput sets.
                    Keyboard.MaxLength = 0;
                });
        }

        /// <summary>
        /// Sends without the ban or flood checks.
        /// </summary>
        public void SendCustomMessage(string value = "")
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic()
                {
                    ["t"] = GameNetwork.TARGET_TABLE,
                    ["chat"] = value.Trim()
                });
            }
        }

        private static void GetInput(string value, Action action)
        {
            Keyboard.Type = KeyboardType.Normal;
            Keyboard.Text = value;
            Keyboard.MaxLength = 80;
            Keyboard.Show(action, null, true, null);
        }

        public virtual string ReplaceChatMessages(string msg)
        {
            return msg;
        }


    }

}
