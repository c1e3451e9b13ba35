/*
 * Holds the social dialog's tab selection, which Init sets from the script's first argument read
 * as an integer.
 */
using velleza;
using velleza.binding;
using velleza.layout;

namespace gin.dialogs
{
	public class Social : Group2D, IBindingContext
	{

		public enum SocialTabs
		{
			FRIENDS,
			REFERRAL,
			REDEEM,
			GIFT
		}
		public override void Init()
		{
			this.TabId.Value = Script.Arg(0).ToInt();
		}
		public Binding TabId = new Binding();
		public Binding OldTabId = new Binding();

	}
}
