/*
 * Tracks one bonus identified by BonusId, from its countdown through to its claim, and reports
 * each stage through callbacks, bindings and, when AutoAnimation is set, queued animations. Init
 * subscribes to the "bonusinfo:" tag for this bonus, and each dispatch runs Refresh, which clears
 * the per-cycle flags, reloads the bonus from BonusModel and reports the outcome of any pending
 * claim. UpdateBehaviours runs every frame: it publishes the lobby state, starts a server refresh
 * when the refresh countdown hits zero, computes the remaining time for the bonus type, and marks
 * the bonus ready at zero. ClaimCustom sets _claiming, which freezes the per-frame countdown until
 * the next Refresh arrives.
 */
using System;
using System.Collections.Generic;
using velleza;
using velleza.binding;
using velleza.layout;

namespace Calrario.Module
{
    public class BonusModule : Group2D, IBindingContext
    {
        public Action<Sprite2D> OnTick;        // remaining time has updated
        public Action<Sprite2D> OnReady;       // remaining time is 0
        public Action<Sprite2D> OnClaim;       // user called bonus module's Claim method and it resulted in success
        public Action<Sprite2D> OnInit;
        public Action<Sprite2D> OnClaimError;  // bonus claim failed

        public Action<Sprite2D> OnPause;

        public Action<Sprite2D> OnStart;
        public Action<Sprite2D> OnRefreshing;
        public Action<Sprite2D> OnRefreshed;
        public Func<bool> CheckPlaying;

        public string BonusId;
        public string Xml;
        public Sprite2D Container;
        public Binding RefreshListener;
        public ListBinding ListBinding;

        public bool AutoAnimation;

        public Binding BonusInfo = new Binding();
        public Binding RemainingRefresh = new Binding();
        public Binding Remaining = new Binding();
        public Binding IsLobby = new Binding();
        public Binding ClaimedMoney = new Binding();
        public Binding ClaimInfo = new Binding();

        private calrario.model.BonusModel _bonus;
        private calrario.model.BonusItemModel _bonusItem;
        /// <summary>
        /// -1 never matches a real remaining value, so the first computed value, even 0, is always
        /// published.
        /// </summary>
        private int _lastRemaining = -1;
        /// <summary>
        /// -1 makes the first frame always fire either OnStart or OnPause, because the computed
        /// state is only ever 0 or 1.
        /// </summary>
        private int _state = -1;
        private int _lastRemainingRefresh = -1;
        /// <summary>
        /// Real-time second at which a PlayTime bonus reaches zero; 0 means no play session is
        /// being timed.
        /// </summary>
        private long _playEndTime;
        private bool _claiming;
        private bool _ready;
        private bool _initCalled;
        private bool _isLobby;
        private bool _refreshing;

        public override void Init()
        {
            // The item list is only built when both a template path and a container are given.
            if (Xml != null && Container != null)
                ListBinding = new ListBinding { XmlPath = Xml, Container = Container };

            RefreshListener = new Binding(null, new[] { "bonusinfo:" + BonusId });
            // Values that are not BonusClaimInfo become null, so such a dispatch refreshes without
            // reporting a claim.
            RefreshListener.OnChange += (sender, value, old) =>
            {
                Refresh(value as calrario.model.BonusClaimInfo);
                return true;
            };

            // If the model already has data, the widget fills in now instead of waiting for the
            // next tagged dispatch.
            if (calrario.model.BonusModel.Initialized)
                Refresh(calrario.model.BonusModel.GetBonusClaimInfo(BonusId));
        }

        private void Refresh(calrario.model.BonusClaimInfo claim)
        {
            _lastRemaining = -1;
            _playEndTime = 0;
            // Captured before the reset so that a claim that ends with no claim info can still be
            // reported as an error.
            var wasClaiming = _claiming;
            // OnRefreshed only fires when UpdateBehaviours had started a refresh that this call
            // completes.
            if (_refreshing)
                OnRefreshed?.Invoke(this);
            _claiming = _ready = _refreshing = false;
            _bonusItem = null;

            _bonus = BonusId != null ? calrario.model.BonusModel.Get(BonusId) : null;
            // Without a bonus the flags stay cleared and BonusInfo keeps its previous value.
            if (_bonus == null)
                return;
            _bonusItem = _bonus.Current;

            BonusInfo.Value = _bonus;

            // OnInit and the init animation happen once per module instance, on the first refresh
            // that finds a bonus.
            if (!_initCalled)
            {
                _initCalled = true;
                OnInit?.Invoke(this);
                if (AutoAnimation)
                    QueueAnimation = "Bonus:Init";
            }

            // A claim-info value means the claim succeeded. With no claim info but a claim in
            // flight, the claim failed. Otherwise this was a plain refresh and no claim callback
            // fires.
            if (claim != null)
            {
                ClaimedMoney.Value = claim.Money;
                ClaimInfo.Value = claim;
                OnClaim?.Invoke(this);
                if (AutoAnimation)
                    QueueAnimation = "Bonus:Claim";
            }
            else if (wasClaiming)
            {
                OnClaimError?.Invoke(this);

                if (AutoAnimation)
                    QueueAnimation = "Bonus:ClaimError";
            }

            if (ListBinding != null)
            {
                // An empty list is assigned first, so the binding sees a different value before
                // the bonus items are set.
                ListBinding.Value = new List<calrario.model.BonusItemModel>();
                ListBinding.Value = _bonus.Items;
            }
        }

