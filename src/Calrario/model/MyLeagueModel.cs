namespace Calrario.model {
	public static class MyLeagueModel {
		public static int Rank;
		public static int LeagueId;
		public static int CombinedLeagueId;
		public static long Score;
	}
}
