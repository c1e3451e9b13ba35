/*
 * Drives the two-player gin table screen from the shared GinTableModel. It places the two seats
 * and turns the model's state into named animation states through TableStateManager. Refresh
 * rebuilds those states between Begin and End. Server-driven callbacks (throwCard, pickFromBoard,
 * pickFromPlayer, OpponentPassed, OpponentReady, RefreshChat) update the CardLayer and usually
 * call Refresh. Player actions (Ready, ButtonAction, SendEmoji) send requests through the model.
 * Calls to Refresh before InitCompleted are ignored, and GameCount and LastPlayType persist
 * through Storage rather than living in memory.
 */
using velleza;
using velleza.binding;
using velleza.geom;
using velleza.tween;
using calrario;
using calrario.model;
using calrario.net;
using gin.model;
using System;
using System.Collections.Generic;

namespace gin.table {

    public class TableScene:Scene2D, IBindingContext {

        public Action<Sprite2D> OnTick;

        public CardLayer CardLayer;
        public UISprite THROWZONE;
        public UISprite REMAININGCARDS;
        public Seat SEATME;
        public Seat SEATOPP;
        public Sprite2D MyEmoji;
        public Sprite2D OpponentEmoji;
        public Sprite2D ChatEmojiContainer;
        public Timer EmojiTimer;
        public bool NewRound;

        private const string GAMECOUNTKEY = "__gamecountkey__";
        private const string LASTPLAYTYPEKEY = "__lastplaytypekey__";

        public static int SuccessType = 0;

        public static int PlayType;
        /// <summary>
        /// Each get or set goes straight to Storage under a fixed key, so an increment is a load
        /// followed by a save, and a missing value reads as 0.
        /// </summary>
        public static int GameCount { get => Storage.Load(GAMECOUNTKEY, 0); set => Storage.Save(GAMECOUNTKEY, value); }
        public static int LastPlayType { get => Storage.Load(LASTPLAYTYPEKEY, 0); set => Storage.Save(LASTPLAYTYPEKEY, value); }
        /// <summary>
        /// FinishGame sets this to true while the match is not over.
        /// </summary>
        public static bool IsRound { get; internal set; }



        public enum ChatName {
            Hello,
            Cool,
            Hurry,
            Oops,
            OMG,
            WTF,
            BANG,
            WOW,
            SHIT,
            DAMN,
            POW,
            SMASH,
            YES
        }

        public Binding IsPrivate = new Binding();
        public Binding CompletedEvents = new Binding(EventModel.CompletedEvents, "CompletedEvents");
        public Binding Table = new Binding();
        public Binding RemainingTableTime = new Binding();
        public Binding LobbyId = new Binding(GlobalModel.lobbyId);
        public ListBinding ChatEmojis;
        public Binding DeadWood = new Binding();
        /// <summary>
        /// Starts at 100, which is outside the 0..10 range RefreshButtonState checks, so no knock
        /// or gin button shows until SetKnockNo lowers it.
        /// </summary>
        public Binding KnockNo = new Binding(100);
        public Binding BoardCount = new Binding();
        public Binding Opponent = new Binding();
        public Binding ShowTableChat = new Binding(false);
        public Binding MyChosenEmoji = new Binding();
        public Binding OpponentChosenEmoji = new Binding();


        public override void Init() {




            Table3D.Singleton.LobbyId = GlobalModel.lobbyId.ToInt();
            IsPrivate.Value = _tableModel.IsChallengeTable;

            ChatEmojis = new ListBinding() {
                Container = ChatEmojiContainer,
                XmlPath = "layout/tablescene/chat.row.xml"
            };
            List<Image> emojis = new List<Image>();
            // Builds the images emoji-1 to emoji-13; the loop count matches the 13 ChatName
            // members.
            for (int i = 1; i <= 13; i++)
            {
                Image image = new Image() {
                    Src = "emoji-" + i
                };
                emojis.Add(image);
            }
            ChatEmojis.Value = emojis;

            Stage2D.I.Animation = "Notification:Close";
            SuccessType = 0;
            IsRound = false;
            // Clamps the persisted count to 0 or 1 on entry; for example, a stored 5 becomes 1,
            // while 0 stays 0.
            if (GameCount != 0) GameCount = 1;
        }

        /// <summary>
        /// Milliseconds, compared in SendEmoji against differences between Platform.GetTimer
        /// readings.
        /// </summary>
        readonly float _chatThreshold = 1500; // 1.5 second

        bool _waitingInitCompleted = true;

