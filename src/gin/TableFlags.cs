/*
 * Decodes a table's flag bits into two static switches: Init(3) sets StraightGin and Private,
 * Init(2) only Private, and Init(0) clears both.
 */
namespace gin
{
	public class TableFlags
	{
        public const int FlagStraightGin = 1;
        public const int FlagPrivate = 2;

		public static bool StraightGin { get; set; }
		public static bool Private { get; set; }

		public static void Init(int flags)
		{
			StraightGin = (flags & FlagStraightGin) != 0;
			Private = (flags & FlagPrivate) != 0;
		}
	}
}
