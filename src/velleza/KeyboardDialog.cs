/*
 * Shows a text-entry dialog pinned to the bottom of the screen, holding an edit field and a
 * confirm button, and reports the result on the game thread. Keyboard holds static settings that
 * the dialog reads when it is built and set up, so they must be assigned before Show. Show
 * replaces any open dialog on the UI thread. Confirming completes with the text, and any other
 * dismissal completes with null, which _Complete records as a cancel.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Text;
using Android.Runtime;
using Android.Views.InputMethods;
using Velleza;

namespace velleza
{
	internal class KeyboardEditText : EditText
	{
		private KeyboardDialog dialog;

		public KeyboardEditText(KeyboardDialog dialog) : base(GameActivity.I)
		{
			this.dialog = dialog;
		}

		/// <summary>
		/// Requests the soft keyboard once the dialog window actually has focus, because asking
		/// earlier would have no window to attach to.
		/// </summary>
		public override void OnWindowFocusChanged(bool hasWindowFocus)
		{
			base.OnWindowFocusChanged(hasWindowFocus);

			if (hasWindowFocus)
			{
				InputMethodManager imm = (InputMethodManager)Context.GetSystemService(Android.Content.Context.InputMethodService);
				imm.ShowSoftInput(this, ShowFlags.None);
			}
		}
		
		/// <summary>
		/// Back closes the dialog and Search is swallowed. Both return true so the IME never sees
		/// them, and all other keys go to the base handler.
		/// </summary>
		public override bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e) 
		{
			switch (keyCode) {
				case Keycode.Back:
				{
					try{
						dialog.Dismiss ();
					}catch(Exception e2){
					}
					break;
				}
				
				// Absorb search key
				case Keycode.Search:
				{
					break;
				}
				
				default: return base.OnKeyPreIme (keyCode, e);
			}

			return true;
		}
	}

	internal class KeyboardDialog : Dialog
	{
		private KeyboardEditText EditText;
		private Button Button;
		/// <summary>
		/// Set just before a dismissal that is a confirm or a replacement, so the dismiss handler
		/// does not report a cancel.
		/// </summary>
		internal bool DontCancel;
		private View ContentView;
		
		public KeyboardDialog(bool showTextBar = true) : base(GameActivity.I)
		{
			Window.SetGravity(GravityFlags.Bottom);
			Window.RequestFeature(WindowFeatures.NoTitle);
			Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

			// Must run before the RequestFocus call below, because CreateSoftInputView is what
			// creates EditText and Button.
			SetContentView(ContentView = CreateSoftInputView(showTextBar));

			// Full width (-1, match parent) and content height (-2, wrap content).
			Window.SetLayout(-1, -2);
			Window.ClearFlags(WindowManagerFlags.DimBehind);

			if ((int)Build.VERSION.SdkInt >= 19)
			{
				Window.ClearFlags(WindowManagerFlags.TranslucentStatus | WindowManagerFlags.TranslucentNavigation);
			}

			SetCanceledOnTouchOutside(!Keyboard.Fixed);
			// Keyboard.Dialog is cleared only if it still points to this dialog, so a replaced
			// dialog cannot clear its successor.
			DismissEvent += (sender, e) => 
			{
				if (Keyboard.Dialog == this)
				{
					Keyboard.Dialog = null;
					Keyboard.Visible = false;
				}
				
				if (!DontCancel)
				{
					Threading.RunOnGameThread(()=>
					{
						Keyboard._Complete(null);
					});
				}
			};
			EditText.RequestFocus();
		}

		/// <summary>
		/// Converts dialog-local coordinates to screen space by adding the content view's position.
		/// For example, a touch at (50, 10) with the view at (0, 1200) is sent as (50, 1210). Any
		/// up, cancel or outside event also closes the dialog.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			int[] loc = new int[2];
			ContentView.GetLocationOnScreen(loc);
			
			switch (e.ActionMasked) 
			{
				case MotionEventActions.Down:
				{
					GameActivity.I.GameView.touchListener.QueueMotionEvent(Input.PointerDown, e.GetX() + loc[0], e.GetY() + loc[1]);
					break;
				}
				
				case MotionEventActions.Up:
				case MotionEventActions.Cancel:
				case MotionEventActions.Outside:
				case MotionEventActions.PointerUp:
				{
					GameActivity.I.GameView.touchListener.QueueMotionEvent(Input.PointerUp, e.GetX() + loc[0], e.GetY() + loc[1]);
					Dismiss();
					break;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Starts from one of two base flags chosen by AutoCorrect and ORs in the type bit. For
		/// example, AutoCorrect with Email gives 32768 | 32 = 32800, while Normal adds nothing.
		/// </summary>
		private static int BuildInputType()
		{
			int inputType = Keyboard.AutoCorrect ? 32768 : 524288;
			
			switch (Keyboard.Type)
			{
				case KeyboardType.Numeric:
				{
					inputType |= 2;
					break;
				}
				
				case KeyboardType.Email:
				{
					inputType |= 32;
					break;
				}
				
				case KeyboardType.Url:
				{
					inputType |= 16;
					break;
				}
			}
			
			return inputType;
		}

		private static ImeAction BuildReturnType()
		{
			ImeAction imeAction = ImeAction.Unspecified;
			
			// Next and Continue both map to ImeAction.Next. Any unlisted type stays Unspecified.
			switch (Keyboard.ReturnKeyType)
			{
				case ReturnKeyType.Done:
				{
					imeAction = ImeAction.Done;
					break;
				}
				
				case ReturnKeyType.Next:
				case ReturnKeyType.Continue:
				{
					imeAction = ImeAction.Next;
					break;
				}
				
				case ReturnKeyType.Send:
				{
					imeAction = ImeAction.Send;
					break;
				}
				
				case ReturnKeyType.Search:
				{
					imeAction = ImeAction.Search;
					break;
				}
			}
			
			return imeAction;
		}

		public void SetupAndShow(bool showTextBar = true)
		{
			if (Keyboard.Text != null)
			{
				EditText.Text = Keyboard.Text;
			}
			
			if (Keyboard.PlaceHolder != null)
			{
				EditText.Hint = Keyboard.PlaceHolder;
			}
			
			EditText.InputType = (InputTypes)BuildInputType();
			EditText.ImeOptions = BuildReturnType() | (ImeAction)ImeFlags.NoFullscreen;
			EditText.Clickable = true;
			if (Keyboard.ButtonText!=null)
				Button.Text = Keyboard.ButtonText;

			// Puts the cursor after any preset text.
			if (EditText.Text != null)
			{
				EditText.SetSelection(EditText.Text.Length);
			}
			
			// A MaxLength of 0 means no length filter is installed.
			if (Keyboard.MaxLength != 0)
			{
				EditText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(Keyboard.MaxLength) });
			}
			
			Show();
		}

		public View CreateSoftInputView(bool showTextBar = true)
		{
			RelativeLayout layout = new RelativeLayout(GameActivity.I) {LayoutParameters = new ViewGroup.LayoutParams(-1, -1)};
			layout.SetBackgroundColor(Android.Graphics.Color.White);

			EditText = new KeyboardEditText(this);
			EditText.SetHintTextColor(new Android.Graphics.Color(1627389952));
			EditText.FocusChange += (sender, e) => 
			{
				if (EditText != null && e.HasFocus)
				{
					Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
				}
			};
			EditText.EditorAction += (sender, e) => 
			{
				// Only these four actions confirm. The text is read before the action is posted,
				// so the game thread gets the value as it was at confirm time.
				if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next || e.ActionId == ImeAction.Send || e.ActionId == ImeAction.Search)
				{
					DontCancel = true;
					Dismiss();
					
					string text = EditText.Text;
					Threading.RunOnGameThread(()=>
					{
						Keyboard._Complete(text);
					});
				}
			};
			EditText.AfterTextChanged += (sender, s) =>
			{
				if (Keyboard.ChangeCallback!=null)
					Keyboard.ChangeCallback(EditText.Text);
			};
   
			RelativeLayout.LayoutParams editParams = new RelativeLayout.LayoutParams(-1, -2);
			editParams.AddRule(LayoutRules.CenterVertical);
			// Ties the field to the button through the id the button receives below, keeping the
			// field to the button's left.
			editParams.AddRule(LayoutRules.LeftOf, 1057292290);
			EditText.LayoutParameters = editParams;
			layout.AddView(EditText);

			Button = new Button(GameActivity.I);
			Button.Id = 1057292290;
			if (Keyboard.ButtonText!=null)
				Button.Text = Keyboard.ButtonText;
			Button.Click += (sender, e) => 
			{
				DontCancel = true;
				Dismiss();
				
				string text = EditText.Text;
				Threading.RunOnGameThread(()=>
				{
					Keyboard._Complete(text);
				});
			};
			editParams = new RelativeLayout.LayoutParams(-2, -2);
			editParams.AddRule(LayoutRules.CenterVertical);
			editParams.AddRule(LayoutRules.AlignParentRight);
			Button.LayoutParameters = editParams;
			Button.SetBackgroundColor(Android.Graphics.Color.Transparent);
			layout.AddView(Button);

			if (showTextBar)
			{
				layout.SetPadding(16, 16, 16, 16);
			}
			else
			{
				layout.SetPadding(-300,-300,-300,-300);
			}

			return layout;
		}
	}

	/// <summary>
	/// Settings are static and shared, and each Show reuses whatever values are current.
	/// </summary>
	public static class Keyboard
    {
		internal static KeyboardDialog Dialog;
		internal static Action Callback;
		internal static Action<string> ChangeCallback;
		public static KeyboardType Type = KeyboardType.Normal;
		public static ReturnKeyType ReturnKeyType = velleza.ReturnKeyType.Done;
		public static string Text;
		public static string PlaceHolder;
		public static string ButtonText = "Ok";
		public static bool AutoCorrect = true;
		public static bool Fixed;
		public static int MaxLength;
		public static int MinLength;
		private static System.Threading.Tasks.TaskCompletionSource<string> _completion;

		/// <summary>
		/// All dialog work runs on the UI thread. An existing dialog is dismissed with DontCancel
		/// set, so replacing it does not fire a cancel.
		/// </summary>
		public static void Show(Action callback = null, Action<string> changeCallback = null, bool showTextBar = true)
        {
			GameActivity.I.RunOnUiThread (()=>
			{
				if (Dialog != null)
				{
					try{
						Dialog.DontCancel = true;
						Dialog.Dismiss();
						Dialog = null;
					}catch(Exception e){
					}
				}
				
				Callback = callback;
				ChangeCallback = changeCallback;
				Canceled = false;
				Visible = true;
				Dialog = new KeyboardDialog (showTextBar);
				Dialog.SetupAndShow (showTextBar);
			});
		}

		public static bool Visible
		{
			get;
			internal set;
		}		

		public static bool Canceled
		{
			get;
			internal set;
		}

		/// <summary>
		/// Null text marks a cancel and leaves Text unchanged. Both callbacks are cleared after the
		/// call, so they do not carry over to the next Show.
		/// </summary>
		internal static void _Complete(string text)
		{
			Visible = false;
			
			if (text != null)
			{
				Text = text;
				Canceled = false;
			}
			else
			{
				Canceled = true;
			}
			
			if (Callback!=null)
				Callback();
			Callback = null;
			ChangeCallback = null;
		}
    }
}
