/*
 * Client-side table state for a two-seat game: reads game properties by short keys, keeps the
 * local hand and the discard ("thrown") list, and sends player actions through GameNetwork. Local
 * actions such as throwing or picking change the hand and discard list at once and then send an
 * update. updateGame applies server broadcasts to the same lists and calls the GinController to
 * refresh the view. The finish action hands its payload to EndGameModel.Setup. Pass progress lives
 * in the "pf" bit field: bit 0 and bit 1 mark a pass by seat 0 or 1, and value 4 marks that the
 * initial discard was picked up.
 */
using System;
using System.Collections.Generic;
using velleza;
using calrario;
using calrario.model;
using calrario.net;
using gin.ui;

namespace gin.model
{
    public class GinTableModel : TableModel
    {
        /// <summary>
        /// Incremented on each non-null refreshBoard, so it counts how many times a dealt hand
        /// replaced myCards.
        /// </summary>
        public int HandSetVersion = 0;

        /// <summary>
        /// Bits tested in the "tf" game property to tell the table type.
        /// </summary>
        readonly int FLAG_TYPE_STRAIGHTGIN = 1;
        readonly int FLAG_TYPE_CHALLENGE = 2;

        public const int STATE_FINISH = 4;
        /// <summary>
        /// Bit 2 of PassFlags, above the two seat bits; it shares the value 4 with STATE_FINISH and
        /// EndGameRUSH but is unrelated to them.
        /// </summary>
        private const int PICK_THROWN = 4;
        public const int ACTION_PICKFROMBOARD = 1;
        public const int ACTION_PICKFROMPLAYER = 2;
        public const int ACTION_THROWCARD = 3;
        public const int ACTION_FINISH = 5;
        public const int ACTION_SET_TURN = 8;
        public const int ACTION_CARDORDER = 9;
        public const int ACTION_PASS = 10;
        public const int ACTION_READY = 11;
        public const int ACTION_NEWGAME = 12;
        public const int ACTION_PRE_READY = 13;
        public const int STATE_CARD_DEALING = 6;
        public const int STATE_ME_PASS = 7;
        public const int STATE_OPPONENT_PASS = 8;
        public const int STATE_ME_FINISH = 9;
        public const int STATE_OPPONENT_FINISH = 10;
        public const int STATE_MELDING = 11;
        public const int STATE_COMPLETE = 12;
        public const int STATE_ME_WIN = 13;
        public const int STATE_ME_LOSE = 14;
        /// <summary>
        /// Copy of the seats taken when a hand is dealt, handed to the social model at finish.
        /// </summary>
        private List<Object> _lastPlayedList;
        /// <summary>
        /// Compared with the finish payload's "fn"; EndStatus covers only 1 to 3, so 4 marks the
        /// rush timeout end.
        /// </summary>
        private const int EndGameRUSH = 4;


        public List<int> myCards = new List<int>();

        /// <summary>
        /// Maps a player id to the Platform.GetActualTimer value recorded by SetInviteTime.
        /// </summary>
        public Dictionary<long, long> invitedPlayers = new Dictionary<long, long>();

        public bool IsNewGame { get; set; }

        public bool JustPuffed { get; set; }

        public int getBoardCardCount()
        {
            return intGameProperty("sc", 0);
        }

        public int getNextBoardCard()
        {
            return intGameProperty("ns", -1);
        }

        /// <summary>
        /// The setter writes straight into Game, so later reads of "pf" here see the locally set
        /// bits.
        /// </summary>
        public int PassFlags
        {
            get { return intGameProperty("pf", 0); }
            set
            {
                Game["pf"] = value;
            }
        }

        /// <summary>
        /// Tests this seat's bit; e.g. mySeat 1 with PassFlags 2 gives true.
        /// </summary>
        public bool IsMePassed()
        {
            return (PassFlags & (1 << mySeat)) == (1 << mySeat);
        }

        public bool PickedInitialThrown()
        {
            return (PassFlags & PICK_THROWN) == PICK_THROWN;
        }

        /// <summary>
        /// The pass phase lasts until this seat has passed or someone has taken the initial
        /// discard.
        /// </summary>
        public bool IsPassState()
        {
            return !IsMePassed() && !PickedInitialThrown();
        }

