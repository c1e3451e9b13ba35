/*
 * Client-side state for one game table, built around the raw server table object. That object
 * holds the seats, the state, the operator position, the guests, the params and the game
 * sub-object. refresh replaces the whole object, finds the local player's seat and calls the
 * refreshBoard hook, which subclasses override. Event methods (updateGame, standup, sitdown, guest
 * changes, refreshPlayer) patch it in place. A countdown is kept as start and end stamps from
 * Platform.GetActualTimer, and each server "rem" restarts it at now plus rem. Most changes end in
 * a call into CalrarioController so the view can redraw.
 */
using velleza;
using System;
using System.Collections.Generic;

namespace calrario.model
{
    public class TableModel
    {
        /// how many times table refreshed, to determine
        /// frontend syncronization
        public int RefreshCount { get; internal set; }

        /// ratio for 0-1 table progress
        public float TimerRatio
        {
            get
            {
                double duration = TimerDuration;
                // For example, with the timer started at 10000, ending at 15000 and now at 12000,
                // the ratio is 2000 / 5000 = 0.4. It goes past 1 once the end has passed. A zero
                // or negative duration, such as after refresh sets the end to 0, gives 0.
                return (float)(duration > 0
                               ? (Platform.GetActualTimer() - currentTimerStartedAt) / duration
                               : (double)0);
            }
        }

        /// how many ms has passed.
        public int TimerSpent
        {
            get
            {
                return (int)(Platform.GetActualTimer() - currentTimerStartedAt);
            }
        }

        /// table progress duration in ms
        public int TimerDuration
        {
            get { return (int)(currentTimerEndsAt - currentTimerStartedAt); }
        }

        public int TimerRemaining
        {
            get
            {
                // Following the same example, the remaining time is 5000 - 2000 = 3000 ms. It
                // turns negative once the timer has run out.
                return TimerDuration - TimerSpent;
            }
        }

        /// <summary>
        /// The last full table object from the server. Many properties return null, 0 or -1 while
        /// it is null, but setters such as Bet, seats and setState write into it directly.
        /// </summary>
        public Dynamic raw;
        public int currentTurn;
        public long currentTimerStartedAt;
        public long currentTimerEndsAt;
        /// <summary>
        /// The local player's money, recorded when a table with a new id is first refreshed. A
        /// refresh of the same table keeps the earlier value.
        /// </summary>
        public long entryMoney;

        public const int STATE_WAITING_PLAYERS = 0;
        public const int STATE_WAITING_OPERATOR_START = 1;
        public const int STATE_WAITING_TIMER_START = 2;
        public const int STATE_PLAYING = 3;

        /// flag is setted when first time refresh method called
        public bool FirstTime;
        protected int _mySeat;

        #region $-Refresh Methods

        /// initial update method
        public virtual void refresh(Dynamic val, Dynamic board)
        {
            RefreshCount++;

            // A new table means either no previous data or a different id. Only then are FirstTime
            // and entryMoney reset, so repeated refreshes of one table leave them alone.
            if (raw == null || raw.ToInt("id") != val.ToInt("id"))
            {
                entryMoney = GlobalModel.myMoney;
                FirstTime = true;
            }
            raw = val;
            // The seat is cleared before the search below, so the local player counts as a guest
            // unless a seat still holds their id.
            mySeat = -1;

            /* refresh seat positions */
            if (val.ContainsKey("turn"))
                currentTurn = val.ToInt("turn");
            else
                currentTurn = -1;

            if (val.ContainsKey("rem"))
            {
                currentTimerStartedAt = Platform.GetActualTimer();
                currentTimerEndsAt = currentTimerStartedAt + val.ToInt("rem");
            }
            else
            {
                // Without "rem", only the end stamp is zeroed, which makes TimerDuration zero or
                // negative and TimerRatio 0.
                currentTimerEndsAt = 0;
            }

            for (int i = 0; i < seats.Count; i++)
            {
                if (!isSeatEmpty(i))
                {
                    if (seats[i].ToInt("id") == GlobalModel.myId)
                    {
                        mySeat = i;
                        break;
                    }
                }
            }
            // The board hook runs after the turn, the timer and mySeat are set, so overrides can
            // rely on them. FirstTime stays true through refreshBoard and the controller call, and
            // is cleared only afterward.
            refreshBoard(board);

            CalrarioController.instance.refreshTable();

            FirstTime = false;
        }

