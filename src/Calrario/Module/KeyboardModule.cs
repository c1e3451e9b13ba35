/*
 * Wraps the shared static Keyboard as a layout element. Start applies this element's settings to
 * the keyboard and opens it, then reports editing, cancel, success or length errors through
 * callbacks. The Locale-prefixed properties store a text key and set the visible text to its
 * localized value.
 */
using System;
using velleza;
using velleza.layout;

namespace Calrario.Module
{
    public class KeyboardModule : Group2D
    {
        public KeyboardType Type;
        public string ButtonText = "OK";
        public ReturnKeyType ReturnKeyType;
        public string Text;
        public string PlaceHolder;
        public bool Fixed;
        public int MaxLength;
        public int MinLength;

        /// <summary>
        /// Updated on every keystroke by the change callback, and set to Text when the keyboard
        /// opens.
        /// </summary>
        public string EditingText { get; internal set; }

        public Action<Sprite2D> OnStart;
        public Action<Sprite2D> OnCancel;
        public Action<Sprite2D> OnSuccess;
        public Action<Sprite2D> OnEnd;
        public Action<Sprite2D> OnInvalidLength;
        public Action<Sprite2D> OnChange;

        private string _localeButtonText;
        private string _localePlaceHolder;

        public string LocaleButtonText
        {
            get { return _localeButtonText; }
            set { ButtonText = Locale.getLocalizedText(_localeButtonText = value); }
        }

        public string LocalePlaceHolder
        {
            get { return _localePlaceHolder; }
            set { PlaceHolder = Locale.getLocalizedText(_localePlaceHolder = value); }
        }

        /// <summary>
        /// Deferred with InvokeLater, so the keyboard opens on a later stage update and not inside
        /// the calling code.
        /// </summary>
        public void Start(string text)
        {
            Stage2D.I.InvokeLater(() =>
            {
                Keyboard.Type = Type;
                // Text is set to the start value here and overwritten with the typed text on
                // completion.
                Keyboard.Text = Text = text;
                Keyboard.ButtonText = ButtonText;
                Keyboard.PlaceHolder = PlaceHolder;
                Keyboard.ReturnKeyType = ReturnKeyType;
                Keyboard.Fixed = Fixed;
                Keyboard.MaxLength = MaxLength;
                Keyboard.MinLength = MinLength;

                Keyboard.Show(delegate
                {
                    if (Keyboard.Canceled)
                    {
                        OnCancel?.Invoke(this);
                    }
                    else
                    {
                        Text = Keyboard.Text;
                        // Only the minimum length is checked here; MaxLength is left to the
                        // keyboard itself.
                        if (Text.Length < MinLength)
                            OnInvalidLength?.Invoke(this);
                        else
                            OnSuccess?.Invoke(this);
                    }

                    // The limits are reset because the Keyboard is shared, so other callers do not
                    // inherit them.
                    Keyboard.MaxLength = Keyboard.MinLength = 0;
                    this.OnEnd?.Invoke(this);
                }, delegate(string txt)
                {
                    this.EditingText = txt;
                    this.OnChange?.Invoke(this);
                }); 

                EditingText = Text;
                OnStart?.Invoke(this);
            });
        }
    }
}
