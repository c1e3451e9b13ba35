/*
 * Displays the local player's Gin hand, the face-down board stack and the thrown pile as Card
 * sprites and keeps them in step with GinTableModel. Refresh rebuilds each group from the model by
 * adding or removing child cards, which are grouped by their Source tag (HAND, BOARD or THROW). On
 * pointer down a drag starts, and on pointer up CompleteDrag decides whether the card was picked
 * into the hand, thrown or just moved; the hand is then laid out again and checked for melds and
 * deadwood. Hand cards sit on an arc computed from screen coordinates cached by
 * CalculateCoordinates. Animation methods cover dealing, picks and throws by a seat, and the
 * closing throw at game end.
 */
using velleza;
using velleza.geom;
using velleza.util;
using velleza.tween;
using calrario.model;
using calrario.net;
using gin.model;
using System;
using System.Collections.Generic;
using System.Linq;
using gin.dialogs;
using velleza.behaviour;
using Random = velleza.util.Random;

namespace gin.table {
    /// <summary>
    /// Every card sprite is a direct child of this layer. The group a card belongs to comes only
    /// from its Source field, so a card moves between groups by changing Source, not by
    /// reparenting.
    /// </summary>
    public class CardLayer : Sprite2D {
        /// <summary>
        /// Vertical step between stacked board sprites: the sprite at list index n is drawn
        /// STACK_HEIGHT*n above the board position. For example, index 3 sits 9 units higher.
        /// </summary>
        public const int STACK_HEIGHT = 3;
        /// <summary>
        /// Hand size right after a pick. It is also the slot count in _validateMyCards and the size
        /// the arc angles are centred on. Throw logic requires the model hand to hold exactly this
        /// many cards.
        /// </summary>
        public const int CARDS_PER_ROW = 11;

        /// <summary>
        /// Reason tags sent with a validation error report, one for each action after which the
        /// hand is checked.
        /// </summary>
        const string _logAfterPickFromPlayer = "afterPickFromPlayer";
        const string _logAfterThrow = "afterThrow";
        const string _logAfterPickBoard = "afterPickBoard";
        const string _logAfterThrowTimeout = "afterThrowTimeout";

        /// <summary>
        /// Arc layout values in degrees, used by CalculateCardPosition: the per-card step and start
        /// angle for each card's tilt, then the per-card step and start angle for its place on the
        /// arc.
        /// </summary>
        const float _cardRotationAngle = 3f;
        const float _cardRotationStartAngle = 165f;
        const float _cardLocationAngle = 9f;
        const float _cardLocationStartAngle = 135f;
        /// <summary>
        /// Subtracted, together with a fixed offset, from the bottom screen edge in
        /// CalculateCoordinates.
        /// </summary>
        const int _bottomMargin = 20;

        /// <summary>
        /// The card under the pointer from pointer down to pointer up; null when no drag is active.
        /// CardDragBehaviour reads it every frame and stops once it is null.
        /// </summary>
        public Card DraggingCard { get; internal set; }

        /// <summary>
        /// True while the deal animation runs. While it is set, SortHand ignores requests unless
        /// forced. _afterDealing clears it when the last hand card lands.
        /// </summary>
        public bool DealingCards { get; internal set; }

        /// <summary>
        /// Melds from the latest CheckVisualHand, each a list of card numbers. PointerDownHandler
        /// indexes it with a card's Hilite, so it must have been computed before a hand card marked
        /// Per can be pressed.
        /// </summary>
        List<List<int>> _pers;

        GinTableModel _model;
        /// <summary>
        /// The model version the current sprites were built from. When the model's HandSetVersion
        /// differs, Refresh drops every card sprite first. The constructor overwrites the
        /// int.MinValue start value with the current version.
        /// </summary>
        int _handSetVersion = int.MinValue;

        /// <summary>
        /// Screen bottom-right in this layer's local space, raised by a fixed amount plus
        /// _bottomMargin. Both the hand arc and the hand zone test are measured from its y.
        /// </summary>
        Point2D _bottomRight;

        /// <summary>
        /// Width of one hand slot. CalculateHandCardOrder divides an x offset by it to get a slot
        /// index.
        /// </summary>
        int _cardDistance;
        /// <summary>
        /// Meld count from the previous evaluation; the run sound plays only when the count rises.
        /// </summary>
        int _lastPerCount;

        /// <summary>
        /// Number of the card last taken from the thrown pile, or -1. That card cannot be thrown
        /// straight back and is tinted grey in the hand. It is reset by a board pick, when it is
        /// not my turn, and on a new game.
        /// </summary>
        int _lastPickCardFromPlayer;

        /// <summary>
        /// Platform.RealTime of a board pick made on pointer down, otherwise 0. CompleteDrag
        /// refuses to throw within 500 of it, and StopDragging clears it.
        /// </summary>
        float _boardPickTimer;

        public CardLayer() {
            _lastPickCardFromPlayer = -1;

            // The result is dereferenced a few lines below, so GlobalModel.tableModel must be a
            // GinTableModel or the constructor throws.
            _model = GlobalModel.tableModel as GinTableModel;
            InteractiveChildren = Interactive = true;

            OnPointerDown += PointerDownHandler;
            OnPointerUp += PointerUpHandler;

            _handSetVersion = _model.HandSetVersion;

            // There is no parent yet at this point, so only _bottomRight and _cardDistance are set
            // here, and X and Y stay 0.
            CalculateCoordinates();
        }

        /// <summary>
        /// Detaches every Card child and leaves other children, such as the board count label or
        /// particle groups, in place.
        /// </summary>
        public void RemoveCards() {
            for (var card = FirstChild; card != null; card = card.Next) {
                if (card is Card) {
                    RemoveChild(card, false);
                }
            }
        }

        /// <summary>
        /// Brings all three card groups in line with the model, in a fixed order. Stale sprites are
        /// cleared when the hand set changed. Then thrown, hand and board cards are rebuilt. Only
        /// after that does it either start the deal animation (new game) or evaluate the hand and
        /// snap it into its slots.
        /// </summary>
        public void Refresh() {
            if (_handSetVersion != _model.HandSetVersion) {
                RemoveCards();
                _handSetVersion = _model.HandSetVersion;

                // On a new game, input stays off until _afterDealing turns it back on.
                if(_model.IsNewGame == false) {
                    InteractiveChildren = true;
                }

            }

            // force=true makes newly created pile sprites visible at once; without it they are
            // added hidden.
            RefreshThrownCards(true);
            RefreshHand();
            RefreshBoardCards();

            // IsNewGame is used up here and cleared once the deal starts, so later Refresh calls
            // take the normal branch.
            if (_model.IsNewGame) {
                _lastPickCardFromPlayer = -1;

                DealingCards = true;
                InteractiveChildren = false;
                (Scene2D.currentScene as TableScene)?.BeforeDealing();
                PlayDealCardsAnimation();
                _model.IsNewGame = false;
            } else {
                CheckVisualHand();
                // Snaps hand cards to their targets without animating.
                var cards = CollectCardsBySource(Card.HAND);
                cards.ForEach(c => c.CompleteMovement());
            }
        }