        public override void InitCompleted()
        {
            Table3D.Singleton.State = Table3DState.Playing;
            CardLayer?.CalculateCoordinates();
            _waitingInitCompleted = false;
            // Passing true also refreshes the card layer and closes any open Melding2 dialog.
            Refresh(true);
        }

        public bool Leaving { get; internal set; }

        public void Refresh(bool refreshCardLayer = false) {

            if (_waitingInitCompleted) return;

            if (refreshCardLayer) {
                // Unfreezes the action button, which ButtonAction froze after sending a finish, so
                // RefreshButtonState can recompute it.
                ButtonClicked = false;

                if (gin.dialogs.Dialog.find<dialogs.Melding2>() != null) {
                    gin.dialogs.Dialog.close<dialogs.Melding2>();
                    gin.dialogs.Melding2.MoveSeats(false);

                    Table3D.Singleton.State = Table3DState.Playing;
                }
            }


            int mySeat = _tableModel.mySeat;
            if (refreshCardLayer && _tableModel.isPlaying()) CardLayer?.Refresh();
            if (!_tableModel.CanPickThrown() && !_tableModel.IsPassState()) CardLayer?.RefreshThrownCards();
            SEATME.DataPos = mySeat;
            SEATME.VisualPos = 0;
            // The opponent takes the other of the two seat indexes; for example, mySeat 1 gives (1
            // + 1) % 2 = 0.
            SEATOPP.DataPos = (mySeat + 1) % 2;
            SEATOPP.VisualPos = 1;

            Table.Value = _tableModel;

            TableStateManager.Begin();

            RefreshButtonState();

            SEATME.Refresh();
            SEATOPP.Refresh();

            LobbyId.Value = GlobalModel.lobbyId;

            int newState = _tableModel.getState();
            // A finished state is shown as waiting-for-timer-start, so it falls into the Starting
            // branch below, where it can become the NewRound state.
            int state = newState == GinTableModel.STATE_FINISH ? TableModel.STATE_WAITING_TIMER_START : newState;

            // While Melding2 is open, no table state is queued.
            if (gin.dialogs.Dialog.find<dialogs.Melding2>() != null) return;

            // Relies on the state constants being ordered, so every value below STATE_PLAYING
            // counts as a pre-game state.
            if (state < TableModel.STATE_PLAYING)
            {
                if (state == TableModel.STATE_WAITING_PLAYERS && !Leaving) {
                    // While waiting for players and not leaving, friends get a location of
                    // lobby/tableId/bet; in every other pre-game case they get only the lobby id.
                    SocialNetwork.sendPropertyUpdateForFriends(new Dynamic() {
                        ["loc"] = GlobalModel.lobbyId + "/" + (GlobalModel.tableModel as GinTableModel).id + "/" + (GlobalModel.tableModel as GinTableModel).Bet
                    });
                } else SocialNetwork.sendPropertyUpdateForFriends(new Dynamic() { ["loc"] = GlobalModel.lobbyId });
                if (state == TableModel.STATE_WAITING_PLAYERS)
                {
                    TableStateManager.Add("Table:Searching");
                } else {
                    TableStateManager.Add("Table:Starting");
                    // After a finished round that is not game over, NewRound replaces the
                    // Ready/NotReady state.
                    if (newState == GinTableModel.STATE_FINISH && !EndGameModel.GameOver) {
                        TableStateManager.Add("Table:Starting:NewRound");
                    } else TableStateManager.Add(SEATME.ReadyClicked ? "Table:Starting:Ready" : "Table:Starting:NotReady");
                }
                SuccessType = 0;
            } else
            {
                // Interaction is switched on only once dealing is over; during dealing only the
                // Dealing state is added.
                if (!CardLayer.DealingCards)
                {
                    TableStateManager.Add("Table:Playing");
                    Interactive = InteractiveChildren = true;
                } else TableStateManager.Add("Table:Dealing");
                SocialNetwork.sendPropertyUpdateForFriends(new Dynamic() {
                    ["loc"] = GlobalModel.lobbyId
                });
                SuccessType = 1;
            }

            // End returns the combined state name, which is queued rather than played at once.
            QueueAnimation = TableStateManager.End();

            
        }

        public void Leave() {
            Leaving = true;
            Table3D.Singleton.State = Table3DState.Hidden;
        }

        public void ChatEventHandler(int chatId) {
            // Casts without checking; a value outside 0..12 gives its number as the name.
            ChatName chatName = (ChatName)chatId;
            string name = chatName.ToString();
            (Analytics.Singleton as GinAnalytics).TrackChatUsage(name);
        }

        /// <summary>
        /// Captured once when the scene is constructed, so later reassignment of
        /// GlobalModel.tableModel is not seen here.
        /// </summary>
        readonly gin.model.GinTableModel _tableModel = GlobalModel.tableModel as gin.model.GinTableModel;

