using velleza;

namespace Calrario.model {
	public class GroupInfoModel : velleza.JsonModel {
		public string Nick;
		public long Score;
		public long AvatarId;
		public long PlayerId;
		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);
			Nick = json.ToString("nick");
			Score = json.ToLong("score");
			AvatarId = json.ToLong("avatar");
			PlayerId = json.ToLong("playerid");
		}
	}
}
