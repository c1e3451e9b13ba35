/*
 * Shows leaderboards with three tabs, where the top three entries go to Podium and the rest to the
 * list. Init fetches all boards once, and SetTab then slices the board chosen by the tab index.
 * The fetched model is cached, so later tab switches read it without another request.
 */
using velleza.binding;
using System;
using System.Linq;
using velleza;

namespace Calrario.Module
{
    public class LeaderBoardModule : ListModule
    {
        #region Bindings

        public Binding Podium = new Binding();

        public Binding ActiveTab = new Binding(0);

        #endregion
        /// <summary>
        /// Order matches the tab indices handled in SetTab: 0 General, 1 Daily, 2 Xp.
        /// </summary>
        public enum TabTypes
        {
            General,
            Daily,
            Xp
        }

        private model.LeaderBoardModel LeaderBoardModel;

        public int Tab { get; set; }
        /// <summary>
        /// Written at the end of SetTab, but nothing in this module reads it.
        /// </summary>
        public int OldTab;

        public Action<Sprite2D> OnLoading;
        public Action<Sprite2D> OnLoaded;
        public Action<Sprite2D> OnError;
        public Action<Sprite2D> OnTabChange;

        public override void Init()
        {
            SetupListBinding();
            FetchLeadersList();
        }

        public void SetTab(int tab, bool update = false)
        {
            // Selecting the current tab is ignored unless update forces the bindings to be
            // refilled.
            if (tab == Tab && !update)
            {
                return;
            }
            
            // All three boards must be present; one missing board blocks every tab.
            if (LeaderBoardModel == null || LeaderBoardModel.Daily == null || LeaderBoardModel.General == null || LeaderBoardModel.Xp == null)
            {
                OnError?.Invoke(this);
                return;
            } 

            // Computed before Tab is overwritten, so OnTabChange fires only on a real switch and
            // not on forced updates.
            bool isTabChanged = (Tab != tab);
            Tab = tab;
            ActiveTab.Value = tab;

            // A tab outside 0 to 2 still sets ActiveTab but leaves the list and podium as they
            // were.
            switch (Tab)
            {
                case 0:
                    if (LeaderBoardModel.General != null)
                    {
                        if (ListBinding != null)
                        {
                            // For example, a 10-entry board gives 3 podium entries and a list of
                            // 7. A board with 3 or fewer entries leaves the list empty.
                            ListBinding.Value = LeaderBoardModel.General.Skip(3).ToList();
                        }
                        Podium.Value = LeaderBoardModel.General.Take(3).ToList();
                    }
                    break;
                case 1:
                    if (LeaderBoardModel.Daily != null)
                    {
                        if (ListBinding != null)
                        {
                            ListBinding.Value = LeaderBoardModel.Daily.Skip(3).ToList();
                        }
                        Podium.Value = LeaderBoardModel.Daily.Take(3).ToList();
                    }
                    break;
                case 2:
                    if (LeaderBoardModel.Xp != null)
                    {
                        if (ListBinding != null)
                        {
                            ListBinding.Value = LeaderBoardModel.Xp.Skip(3).ToList();
                        }
                        Podium.Value = LeaderBoardModel.Xp.Take(3).ToList();
                    }
                    break;
            }

            if (isTabChanged)
                OnTabChange?.Invoke(this);
            OldTab = tab;
        }

        private async void FetchLeadersList()
        {
            OnLoading?.Invoke(this);
            LeaderBoardModel = await model.LeaderBoardModel.Refresh();
            // An empty General board counts as a failed load, even when the other boards have
            // entries.
            if (LeaderBoardModel == null || LeaderBoardModel.Daily == null || LeaderBoardModel.General == null || LeaderBoardModel.Xp == null || LeaderBoardModel.General.Count == 0)
            {
                OnError?.Invoke(this);
                return;
            }
            OnLoaded?.Invoke(this);
            // Forced update, because Tab already equals its own value and would otherwise be
            // ignored.
            SetTab(Tab, true);
        }
    }
}