        /// <summary>
        /// Before both seats pass, any discard can be taken; once PassFlags has bits 0 and 1 (value
        /// 3), at least two discards are needed, so a pile of one card cannot be picked.
        /// </summary>
        public bool CanPickThrown()
        {
            return GetThrownCards().Count > MinThrownCardCount();
        }

        public int MinThrownCardCount()
        {
            if ((PassFlags & 3) != 3) return 0;
            else return 1;
        }

        /// <summary>
        /// While in STATE_FINISH with a positive jackpot in the end-game result, reports 0 instead
        /// of the table's "jackpot" property.
        /// </summary>
        public long GetTableJackpot()
        {
            if (getState() == STATE_FINISH && EndGameModel.Jackpot > 0) return 0;
            return longGameProperty("jackpot", 0);
        }

        public bool IsStraightGinTable
        {
            get
            {
                return (intGameProperty("tf", 0) & FLAG_TYPE_STRAIGHTGIN) != 0;
            }
        }

        public bool IsChallengeTable
        {
            get
            {
                return (intGameProperty("tf", 0) & FLAG_TYPE_CHALLENGE) != 0;
            }
        }

        /// <summary>
        /// A rush table is one whose "gm" property equals 2.
        /// </summary>
        public bool IsRushTable
        {
            get
            {
                return (intGameProperty("gm", 0) == 2);
            }
        }

        public bool RushTimeOut = false;

        /// <summary>
        /// 0 on straight-gin tables, 10 on all others.
        /// </summary>
        public int GetTableFinishScore()
        {
            return IsStraightGinTable ? 0 : 10;
        }

        /// <summary>
        /// Reads the same "tsc" property as Score.
        /// </summary>
        public int GetTableScoreLimit()
        {
            return intGameProperty("tsc", 0);
        }

        public int Type
        {
            get
            {
                return IsStraightGinTable ? 1 : 0;
            }
        }

        public int Score
        {
            get
            {
                return intGameProperty("tsc", 0);
            }
        }

        public long Jackpot
        {
            get
            {
                return longGameProperty("jackpot", 0);
            }
        }

        public long RemainingTableTime = 0;

        public long TableTime
        {
            get
            {
                return longGameProperty("td", 0);
            }
        }

        /// <summary>
        /// Returns 0 when the game has no "scs" list or the seat is past its end.
        /// </summary>
        public int GetScoreBySeat(int seat)
        {
            var scores = gameProperty<List<object>>("scs", null);
            return scores == null || seat >= scores.Count ? 0 : scores[seat].ToInt();
        }

        /// <summary>
        /// TryGetValue leaves time at 0 for a player never invited.
        /// </summary>
        public long GetLastInviteTime(long playerId)
        {
            long time;
            invitedPlayers.TryGetValue(playerId, out time);
            return time;
        }

        public void SetInviteTime(long playerId)
        {
            invitedPlayers[playerId] = Platform.GetActualTimer();
        }

        /// <summary>
        /// Builds a new int list from the "thrown" entries, empty when the property is missing.
        /// </summary>
        public List<int> GetThrownCards()
        {
            var thrownAsRaw = gameProperty<List<object>>("thrown", null);
            if (thrownAsRaw == null)
            {
                thrownAsRaw = new List<object>();
            }
            List<int> resultInt = new List<int>();
            thrownAsRaw.ForEach((object obj) =>
            {
                resultInt.Add(obj.ToInt());
            });
            return resultInt;
        }

        /// <summary>
        /// Returns -1 when there is no discard list or it is empty; otherwise removes the last
        /// entry from the list gameProperty returned and gives its value.
        /// </summary>
        public int PopThrownCard()
        {
            var val = gameProperty<List<object>>("thrown", null);
            if (val == null || val.Count == 0) return -1;
            List<int> thrownAsInt = new List<int>();
            val.ForEach((object obj) =>
            {
                thrownAsInt.Add(obj.ToInt());
            });
            var card = thrownAsInt[val.Count - 1];
            val.RemoveAt(val.Count - 1);
            return card;
        }

