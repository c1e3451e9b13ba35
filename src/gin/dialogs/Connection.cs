/*
 * Shows and hides the connection-error dialog. Open replaces any existing dialog and passes the
 * error code into its Type binding and its animation state. Close plays the stage closing
 * animation unless the open dialog shows an UPDATE or SESSION_QUEUE error.
 */
using System;
using Calrario.Module;
using calrario.model;
using velleza;
using velleza.binding;
using velleza.layout;
using gin.model;

namespace gin.dialogs
{
	public class Connection: Group2D, IBindingContext
	{

		public Binding Type = new Binding();
		StateManager<string> ConnectionStateManager = new StateManager<string>();

		public static void Open(LoginError error, string xmlError = null)
		{
			// A non-null xmlError replaces the error argument, converted with ToInt.
			if (xmlError != null)
			{
				error = (LoginError)xmlError.ToInt();

			}
			NotificationModule notification = Stage2D.I.GetChild<NotificationModule>();
			if (notification != null)
			{
				notification.RemoveSelf();
			}
			// Closing first makes show load a fresh dialog instead of reusing the old one, so the
			// state manager starts empty for each error.
			Dialog.close<Connection>();
			Connection connection = Dialog.show<Connection>("layout/connection.xml");
			connection?.SetError(error);
			
			

		}
		public static void Close()
		{
			Connection connection = Stage2D.I.GetChild<Connection>();
			// The closing animation also plays when no dialog is open; only UPDATE and
			// SESSION_QUEUE dialogs are left open.
			if (connection == null || (connection.Type.Value.ToInt() != (int)LoginError.UPDATE && connection.Type.Value.ToInt() != (int)LoginError.SESSION_QUEUE))
			{
				Stage2D.I.Animation = "Connection:Close";
			}
		}

		private void SetError(LoginError error)
		{
			
				this.Type.Value = (int)error;
				if (Scene2D.currentScene is LoginScene)
				{
					Stage2D.I.Animation = "Login:Error";
				}
				
				// The animation state name carries the numeric code, e.g. "Connection:" followed
				// by the error's integer value.
				this.ConnectionStateManager.Add("Connection:" + ((int)error).ToString());
			
				this.Animation = ConnectionStateManager.End();
		}

		public static void RedirectToStore()
		{
			Device.OpenStoreUrl("com.wellevexgames.ginrummy");
		}


	}
}
