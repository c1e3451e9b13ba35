/*
 * Holds the result of the last finished hand as a raw Dynamic payload plus a snapshot of the
 * seats, and reads typed values out of it by short keys. GinTableModel.updateGame calls Setup with
 * the finish message and the table seats, and every property here then reads from that shared
 * static state; before the first Setup, Raw is a fresh empty Dynamic and SeatsSnap an empty list.
 * Seat-relative values start from the winner: MySeat is the winner seat when the local id matches
 * the winner id, otherwise the other seat. Per-seat values are looked up by appending that seat
 * number to a prefix such as "dw" or "per", and scores by indexing the "scs" and "osc" lists with
 * it.
 */
using System;
using velleza;
using calrario.model;
using System.Collections.Generic;

namespace gin.model
{

    public static class EndGameModel
    {
        /// <summary>
        /// Numbering starts at 1, so Gin is 1, Knock 2 and Undercut 3; an End of 0 or of any other
        /// value matches none of the Is properties.
        /// </summary>
        public enum EndStatus { Gin = 1, Knock, Undercut }
        public static Dynamic Raw = new Dynamic();

        public static List<Object> SeatsSnap = new List<Object>();

        /// <summary>
        /// Raw "fn" value; GinTableModel also checks the same field for 4 to detect a rush timeout,
        /// which is outside EndStatus.
        /// </summary>
        public static int End
        {
            get { return Raw.ToInt("fn"); }
        }
        public static bool IsGin
        {
            get { return End == (int)EndStatus.Gin; }
        }
        public static bool IsKnock
        {
            get { return End == (int)EndStatus.Knock; }
        }
        public static bool IsUndercut
        {
            get { return End == (int)EndStatus.Undercut; }
        }


        public static int Knocker
        {
            get { return Raw.ToInt("kn"); }
        }

        /// <summary>
        /// Compares with the table model's seat, not with the winner-derived MySeat used by the
        /// other properties here.
        /// </summary>
        public static bool AmIKnocker
        {
            get { return Raw.ToInt("kn") == GlobalModel.tableModel.mySeat; }
        }

        public static bool AmIWinner
        {
            get { return WinnerSeat == MySeat; }
        }

        public static List<int> MyDeadwood
        {
            get
            {
                return Raw.ToIntList("dw" + MySeat);
            }
        }

        public static List<int> OpponentDeadwood
        {
            get
            {
                return Raw.ToIntList("dw" + OpponentSeat);
            }
        }

        /// <summary>
        /// Points the winner gained this hand, as new score minus old score at the winner seat. For
        /// gin or undercut ends a fixed 25 is taken off, while knock and an End of 0 keep the raw
        /// difference; e.g. old 40, new 87, gin gives 47 - 25 = 22.
        /// </summary>
        public static int WinnerDeadwoodScore
        {
            get
            {
                var diff = (Scores[WinnerSeat].ToInt() - OldScores[WinnerSeat].ToInt());
                if (End != (int)EndStatus.Knock && End != 0) diff -= 25;
                return diff;
            }
        }

        /// <summary>
        /// Flattens the opponent's list of meld lists into one int list, putting -1 between
        /// consecutive melds; e.g. [[1,2,3],[10,11,12]] becomes 1,2,3,-1,10,11,12, and no melds
        /// gives an empty list.
        /// </summary>
        public static List<int> OpponentMelds
        {
            get
            {
                var per = Raw.ToList<Object>("per" + OpponentSeat);
                var cards = new List<int>();

                for (var i = 0; i < per.Count; i++)
                {
                    if (i > 0 && i < per.Count) cards.Add(-1);
                    var list = per[i] as List<Object>;
                    list.ForEach((Object obj) =>
                    {
                        cards.Add(obj.ToInt());
                    });
                }
                return cards;
            }
        }

        /// <summary>
        /// Same flattening as OpponentMelds, applied to the local seat's "per" entry.
        /// </summary>
        public static List<int> MyMelds
        {
            get
            {
                var per = Raw.ToList<Object>("per" + MySeat);
                var cards = new List<int>();

                for (var i = 0; i < per.Count; i++)
                {
                    if (i > 0 && i < per.Count) cards.Add(-1);
                    var list = per[i] as List<Object>;
                    list.ForEach((Object obj) =>
                    {
                        cards.Add(obj.ToInt());
                    });
                }
                return cards;
            }
        }

        public static long WinnerId
        {
            get { return Raw.ToLong("wi"); }
        }