        /// <summary>
        /// Called from every dealt card's animation end with the hand size and that card's Order,
        /// and only the call where Order equals total-1 ends the deal. Example: with 10 cards,
        /// orders 0 to 8 return early and order 9 restores input and opens the hand. The highest
        /// order starts last (800 + 600*i), so it also finishes last.
        /// </summary>
        void _afterDealing(int total, int order) {
            if (total - 1 != order) {
                return;
            }

            DealingCards = false;
            InteractiveChildren = true;

            for (var card = FirstChild; card != null; card = card.Next) {
                var c = card as Card;
                if (c != null && c.Source == Card.HAND) {
                    // Drops any leftover animation and clears the deal rotations so normal
                    // auto-movement takes over.
                    c.RemoveBehaviour<AnimationBehaviour>();
                    c.RotationZ = 0;
                    c.RotationY = 0;
                    c.Closed = false;
                    c.NoAutoMove = false;
                    c.RotationX = 0;
                }
            }

            (Scene2D.currentScene as TableScene)?.AfterDealing();
        }

        /// <summary>
        /// Counts Card children with the given Source without building a list.
        /// </summary>
        int _countCardsBySource(int source) {
            int n = 0;

            for (var card = FirstChild; card != null; card = card.Next) {
                var c = card as Card;
                if (c != null && c.Source == source) {
                    ++n;
                }
            }

            return n;
        }

        /// <summary>
        /// Returns Card children with the given Source in child order. For the hand, this order
        /// sets the slots in RefreshVisualHand.
        /// </summary>
        public List<Card> CollectCardsBySource(int source) {
            List<Card> cards = new List<Card>();

            for (var card = FirstChild; card != null; card = card.Next) {
                var c = card as Card;
                if (c != null && c.Source == source) {
                    cards.Add(c);
                }
            }

            return cards;
        }

        /// <summary>
        /// Makes the hand sprites match _model.myCards, duplicates included. Each sprite uses up
        /// one matching number, sprites without a match are removed, and each leftover number gets
        /// a new sprite appended. Example: sprites 5, 7, 9 with model 7, 9, 12 remove 5 and add 12.
        /// A spectator seat (-1) clears both the sprites and the model list.
        /// </summary>
        public void RefreshHand() {
            // A drag in progress could point at a sprite that is removed below.
            StopDragging();

            var cards = CollectCardsBySource(Card.HAND);

            if (GlobalModel.tableModel.mySeat == -1) {
                cards.ForEach(card => {
                    card.RemoveSelf();
                });
                _model.myCards = new List<int>();
                return;
            }

            var requiredCards = new List<int>(_model.myCards);

            cards.ForEach(card => {
                if (requiredCards.Remove(card.No) == false) {
                    card.RemoveSelf();
                }
            });

            cards.RemoveAll(card => card.Parent == null);
            requiredCards.ForEach(no => {
                var card = new Card {
                    Source = Card.HAND,
                    No = no
                };
                AddChild(card);
            });

            // New sprites are appended to the child list, so they take the highest slots.
            RefreshVisualHand();
        }

        /// <summary>
        /// Evaluates the hand in on-screen order. It splits the cards into melds and deadwood,
        /// gives the scene the deadwood total and knock value, marks each sprite that is in a meld,
        /// and passes the order to the model. deadWoodCards and arrangedCards are card numbers
        /// joined with no separator.
        /// </summary>
        public void CheckVisualHand() {
            var vis = CollectCardsBySource(Card.HAND);

            var list = new List<int>();
            for (int i = 0; i < vis.Count; i++) {
                list.Add(vis[i].No);
            }

            HandEvaluator.Result result = HandEvaluator.SeperatePers(list);

            _pers = result.pers;

            string deadWoodCards = string.Empty;

            var deadWoodList = result.deadWood;
            // Sorting makes the deadwood string independent of the hand order.
            deadWoodList.Sort();

            int deadWood = 0;
            int maxDeadWood = 0;

            for (int i = 0; i < deadWoodList.Count; i++) {
                deadWoodCards += deadWoodList[i];
                var score = HandEvaluator.GetCardScore(deadWoodList[i]);

                if (score > maxDeadWood) {
                    maxDeadWood = score;
                }

                deadWood += score;
            }

            var scene = Scene2D.currentScene as TableScene;
            scene?.SetDeadWood(deadWood);

            // The knock value stays 100 unless it is my turn with a full hand; then it is the
            // deadwood total minus the highest single deadwood score. Example: scores 2, 5 and 9
            // give 16 - 9 = 7.
            int knockNo = 100;
            if(_model.isMyTurn && vis.Count == CARDS_PER_ROW)
                knockNo = deadWood - maxDeadWood;

            scene?.SetKnockNo(knockNo);
            scene?.Refresh();

            string arrangedCards = string.Empty;

            // Each sprite's Per is reset, then set again if its number is in any meld, and Hilite
            // takes that meld's index. arrangedCards is built only on the first pass (i == 0), in
            // meld order; with an empty hand it stays empty.
            for (int i = 0; i < vis.Count; i++) {
                vis[i].Per = false;

                for (int j = 0; j < _pers.Count; j++) {
                    for (int k = 0; k < _pers[j].Count; k++) {
                        if (i == 0) {
                            arrangedCards += _pers[j][k].ToString();
                        }

                        if (vis[i].No == _pers[j][k]) {
                            vis[i].Hilite = j;
                            vis[i].Per = true;
                        }
                    }
                }
            }

            // Plays the sound only when the meld count grows, not on every evaluation.
            if(_pers.Count > _lastPerCount) {
                Audio.RunSet();
            }

            _lastPerCount = _pers.Count;
            _model.CheckAndSendOrderedCards(list, deadWoodCards, arrangedCards);
        }