        public override void UpdateBehaviours(float time, bool isParentVisible)
        {
            base.UpdateBehaviours(time, isParentVisible);

            var isLobby = !calrario.model.GlobalModel.tableModel.isPlaying();

            // Published on the first frame, while IsLobby is still null, and afterwards only when
            // the lobby state changes.
            if (IsLobby.Value == null || isLobby != _isLobby)
                IsLobby.Value = _isLobby = isLobby;

            // Nothing is counted while a refresh or a claim is waiting for the server's answer;
            // Refresh clears both flags.
            if (_refreshing || _claiming || _bonus == null || !calrario.model.BonusModel.Initialized)
                return;

            var remainingRefresh = _bonus.RemainingRefresh;
            // A NextRefreshTime of 0 or less means no refresh countdown is running. Otherwise the
            // value is published only when it changes.
            if (_bonus.NextRefreshTime > 0 && _lastRemainingRefresh != remainingRefresh)
            {
                _lastRemainingRefresh = remainingRefresh;
                RemainingRefresh.Value = _lastRemainingRefresh;
                // When the refresh countdown hits zero, the bonus asks for fresh data and
                // _refreshing blocks further frames until the tagged dispatch runs Refresh.
                if (remainingRefresh == 0 && !_refreshing)
                {
                    OnRefreshing?.Invoke(this);
                    _bonus.UpdateSelf();
                    _refreshing = true;
                    return;
                }
            }

            // Once ready, the countdown stays frozen until a claim or a refresh resets _ready.
            if (_ready)
                return;

            var table = calrario.model.GlobalModel.tableModel;

            int duration;
            // Counts as playing only when the user holds a seat and the table is in play.
            var isPlaying = table.mySeat != -1 && table.Playing;

            // A PlayTime bonus only counts down while the user plays. Example: Duration 300 at
            // second 1000 gives an end of 1300, and at second 1100 Duration becomes 200. If play
            // stops, the end resets, so the next session resumes from 200.
            if (_bonus.Type == calrario.model.BonusType.PlayTime && !_bonus.IsWaiting)
            {
                if (isPlaying)
                {
                    var now = Platform.RealTime / 1000;

                    if (_playEndTime == 0)
                        _playEndTime = now + _bonus.Duration;

                    _bonus.Duration = Mathf.Max((int)(_playEndTime - now), 0);
                }
                else
                {
                    _playEndTime = 0;
                }

                duration = _bonus.Duration;
            }
            else if (_bonus.Type == calrario.model.BonusType.PlayCount && !_bonus.IsWaiting)
            {
                _playEndTime = 0;
                duration = _bonus.Duration;
            }
            else
            {
                _playEndTime = 0;
                duration = _bonus.Remaining;
            }

            // 1 means waiting and 0 means active. Each change fires one start or pause callback,
            // and resets _lastRemaining so the new countdown is published from its first value.
            var state = _bonus.IsWaiting ? 1 : 0;
            if (state != _state)
            {
                if (state == 0)
                {
                    OnStart?.Invoke(this);
                    if (AutoAnimation)
                        QueueAnimation = "Bonus:Start";
                }
                else
                {
                    OnPause?.Invoke(this);
                    if (AutoAnimation)
                        QueueAnimation = "Bonus:Pause";
                }
                _state = state;
                _lastRemaining = -1;
            }

            // When the waiting period is over, the waiting state is cleared and BonusInfo is
            // republished. The next frame then computes the active countdown.
            if (duration == 0 && _bonus.IsWaiting)
            {
                _bonus.ClearWaitingState();
                _lastRemaining = -1;
                _playEndTime = 0;
                BonusInfo.Value = _bonus;
                return;
            }

            if (_lastRemaining != duration)
            {
                _lastRemaining = duration;
                Remaining.Value = _lastRemaining;
                OnTick?.Invoke(this);
                // At zero the bonus becomes claimable, and ClaimedMoney shows the current item's
                // money before the claim is made.
                if (_lastRemaining == 0)
                {
                    _ready = true;
                    ClaimedMoney.Value = _bonus.Current.Money;
                    OnReady?.Invoke(this);
                    if (AutoAnimation)
                        QueueAnimation = "Bonus:Ready";
                }
            }
        }

        public void Claim()
        {
            ClaimCustom("BonusClaim");
        }

        /// <summary>
        /// Repeated calls are ignored while a claim is in flight. ClaimedMoney is cleared until
        /// Refresh reports the result, and a null event name is sent as an empty string.
        /// </summary>
        public void ClaimCustom(string eventName)
        {
            if (_claiming)
                return;

            ClaimedMoney.Value = null;
            _claiming = true;

            calrario.net.GameNetwork.sendPlayerEvent(eventName ?? "", BonusId);
        }
    }
}
