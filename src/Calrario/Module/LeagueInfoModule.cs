/*
 * Fills a league screen's bindings. Init first binds an embedded JSON group list and its size,
 * then starts FetchLeagueInfo. That method awaits league data, binds the league list and the
 * divisions of the first league that has any, and finally raises OnLoaded. The Xml paths and
 * containers must be assigned before Init, because each ListBinding takes them when it is built.
 * OnLoaded fires only after a non-null fetch result.
 */
using System;
using System.Collections.Generic;
using Calrario.model;
using velleza;
using velleza.binding;
using velleza.layout;

namespace Calrario.Module
{
    public class LeagueInfoModule : Group2D, IBindingContext
    {
        private List<GroupInfoModel> List;
        public Action<Sprite2D> OnLoaded;

        /// <summary>
        /// Sample group list read in Init under the groupList key; its 14 entries set
        /// MockPlayerCount.
        /// </summary>
        private string MockData = "{\"groupList\": [{\"nick\": \"Orion\",\"score\": 300000,\"avatar\": 1,\"playerid\": 1},{\"nick\": \"Juno\",\"score\": 290000,\"avatar\": 2,\"playerid\": 2},{\"nick\": \"Atlas\",\"score\": 280000,\"avatar\": 3,\"playerid\": 3},{\"nick\": \"Rowan\",\"score\": 270000,\"avatar\": 4,\"playerid\": 4},{\"nick\": \"Rowan K.\",\"score\": 260000,\"avatar\": 5,\"playerid\": 5},{\"nick\": \"Lyra\",\"score\": 250000,\"avatar\": 6,\"playerid\": 6},{\"nick\": \"Dax\",\"score\": 240000,\"avatar\": 7,\"playerid\": 7},{\"nick\": \"Quill\",\"score\": 230000,\"avatar\": 8,\"playerid\": 8},{\"nick\": \"Zeph" +
                                         "yr\",\"score\": 220000,\"avatar\": 9,\"playerid\": 9},{\"nick\": \"Milo\",\"score\": 210000,\"avatar\": 10,\"playerid\": 10},{\"nick\": \"Nyx\",\"score\": 200000,\"avatar\": 11,\"playerid\": 11},{\"nick\": \"Ivy\",\"score\": 190000,\"avatar\": 12,\"playerid\": 12},{\"nick\": \"Cato\",\"score\": 180000,\"avatar\": 13,\"playerid\": 13},{\"nick\": \"Remy\",\"score\": 170000,\"avatar\": 14,\"playerid\": 14}]}";

        public Binding MockRank = new Binding(8);
        public Binding MockScore = new Binding(245000);
        public Binding MockPromotionZone = new Binding(5);
        public Binding MockRelegationZone = new Binding(3);
        public Binding MockPlayerCount = new Binding(0);
        public Binding Page = new Binding(0);
        
        public Binding LeagueCount = new Binding(0);
        public Binding DivisionCount = new Binding(0);
        public Binding MyLeague = new Binding(0);

        public string LeagueXml;
        public Sprite2D LeagueContainer;
        public string DivisionXml;
        public Sprite2D DivisionContainer;
        public string TestXml;
        public Sprite2D TestContainer;
        public ListBinding LeagueListBinding;
        public ListBinding DivisionListBinding;
        public ListBinding TestGroupList;
        
        public override void Init()
        {
            LeagueListBinding = new ListBinding {XmlPath = LeagueXml, Container = LeagueContainer};

            TestGroupList = new ListBinding {Container = TestContainer, XmlPath = TestXml};
            // Parses the embedded JSON, takes the groupList array and deserializes it into the
            // GroupInfoModel items kept in List.
            List = Json.parse(MockData).ToObject("groupList").Deserialize<List<GroupInfoModel>>();
            TestGroupList.Value = List;
            
            MockPlayerCount.Value = List.Count;

            FetchLeagueInfo();
        }

        /// <summary>
        /// Runs as async void, so Init returns before the fetch finishes and callers cannot await
        /// it; OnLoaded is the only completion signal.
        /// </summary>
        public async void FetchLeagueInfo()
        {
	        // The result is stored in the static LeagueGeneralInfoModel.LeagueInfo, so other code
	        // reads it from there; a null result ends the method without binding anything or
	        // raising OnLoaded.
	        LeagueGeneralInfoModel.LeagueInfo = await LeagueGeneralInfoModel.UpdateLeagueInfo() ?? null;
	        if (LeagueGeneralInfoModel.LeagueInfo == null)
		        return;
	        if (LeagueListBinding != null) LeagueListBinding.Value = LeagueGeneralInfoModel.LeagueInfo;
	        
	        DivisionListBinding = new ListBinding {XmlPath = DivisionXml, Container = DivisionContainer}; 
	        // Picks the first league whose Divisions is non-null and stores its 1-based position.
	        // For example, if only the second league has divisions, MyLeague becomes 2. If no
	        // league has any, MyLeague is left unchanged and the new division binding gets no
	        // value.
	        for (int i = 0; i < LeagueGeneralInfoModel.LeagueInfo.Count; i++)
	        {
		        if (LeagueGeneralInfoModel.LeagueInfo[i].Divisions != null)
		        {
			        MyLeague.Value = i + 1;
			        if (DivisionListBinding != null) DivisionListBinding.Value = LeagueGeneralInfoModel.LeagueInfo[i].Divisions;
			        break;
		        }
	        }
	        
            OnLoaded?.Invoke(this);
        }
    }
}
