/*
 * Shows table chat and sends chat messages. Incoming messages arrive through the TableChat tagged
 * binding, are filtered, localized and appended to a list that is rebound each time. Sending goes
 * through the ban check and a flood interval shared by quick messages and typed messages, then
 * posts a table UPDATE.
 */
using System;
using System.Collections.Generic;
using calrario;
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class TableChatModule : UISprite, IBindingContext
    {
        public Action<Sprite2D> OnUpdate;
        public Binding Chat = new Binding(new Dynamic(), new[] { TableChatTag });
        public ListBinding ListBinding;
        public Sprite2D Container;
        public const string TableChatTag = "TableChat";

        /// <summary>
        /// Grows for the module's lifetime; every accepted message is appended.
        /// </summary>
        private List<Dynamic> _chatMessages = new List<Dynamic>();
        /// <summary>
        /// Gives each sender a stable index in order of first appearance: the first sender gets 0,
        /// the next 1, and so on.
        /// </summary>
        private Map<long, int> _playerIndexes = new Map<long, int>();
        private int _playerIndex;
        private long _sentTime;

        public string Xml { get; set; }
        public long FloodTime { get; set; }

        public override void Init()
        {
            base.Init();
            // OnUpdate fires even when no list is configured.
            OnUpdate?.Invoke(this);
            
            // Init stops early only when both Container and Xml are missing; then incoming chat is
            // never handled.
            if (Container == null && Xml == null)
                return;

            // A FloodTime of 0 falls back to 2500 in Platform.GetActualTimer units.
            FloodTime = FloodTime == 0 ? 2500 : FloodTime;
            ListBinding = new ListBinding() { Container = Container, XmlPath = Xml };
            ListBinding.Value = _chatMessages;

            Chat.OnChange = (sender, value, old) =>
            {
                var playerId = value.ToDynamic("sender").ToLong("id");

                // Messages are dropped when table chat is turned off in preferences or the sender
                // is blocked; true is still returned.
                if (!UserPreferences.TableChat || BlockManager.IsBlocked(playerId))
                    return true;

                int playerIndex;
                if (!_playerIndexes.TryGetValue(playerId, out playerIndex))
                {
                    _playerIndexes[playerId] = playerIndex = _playerIndex;
                    _playerIndex++;
                }

                var message = value.ToString("text");

                // The fixed quick-message phrases in each language are replaced with the localized
                // texts 0 to 3, so every reader sees them in their own language.
                message = message.Replace("Seri Lütfen", Locale.get("tableChatQuickMessage0"));
                message = message.Replace("Tebrikler", Locale.get("tableChatQuickMessage1"));
                message = message.Replace("Teşekkürler", Locale.get("tableChatQuickMessage2"));
                message = message.Replace("Bol Şanslar", Locale.get("tableChatQuickMessage3"));
                
                message = message.Replace("Hurry Up", Locale.get("tableChatQuickMessage0"));
                message = message.Replace("Congratulations", Locale.get("tableChatQuickMessage1"));
                message = message.Replace("Thanks", Locale.get("tableChatQuickMessage2"));
                message = message.Replace("Good Luck", Locale.get("tableChatQuickMessage3"));
                
                message = message.Replace("Schneller Bitte", Locale.get("tableChatQuickMessage0"));
                message = message.Replace("Gratulation", Locale.get("tableChatQuickMessage1"));
                message = message.Replace("Dankeschön", Locale.get("tableChatQuickMessage2"));
                message = message.Replace("Viel Glück", Locale.get("tableChatQuickMessage3"));
                
                _chatMessages.Add(new Dynamic
                {
                    {"PlayerId", playerId},
                    {"Nick", value.ToDynamic("sender").ToString("name")},
                    {"Message", message},
                    {"PlayerIndex", _playerIndexes[playerId]}
                });

                // The same list instance is assigned again after each message is added.
                ListBinding.Value = _chatMessages;
                OnUpdate?.Invoke(this);
                return true;
            };
        }

        /// <summary>
        /// Chat is banned only when the ban flag is set and the current lobby is not a free-chat
        /// lobby.
        /// </summary>
        public bool CheckBan()
        {
            if (GlobalModel.chatBan == false || GlobalModel.isLobbyFreeChat(GlobalModel.lobbyId))
                return false;
            return true;
        }

        public void SendQuickMessage(int i)
        {
            if (this.CheckBan())
                return;

            // Example: with FloodTime 2500 and the last send at 10000, an attempt at 11000 is
            // dropped (1000 < 2500).
            if (Platform.GetActualTimer() - _sentTime < FloodTime)
                return;
            _sentTime = Platform.GetActualTimer();

            // The quick-message index selects the localized text that is sent.
            var text = Locale.get("tableChatQuickMessage" + i.ToString());

            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic
            {
                {"t", GameNetwork.TARGET_TABLE},
                {"chat", text}
            });
        }

        public void SendMessage()
        {
            if (this.CheckBan())
                return;

            if (Platform.GetActualTimer() - _sentTime < FloodTime)
                return;
            // The time is stamped when the keyboard opens, so a cancelled or blank entry still
            // starts the flood interval.
            _sentTime = Platform.GetActualTimer();

            var text = "";
            GetInput(text, () =>
            {
                text = Keyboard.Text;
                // Blank input is not sent; other text is trimmed first.
                if (!String.IsNullOrWhiteSpace(text))
                {
                    GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic
                    {
                        {"t", GameNetwork.TARGET_TABLE},
                        {"chat", text.Trim()},
                    });
                }

                // Clears the limit of 80 set in GetInput, because the keyboard is shared.
                Keyboard.MaxLength = 0;
            });
        }
        private static void GetInput(string value, Action action)
        {
            Keyboard.Type = KeyboardType.Normal;
            Keyboard.Text = value;
            Keyboard.MaxLength = 80;
            Keyboard.Show(action);
        }
    }
}
