using System;
using velleza;
using velleza.geom;
using velleza.layout;

namespace gin.table {
    public class Card : Group3D {
        public const int BOARD = 3;
        public const int THROW = 4;
        public const int HAND = 5;

        const float HandScale = 1.5f;
        const float TableScale = 0.95f;
        static readonly uint[] HiliteColors = { 0xffffe066, 0xff66ddff, 0xff88ff88, 0xffff99ff };

        public static readonly Action<Sprite2D, float> RotZSetter = (sprite, val) => { (sprite as Card).RotationZ = val; };

        public int Source;
        public int Order = -1;
        public int Hilite = -1;
        public bool Dragging;
        public bool NoAutoMove;
        public float RotationCheckPoint;
        public float RotationCheckPointX = 35;

        readonly Image _face = new Image { Width = 150, Height = 210, X = 75, Y = 105 };
        readonly Image _back = new Image { Width = 150, Height = 210, X = 75, Y = 105, Src = "card-back" };
        readonly Image _hilite = new Image { Width = 150, Height = 210, X = 75, Y = 105, Src = "card-hilite" };

        int _no;
        bool _closed, _per, _moving;
        float _cx, _cy, _lastTime;

        public Card() {
            Width = 150;
            Height = 210;
            InteractiveChildren = false;
            AddChild(_face);
            AddChild(_back);
            AddChild(_hilite);
            No = 0;
        }

        public int No {
            get { return _no; }
            set {
                _no = value;
                _face.Src = value == -999 ? null : "card-" + Math.Abs(value);
                Color = value < 0 && value != -999 ? 0xffffddddu : 0xffffffffu;
                Refresh();
            }
        }

        public bool Closed {
            get { return _closed; }
            set { _closed = value; Refresh(); }
        }

        public bool Per {
            get { return _per; }
            set { _per = value; Refresh(); }
        }

        public float RotationZ {
            get { return Rotation; }
            set { Rotation = value; }
        }

        public override uint Color {
            get { return base.Color; }
            set { base.Color = _face.Color = _back.Color = value; }
        }

        void Refresh() {
            bool spacer = _no == -999;
            _face.Visible = !_closed && !spacer;
            _back.Visible = _closed && !spacer;
            _hilite.Visible = _per && !_closed && !spacer;
            _hilite.Color = HiliteColors[Math.Max(Hilite, 0) % HiliteColors.Length];
        }

        float TargetRotationX => Source == HAND ? 0 : RotationCheckPointX;

        public void MoveTo(float x, float y) {
            _cx = x;
            _cy = y;
            _moving = true;
        }

        public void GetCheckPoint(Point2D result) {
            result.x = _cx;
            result.y = _cy;
        }

        public void CompleteMovement() {
            X = _cx;
            Y = _cy;
            RotationZ = RotationCheckPoint;
            RotationX = TargetRotationX;
        }

        public void FlipFromClosed(float ms) {
            Closed = true;
            new velleza.Animation()
                .Property(RotYSetter)
                    .Key1(0, -180)
                    .Key1(ms, 0)
                .End()
                .Call(ms / 2, () => { Closed = false; })
                .Play(this);
        }

        public override void UpdateBehaviours(float time, bool isParentVisible) {
            if (_lastTime == 0) {
                _lastTime = time;
            }
            float k = 1 - (float)Math.Pow(0.5, (time - _lastTime) / 60f);
            _lastTime = time;

            if (_moving && !NoAutoMove) {
                float x = X - AnimX, y = Y - AnimY, r = Rotation - AnimRotation, m = Dragging ? 1 : k;
                X = x + (_cx - x) * m;
                Y = y + (_cy - y) * m;
                Rotation = r + (RotationCheckPoint - r) * k;
                RotationX += (TargetRotationX - RotationX) * k;
                Scale += ((Source == HAND ? HandScale : TableScale) - Scale) * k;
            }

            base.UpdateBehaviours(time, isParentVisible);
        }
    }
}
