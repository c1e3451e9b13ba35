using calrario.model;
using velleza;
using gin.dialogs;
using Calrario.Module;

namespace gin
{
	public class GinNotification : calrario.Notification
	{
		public override void ShowCustom(int logCode)
		{
			ShowCustom(new Dynamic(), logCode);
		}

		public override void ShowCustom(Dynamic props, int logCode)
		{
			props["Type"] = logCode;
			NotificationParams = props;
			Open();
		}

		public override void ShowError(Dynamic props)
		{
			base.ShowError(props);
			Open();
		}

		public override void ShowInvite(object obj)
		{
			if (!UserPreferences.GameInvite) return;
			base.ShowInvite(obj);
			Open();
		}

		public override void ShowFriend(Dynamic props, object obj)
		{
			base.ShowFriend(props, obj);
			Open();
		}

		void Open()
		{
			if (NotificationParams == null) return;
			Dialog.show<NotificationModule>("layout/notification.xml")?.SetInfo(NotificationParams);
		}
	}
}
