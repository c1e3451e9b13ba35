using velleza;

namespace calrario.model
{
	public class TableInviteModel
	{
		public long PlayerId;
		public long AvatarId;
		public string Nick;
		public long Money;
		public string Country;
		public int Level;
		public bool IsGinner;
		public bool IsFriend;
		public long LastInviteTime;

		public void Decode(object source)
		{
			PlayerId = source.ToLong("id");
			AvatarId = source.ToLong("avatar");
			Nick = source.ToString("name");
			Money = source.ToLong("money");
			Country = source.ToString("country");
			Level = source.ToInt("level");
			IsGinner = source.ToBool("isGinner");
		}
	}
}