        public velleza.StateManager<string> TableStateManager = new StateManager<string>();

        public void BeforeDealing() {
            Table3D.Singleton.State = Table3DState.Playing;
            SEATME.ReadyClicked = SEATOPP.ReadyClicked = false;
            this.Refresh();
        }

        public void AfterDealing() {
            if (!_tableModel.isPlaying()) return;
            // Casts 2 to CardLayer.SortType before the hand is redrawn.
            SortHand(2);
            SEATME.ReadyClicked = SEATOPP.ReadyClicked = false;
            this.Refresh();
        }

        int _buttonState;

        bool ButtonClicked;

        public void RefreshButtonState() {
            // Frozen after ButtonAction sends a finish, until Refresh(true) clears the flag.
            if (ButtonClicked) return;

            string[] anims = {
                "Table:Button:No",
                "Table:Button:Pass",
                "Table:Button:Knock",
                "Table:Button:Gin"
            };

            // The index chosen below maps into anims: 0 none, 1 pass, 2 knock, 3 gin.
            if (!_tableModel.Playing ||
                !_tableModel.isMyTurn ||
                CardLayer.DealingCards) {
                _buttonState = 0; // none
            } else if (_tableModel.IsPassState()) {
                _buttonState = _tableModel.IsMePassed() ? 0 : 1; // pass
            } else if (_tableModel.myCards.Count == 11) {
                int knockNo = KnockNo.Value.ToInt();
                // For example, knockNo 0 gives 3 (gin); 7 gives 2 (knock) unless the table is
                // straight gin, in which case it gives 0; the default 100 gives 0.
                _buttonState = knockNo == 0 ? 3 : knockNo > 0 && knockNo <= 10 && !_tableModel.IsStraightGinTable ? 2 : 0;

            } else {
                _buttonState = 0;
            }

            Animation = anims[_buttonState];
        }

        public void SetDeadWood(int value) {
            DeadWood.Value = value;
        }

        public void SetKnockNo(int value) {
            KnockNo.Value = value;
        }

        public void SetBoardCount(int value) {
            BoardCount.Value = value;
        }

        public void FinishGame(bool skipToLayoff = false) {

            IsRound = !EndGameModel.GameOver;

            // Stored through Storage, so the count survives across sessions.
            GameCount++;

            TableStateManager.Begin();
            Interactive = InteractiveChildren = false;
            TableStateManager.Add("Table:GameFinish");
            Animation = TableStateManager.End();

            // The Melding2 dialog opens only from the finish animation's completion callback.
            CardLayer.PlayFinishGameAnimation(() => {
                dialogs.Melding2.Open(0);
            }, EndGameModel.ThrowCard, EndGameModel.Knocker, skipToLayoff);
        }

        public Point2D GetSeatPosition(int seat) {
            Seat s = seat == _tableModel.mySeat ? SEATME : SEATOPP;
            // Returns the seat's centre, expressed in CardLayer coordinates so cards can fly to
            // it.
            return s.ToCoordinateSystem(CardLayer, s.GetNaturalWidth() / 2f, s.GetNaturalHeight() / 2f);
        }

        public Point2D GetBoardPosition() {
            return REMAININGCARDS.ToCoordinateSystem(CardLayer, REMAININGCARDS.GetNaturalWidth() / 2f, REMAININGCARDS.GetNaturalHeight() / 2f);
        }

        public Rectangle2D GetThrowZone() {
            // Shifted left by a quarter of the width, matching the quarter-width point
            // GetThrowPosition uses.
            return new Rectangle2D(THROWZONE.X - (THROWZONE.Width / 4f), THROWZONE.Y, THROWZONE.Width, THROWZONE.Height);
        }
        public Point2D GetThrowPosition() {
            return THROWZONE.ToCoordinateSystem(CardLayer, THROWZONE.GetNaturalWidth() / 4f, THROWZONE.GetNaturalHeight() / 2f);
        }

        public void throwCard(int seat, int card, bool timeout) {
            CardLayer?.RefreshThrownCards();
            // The hand is redrawn only for this player's own throw; the opponent's throw only
            // animates.
            if (seat == _tableModel.mySeat) {
                CardLayer?.RefreshHand();
            }
            CardLayer?.throwFromHand(seat, timeout);
            Refresh();
        }

        public void pickFromBoard(int seat) {
            SetBoardCount(_tableModel.getBoardCardCount());
            if (CardLayer != null) {
                CardLayer.RefreshBoardCards();
                // Only the opponent's pick is animated here; this player's own pick is not
                // animated in this method.
                if (seat != _tableModel.mySeat) {
                    CardLayer.pickFromBoard(seat);
                }
            }
        }