        /// param: board
        public virtual void refreshBoard(Dynamic val)
        {
        }
        #endregion

        #region $-Properties

        /// param: val -> {"type":"x", [optional props] }
        /// if game update occured like demand card
        public virtual void updateGame(Dynamic val)
        {
            // Unlike refresh, a missing "turn" or "rem" leaves the current values in place rather
            // than resetting them.
            if (val.ContainsKey("turn"))
                currentTurn = val.ToInt("turn");
            if (val.ContainsKey("rem"))
            {
                currentTimerStartedAt = Platform.GetActualTimer();
                currentTimerEndsAt = currentTimerStartedAt + val.ToInt("rem");
            }
        }

        /// omg why i did this property, ou if board private remove this one..
        public int mySeat
        {
            get { return _mySeat; }
            set { _mySeat = value; }
        }


        public Dynamic Game
        {
            get
            {
                if (raw == null)
                    return null;
                else
                    return raw.ToDynamic("game");
            }
        }

        public T gameProperty<T>(string name, T defaultValue = default(T))
        {
            Dynamic game = Game;
            if (game == null)
                return defaultValue;
            // defaultValue applies only when there is no game object. A missing name is not
            // replaced by it, and the cast requires the stored value to already be of type T.
            return (T)game[name];
        }

        public int intGameProperty(string name, int defaultValue = 0)
        {
            Dynamic game = Game;
            if (game == null)
                return defaultValue;
            return game.ToInt(name);
        }

        public long longGameProperty(string name, long defaultValue = 0)
        {
            Dynamic game = Game;
            if (game == null)
                return defaultValue;
            return game.ToLong(name);
        }

        public bool boolGameProperty(string name, bool defaultValue = false)
        {
            Dynamic game = Game;
            if (game == null)
                return defaultValue;
            return game.ToBool(name);
        }

        public Dynamic TableParameters
        {
            get
            {
                if (raw == null)
                    return null;
                else
                    return raw.ToDynamic("params");
            }
        }

        public long LongTableParameter(string name)
        {
            if (raw == null)
                return 0;

            // These table-parameter readers return 0 or null only when raw is null. They read
            // params[name] without checking that params exists.
            return raw.ToDynamic("params")[name].ToLong();
        }

        public int IntTableParameter(string name)
        {
            if (raw == null)
                return 0;

            return raw.ToDynamic("params")[name].ToInt();
        }

        public string StringTableParameter(string name)
        {
            if (raw == null)
                return null;

            return raw.ToDynamic("params")[name].ToString();
        }

        public long Bet
        {
            get
            {
                if (TableParameters == null)
                    return 0;
                else
                    return TableParameters.ToLong("bet");
            }
            set
            {
                // The bet is written back into the raw params, so TableParameters and
                // LongTableParameter("bet") see the new value.
                raw.ToDynamic("params") ["bet"] = value;
            }
        }

        /// count of occupied chairs on the table
        public int playerCount
        {
            get
            {
                int count = 0;
                if (seats == null)
                    return 0;

                for (int i = 0; i < seats.Count; i++)
                {
                    if (!isSeatEmpty(i))
                        count ++;
                }
                return count;
            }
        }

        /// 1. check if there is a known seat information
        /// 2. if player on the seat
        public bool isSeatEmpty(int pos)
        {
            // Position -1 always counts as empty. Any other seat is occupied only when its entry
            // is non-null and its id is not 0. For example, a seat whose id is 0 is empty, and a
            // seat whose id is 57 is taken.
            return ! (pos == -1 || (seats[pos] != null && seats[pos].ToInt("id") != 0));
        }

