/*
 * Keeps the player's league screen in step with league data. Bindings mirror rank, league, score
 * and counts. Change handlers on EndGame, MyLeagueCombined and MyRank use the static LeagueChange
 * and NewInLeague flags as a handshake: EndGame sets one flag and refetches, the combined-league
 * handler raises the league-change or welcome event, and the rank handler clears the flag so that
 * the move is not also reported as a rank change. FetchGroup reloads LeagueModel.League and
 * dispatches by league state. The per-frame update counts down to the end date and refetches when
 * the countdown reaches zero.
 */
using System;
using velleza;
using velleza.binding;
using velleza.layout;
using Mathf = velleza.Mathf;
using calrario.model;

namespace Calrario.Module
{
    using System.Collections.Generic;
    using Calrario.model;

    public class LeagueModule : Group2D, IBindingContext
    {
        /// <summary>
        /// Tags given to the bindings below, in the same way OfferModule feeds its dot list through
        /// Binding.DispatchByTag.
        /// </summary>
        public const string MyScoreTag = "LeagueModule:MyScore";
        public const string MyRankTag = "LeagueModule:MyRank";
        public const string MyLeagueTag = "LeagueModule:MyLeague";
        public const string MyLeagueCombinedTag = "LeagueModule:MyLeagueCombined";
        public const string MyRemainingPlayCountTag = "LeagueModule:MyRemainingPlayCount";
        public const string MyGroupListCountTag = "LeagueModule:MyGroupListCount";
        public const string EndGameTag = "LeagueModule:EndGame";


        public Action<Sprite2D> OnError;
        public Action<Sprite2D> OnLoaded;
        public Action<Sprite2D> OnWelcomeLeague;
        public Action<Sprite2D> OnRankChange;
        public Action<Sprite2D> OnLeagueChange;
        public Action<Sprite2D> OnNotEligible;
        public Action<Sprite2D> OnLeagueFinish;
        public Action<Sprite2D> OnLobbyLoaded;
        public Action<Sprite2D> OnInstantPromote;
        public Action<Sprite2D> OnFirstFetch;

        /// <summary>
        /// Static, so the current group info is shared by every LeagueModule instance.
        /// </summary>
        public static Binding MyGroup = new Binding(null);
        public Binding MyRank = new Binding(MyLeagueModel.Rank, MyRankTag);
        public Binding MyLeague = new Binding(MyLeagueModel.LeagueId, MyLeagueTag);
        public Binding MyLeagueCombined = new Binding(MyLeagueModel.CombinedLeagueId, MyLeagueCombinedTag);
        public Binding MyRemainingPlayCount = new Binding(0, MyRemainingPlayCountTag);
        public Binding MyGroupListCount = new Binding(0, MyGroupListCountTag);
        public Binding MyId = new Binding(GlobalModel.myId);
        public Binding MyScore = new Binding(MyLeagueModel.Score, MyScoreTag);
        public Binding OldRank = new Binding(0);
        public Binding PrevRank = new Binding(0);
        public Binding PrevLeagueInfo = new Binding(null);
        public Binding EndGame = new Binding(null, EndGameTag);
        public Binding SafeScreenR = new Binding(Device.screenSafeRight);
        public Binding Remaining = new Binding(null);

        public static ListBinding MyGroupList;
        public static ListBinding MyRankGroupList;
        /// <summary>
        /// Set by the EndGame handler on an instant promote and cleared by the MyRank handler on
        /// the next rank change; while it is set, a new combined league raises OnLeagueChange and
        /// the rank move raises no OnRankChange.
        /// </summary>
        public static bool LeagueChange = false;
        public static bool NewInLeague = false;
        public static Sprite2D GroupListContainer = null;

        public string GroupXml { get; set; }
        public string RankXml { get; set; }
        public List<LeagueInfoModel> LeagueInfoList;

