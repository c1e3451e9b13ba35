/*
 * Static helpers that find, show and close dialogs by type among the stage's direct children.
 */
using velleza;

namespace gin.dialogs
{
	public class Dialog : UISprite
	{
		public Dialog()
		{
		}

		public static T find<T>() where T : Sprite2D
		{
			return Stage2D.I.GetChild<T> ();
		}

		public static void push(Sprite2D dialog)
		{
		}

		/// <summary>
		/// Reuses an open dialog of type T by bringing it to the top; otherwise loads the layout
		/// and adds it, returning null if loading gives nothing.
		/// </summary>
		public static T show<T>(string layout) where T : Sprite2D
		{
			T dialog = find<T> ();
			if (dialog == null)
			{
				dialog = XmlLoader.loadFromAsset<T> (layout, null);
				if (dialog != null)
				{
					Stage2D.I.AddChild (dialog);
				}
			}else{
				dialog.Parent.BringToTop (dialog);

			}

			return dialog;
		}

		public static void close<T>() where T : Sprite2D
		{
			 T dialog = find<T>();
			if (dialog != null)
			{
				dialog.RemoveSelf();
			}
		}
	}
}