        public List<object> seats
        {
            get { return raw != null? raw["seats"] as List<object>: null; }
            set { raw["seats"] = value; }
        }

        public bool isMyTurn
        {
            // It is the local player's turn only when they hold a seat, the turn points at that
            // seat and the state is STATE_PLAYING.
            get { return mySeat != -1 && currentTurn == mySeat && isPlaying(); }
        }

        //seats vs mySeat
        public bool amIGuest
        {
            get { return mySeat == -1; }
        }

        public int operatorPos
        {
            get
            {
                if (raw == null)
                    return -1;
                return raw.ToInt("op");
            }
        }

        public int operatorId
        {
            get
            {
                var pos = operatorPos;
                // Gives 0 when there is no operator position or that seat is empty. Otherwise it
                // gives the id of the player in the operator seat.
                return (pos == -1 || isSeatEmpty(pos)) ? 0 : seats[pos].ToInt("id");
            }
        }

        public bool amIOperator
        {
            get
            {
                return GlobalModel.myId == operatorId;
            }
        }

        /// <summary>
        /// KickedUser, sitOutPlayer, playerResult, turnTimeoutStandup
        ///
        /// </summary>
        /// message: {id: oid, reason: "xxx", msg: "xx", state: 0, pos: 2 }
        public void standup(int seat, Dynamic message)
        {
            // The local seat is cleared first when the local player stands up, so amIGuest and
            // isMyTurn reflect it right away.
            bool isMe = seat == mySeat;
            if (isMe)
                mySeat = -1;

            Dynamic old = seats[seat] as Dynamic;

            int id = seats[seat] != null ? seats[seat].ToInt ("id") : 0;
            // The seat is replaced with a new empty Dynamic, not removed, so the seat indexes stay
            // stable.
            seats[seat] = new Dynamic();

            // The player who stood up becomes a guest without a guestEntered prompt. This only
            // happens when the old seat entry existed and has a "name".
            addGuest(old, message, false);
            if (message.ContainsKey ("state"))
                this.raw ["state"] = message.ToInt ("state");

            if (message.ContainsKey("rem"))
            {
                currentTimerStartedAt = Platform.GetActualTimer();
                currentTimerEndsAt = currentTimerStartedAt + message.ToInt("rem");
            }
            if (message.ContainsKey("op"))
                this.raw ["op"] = message.ToInt("op");
            // Bonus and jackpot are written into the game sub-object, so Game must be non-null
            // when the message carries them.
            if(message.ContainsKey("bonus"))
                Game["bonus"] = message.ToLong("bonus"); 
            if(message.ContainsKey("jackpot"))
                Game["jackpot"] = message.ToLong("jackpot"); 

            CalrarioController.instance.standup(seat,id, message.ToString("reason"), old);
        }

        public void sitdown(Dynamic seat, Dynamic message)
        {
            // The message's "pos" field picks the seat slot. The local seat is updated only when
            // the seated id is the local player's.
            seats[seat.ToInt("pos")] = seat;
            if (seat.ToInt("id") == GlobalModel.myId)
                mySeat = seat.ToInt("pos");

            if (message.ContainsKey ("state"))
                this.raw ["state"] = message.ToInt ("state");

            if (message.ContainsKey("rem")) {
                currentTimerStartedAt = Platform.GetActualTimer ();
                currentTimerEndsAt = currentTimerStartedAt + message.ToInt ("rem");
            }

            if (message.ContainsKey("op"))
                this.raw ["op"] = message.ToInt("op");

            CalrarioController.instance.sitDown(seat.ToInt ("pos"), seat.ToInt ("id"), seat);
        }

        public void addGuest(Dynamic guest, Dynamic message, bool prompt = true) 
        {
            if (raw == null || guest == null || !guest.ContainsKey("name"))
                return;

            if (!raw.ContainsKey("guests"))
                raw["guests"] = new List<object>();

            List<object> guests = raw.ToList<object>("guests");

            // A guest is added only when IndexOf finds no matching entry already in the list.
            // guestEntered fires only for a new entry and only when prompt is true.
            if (guests.IndexOf (guest) == -1) 
            {
                guests.Add(guest);

                if(prompt)
                    CalrarioController.instance.guestEntered(guest.ToInt("id"), guest);
            }
        }

