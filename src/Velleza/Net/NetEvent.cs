namespace Velleza.Net
{
	public static class NetEvent
	{
		public const string LoginSuccess = "LoginSuccess";
	}
}