        /// <summary>
        /// Shows at most 9 face-down sprites for the board, whatever its real size; the real count
        /// goes to the scene's counter. Extra sprites are removed from the top, and missing ones
        /// are stacked STACK_HEIGHT higher each. The top sprite is made interactive. Example: count
        /// 12 with 4 sprites gives n = 9, and five sprites are added at offsets 12 to 24.
        /// </summary>
        public void RefreshBoardCards() {
            var scene = Scene2D.currentScene as TableScene;
            // The current scene must be a TableScene; it is dereferenced without a null check.
            scene.SetBoardCount(_model.getBoardCardCount());

            var position = scene.GetBoardPosition();

            // Moves a Label child, if there is one, to just beside the board position.
            var boardCount = GetChild<Label>();
            if (boardCount != null) {
                boardCount.X = position.x + 3;
                boardCount.Y = position.y;
            }

            int n = _model.getBoardCardCount() > 9 ? 9 : _model.getBoardCardCount();

            var cards = CollectCardsBySource(Card.BOARD);

            // Removes from the top, and the new top sprite becomes interactive so it can be
            // pressed.
            while (n < cards.Count) {
                RemoveChild(cards[cards.Count - 1], false);
                cards.Remove(cards[cards.Count - 1]);
                if (cards.Count > 0) {
                    cards[cards.Count - 1].Interactive = true;
                }
            }

            while (n > cards.Count) {
                var card = new Card();
                card.Source = Card.BOARD;
                card.Closed = true;
                card.Interactive = false;
                card.MoveTo(position.x, position.y - cards.Count * STACK_HEIGHT);
                card.Scale = 0.95f;
                card.RotationCheckPointX = 35;
                card.RotationCheckPoint = 0;
                // Places the sprite at its target at once instead of animating it from the origin.
                card.CompleteMovement();
                AddChild(card);
                cards.Add(card);
                if(n == cards.Count) {
                    card.Interactive = true;
                }
            }
        }

        /// <summary>
        /// Random tilt in degrees, in the range -15 to 15, for a card landing on the pile.
        /// </summary>
        float NextRandomRotation() {
            return Random.Int(-15, 15);
        }

        /// <summary>
        /// Keeps sprites only for the last three thrown cards. Existing sprites are reused by card
        /// number, missing ones are created with a random offset and tilt, and any other THROW
        /// sprite is removed. Example: thrown [4, 17, 30, 8] gives n = 3, and 17, 30, 8 get pile
        /// indexes 0, 1, 2 for RefreshDepth. With no thrown cards, every pile sprite is removed.
        /// </summary>
        public void RefreshThrownCards(bool force = false) {
            var scene = Scene2D.currentScene as TableScene;
            var position = scene.GetThrowPosition();

            var cards = CollectCardsBySource(Card.THROW);
            var thrown = _model.GetThrownCards();

            // When it is not my turn, the marker for the card last taken from the pile is cleared.
            if (_model.isMyTurn == false) {
                _lastPickCardFromPlayer = -1;
            }

            var n = Math.Min(thrown.Count, 3);
            for (var i = 0; i < n; ++i) {
                var card_no = thrown[thrown.Count - n + i];
                var card = cards.Find(c => c.No == card_no);

                if (card == null) {
                    card = new Card();
                    card.Source = Card.THROW;
                    card.No = card_no;
                    card.RotationZ = card.RotationCheckPoint = NextRandomRotation();
                    card.RotationX = card.RotationCheckPointX = 35;
                    card.Scale = 0.95f;

                    card.MoveTo(position.x - Random.Int(0, 30), position.y - i);
                    card.CompleteMovement();

                    // Refresh passes true, while CompleteDrag's call leaves new sprites hidden.
                    if (!force) {
                        card.Visible = false;
                    }

                    AddChild(card);
                } else {
                    // Matched sprites leave the list, so only unmatched ones are removed at the
                    // end.
                    cards.Remove(card);
                    cards.Remove(card);
                }

                // Greys the shown pile cards while the model forbids taking from the pile.
                if (!_model.CanPickThrown()) {
                    ChangeCardColor(card, false);
                }

                card.RefreshDepth(i, 0);

                // Clears any enlargement a reused sprite kept from being dragged.
                card.AnimScale = 0;
            }

            cards.ForEach(c => c.RemoveSelf());
        }

        /// <summary>
        /// Checks that the hand sprites with an Order hold exactly the model's cards, and that
        /// expectedCardCount of them exist. Sprites fill a CARDS_PER_ROW slot array by Order, so
        /// every Order other than -1 must be below CARDS_PER_ROW. Each placed number must remove
        /// one match from a copy of myCards, and the copy must end up empty. On any mismatch it
        /// reports the slots, with -1 for empty ones, plus the reason and model cards, and forces a
        /// scene refresh. Returns true on error.
        /// </summary>
        bool _validateMyCards(int expectedCardCount, string reason) {
            bool error = false;
            int count = 0;
            var mycards = new List<int>(_model.myCards);

            var layout = new Card[CARDS_PER_ROW];
            Sprite2D child;
            for (child = FirstChild; child != null; child = child.Next) {
                var c = child as Card;
                if (c != null && c.Source == Card.HAND && c.Order != -1) {
                    layout[c.Order] = c;
                }
            }

            var actual = new List<int>();
            for (var i = 0; i < layout.Length; ++i) {
                if (layout[i] == null) {
                    actual.Add(-1);
                    continue;
                }

                int no = layout[i].No;
                if (mycards.Remove(no) == false) {
                    error = true;
                }
                actual.Add(no);
                ++count;
            }

            if (mycards.Count > 0) {
                error = true;
            }

            // Example: after a throw the caller expects 10 placed cards. If 10 are placed but the
            // model still holds 11, this count passes, but the leftover check above has already
            // flagged the error.
            if(count != expectedCardCount) {
                error = true;
            }

            if (error) {
                Api.Error(GlobalModel.myId, "validationError", new Dynamic {
                    ["cards"] = actual,
                    ["reason"] = reason,
                    ["model"] = _model.myCards
                });
                (Scene2D.currentScene as TableScene)?.Refresh(true);
            }

            return error;
        }

