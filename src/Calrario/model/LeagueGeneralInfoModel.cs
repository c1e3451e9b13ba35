using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calrario.model {
	public static class LeagueGeneralInfoModel {
		public static List<InfoModel> LeagueInfo;
		public static Task<List<InfoModel>> UpdateLeagueInfo() {
			return calrario.net.Api.LeagueInfo();
		}
	}
}