        /// <summary>
        /// Does nothing when the game has no "thrown" list.
        /// </summary>
        public void PushThrownCard(int card)
        {
            var val = gameProperty<List<object>>("thrown", null);
            if (val != null) val.Add(card);
        }

        /// <summary>
        /// A null board clears the hand without touching HandSetVersion or the seat snapshot;
        /// otherwise it counts a new hand, snapshots the seats for the last-played record, and
        /// reads "cards".
        /// </summary>
        public override void refreshBoard(Dynamic val)
        {
            if (val == null)
            {
                this.myCards = new List<int>();
                return;
            }
            HandSetVersion++;
            _lastPlayedList = CopySeats(this.seats);
            this.myCards = val.ToIntList("cards");
        }

        /// <summary>
        /// Takes the top discard into the hand; with no discard, nothing is sent. During the pass
        /// phase it sets the initial-discard bit locally, so IsPassState turns false at once.
        /// </summary>
        public void PickFromPlayerToHand()
        {
            int card = PopThrownCard();
            if (card == -1) return;
            myCards.Add(card);
            if (IsPassState()) PassFlags |= PICK_THROWN;
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic() { { "t", GameNetwork.TARGET_TABLE }, { "a", ACTION_PICKFROMPLAYER } }, false);
        }

        string _lastPers = string.Empty;
        string _lastDeadWoods = string.Empty;

