// Stands in for Mono.Android's Android.Views, Android.Views.InputMethods, Android.Widget and Android.Text: windows, views, touches and the soft keyboard.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views.InputMethods;

namespace Android.Views
{
	public enum WindowFeatures { NoTitle = 1 }

	public enum StatusBarVisibility { Hidden = 1 }

	[Flags]
	public enum SystemUiFlags { HideNavigation = 2, Fullscreen = 4, LayoutStable = 256, LayoutHideNavigation = 512, LayoutFullscreen = 1024, ImmersiveSticky = 4096 }

	[Flags]
	public enum GravityFlags { Bottom = 80 }

	[Flags]
	public enum WindowManagerFlags { DimBehind = 2, TranslucentStatus = 0x4000000, TranslucentNavigation = 0x8000000 }

	[Flags]
	public enum SoftInput { StateAlwaysVisible = 5 }

	public enum Keycode { Back = 4, Search = 84 }

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6 }

	public class KeyEvent : Java.Lang.Object { }

	public sealed class MotionEvent : Java.Lang.Object
	{
		float x, y;
		public MotionEventActions ActionMasked { get; private set; }
		public float GetX() => x;
		public float GetY() => y;
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
			new MotionEvent { ActionMasked = action, x = x, y = y };
	}

	public class Window : Java.Lang.Object
	{
		public ViewGroup DecorView { get; } = new ViewGroup(null);
		public void SetGravity(GravityFlags gravity) { }
		public bool RequestFeature(WindowFeatures featureId) => true;
		public void SetBackgroundDrawable(Drawable drawable) { }
		public void SetLayout(int width, int height) { }
		public void ClearFlags(WindowManagerFlags flags) { }
		public void SetSoftInputMode(SoftInput mode) { }
	}

	public class View : Java.Lang.Object
	{
		IOnTouchListener touchListener;

		public View(Context context) { Context = context; }

		public Context Context { get; }
		public int Id { get; set; }
		public bool Clickable { get; set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool KeepScreenOn { get; set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public event EventHandler Click;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;
		public virtual bool DispatchTouchEvent(MotionEvent e) => touchListener != null && touchListener.OnTouch(this, e);
		public virtual void DispatchWindowFocusChanged(bool hasFocus) => OnWindowFocusChanged(hasFocus);
		public virtual void OnWindowFocusChanged(bool hasWindowFocus) { }
		public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;
		public void SetBackgroundColor(Color color) { }
		public void SetPadding(int left, int top, int right, int bottom) { }
		public void GetLocationOnScreen(int[] location) => location[0] = location[1] = 0;

		public bool RequestFocus()
		{
			FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			return true;
		}

		public interface IOnTouchListener
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; }
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public void AddView(View child) => children.Add(child);

		public override void DispatchWindowFocusChanged(bool hasFocus)
		{
			base.DispatchWindowFocusChanged(hasFocus);
			foreach (var child in children.ToList()) child.DispatchWindowFocusChanged(hasFocus);
		}

		public class LayoutParams : Java.Lang.Object
		{
			public LayoutParams(int width, int height) { }
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ShowFlags { None = 0 }

	public enum ImeAction { Unspecified = 0, Search = 3, Send = 4, Next = 5, Done = 6 }

	[Flags]
	public enum ImeFlags { NoFullscreen = 0x2000000 }

	public class InputMethodManager : Java.Lang.Object
	{
		public Android.Views.View ServedView { get; private set; }

		public bool ShowSoftInput(Android.Views.View view, ShowFlags flags)
		{
			ServedView = view;
			return true;
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public class TextView : View
	{
		string text;
		IInputFilter[] filters = new IInputFilter[0];

		public TextView(Context context) : base(context) { }

		public string Hint { get; set; }
		public InputTypes InputType { get; set; }
		public ImeAction ImeOptions { get; set; }
		public event EventHandler<EditorActionEventArgs> EditorAction;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		public string Text
		{
			get => text;
			set
			{
				foreach (var f in filters.OfType<InputFilterLengthFilter>())
					if (value != null && value.Length > f.Max) value = value.Substring(0, f.Max);
				text = value;
				AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
			}
		}

		public void SetFilters(IInputFilter[] filters) => this.filters = filters;
		public void SetHintTextColor(Color color) { }
		public void SetSelection(int index) { }
		public void OnEditorAction(ImeAction actionCode) => EditorAction?.Invoke(this, new EditorActionEventArgs(actionCode));

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(ImeAction actionId) { ActionId = actionId; }
			public ImeAction ActionId { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public enum LayoutRules { LeftOf = 0, AlignParentRight = 11, CenterVertical = 15 }

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public void AddRule(LayoutRules verb) { }
			public void AddRule(LayoutRules verb, int subject) { }
		}
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes { }

	public interface IInputFilter { }

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		public InputFilterLengthFilter(int max) { Max = max; }
		internal int Max { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs { }

	public class ClipboardManager : Java.Lang.Object
	{
		public string Text { get; set; }
	}
}