        public override void Init() {
            // Without league data, no handlers are attached and no fetch is scheduled.
            if (LeagueModel.League == null)
                return;

            // Rebuilt on each Init and placed into the static GroupListContainer as it stands at
            // that moment.
            MyGroupList = new ListBinding() {
                Container = GroupListContainer,
                XmlPath = GroupXml
            };

            MyLeagueCombined.OnChange += (sender, val, old) => {
                // Ignores clears and repeated values; e.g. 12 to 12 returns without refreshing.
                if (val == null || val.ToInt() == old.ToInt())
                    return true;

                // A combined id of 0 updates nothing, so only a real league assignment refreshes
                // the list.
                if (val.ToInt() != 0) {
                    MyGroupList.Value = LeagueModel.League.List;
                    MyGroup.Value = LeagueModel.League.LeagueInfo;
                    MyGroupListCount.Value = LeagueModel.League.List.Count;

                    MyLeague.Value = LeagueModel.League.LeagueInfo.LeagueId;

                    // LeagueChange takes priority over NewInLeague; with both false, only the
                    // bindings refresh and no event fires.
                    if (LeagueChange) {
                        PrevRank.Value = LeagueModel.League.PrevRank;
                        PrevLeagueInfo.Value = LeagueModel.League.PrevLeagueInfo;

                        OnLeagueChange?.Invoke(this);
                    }
                    else if (NewInLeague) {
                        OnWelcomeLeague?.Invoke(this);
                    }
                }

                return true;
            };

            MyRank.OnChange += (sender, val, old) => {
                if (val == null)
                    return true;

                // Only a change in the rank number counts; the first change after a league change
                // or welcome just clears that flag and raises no OnRankChange.
                if (old.ToInt() != val.ToInt()) {
                    if (LeagueChange) {
                        LeagueChange = false;
                    }
                    else if (NewInLeague) {
                        NewInLeague = false;
                    }
                    else {
                        // Keeps the rank from before the change for OnRankChange listeners, e.g.
                        // moving from 5 to 3 sets OldRank to 5.
                        OldRank.Value = old.ToInt();
                        MyGroupList.Value = LeagueModel.League.List;
                        MyGroup.Value = LeagueModel.League.LeagueInfo;
                        MyGroupListCount.Value = LeagueModel.League.List.Count;

                        OnRankChange?.Invoke(this);
                    }
                }

                return true;
            };

            EndGame.OnChange += (sender, val, old) => {
                if (val == null)
                    return false;

                if (val.ToBool("instantPromote")) {
                    // A league id of 0 or less is treated as a first entry, setting NewInLeague,
                    // and OnInstantPromote does not fire.
                    if (MyLeague.Value.ToInt() <= 0) {
                        NewInLeague = true;
                    }
                    else {
                        LeagueChange = true;

                        OnInstantPromote?.Invoke(this);
                    }
                }

                // Every non-null EndGame value triggers a refetch, whether or not it is a promote.
                FetchGroup();
                return true;
            };

            // The first fetch is deferred by a timer instead of running inside Init, and it is the
            // only call that passes true, which raises OnFirstFetch.
            Timer.delay(() => { FetchGroup(true); }, 1);
        }

        public async void FetchGroup(bool firstFetch = false) {
            // Replaces the shared league data before checking it, so a failed update leaves
            // LeagueModel.League null or unsuccessful for every reader, including
            // UpdateBehaviours.
            LeagueModel.League = await LeagueModel.UpdateLeague();

            if (LeagueModel.League == null || LeagueModel.League.Success != true || LeagueModel.League.LeagueStatus != true) {
                OnError?.Invoke(this);
                return;
            }

            // Prefers the locally kept play count for this player id; a stored 0 falls back to the
            // server's RemainingPlayCount, e.g. stored 0 and server 5 gives 5, while stored 2
            // gives 2.
            MyRemainingPlayCount.Value = LeagueModel.PlayCount[string.Format($"{GlobalModel.myId}")].ToInt() == 0 ? LeagueModel.League.RemainingPlayCount : LeagueModel.PlayCount[string.Format($"{GlobalModel.myId}")].ToInt();

            // States are checked in this order, and a negative EndDate counts as finished even
            // when the state is in-group; a state matching none leaves the bindings unchanged.
            if (LeagueModel.League.State == LeagueModel.League.LEAGUE_STATE_NOTELIGIBLE) {
                OnNotEligible?.Invoke(this);
            }
            else if (LeagueModel.League.State == LeagueModel.League.LEAGUE_STATE_RESTARTING ||
                LeagueModel.League.LeagueInfo.EndDate < 0) {
                MyGroup.Value = LeagueModel.League.LeagueInfo;
                OnLeagueFinish?.Invoke(this);
            }
            else if (LeagueModel.League.State == LeagueModel.League.LEAGUE_STATE_INGROUP) {
                MyGroupList.Value = LeagueModel.League.List;
                MyGroup.Value = LeagueModel.League.LeagueInfo;
                MyGroupListCount.Value = LeagueModel.League.List.Count;

                OnLoaded?.Invoke(this);
            }
            // OnFirstFetch fires after the state event, and only when the fetch passed the success
            // checks.
            if (firstFetch) {
                OnFirstFetch?.Invoke(this);
            }
        }

        /// <summary>
        /// Starts at -1 so that the first computed value, even 0, counts as a change and fires the
        /// finish path.
        /// </summary>
        private int _lastRemaining = -1;
        private int _remaining = 0;

        public override void UpdateBehaviours(float time, bool isParentVisible) {
            base.UpdateBehaviours(time, isParentVisible);

            // An EndDate of 0 disables the countdown.
            if (LeagueModel.League != null && LeagueModel.League.Success && LeagueModel.League.LeagueInfo != null && LeagueModel.League.LeagueInfo.EndDate != 0) {
                long currentTs = Platform.RealTime / 1000;
                // RealTime divided by 1000 is compared with EndDate plus 3 and clamped at 0; e.g.
                // EndDate 1000 and RealTime 990000 gives 1003 - 990 = 13.
                _remaining = Mathf.Max((int)(LeagueModel.League.LeagueInfo.EndDate + 3 - currentTs), 0);
                // Bindings and events update only when the value changes, so once 0 is reached,
                // the finish event and refetch run once until a new EndDate raises the value
                // again.
                if (_lastRemaining != _remaining) {
                    _lastRemaining = _remaining;

                    Remaining.Value = _remaining;
                    if (_remaining == 0) {
                        OnLeagueFinish?.Invoke(this);
                        FetchGroup();
                    }
                }
            }
        }
    }
}
