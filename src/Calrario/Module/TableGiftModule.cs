/*
 * Lists the sendable gifts and sends a chosen gift to a player at the table. The gift list is
 * cached in static fields shared by all instances and fetched again after an hour. A gift is only
 * sent when the user has enough money.
 */
using System;
using System.Collections.Generic;
using Calrario.model;
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class TableGiftModule : ListModule
    {
        public static Binding SelectedGift = new Binding();
        public static Binding UserPreferences = new Binding(typeof(UserPreferences));

        private static long _lastFetchedTime;
        /// <summary>
        /// Milliseconds, matching Platform.RealTime.
        /// </summary>
        private readonly long _fetchFrequency = 60 * 60 * 1000; // 1 hour
        public Action<Sprite2D> OnLoaded;
        public Action<Sprite2D> OnError;
        public Action<Sprite2D> OnNotEnoughMoney;
        public int PlayerId;

        private static List<GiftModel> _giftList;

        /// <summary>
        /// Fetch when nothing has been fetched yet or the last fetch is more than an hour old.
        /// </summary>
        private bool _shouldFetchGifts => _lastFetchedTime == 0 || Platform.RealTime - _lastFetchedTime > _fetchFrequency;

        public override void Init()
        {
            SelectedGift.Value = null;
            SetupListBinding();
            GetGifts();

            // The receiving player's id comes from the first script argument.
            PlayerId = Script.Arg(0).ToInt();
        }

        public async void GetGifts()
        {
            if (_shouldFetchGifts)
            {
                _giftList = await Api.Gift();
                // An empty result leaves the time at 0, so the next call fetches again.
                _lastFetchedTime = _giftList.Count > 0 ? Platform.RealTime : 0;
            }

            if (_giftList != null && _giftList.Count > 0)
            {
                ListBinding.Value = _giftList;
                this.OnLoaded?.Invoke(this);
            }
            else
                this.OnError?.Invoke(this);
        }

        public void SendGift(int giftId, int giftPrice)
        {
            // A price equal to the user's money is allowed.
            if (giftPrice > GlobalModel.myMoney)
            {
                this.OnNotEnoughMoney?.Invoke(this);
                return;
            }
 
            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic
            {
                {"t", GameNetwork.TARGET_TABLE},
                {"receiver",PlayerId},
                {"gift", giftId}
            });
        }
    }
}