        public void pickFromPlayer(int seat, int card) {
            // When it is my turn during the pass phase, the state is forced to STATE_ME_PASS, so
            // the method takes a full Refresh instead of animating an opponent pick.
            int state = 
                _tableModel.isPlaying() && 
                _tableModel.isMyTurn && 
                _tableModel.IsPassState() ? 
                    GinTableModel.STATE_ME_PASS : 
                    _tableModel.getState();
            if (seat == _tableModel.mySeat || state == GinTableModel.STATE_ME_PASS) {
                Refresh();
            } else {
                CardLayer?.RefreshThrownCards();
                CardLayer?.pickFromPlayer(seat, card);
            }
        }

        public void Ready() {
            // Ensures ready is sent only once; BeforeDealing and AfterDealing clear the flag for
            // the next round.
            if (SEATME.ReadyClicked == false) {
                _tableModel.sendReady();
                SEATME.ReadyClicked = true;
                Refresh();
            }
        }

        public void ButtonAction() {

            if (!_tableModel.isMyTurn) {
                return;
            }

            // A pass does not disable interaction or freeze the button, unlike a finish below.
            if (_tableModel.IsPassState()) {
                _tableModel.SendPass();
                return;
            }

            Interactive = InteractiveChildren = false;

            
            
            // Sends the hand as card numbers, in the order CardLayer returns them.
            List<int> cards = CardLayer.CollectCardsBySource(Card.HAND).ConvertAll(card => card.No);

            _tableModel.SendFinish(cards);

            // Stops RefreshButtonState from changing the button until the next Refresh(true).
            ButtonClicked = true;
        }

        float _chatlastMessageSent = 0;
        int _chatMessageCount;
        bool _chatlimited = false;

        public bool PacketArrived { get; internal set; }

        public void SortHand(int type) {
            CardLayer?.SortHand((CardLayer.SortType)type, false);
        }

        public void RefreshChat(Dynamic chat) {
            long senderId = chat.ToDynamic("sender").ToInt("id");
            // The sender's id decides which side's emoji binding and sprite are updated.
            if (senderId == GlobalModel.myId) {
                MyChosenEmoji.Value = chat.ToString("text");
            } else {
                OpponentChosenEmoji.Value = chat.ToString("text");
            }

            if (EmojiTimer != null) {
                // Stops any earlier timer before it is replaced by a new one.
                EmojiTimer.stop();
            }

            EmojiTimer = new Timer(2000, false) {
                run = () => {
                    MyEmoji.Visible = false;
                    OpponentEmoji.Visible = false;
                }
            };
            // Two scale keyframes at 0 and 200 with backOut easing, played on whichever emoji
            // sprite belongs to the sender.
            var anim = new Animation()
              .AnimScale()
              .Key2(   0, -0.9f, -0.9f, null)
              .Key2( 200,     0,     0, Ease.backOut)
              .End();
            if (senderId == GlobalModel.myId) {
                anim.Play(MyEmoji, null, 1f, false);
            } else {
                anim.Play(OpponentEmoji, null, 1f, false);
            }
        }

        public void SendEmoji(string source) {
            Stage2D.I.Animation = "TableChatClose,OverlayClose";
            float now = Platform.GetTimer();

            // Sends within 1500 ms of the previous one raise the count; a slower send resets it
            // unless limited. With sends 1 s apart, the count goes 0, 1, 2, 3, and the fourth send
            // is blocked.
            if (now - _chatlastMessageSent <= _chatThreshold) {
                _chatMessageCount++;
            } else if (!_chatlimited) {
                _chatMessageCount = 0;
            }

            // Updated even when the send is blocked, so repeated attempts keep the count rising
            // while limited.
            _chatlastMessageSent = Platform.GetTimer();

            if (_chatMessageCount >= 3) {
                // The 5-second reset is scheduled only on the first blocked send; later blocked
                // sends only reopen the prompt.
                if (!_chatlimited) {
                    Timer.delay(() => {
                        _chatlimited = false;
                        _chatMessageCount = 0;
                    }, 5000);
                }
                _chatlimited = true;
                gin.dialogs.Prompt.Open(gin.dialogs.PromptMessage.ChatLimit, false);
                return;
            }

            _tableModel.SendEmoji(source);
        }

        public void OpponentPassed() {
            Animation = "Table:Pass";
        }

        public void OpponentReady() {
            SEATOPP.ReadyClicked = true;
            SEATOPP.Refresh();
        }


    }


}