        /// <summary>
        /// Decides what a released drag means from where the card was dropped. A target from 0 to
        /// CARDS_PER_ROW is the hand zone: a pile card dragged there becomes a hand card and the
        /// pick is reported, and a hand card needs nothing here. Any other target is outside the
        /// hand. A hand card is thrown there only if it is my turn with a full model hand, the drop
        /// is not within 500 of a board pick, and it is not the card just taken from the pile.
        /// </summary>
        void CompleteDrag() {
            if (DraggingCard == null) {
                return;
            }

            var _drag_target = GetDragTarget(DraggingCard);
            var visHand = CollectCardsBySource(Card.HAND);

            // With ten hand cards, a slot of 10 is one past the last and is clamped to 9.
            if (_drag_target == 10 && visHand.Count == 10 && DraggingCard.Source == Card.HAND) {
                _drag_target = 9;
            }

            if (_drag_target >= 0 && _drag_target <= CARDS_PER_ROW) {
                if (DraggingCard.Source != Card.HAND) {
                    // Picking from the pile is possible only on my turn; otherwise the card stays
                    // a pile card and StopDragging returns it.
                    if (_model.isMyTurn == false) {
                        return;
                    }

                    if (DraggingCard.Source == Card.THROW) {
                        _model.PickFromPlayerToHand();
                        _lastPickCardFromPlayer = DraggingCard.No;
                    }

                    DraggingCard.Source = Card.HAND;
                    _validateMyCards(CARDS_PER_ROW, _logAfterPickFromPlayer);
                    return;
                }
            } else {
                if (DraggingCard.Source == Card.HAND) {
                    if (_model.isMyTurn == false || _model.myCards.Count != CARDS_PER_ROW) {
                        return;
                    }

                    // _boardPickTimer is nonzero only during the drag that began with a board
                    // pick, so a card picked from the board and dropped straight outside the hand
                    // within 500 is not thrown.
                    if (_boardPickTimer != 0 && Platform.RealTime - _boardPickTimer < 500) {
                        return;
                    }

                    if (DraggingCard.No == _lastPickCardFromPlayer) {
                        Prompt.Open(PromptMessage.CantThrowLastPicked);
                        return;
                    }

                    var scene = Scene2D.currentScene as TableScene;
                    var position = scene.GetThrowPosition();

                    // The sprite becomes a pile card before the model call. RefreshThrownCards
                    // then reuses it by number as the top of the pile, and the hand is expected to
                    // hold one card fewer.
                    DraggingCard.Source = Card.THROW;
                    DraggingCard.MoveTo(position.x - Random.Int(0, 30), position.y -3);
                    DraggingCard.RotationCheckPoint = NextRandomRotation();
                    DraggingCard.Per = false;
                    _model.ThrowCard(DraggingCard.No);

                    visHand.Remove(DraggingCard);
                    RefreshThrownCards();

                    _validateMyCards(CARDS_PER_ROW - 1, _logAfterThrow);
                    return;
                } else if (DraggingCard.Source == Card.THROW) {
                    // A pile card dropped outside the hand gets a low depth; StopDragging then
                    // puts it back at the pile position.
                    DraggingCard.Depth = 3;
                }
            }
        }

        /// <summary>
        /// Returns a card to the exact throw position, without the random offset new pile sprites
        /// get.
        /// </summary>
        void MoveToThrownPos(Card card) {
            var scene = Scene2D.currentScene as TableScene;
            var position = scene.GetThrowPosition();
            card.MoveTo(position.x, position.y);
        }

        /// <summary>
        /// Ends any drag: the card shrinks back and a pile card returns to the pile. The drag
        /// behaviour is removed and the board pick timer cleared even when no card is being
        /// dragged.
        /// </summary>
        public void StopDragging() {
            if(DraggingCard != null) {
                DraggingCard.AnimScale = 0;
                DraggingCard.Dragging = false;
                if (DraggingCard.Source == Card.THROW) {
                    MoveToThrownPos(DraggingCard);
                }
                DraggingCard = null;
            }

            RemoveBehaviour<CardDragBehaviour>();
            _boardPickTimer = 0;
        }

        /// <summary>
        /// Removes the drag behaviour before resolving the drop. Then it lays out and evaluates the
        /// hand again, and last clears the drag state, which also resets the board pick timer
        /// CompleteDrag just read.
        /// </summary>
        void PointerUpHandler(Sprite2D sprite)
        {
            RemoveBehaviour<CardDragBehaviour>();

            if (DraggingCard != null) {
                CompleteDrag();
                RefreshVisualHand();
                CheckVisualHand();
            }

            StopDragging();
        }

        /// <summary>
        /// Splits an array around index and drops the element at index itself. Example: [3,4,5,6,7]
        /// with index 2 gives [3,4] and [6,7]; index 0 gives [] and [4,5,6,7].
        /// </summary>
        public void Split<T>(T[] array, int index, out T[] first, out T[] second) {
            first = array.Take(index).ToArray();
            second = array.Skip(index).ToArray();
            if (second.Length > 0) {
                var l = new List<T>(second);
                l.RemoveAt(0);
                second = l.ToArray();
            }
        }

        /// <summary>
        /// Clears Per on hand sprites whose number is in arr, but only when arr has two cards or
        /// fewer; a remaining group of three or more keeps its marks.
        /// </summary>
        public void HiliteOrNot(int[] arr, List<Card> visualHand) {
            if (arr.Length > 2)
                return;

            for (int i = 0; i < visualHand.Count; i++) {
                for (int j = 0; j < arr.Length; j++) {
                    if (visualHand[i].No == arr[j])
                        visualHand[i].Per = false;
                }
            }
        }

