/*
 * Keeps a static table of time- and play-count-based bonuses, rebuilt from compact server maps or
 * replaced one object at a time, and announces each change through Binding.DispatchByTag under the
 * tag "bonusinfo:" plus the bonus id. Each refresh stamps ReceiveTime, and the Remaining and
 * RemainingRefresh getters count down from that stamp against Platform.RealTime. UpdatePlayCount
 * spends one play from each running PlayCount bonus. Claim details travel with each dispatch, but
 * only deferred single-bonus refreshes keep them for a later GetBonusClaimInfo call. Initialized
 * is true only after a refresh done under the current player id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrario.net;
using velleza.binding;
using velleza;

namespace calrario.model
{
    public class BonusClaimInfo
    {
        public int Index;
        public long Money;
        public velleza.Dynamic Extra;
    }

    public class BonusItemModel
    {
        public int Duration;
        public long Money;
        public bool IsClaimed;
        public bool IsCurrent;
    }

    public class BonusModel
    {
        /// <summary>
        /// Keyed by bonus id. Each Refresh overload overwrites the entry for its id, so Get returns
        /// the most recently refreshed object, or null if the id was never refreshed.
        /// </summary>
        private static Dictionary<string, BonusModel> _bonusMap = new Dictionary<string, BonusModel>();
        /// <summary>
        /// Only the three-argument Refresh with deferred set writes here; the dictionary overload
        /// dispatches its claims without storing them.
        /// </summary>
        private static Dictionary<string, BonusClaimInfo> _bonusClaimInfo = new Dictionary<string, BonusClaimInfo>();

        public bool _refreshing = false;
        public string Id;
        public BonusType Type;
        public int CurrentIndex;
        public List<BonusItemModel> Items = new List<BonusItemModel>();
        public int Duration;
        public long ReceiveTime;
        public bool IsWaiting;
        public long NextRefreshTime;
        public int Order;

        public int RemainingRefresh
        {
            get
            {
                // The RealTime difference is divided by 1000 before it is subtracted, and the
                // result is clamped at 0: NextRefreshTime 120 with a difference of 30000 gives 90.
                return Mathf.Max((int)(NextRefreshTime - (Platform.RealTime - ReceiveTime) / 1000), 0);
            }
        }

        public int Remaining
        {
            get 
            {
                // Same countdown as RemainingRefresh but from Duration: Duration 60 with a
                // RealTime difference of 75000 gives -15, which is clamped to 0.
                return Mathf.Max((int)(Duration - (Platform.RealTime - ReceiveTime) / 1000), 0);
            }
        }

        public BonusItemModel Current
        {

            get
            {
                // Any index outside Items, including the negative case, yields null rather than
                // throwing.
                if(CurrentIndex < 0 || CurrentIndex >= Items.Count)
                {
                    return null;
                }
                return Items[CurrentIndex];
            }
        }

        private static long _lastBonusPlayerId = 0;
        public static bool Initialized
        {
            get
            {
                // False while no refresh has happened (id 0), and false again after
                // GlobalModel.myId changes until the next refresh for the new player.
                return _lastBonusPlayerId != 0 && GlobalModel.myId == _lastBonusPlayerId;
            }
        }

        public List<object> ItemsAsObject
        {
            get
            {
                return Items.ConvertAll(b => (object)b);
            }
        }
        // Convert list to List<object>

        public void ClearWaitingState()
        {
            // Needs CurrentIndex to point at an item, because Current returns null otherwise.
            // Restarts the countdown with the current item's Duration from now.
            if(IsWaiting)
            {
                Duration = Current.Duration;
                ReceiveTime = Platform.RealTime;
                IsWaiting = false;
            }
        }

        public static void UpdatePlayCount()
        {
            foreach (string event_Id in _bonusMap.Keys)
            {
                BonusModel bonus = _bonusMap[event_Id];
                // For PlayCount bonuses Duration is used as a counter and loses one here per call;
                // waiting or exhausted bonuses are skipped. Each change is dispatched with a null
                // claim.
                if (bonus.Type == BonusType.PlayCount && !bonus.IsWaiting && bonus.Duration > 0)
                {
                    bonus.Duration--;
                    Binding.DispatchByTag("bonusinfo:"+bonus.Id, null);
                }
            }
        }
        public static void Refresh(velleza.Dynamic map)
        {
            _lastBonusPlayerId = GlobalModel.myId;
            foreach (string event_Id in map.Keys)
            {
                var entry = map[event_Id] as velleza.Dynamic; // d:definition, c:CurrentIndex, r:Duration, w:waiting, n:NextRefreshTime, o:order, m:claim
                var definition = entry["d"] as velleza.Dynamic; // l:list, t:EventType

                // ReceiveTime is stamped at parse time, so the countdowns start when this map
                // arrives, not when the server built it.
                var bonus = new BonusModel()
                {
                    Id = event_Id,
                    Type = (BonusType)definition.ToInt("t"),
                    CurrentIndex = entry.ToInt("c"),
                    Duration = entry.ToInt("r"),
                    IsWaiting = entry.ToBool("w"),
                    ReceiveTime = Platform.RealTime,
                    NextRefreshTime = entry.ToLong("n"),
                    Order = entry.ToInt("o")
                };
                var list = definition["l"] as List<object>;
                foreach (object data in list)
                {
                    // Items.Count is read before Add, so it equals this item's index: with
                    // CurrentIndex 2 and three items, items 0 and 1 are claimed and item 2 is
                    // current.
                    bonus.Items.Add(new BonusItemModel()
                    {
                        Duration = data.ToInt("d"),
                        Money = data.ToLong("m"),
                        IsClaimed = bonus.CurrentIndex > bonus.Items.Count,
                        IsCurrent = bonus.CurrentIndex == bonus.Items.Count
                    });
                }
                _bonusMap[event_Id] = bonus;

                BonusClaimInfo claim = null;
                // Without an "m" entry the dispatch below carries a null claim.
                if (entry.ContainsKey("m"))
                {
                    var m = entry.ToDynamic("m");
                    claim = new BonusClaimInfo()
                    {
                        Index = m.ToInt("c"),
                        Money = m.ToLong("m")
                    };
                }
                Binding.DispatchByTag("bonusinfo:"+event_Id, claim);
            }
        }

        public static void Refresh(BonusModel bonus, BonusClaimInfo claim, bool deferred=false)
        {
            _lastBonusPlayerId = GlobalModel.myId;
            var event_Id = bonus.Id;
            _bonusMap[event_Id] = bonus;
            // The claim is stored only when deferred; otherwise listeners see it only in this
            // dispatch.
            if (deferred)
            {
                _bonusClaimInfo[event_Id] = claim;
            }
            // Resets the countdown base for the passed object, which is now the one in the map.
            bonus.ReceiveTime = Platform.RealTime;
            Binding.DispatchByTag("bonusinfo:"+event_Id, claim);
        }

        public void UpdateSelf()
        {
            // The flag stops repeated BonusCheck requests for this bonus while it stays set.
            if(!_refreshing)
            {
                GameNetwork.sendPlayerEvent("BonusCheck", this.Id);
                _refreshing = true;
            }
        }

        public static BonusModel Get(string id)
        {
            BonusModel result;
            if (_bonusMap.TryGetValue(id, out result))
            {
                return result;
            }
            return null;
        }

        public static BonusClaimInfo GetBonusClaimInfo(string id)
        {
            BonusClaimInfo result;
            if (_bonusClaimInfo.TryGetValue(id, out result))
            {
                return result;
            }
            return null;
        }

    }
}