        /// <summary>
        /// A card not in the hand is ignored. After removing it and pushing it on the discard list,
        /// currentTurn is set to -500, which matches no seat index, so checks like currentTurn ==
        /// mySeat fail from then on.
        /// </summary>
        public void ThrowCard(int cardNo)
        {
            int cardIndex = myCards.IndexOf(cardNo);
            if (cardIndex == -1) return;
            myCards.RemoveAt(cardIndex);
            PushThrownCard(cardNo);
            currentTurn = -500;
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic() { { "t", GameNetwork.TARGET_TABLE }, { "a", ACTION_THROWCARD }, { "s", cardNo } }, true);
        }


        /// <summary>
        /// Adds the card in the "ns" property, which updateGame refreshes on every board pick; if
        /// "ns" is missing, -1 is added.
        /// </summary>
        public void PickFromBoardToHand()
        {
            int cardNo = getNextBoardCard();
            myCards.Add(cardNo);
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic() { { "t", GameNetwork.TARGET_TABLE }, { "a", ACTION_PICKFROMBOARD } }, true);
        }

        /// <summary>
        /// Sends the hand order only when the meld or deadwood string differs from the last one
        /// sent; both are reset to empty on a new game, so the first non-empty arrangement of each
        /// game is sent.
        /// </summary>
        public void CheckAndSendOrderedCards(List<int> cards, string currentDeadWoods, string currentPers)
        {
            if (!currentPers.Equals(_lastPers) || !currentDeadWoods.Equals(_lastDeadWoods))
            {
                _lastPers = currentPers;
                _lastDeadWoods = currentDeadWoods;
                GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic() { { "t", GameNetwork.TARGET_TABLE }, { "a", ACTION_CARDORDER }, { "vc", cards } }, false);
            }
        }

        public void sendReady()
        {
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic() { { "t", GameNetwork.TARGET_TABLE }, { "a", ACTION_READY } }, false);
        }

        public void sendPreReady()
        {
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic() { { "t", GameNetwork.TARGET_TABLE }, { "a", ACTION_PRE_READY } }, false);
        }

        public void SendPass()
        {
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic() { { "t", GameNetwork.TARGET_TABLE }, { "a", ACTION_PASS } }, true);
        }

        /// <summary>
        /// Like ThrowCard, moves currentTurn off every seat index before sending the finishing
        /// arrangement.
        /// </summary>
        public void SendFinish(List<int> arr)
        {
            currentTurn = -500;
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic() { { "t", GameNetwork.TARGET_TABLE }, { "a", ACTION_FINISH }, { "tbl", arr } }, true);
        }

        public void SendEmoji(string source)
        {
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic() { { "t", GameNetwork.TARGET_TABLE }, { "chat", source } }, false);
        }

        /// <summary>
        /// Runs the base update first so raw holds the latest game before "game" is read from it;
        /// the controller is cast to GinController, so any other controller type throws here.
        /// </summary>
        public override void updateGame(Dynamic val)
        {
            base.updateGame(val);
            var controller = (GinController)CalrarioController.instance;
            var cmd = val.ToInt("action");
            var game = raw.ToDynamic("game");
            var played = val.ToInt("played");

            switch (cmd)
            {
                case ACTION_NEWGAME:
                    RemainingTableTime = val.ToLong("trem");
                    IsNewGame = true;
                    // Clearing the last sent strings makes CheckAndSendOrderedCards send again in
                    // the new game.
                    _lastPers = string.Empty;
                    _lastDeadWoods = string.Empty;
                    break;
                case ACTION_PASS:
                    RemainingTableTime = val.ToLong("trem");
                    // Sets the bit of the seat that passed; with both seats passed the value is 3,
                    // which raises MinThrownCardCount to 1.
                    PassFlags |= (1 << played);
                    controller.refreshTurnTimer(false);
                    controller.refreshButtonState();
                    // Only a pass by the other seat while the turn is local notifies the
                    // controller.
                    if (played != mySeat && currentTurn == mySeat) controller.OpponentPassed();
                    break;
                case ACTION_READY:
                    controller.OpponentReady();
                    break;
                case ACTION_SET_TURN:
                    controller.refreshTable();
                    break;
                case ACTION_PICKFROMBOARD:
                    RemainingTableTime = val.ToLong("trem");
                    // Writes the new next-card and board-count values into the raw game so
                    // getNextBoardCard and getBoardCardCount return them.
                    game["ns"] = val.ToInt("ns");
                    game["sc"] = val.ToInt("sc");
                    controller.pickFromBoard(played);
                    break;
                case ACTION_THROWCARD:
                    RemainingTableTime = val.ToLong("trem");
                    played = val.ToInt("played");
                    int card = val.ToInt("card");
                    // A card of -1 means nothing was thrown, so only the timer and buttons
                    // refresh.
                    if (card != -1)
                    {
                        // A local throw already went through ThrowCard, which removed the card
                        // from myCards and pushed it, so the echo pushes only if the hand still
                        // holds it; the loop below then removes every copy from the hand.
                        if (played != mySeat || myCards.Contains(card)) PushThrownCard(card);
                        if (played == mySeat)
                        {
                            for (var vc = myCards.Count - 1; vc >= 0; --vc)
                            {
                                if (myCards[vc] == card) myCards.RemoveAt(vc);
                            }
                        }

                        controller.throwCard(played, card, val.ToBool("timeout"));
                    }
                    controller.refreshTurnTimer(false);
                    controller.refreshButtonState();
                    break;
                case ACTION_PICKFROMPLAYER:
                    played = val.ToInt("played");
                    RemainingTableTime = val.ToLong("trem");
                    // Marks the initial discard as taken and drops the top discard before the
                    // controller animates the pick.
                    PassFlags |= PICK_THROWN;
                    PopThrownCard();
                    controller.pickFromPlayer(played, val.ToInt("card"));
                    break;
                case ACTION_FINISH:
                    Analytics.Singleton.SendPlayed();
                    // EndGameModel must be set up before the controller shows the result, since
                    // showWinnerInfo runs after it.
                    EndGameModel.Setup(val, seats);
                    setState(STATE_FINISH);
                    RushTimeOut = val.ToInt("fn") == EndGameRUSH;

                    controller.showWinnerInfo(RushTimeOut);

                    calrario.model.BonusModel.UpdatePlayCount();

                    if (EndGameModel.GameOver) Rate.Singleton.IncrementPlayScore(1);

                    // The last-played record needs the seat snapshot from refreshBoard and a
                    // winner seat in the payload; without either it is skipped.
                    if (_lastPlayedList != null && val.ContainsKey("ws")) calrario.model.GlobalModel.socialModel.addToLastPlayed(_lastPlayedList, mySeat, val.ToInt("ws"));
                    break;

                case ACTION_CARDORDER:
                default: break;
            }
        }
    }
}