        /// <summary>
        /// Starts a drag on a pressed card after checking the rules. A spectator seat cannot drag.
        /// Hand cards can always be pressed, but board and pile cards need my turn with a 10-card
        /// model hand. A board card is refused in the pass state. A pile card is refused when
        /// picking is forbidden or when it is not the top of the pile. Pressing a board card picks
        /// it at once.
        /// </summary>
        void PointerDownHandler(Sprite2D sprite)
        {
            StopDragging();

            if (_model.mySeat == -1) {
                return;
            }

            var card = sprite as Card;
            if (card != null) {
                // && binds tighter than ||, so this reads (my turn and 10 cards) or the card is in
                // the hand.
                if (_model.isMyTurn && _model.myCards.Count == 10 || card.Source == Card.HAND) {
                    if (card.Source == Card.BOARD && _model.IsPassState()) {
                        Prompt.Open(PromptMessage.PassStatePickBoardCard);
                        return;
                    }
                    if (card.Source == Card.THROW && _model.CanPickThrown() == false) {
                        Prompt.Open(PromptMessage.ForbiddenThrownCard);
                        return;
                    }

                    var thrown = _model.GetThrownCards();
                    if (card.Source == Card.THROW && thrown.Count > 0 && card.No != thrown[thrown.Count - 1]) {
                        return;
                    }

                    DraggingCard = card;

                    // Lifting a meld card breaks its meld: the card is unmarked, and any side of
                    // it left with two cards or fewer is unmarked too. Example: meld [3,4,5,6,7]
                    // and pressing 5 unmarks [3,4] and [6,7], while pressing 3 leaves [4,5,6,7]
                    // marked.
                    if (card.Source == Card.HAND && card.Per && card.Hilite != -1) {
                        card.Per = false;

                        var visHand = CollectCardsBySource(Card.HAND);
                        int perNo = card.Hilite;
                        int cardIndex = -1;
                        for (int i = 0; i < _pers[perNo].Count; i++) {
                            if (card.No == _pers[perNo][i]) {
                                cardIndex = i;
                                break;
                            }
                        }

                        if (cardIndex > -1) {
                            Split(_pers[perNo].ToArray(), cardIndex, out int[] leftCards, out int[] rightCards);
                            HiliteOrNot(leftCards, visHand);
                            HiliteOrNot(rightCards, visHand);
                        }
                    }

                    bool failed = false;
                    if (card.Source == Card.BOARD) {
                        _lastPickCardFromPlayer = -1;

                        // The sprite is opened, takes the next board number and becomes a hand
                        // card before RefreshBoardCards runs. That refresh therefore sees one
                        // board sprite fewer and adds a replacement if the model still has enough
                        // cards.
                        DraggingCard.Closed = false;
                        DraggingCard.No = _model.getNextBoardCard();
                        DraggingCard.Source = Card.HAND;

                        _model.PickFromBoardToHand();
                        DraggingCard.MoveTo(DraggingCard.X, DraggingCard.Y);
                        // Order 10 is the last slot of an 11-card hand, so _validateMyCards can
                        // place the card there.
                        DraggingCard.Depth = DraggingCard.Order = 10;
                        RefreshBoardCards();
                        _boardPickTimer = Platform.RealTime;
                        failed = _validateMyCards(CARDS_PER_ROW, _logAfterPickBoard);
                    }

                    // A failed check cancels the drag; the scene has already been asked to
                    // refresh.
                    if (failed) {
                        DraggingCard = null;
                    } else {
                        AddBehaviour(new CardDragBehaviour());
                    }
                } else if (_model.isMyTurn && _model.myCards.Count == CARDS_PER_ROW) {
                    Prompt.Open(PromptMessage.AlreadyPicked);
                } else {
                    Prompt.Open(PromptMessage.NotYourTurn);
                }

            }

        }

        /// <summary>
        /// A card is in the hand zone when its y plus a fixed offset reaches a line set relative to
        /// _bottomRight.y.
        /// </summary>
        public bool IsCardInHandZone(Card card) {
            return card.Y + 75 >= _bottomRight.y - 120 - 325.5f;
        }

        public void ChangeCardColor(Card card, bool original = false) {
            if (original == true) {
                // Opaque white, shown as an untinted card.
                card.Color = 0xffffffff;
            } else {
                card.Color = 0xffa9a9a9; // grá
            }
        }

        /// <summary>
        /// Turns a card's x into a slot. handCount slots of width _cardDistance are centred in the
        /// natural width, and the offset from their left edge is divided by the slot width, then
        /// clamped to 0..handCount. Example: width 1280, 11 cards and distance 97 give a left edge
        /// of 106.5, so x 400 maps to slot 3.
        /// </summary>
        public int CalculateHandCardOrder(Card card, int handCount) {
            float handBeginX = ((GetNaturalWidth() - handCount * _cardDistance) / 2);
            int startIndex = (int)((card.X - handBeginX) / _cardDistance);
            if (startIndex >= 0 && startIndex <= handCount)
                return startIndex;
            return startIndex < 0 ? 0 : handCount;
        }

        /// <summary>
        /// Returns a hand slot when the card is in the hand zone, otherwise 40, which CompleteDrag
        /// treats as outside the hand because it is above CARDS_PER_ROW.
        /// </summary>
        public int GetDragTarget(Card card) {
            if (IsCardInHandZone(card))
            {
                int handCount = _countCardsBySource(Card.HAND);
                return CalculateHandCardOrder(card, handCount);
            }

            return 40;
        }

        /// <summary>
        /// Assigns slots in child order, moves each hand card onto the arc and sets its tint. The
        /// card just taken from the pile turns grey. All cards are set back to white only when
        /// there is no such card; otherwise the others keep their current colour.
        /// </summary>
        public void RefreshVisualHand() {
            List<Card> visualHand = CollectCardsBySource(Card.HAND);

            int index = 0;
            Point2D position = new Point2D(0, 0);
            foreach (Card card in visualHand) {
                card.Order = index;
                card.Depth = 10 + index;
                CalculateCardPosition(card, position);
                card.MoveTo(position.x, position.y);
                if(card.No == _lastPickCardFromPlayer && _model.IsNewGame == false) {
                    ChangeCardColor(card, false);
                } else if(_lastPickCardFromPlayer == -1) {
                    ChangeCardColor(card, true);
                }

                index++;
            }
        }

