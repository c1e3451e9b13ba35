using System.Collections.Generic;
using calrario;

namespace gin
{
	public class GinAnalytics : Analytics
	{
		public void TrackPlayClick(string name)
		{
			LogFirebaseEvent(name);
		}

		public void TrackMissionComplete(string from, string mission)
		{
			var parameters = new Dictionary<string, string>();
			parameters.Add(from, mission);

			LogFirebaseEvent("MissionComplete", parameters);
		}

		public void TrackChatUsage(string name)
		{
			var parameters = new Dictionary<string, string>();
			parameters.Add("chat", name);

			LogFirebaseEvent("ChatUsage", parameters);
		}
	}
}
