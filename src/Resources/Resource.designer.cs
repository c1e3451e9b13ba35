namespace gin
{
	public partial class Resource
	{
		public partial class Layout
		{
			public const int splash = 2131427328;
		}
	}
}
