/*
 * ClaimableBonusModel.Setup stores the server's bonus list, the money amount and an availability
 * time, then dispatches RefreshTag. ClaimableBonusModule listens for that tag and rebinds its
 * list. Claim only sends the daily-bonus event; the result comes back through a later Setup.
 */
using System.Collections.Generic;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class ClaimableBonusModule : ListModule, IBindingContext
    {
        public const string RefreshTag = "ClaimableBonus:Update";
        public const string ClaimTag = "ClaimableBonus:Claim";

        public Binding RefreshListenerBinding = new Binding(null, new[] { RefreshTag });
        public Binding ClaimBonusBinding = new Binding(null, new[] { ClaimTag });
        public Binding ClaimableBonus = new Binding();

        public System.Action<Sprite2D> OnRefresh;
        public int Count;

        public override void Init()
        {
            // Refresh runs once before subscribing, so data that is already loaded shows at once.
            SetupListBinding(Tag);
            Refresh();
            RefreshListenerBinding.OnChange += (sender, value, old) =>
            {
                Refresh();
                return true;
            };
            // Dispatches on ClaimTag are accepted without any action.
            ClaimBonusBinding.OnChange += (sender, value, old) =>
            {
                return true;
            };
        }

        private void Refresh()
        {
            // An empty bonus list leaves the list, the binding and the callback untouched.
            if (ClaimableBonusModel.BonusList.Count > 0)
            {
                if (ListBinding != null)
                    ListBinding.Value = ClaimableBonusModel.BonusList;
                // The bound value is the static model's Type, not an instance.
                ClaimableBonus.Value = typeof(ClaimableBonusModel);
                OnRefresh?.Invoke(this);
            }
        }
        public void Claim()
        {
            GameNetwork.sendPlayerEvent("ClaimDailyBonus");
        }
    }

    public static class ClaimableBonusModel
    {
        public static List<long> BonusList = new List<long>();
        public static List<long> List = new List<long>();
        public static int BonusIndex = 0;

        public static long Bonus { get; internal set; }
        public static long AvailableAt { get; internal set; }

        public static void Setup(List<object> list, long money, int remaining)
        {
            BonusList.Clear();
            foreach (var element in list)
            {
                BonusList.Add(element.ToLong());
            }

            Bonus = money;
            // `remaining` is in seconds and AvailableAt is in RealTime milliseconds. Example:
            // remaining 30 at RealTime 5000 gives 35000.
            AvailableAt = remaining * 1000 + Platform.RealTime;
            Binding.DispatchByTag(ClaimableBonusModule.RefreshTag);
        }
        public static bool IsAvailable => Remaining <= 0;
        /// <summary>
        /// Whole seconds left, floored and clamped at 0. With AvailableAt 35000 and RealTime 20000
        /// this is 15, and with 999 ms left it is already 0, so IsAvailable is true.
        /// </summary>
        public static long Remaining => Mathf.Max(0, (AvailableAt - Platform.RealTime) / 1000);
    }
}