        /// <summary>
        /// Searches backwards from the last child, so it returns the top-most match; no == -1
        /// matches any number.
        /// </summary>
        Card findCard(int source, int no) {
            for (var child = LastChild; child != null; child = child.Prev) {
                if (child is Card) {
                    var card = child as Card;
                    if (card.Source == source && (no == -1 || card.No == no)) {
                        return card;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Animates the top pile card flying from the given seat to where it already lies. Its
        /// current target is read first, then position, tilt and scale are keyed from the seat to
        /// that point over 400. On timeout the hand is evaluated again, and for my own seat it is
        /// checked against 10 cards.
        /// </summary>
        public void throwFromHand(int seat, bool timeout) {
            var card = findCard(Card.THROW, -1);
            if (card == null) {
                return;
            }

            var scene = Scene2D.currentScene as TableScene;
            var position = scene.GetSeatPosition(seat).clone();
            var current = new Point2D(0, 0);

            // The target is read before NoAutoMove takes over, so the animation can end exactly
            // there.
            card.GetCheckPoint(current);
            card.NoAutoMove = true;
            card.RotationZ = card.RotationCheckPoint - Random.Float(60, 120);
            card.Scale = 0.6935f;

            new Animation()
                .Position()
                    .Key2(0f, position.x, position.y + 100, null)
                    .Key2(400, current.x, current.y, Ease.quadOut)
                .End()
                .Property(Card.RotZSetter)
                    .Key1(0, card.RotationZ, null)
                    .Key1(400, card.RotationCheckPoint, null)
                .End()
                .Scale()
                    .Key2(0, card.Scale, card.Scale, null)
                    .Key2(400, 0.95f, 0.95f, null)
                .End()
                .Play(card, () => { card.NoAutoMove = false; });

            Audio.CardMove();

            if (timeout) {
                CheckVisualHand();
            }

            if (seat == GlobalModel.tableModel.mySeat && timeout) {
                _validateMyCards(10, _logAfterThrowTimeout);
            }
        }

        /// <summary>
        /// Sets the top pile card's target to its current spot, then places it directly at the
        /// throw position without animation.
        /// </summary>
        public void pickFromBoardAndThrow(int turn, bool timeout) {
            var card = findCard(Card.THROW, -1);

            if (card == null) {
                return;
            }

            var scene = Scene2D.currentScene as TableScene;
            var position = scene.GetThrowPosition();

            card.MoveTo(card.X, card.Y);
            card.X = position.x;
            card.Y = position.y;
        }

        /// <summary>
        /// Shows a face-down card travelling from the board to the seat of turn.
        /// </summary>
        public void pickFromBoard(int turn) {
            PlayPickCardAnimation(0, turn, -1);
        }

        /// <summary>
        /// Shows the numbered card travelling from the pile to the seat of turn.
        /// </summary>
        public void pickFromPlayer(int turn, int cardNo) {
            PlayPickCardAnimation(0, turn, cardNo);
        }

        /// <summary>
        /// Caches screen corners in local space and the hand slot width. With the layer at 0,0, the
        /// screen's bottom right is converted and raised. _cardDistance is the smaller of a 95%
        /// share of the width per card and 97.5, rounded. Example: width 1000 gives 1000*0.95/11,
        /// about 86.4, rounded to 86. With a parent, the layer then moves to half of the parent's
        /// screen size.
        /// </summary>
        public void CalculateCoordinates() {
            X = Y = 0;
            _bottomRight = GlobalToLocal(Device.screenWidth, Device.screenHeight).clone();
            _bottomRight.y -= 217 + _bottomMargin;
            var topLeft = GlobalToLocal(0, 0).clone();
            var card_max_width = _bottomRight.x - topLeft.x;
            _cardDistance = (int)Math.Round(
                Math.Min(
                    Math.Min(
                        card_max_width / CARDS_PER_ROW,
                        card_max_width * 0.95f / CARDS_PER_ROW),
                    97.5f));

            // Without a parent the layer stays at 0,0, which is the case during the constructor.
            if (Parent == null) {
                return;
            }

            var point = Parent.GlobalToLocal(Device.screenWidth, Device.screenHeight);
            X = point.x / 2;
            Y = point.y / 2;
        }

        public override float GetNaturalHeight() {
            return Stage2D.I.designSize.x;
        }

        public override float GetNaturalWidth() {
            return Stage2D.I.designSize.y;
        }

        /// <summary>
        /// Places one hand card on an ellipse centred under the hand, 900 wide and 300 high. The
        /// position angle steps 9 degrees per slot from 135, shifted half a step for each card
        /// below CARDS_PER_ROW so a shorter hand stays centred; the tilt steps 3 degrees the same
        /// way. Example: with 11 cards, Order 0 gives angle 135 and tilt -15, and Order 10 gives
        /// 225 and +15. With 10 cards, Order 0 starts at 139.5.
        /// </summary>
        public void CalculateCardPosition(Card card, Point2D result, int cardCount = -1) {
            if (cardCount == -1) {
                cardCount = _countCardsBySource(Card.HAND);
            }

            // calculate card z-rotation
            float startAngle = _cardRotationStartAngle + (CARDS_PER_ROW - cardCount) * _cardRotationAngle / 2;
            float angle = _cardLocationStartAngle + card.Order * _cardLocationAngle + (CARDS_PER_ROW - cardCount) * _cardLocationAngle / 2;

            result.x = -Mathf.SinDeg(angle) * 900 + GetNaturalWidth() / 2;
            result.y = Mathf.CosDeg(angle) * 300 + _bottomRight.y - 97.65f;

            card.RotationCheckPoint = startAngle + card.Order * _cardRotationAngle - 180;
        }

        /// <summary>
        /// Used while dragging. It sorts hand cards by current x so the others open a gap where the
        /// dragged card hovers, and moves every card except excludeCard to its new slot. Order and
        /// depth are updated for all of them, the excluded card included.
        /// </summary>
        void CalculateHandCardPositions(Card excludeCard = null) {
            var cards = CollectCardsBySource(Card.HAND);
            cards.Sort((c1, c2) => (int)(c1.X - c2.X));

            var position = new Point2D(0, 0);

            for (var i = 0; i < cards.Count; ++i) {
                cards[i].Order = i;
                if (cards[i] != excludeCard) {
                    CalculateCardPosition(cards[i], position, cards.Count);
                    cards[i].MoveTo(position.x, position.y);
                }
                cards[i].Depth = 10 + i;
            }
        }

        public enum SortType { RUNS, SETS, OPTIMIZED }

        /// <summary>
        /// Reorders the hand from its sorted card numbers. RUNS and SETS put the cards CardSorter
        /// finds first, OPTIMIZED uses CardSorter.Sort. Order and Depth are set from the new list
        /// position before RefreshVisualHand lays the cards out. The request is ignored while
        /// dealing unless forced, and the hand is evaluated only when no deal is running.
        /// </summary>
        public void SortHand(SortType type, bool force = false) {
            if (force == false && DealingCards) {
                return;
            }

            var _arr = new List<int>();
            List<Card> list = CollectCardsBySource(Card.HAND);
            list.ForEach(c => _arr.Add(c.No));
            _arr.Sort();

            switch (type) {
                case SortType.RUNS:
                    // Union keeps the found cards first and then adds each remaining sprite once.
                    list = CardSorter.FindRuns(_arr, list).Union(list).ToList();
                    break;

                case SortType.SETS:
                    list = CardSorter.FindSets(_arr, list).Union(list).ToList();
                    break;

                case SortType.OPTIMIZED:
                    list = CardSorter.Sort(list);
                    break;
            }

            var i = 0;
            list.ForEach(card => card.Order = card.Depth = i++);

            RefreshVisualHand();

            if (DealingCards == false) {
                CheckVisualHand();
            }
        }

        /// <summary>
        /// Animates a throwaway card from the board (no == -1, face down) or the pile (face up,
        /// showing no) to the seat of turn. It appears after time, moves, turns 180 degrees and
        /// shrinks to 60% over 400, fades out during the last 100, and is then removed.
        /// </summary>
        void PlayPickCardAnimation(float time, int turn, int no) {
            var scene = Scene2D.currentScene as TableScene;

            var current = no == -1 ? scene.GetBoardPosition().clone() : scene.GetThrowPosition().clone();

            var position = scene.GetSeatPosition(turn).clone();

            var anim = new Card();
            anim.NoAutoMove = true;
            anim.RotationX = 35;
            anim.Scale = 0.95f;
            anim.X = current.x;
            anim.Y = current.y;
            anim.Visible = false;

            if (no == -1) {
                anim.Closed = true;
            } else {
                anim.No = no;
            }
            anim.Depth = 100;
            AddChild(anim);

            new Animation()
                .Call(time, () => {
                    anim.Visible = true;
                    // The move sound plays only while the table is in the playing state.
                    if (_model.State == TableModel.STATE_PLAYING) {
                        Audio.CardMove();
                    }
                })
                .Position()
                    .Key2(0 + time, current.x, current.y, null)
                    .Key2(400 + time, position.x, position.y + 100, Ease.quadOut)
                .End()
                .Property(Card.RotZSetter)
                    .Key1(0 + time, 0, null)
                    .Key1(400 + time, 180, null)
                .End()
                .Scale()
                    .Key2(0 + time, anim.Scale, anim.Scale, null)
                    .Key2(400 + time, anim.Scale * 0.6f, anim.Scale * 0.6f, null)
                .End()
                .Alpha()
                    .Key1(0 + time + 300, 1, null)
                    .Key1(0 + time + 400, 0, null)
                .End()
                .Remove()
                .Play(anim, null);
        }

        /// <summary>
        /// Stages the deal. Pile cards slide in after 8000, board sprites fade in 80 apart, and
        /// each hand card starts face down at the board and flies to its slot at 800 + 600*i. Each
        /// hand card is paired with a card going to seat (mySeat+1) % 2, 300 later. Example: the
        /// third card (i = 2) flies at 2000 and its pair at 2300.
        /// </summary>
        void PlayDealCardsAnimation() {
            var scene = Scene2D.currentScene as TableScene;
            scene.AddBehaviour(new BoardCountDealBehaviour());

            var cards = CollectCardsBySource(Card.THROW);
            cards.ForEach(c => {
                c.Alpha = 0;
                c.AnimX = 100;
                c.NoAutoMove = true;

                new Animation()
                    .Call(8000, () => {
                        c.Alpha = 1;
                        c.RotationZ = c.RotationCheckPoint - 90;
                    })
                    .AnimPosition()
                        .Key2(0 + 8000, 100, 0, null)
                        .Key2(300 + 8000, 0, 0, Ease.quadOut)
                        .End()
                    .Play(c, () => { c.NoAutoMove = false; });
            });

            var boardCards = CollectCardsBySource(Card.BOARD);
            for (var i = 0; i < boardCards.Count; ++i) {
                var card = boardCards[i];
                card.AnimAlpha = -1;

                new Animation()
                    .AnimAlpha()
                        .Key1(i * 80, -1, null)
                        .Key1(i * 80 + 90, 0, null)
                    .End()
                    .Play(card, null);
            }

            Audio.CardShuffle();

            var mycards = CollectCardsBySource(Card.HAND);
            var boardPosition = (Scene2D.currentScene as TableScene).GetBoardPosition().clone();

            for (var i = 0; i < mycards.Count; ++i) {
                var card = mycards[i];
                card.Closed = true;
                var pos = new Point2D(0, 0);

                // The slot position and tilt are read before the card is moved to the board; the
                // completion callback puts them back.
                card.GetCheckPoint(pos);
                var rotz = card.RotationCheckPoint;

                card.MoveTo(boardPosition.x, boardPosition.y);
                card.RotationCheckPointX = 35;
                card.Scale = 0.95f;
                card.RotationCheckPoint = 0;
                card.CompleteMovement();

                card.NoAutoMove = true;
                card.RotationY = 180;
                card.RotationX = -35;
                card.RotationZ = 0;
                card.Visible = false;

                var time_ = i * 600 + 800;

                new Animation()
                    .Call(time_, () => {
                        card.Visible = true;
                        if (_model.State == TableModel.STATE_PLAYING) {
                            Audio.CardMove();
                        }
                    })
                    .Position()
                        .Key2(0 + time_, card.X, card.Y, null)
                        .Key2(600 + time_, pos.x, pos.y + 150, Ease.quadOut)
                    .End()
                    .Scale()
                        .Key2(0 + time_, card.Scale, card.Scale, null)
                        .Key2(600 + time_, 1.5f, 1.5f, Ease.quadOut)
                    .End()
                    .Property(Card.RotZSetter)
                        .Key1(0 + time_, 180, null)
                        .Key1(600 + time_, 0, Ease.quadOut)
                    .End()
                    .Property(Card.RotXSetter)
                        .Key1(0 + time_, 35, null)
                        .Key1(500 + time_, 35, null)
                        .Key1(750 + time_, 0, Ease.quadOut)
                    .End()
                    .Play(card, () =>
                    {
                        card.MoveTo(pos.x, pos.y);
                        card.RotationCheckPoint = rotz;
                        card.RotationZ = 0;
                        card.NoAutoMove = false;
                        card.FlipFromClosed(150);
                        // Passes the hand size and this card's slot; only the last slot ends the
                        // deal.
                        _afterDealing(mycards.Count, card.Order);
                    });

                PlayPickCardAnimation(i * 600 + 1100, (_model.mySeat + 1) % 2, -1);
            }
        }

        /// <summary>
        /// Disables input and plays the closing throw. The finishing card, taken from my hand or
        /// created at another seat, spins and grows to 4x over 1500. Between 1600 and 1850 it drops
        /// onto the pile, and at 1650 the board and pile scatter, dust plays and the scene shakes.
        /// callback runs when the card's animation ends, or at once for a rush. In every case the
        /// remaining hand cards slide down by 700.
        /// </summary>
        public void PlayFinishGameAnimation(Action callback, int thrownCard = 0, int seat = 0, bool isRush = false) {
            InteractiveChildren = Interactive = false;
            StopDragging();

            Card card;

            if (isRush == false) {
                if (seat == GlobalModel.tableModel.mySeat)
                {
                    // -1 asks for a random card from my hand.
                    if (thrownCard == -1)
                    {
                        var cardarr = CollectCardsBySource(Card.HAND);
                        if (cardarr.Count == 0) {
                            return;
                        }
                        thrownCard = cardarr[Random.Int(0, 10)].No;
                    }

                    card = findCard(Card.HAND, thrownCard);
                    if (card == null) {
                        return;
                    }

                    ChangeCardColor(card, true);
                    // Retagging the card as THROW keeps it out of the hand collected below, so it
                    // does not slide away with the rest.
                    card.Source = Card.THROW;

                }
                else {
                    var position = (Scene2D.currentScene as TableScene).GetSeatPosition(seat);
                    card = new Card {
                        No = thrownCard,
                        NoAutoMove = true,
                        X = position.x,
                        Y = position.y,
                        Scale = 0.5f
                    };
                    AddChild(card);

                }

                card.Depth = 10000;
                card.NoAutoMove = true;
                card.Per = false;
                card.AddBehaviour(new CardFlipBehaviour());

                var target = ((Scene2D.currentScene as TableScene).GetThrowPosition()).clone();

                var shifted = Stage2D.I.ToCoordinateSystem(this, 720, 510).clone();

                int time_shift = 1500;
                int time_mid = 1600;
                int time_end = 250;

                new Animation()
                    .Property(Card.RotYSetter)
                        .Key1(0, 0, null)
                        .Key1(time_shift, 720, Ease.quadInOut)
                    .End()
                    .Position()
                        .Key2(0, card.X, card.Y, null)
                        .Key2(time_shift, shifted.x, shifted.y, Ease.quadInOut)
                    .End()
                    .Scale()
                        .Key2(0, card.Scale, card.Scale, null)
                        .Key2(time_shift, 4f, 4f, Ease.quadInOut)
                    .End()
                    .Property(Card.RotZSetter)
                        .Key1(0, card.RotationZ, null)
                        .Key1(time_shift, 0, null)
                    .End()
                    .Property(Card.RotXSetter)
                        .Key1(0, 0, null)
                        .Key1(time_shift, -30, Ease.quadIn)
                    .End()
                    .Call(200f, () => {
                        // 200 into the animation, the remaining hand cards close the gap left by
                        // the thrown card.
                        CalculateHandCardPositions();
                    })
                    .Property(Card.RotXSetter)
                        .Key1(time_mid, -30, null)
                        .Key1(time_mid + time_end, 35, null)
                    .End()
                    .Scale()
                        .Key2(time_mid, 4f, 4f, null)
                        .Key2(time_mid + time_end, 0.95f, 0.95f, Ease.backOut)
                    .End()
                    .Property(Card.RotZSetter)
                        .Key1(time_mid, 0, null)
                        .Key1(time_mid + time_end, Random.Float(-20, 20), null)
                    .End()
                    .Position()
                        .Key2(time_mid, 720, 510, null)
                        .Key2(time_mid + time_end, target.x, target.y, Ease.backOut)
                    .End()
                    .Call((time_mid + time_end) - 200, () => {
                        PlayFinishAnimationForBoardCards();
                        PlayFinishAnimationParticles();
                        (Scene2D.currentScene as TableScene).AddBehaviour(new ShakeBehaviour { Amount = 2, Duration = 200, Delay = 0 });
                    })
                    .Play(card, () => {
                        callback?.Invoke();
                    });
            } else {
                callback?.Invoke();
            }

            var cards = CollectCardsBySource(Card.HAND);
            for (var i = 0; i < cards.Count; ++i)
            {
                var crd = cards[i];
                crd.NoAutoMove = true;

                new Animation()
                    .AnimPosition()
                        .Key2(0 + 0, 0, 0, null)
                        .Key2(800 - 150 + 0, 0, 700, null)
                    .End()
                    .Play(crd, null);
            }
        }

        /// <summary>
        /// Fans the board sprites upward from the first one's y, 40 to 70 apart, and gives board
        /// and pile cards a random tilt from -20 to 20. An empty board returns early and leaves the
        /// pile cards untouched too.
        /// </summary>
        void PlayFinishAnimationForBoardCards() {
            var boardCards = CollectCardsBySource(Card.BOARD);

            if (boardCards.Count == 0) {
                return;
            }

            var y = boardCards[0].Y;
            boardCards.ForEach(card =>
            {
                y -= Random.Int(40, 70);
                card.Y = y;
                card.RotationCheckPoint = Random.Int(-20, 20);
            });

            boardCards = CollectCardsBySource(Card.THROW);
            boardCards.ForEach(card =>
            {
                card.RotationCheckPoint = Random.Int(-20, 20);
            });
        }

        /// <summary>
        /// Adds a dust particle group at the throw position behind the cards, tilted like the
        /// cards, removes it after 1500 and plays the slam sound. Outside a TableScene it does
        /// nothing.
        /// </summary>
        void PlayFinishAnimationParticles() {
            var scene = Scene2D.currentScene as TableScene;

            if(scene == null) {
                return;
            }

            var particle = new ParticleSprite {
                System = "particle/CardThrowDust.xml",
            };

            var group = new velleza.layout.Group3D {
                X = scene.GetThrowPosition().x,
                Y = scene.GetThrowPosition().y,
                Depth = -1
            };

            group.AddChild(particle);

            group.RotationX = 35;

            AddChild(group);

            Timer.delay(() => { group.RemoveSelf();}, 1500);

            Audio.CardSlam();
        }

        /// <summary>
        /// Attached to the layer while a card is dragged. init stores the offset between card and
        /// pointer and enlarges the card. update keeps that offset every frame and, for a hand
        /// card, lays the other hand cards out around it. update returns false once DraggingCard is
        /// null.
        /// </summary>
        public class CardDragBehaviour : Behaviour {
            float _offsetX, _offsetY;

            /// <summary>
            /// DraggingCard must already be set when the behaviour is added, as PointerDownHandler
            /// does.
            /// </summary>
            public override void init() {
                var layer = parent as CardLayer;
                var pointer = layer.LocalPointerPos;
                _offsetX = layer.DraggingCard.X - pointer.x;
                _offsetY = layer.DraggingCard.Y - pointer.y;
                layer.DraggingCard.Dragging = true;
                layer.DraggingCard.AnimScale = 0.1f;
            }

            public override bool update(float time) {
                var layer = parent as CardLayer;
                var card = layer.DraggingCard;
                if (card == null) {
                    return false;
                }

                var pointer = layer.LocalPointerPos;
                card.MoveTo(pointer.x + _offsetX, pointer.y + _offsetY);
                if (card.Source == Card.HAND) {
                    layer.CalculateHandCardPositions(card);
                }
                return true;
            }
        }
    }
}