        public void removeGuest(int guestId, Dynamic message)
        {
            if (raw == null)
                return;

            if (!raw.ContainsKey("guests"))
                raw["guests"] = new List<object>();

            // The list is created above when the key is missing, so the null check only returns
            // when "guests" holds something other than a List<object>.
            List<object> guests = raw["guests"] as List<object>;
            if (guests == null)
                return;

            Dynamic td = null;

            for (int i = 0; i < guests.Count; i++)
            {
                var t = guests [i];            
                if (t.ToInt ("id") == guestId)
                {
                    td = t as Dynamic;
                    break;
                }
            }

            // guestLeft fires only when a matching entry was found and removed. An unknown id
            // produces no callback.
            if (guests.Remove (td))
                CalrarioController.instance.guestLeft(guestId, td);
        }

        #endregion

        public int id
        {
            get
            {
                if (raw == null)
                    return 0;
                else
                    return raw.ToInt("id");
            }
        }

        public string tableName
        {
            get
            {
                if (raw == null)
                    return null;
                else
                    return raw.ToString("name");
            }
        }

        public static bool isSeatValid (int seat, int maxPlayers)
        {
            return true;
        }


        #region OBSOLETED NON-PROPERY METHODS

        public int State {
            get { return getState(); }
            set { setState(value); }
        }

        public bool Playing { get { return isPlaying(); } }

        public int getState()
        {
            // Gives -1 with no table data, so isPlaying is false before the first refresh.
            if (raw == null)
                return -1;
            else
                return raw.ToInt("state");
        }

        public void setState(int state)
        {
            raw["state"] = state;
        }

        public long Rem
        {
            // Whole seconds left, using integer division after adding 1000 ms. For example, 3000
            // ms left gives 4, 2500 gives 3 and 0 gives 1.
            get { return (currentTimerEndsAt - Platform.GetActualTimer () + 1000)/1000; }
        }


        public float getTimerEnd()
        {
            return currentTimerEndsAt;
        }

        public bool isPlaying()
        {
            return getState() == STATE_PLAYING;
        }

        public void refreshPlayer(Dynamic player, string reason)
        {
            if (!player.ContainsKey("id"))
            {
                return;
            }
            if (seats != null)
            {
                int id = player.ToInt("id");
                for (int i = 0; i < seats.Count; i++)
                {
                    // Only the first seat whose id matches gets the player's properties merged in
                    // through AddAll. Players who are not seated are ignored.
                    Dynamic seat = seats[i] as Dynamic;
                    if (seat != null && seat.ToInt ("id") == id) 
                    {
                        seat.AddAll (player);
                        break;
                    }
                }
            }
        }

        // obsoleted
        public int getSeatNoByPlayerId(long playerId)
        {
            // Walks every seat by index and gives the first whose id equals playerId, or -1 when
            // none matches. seats must be non-null.
            for (int i = 0; i < seats.Count; i++)
            {
                if (seats[i].ToInt("id") == playerId)
                    return i;
            }
            return -1;
        }


        public void refreshChat(Dynamic message)
        {
            CalrarioController.instance.refreshChat(message);
        }

        #endregion

        protected List<object> CopySeats(List<object> seats)
        {
            // Builds new Dynamic entries holding only the name, id and avatar. Later changes to
            // the source seats therefore do not reach the copy.
            List<object> copy = new List<object>();
            for (int i = 0; i < seats.Count; i++)
            {
                Dynamic seat = new Dynamic
                {
                    {"name", seats[i].ToString("name")},
                    {"id", seats[i].ToLong("id")},
                    {"avatar", seats[i].ToLong("avatar")}
                };
                copy.Add(seat);
            }
            return copy;
        }
    }
}
