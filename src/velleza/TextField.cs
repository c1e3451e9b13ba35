/*
 * A label that works as a numeric entry field backed by the on-screen Keyboard. When Type is 1 or
 * more, a pointer-down opens the keyboard in numeric mode and unhooks the pointer handler until
 * the keyboard closes. Each typed string is parsed, regrouped with Format.numberFormat, written
 * back to Text and reported through OnChange. While the field is active, Draw blinks a caret whose
 * x position SetCaretPosition derives from the text length.
 */
using velleza.util;
using System;

namespace velleza
{
    public class TextField : Label
    {
        private const int CARETMARGINX = 2;

        public System.Action<Sprite2D> OnCancel;
        public System.Action<Sprite2D> OnSuccess;
        public System.Action<Sprite2D> OnEnd;
        public System.Action<Sprite2D> OnInvalidLength;
        public System.Action<Sprite2D> OnChange;

        public int MaxLength;
        public int MinLength;
        public bool AutoFocus;
        public float DesiredWidth;
        public int Type = 0;
        public int InputType = 0;
        public uint CaretColor { get; set; }
        int _textMargin;
        String _placeHolder;
        float _caretX;
        float _caretY;
        int _caretTimer;

        int _caretLocation;
        int _lastLength;

        bool _isFieldActive;
        public override void Init()
        {
            base.Init();
            OnPointerDown += this.PointerDownHandler;

            // Centres the caret vertically: half the field height minus half the font Size.
            _caretY = Height * .5f - Size * .5f;

            if (Width != 0)
            {
                DesiredWidth = Width;
            }
        }

        private void PointerDownHandler(Sprite2D sprite)
        {
            if (sprite is TextField)
            {
                if (Type < 1)
                    CreateInputField();
                else
                    if (!_isFieldActive)
                    CreateHiddenInputField();

            }
        }

        private void CreateInputField()
        {
        }



        public void CreateHiddenInputField()
        {

            SetCaretPosition(this.Text);
            Stage2D.I.InvokeLater(delegate
            {
                // Removes the grouping separators that numberFormat inserts for the current locale
                // (commas for "en", dots otherwise), so "1,234" reaches the keyboard as "1234".
                Keyboard.Text = this.Text.Replace(Locale.Current == "en" ? "," : ".","");
                Keyboard.Type = KeyboardType.Numeric;

                Keyboard.MaxLength = 9;
                Keyboard.MinLength = MinLength;

                Keyboard.Show(delegate ()
                {
                    if (Keyboard.Canceled)
                    {
                        if (OnCancel != null)
                            OnCancel(this);

                        _isFieldActive = false;
                        this.Color = 0xffffffff;

                        Timer.delay(delegate
                        {
                            OnPointerDown += this.PointerDownHandler;
                        }, 100);
                    }
                    else
                    {
                        if (OnSuccess != null)
                            OnSuccess(this);

                        _isFieldActive = false;
                        this.Color = 0xffffffff;

                        Timer.delay(delegate
                        {
                            OnPointerDown += this.PointerDownHandler;
                        }, 100);
                    }
                    // Runs after both cancel and success, so these limits do not stay on the
                    // shared Keyboard.
                    Keyboard.MaxLength = Keyboard.MinLength = 0;
                }, delegate (string txt)
                {
                    double number = txt.ToDouble();
                    // MinLength acts here as a minimum numeric value: a number below it tints the
                    // field red, and 0 turns the check off.
                    if (MinLength != 0)
                    {
                        if (number < MinLength)
                            this.Color = 0xFFFF6A6A;
                        else
                            this.Color = 0xffffffff;
                    }

                    this.Text = Format.numberFormat(number);

                    SetCaretPosition(this.Text);

                    if (OnChange != null)
                        OnChange(this);
                });
            });

            _isFieldActive = true;

            // Unhooked so taps while the keyboard is open do not open it again; both close paths
            // re-add the handler after a delay of 100.
            OnPointerDown -= PointerDownHandler;
        }

        public override void Draw()
        {
            base.Draw();
            if (_isFieldActive)
            {
                _caretTimer++;
                // Each Draw call advances the timer, so the caret shows for 20 calls and hides for
                // the next 20.
                if ((_caretTimer / 20) % 2 == 0)
                {
                    Render2D.fillRect(_caretX, _caretY, CARETMARGINX, Size, CaretColor);
                }
            }
        }

        /// <summary>
        /// Moves the caret by the change in text length since the previous call, clamps it to [0,
        /// length], then measures Text up to the caret; going from "123" to "1,234" moves it two
        /// places right.
        /// </summary>
        void SetCaretPosition(string fieldText)
        {
            int length = fieldText.Length;

            int diff = length - _lastLength;

            _caretLocation += diff;
            _lastLength = length;

            if (_caretLocation > length) _caretLocation = length;
            else if (_caretLocation < 0) _caretLocation = 0;

            _caretX = Font.measureText(this.Text, 0, _caretLocation, Kerning) + CARETMARGINX;
        }
    }
}
