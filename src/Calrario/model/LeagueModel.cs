using System.Collections.Generic;
using System.Threading.Tasks;
using velleza;

namespace Calrario.model {
	public class LeagueModel : velleza.JsonModel {
		public readonly int LEAGUE_STATE_NOTELIGIBLE = 0;
		public readonly int LEAGUE_STATE_INGROUP = 1;
		public readonly int LEAGUE_STATE_RESTARTING = 2;

		public static LeagueModel League { get; set; } = new LeagueModel();
		public static Dynamic PlayCount = new Dynamic();

		public bool Success;
		public bool LeagueStatus;
		public int State;
		public int ListVersion;
		public List<GroupInfoModel> List;
		public LeagueInfoModel LeagueInfo;
		public int PrevRank;
		public LeagueInfoModel PrevLeagueInfo;
		public int RemainingPlayCount;

		public static async Task<LeagueModel> UpdateLeague() {
			var league = await calrario.net.Api.LeagueList(League != null ? League.ListVersion : 0);
			if (league.List == null && League != null && league.ListVersion == League.ListVersion)
				league.List = League.List;
			return league;
		}

		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);
			Success = json.ToBool("success");
			LeagueStatus = json.ToBool("leagueStatus");
			State = json.ToInt("state");
			ListVersion = json.ToInt("listVersion");
			List = JsonModel.Deserialize<List<GroupInfoModel>>(json.ToObject("groupList"));
			LeagueInfo = JsonModel.Deserialize<LeagueInfoModel>(json.ToObject("leagueInfo"));
			PrevRank = json.ToInt("prevRank");
			PrevLeagueInfo = JsonModel.Deserialize<LeagueInfoModel>(json.ToObject("prevLeagueInfo"));
			RemainingPlayCount = json.ToInt("remainingPlayCount");
		}
	}
}
