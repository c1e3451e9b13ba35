/*
 * Closes Connection when the login scene starts and exposes HasLastLogin, evaluated once when the
 * scene object is created.
 */
using gin.dialogs;
using velleza;
using velleza.binding;
using calrario.model;

namespace gin
{
	public class LoginScene : Scene2D, IBindingContext
	{
		public Binding HasLastLogin = new Binding(UserPreferences.LastLoginType != LoginType.None);

		public override void Init()
		{
			Connection.Close();
		}
	}
}