        public static int WinnerSeat
        {
            get { return Raw.ToInt("ws"); }
        }

        public static int MySeat
        {
            // Works for two seats only: if the winner is seat 1 and the local id is not the winner
            // id, MySeat is (1 + 1) % 2 = 0.
            get { return GlobalModel.myId == WinnerId ? WinnerSeat : (WinnerSeat + 1) % 2; }
        }

        public static int OpponentSeat
        {
            get { return (MySeat + 1) % 2; }
        }

        /// <summary>
        /// Indexes the seat snapshot passed to Setup, so it relies on SeatsSnap having an entry at
        /// index MySeat.
        /// </summary>
        public static object Me
        {
            get
            {
                return SeatsSnap[MySeat];
            }
        }

        public static object Opponent
        {
            get
            {
                return SeatsSnap[OpponentSeat];
            }
        }

        /// <summary>
        /// Unlike MyMelds and OpponentMelds, returns the nested meld lists unflattened, for any
        /// seat.
        /// </summary>
        public static List<object> GetMelds(int seat)
        {
            return Raw.ToList<Object>(string.Format("per{0}", seat));
        }

        public static List<int> GetDeadwoods(int seat)
        {
            return Raw.ToIntList(string.Format("dw{0}", seat));
        }

        /// <summary>
        /// Raw object form of the same "dw" entry that MyDeadwood returns as ints.
        /// </summary>
        public static List<object> MyDwList
        {
            get
            {
                return Raw.ToList<Object>("dw" + MySeat);
            }
        }

        public static List<object> OpponentDwList
        {
            get
            {
                return Raw.ToList<Object>("dw" + OpponentSeat);
            }
        }

        public static List<object> MyPers
        {
            get
            {
                return Raw.ToList<Object>("per" + MySeat);
            }
        }

        public static List<object> OpponentPers
        {
            get
            {
                return Raw.ToList<Object>("per" + OpponentSeat);
            }
        }

        /// <summary>
        /// One element per meld list, followed by the whole deadwood list as the last element, so
        /// the count is the number of melds plus one.
        /// </summary>
        public static List<object> MyCards
        {
            get
            {
                var list = new List<object>();
                MyPers.ForEach((Object obj) =>
                {
                    list.Add(obj);
                });
                list.Add(MyDwList);
                return list;
            }
        }

        public static List<object> OpponentCards
        {
            get
            {
                var list = new List<object>();
                OpponentPers.ForEach((Object obj) =>
                {
                    list.Add(obj);
                });
                list.Add(OpponentDwList);
                return list;
            }
        }

        public static Dynamic Moves
        {
            get { return Raw.ToDynamic("mv"); }
        }

        /// <summary>
        /// Each key of the "mv" Dynamic is parsed as a card number; int.Parse throws if a key is
        /// not numeric.
        /// </summary>
        public static List<int> Layoffs
        {
            get
            {
                var dyna = Raw.ToDynamic("mv");
                var lst = new List<int>();

                foreach (var pair in dyna)
                {
                    lst.Add(int.Parse(pair.Key));
                }

                return lst;
            }
        }

        public static int ThrowCard
        {
            get { return Raw.ToInt("s"); }
        }

        public static List<int> Scores
        {
            get { return Raw.ToIntList("scs"); }
        }

        public static int MyScore
        {
            get { return Scores[MySeat]; }
        }

        public static int OpponentScore
        {
            get { return Scores[OpponentSeat]; }
        }

        /// <summary>
        /// The game counts as over only when the payload carries "mny"; Money and Jackpot return 0
        /// otherwise.
        /// </summary>
        public static bool GameOver
        {
            get { return Raw.ContainsKey("mny"); }
        }

        public static long Money
        {
            get { return GameOver ? Raw.ToLong("mny") : 0; }
        }

        public static long Jackpot
        {
            get { return GameOver ? Raw.ToLong("jcp") : 0; }
        }

        public static List<int> OldScores
        {
            get { return Raw.ToIntList("osc"); }
        }

        public static int MyOldScore
        {
            get { return OldScores[MySeat]; }
        }

        public static int OpponentOldScore
        {
            get { return OldScores[OpponentSeat]; }
        }

        /// <summary>
        /// Stores the given references as they are, replacing the previous result completely.
        /// </summary>
        public static void Setup(Dynamic val, List<Object> seatsSnap)
        {
            Raw = val;
            SeatsSnap = seatsSnap;

        }
    }
}
