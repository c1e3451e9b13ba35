using velleza;

namespace Calrario.model {
	public class LeagueInfoModel : velleza.JsonModel {
		public int LeagueId;
		public long EndDate;
		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);
			LeagueId = json.ToInt("leagueId");
			EndDate = json.ToLong("endDate");
		}
	}
}
