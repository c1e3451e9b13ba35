/*
 * Coins shows coin-change notices one at a time from a static queue. Update enqueues a notice and
 * starts it only when no Coins layout is on the stage; Start copies the queue head into the static
 * bindings and loads the layout, and Finish drops the head and starts the next.
 * PlayNowArrowBehaviour loops its parent between a faded-out wait and a moving phase with sine
 * motion, each lasting a random time.
 */
using System.Collections.Generic;
using calrario.model;
using velleza;
using velleza.binding;
using velleza.behaviour;
using velleza.util;
using velleza.tween;

namespace gin.ui
{
    public class Coins : UISprite, IBindingContext
    {
        /// <summary>
        /// Static bindings hold the values of the notice at the head of the queue.
        /// </summary>
        public static Binding NewCoins = new Binding();

        public static Binding OldCoins = new Binding();

        public static Binding Amount = new Binding();

        public static Binding Reason = new Binding();

        public static Binding Icon = new Binding();

        static List<Dynamic> queue = new List<Dynamic>();

        /// <summary>
        /// A positive diff replaces both given amounts: the new amount becomes the current money
        /// and the old one is computed from it; e.g. money 1000 with diff 200 gives old 800 and an
        /// Amount of 200.
        /// </summary>
        public static void Update(long newcoins, long oldcoins, string reason = "bonus", long diff = 0)
        {
            if (diff > 0)
            {
                newcoins = GlobalModel.myMoney;
                oldcoins = newcoins - diff;
            }

            queue.Add(new Dynamic()
            {
                { "newcoins", newcoins },
                { "oldcoins", oldcoins },
                { "reason", reason }
            });

            // With a Coins layout already on the stage, the entry waits in the queue until Finish
            // reaches it.
            if (Stage2D.I.GetChild<Coins>() == null && queue.Count > 0)
            {
                Start();
            }
        }

        static void Start()
        {
            // Reads the head without removing it; Finish does the removal.
            SetBindings(queue[0].ToLong("newcoins"), queue[0].ToLong("oldcoins"), queue[0].ToString("reason"));
            Stage2D.I.AddChild(XmlLoader.loadFromAsset("layout/coins.update.xml"));
        }



        static void SetBindings(long newcoins, long oldcoins, string reason)
        {
            NewCoins.Value = newcoins;
            OldCoins.Value = oldcoins;
            Amount.Value = newcoins - oldcoins;
            Reason.Value = reason;
        }

        /// <summary>
        /// Needs one call per shown notice; it removes the head and starts the next entry if one
        /// remains.
        /// </summary>
        public static void Finish()
        {
            if (queue.Count > 0) queue.RemoveAt(0);
            if (queue.Count > 0) Start();
        }
    }

    public class PlayNowArrowBehaviour : Behaviour
    {
        /// <summary>
        /// float.MaxValue means no phase was set, and init then picks a random phase from 0 to 360.
        /// </summary>
        public float MoveStart = float.MaxValue;
        public float MoveSpeed = 0;
        public float MoveSize = 0;
        /// <summary>
        /// At 90 degrees, sine is 1 and cosine 0, so the motion runs along X only.
        /// </summary>
        private float MoveDirection = 90;

        const int MOVING = 1;
        const int FADEOUT = 2;

        private float _duration = 0;

        int _state;

        /// <summary>
        /// Starts hidden, with alpha -1, in the waiting state, for a first duration of 6 to 10
        /// times 1000.
        /// </summary>
        public override void init()
        {
            base.init();
            _state = FADEOUT;
            parent.AnimAlpha = -1;
            _duration = Random.Float(6,10) * 1000;
            if (MoveStart == float.MaxValue) MoveStart = Random.Float(0, 360);
        }

        public override bool update(float time)
        {
            switch (_state)
            {
                case MOVING:
                    if (MoveSpeed != 0)
                    {
                        // Offset is the direction component times a sine of time times speed plus
                        // phase, scaled by MoveSize; a MoveSpeed of 0 leaves the position as it
                        // is.
                        parent.AnimX = Mathf.SinDeg(MoveDirection) * Mathf.SinDeg(time * MoveSpeed + MoveStart) * MoveSize;
                        parent.AnimY = Mathf.CosDeg(MoveDirection) * Mathf.SinDeg(time * MoveSpeed + MoveStart) * MoveSize;
                    }
                    if (time > _duration)
                    {
                        // Fades alpha from 0 to -1 over 1000 while sliding 200 to the right, then
                        // waits a new random time.
                        new Animation()
                                .AnimAlpha()
                                    .Key1(0, 0)
                                    .Key1(1000, -1, Ease.quadInOut)
                                .End()
                                .AnimPosition()
                                    .Key2(0, parent.AnimX, parent.AnimY)
                                    .Key2(1000, parent.AnimX + 200, parent.AnimY, Ease.quadInOut)
                                .End()
                                .Play(parent);

                        _state = FADEOUT;
                        // Each state switch resets startTime together with a new _duration.
                        startTime = Platform.GetTimer();
                        _duration = Random.Float(6, 15) * 1000;
                    }
                    break;

                case FADEOUT:
                    if (time > _duration)
                    {
                        // Fades alpha back from -1 to 0 over 1000 before the moving phase starts.
                        new Animation()
                                .AnimAlpha()
                                    .Key1(0, -1)
                                    .Key1(1000, 0, Ease.quadInOut)
                                .End()
                                .Play(parent);

                        _state = MOVING;
                        startTime = Platform.GetTimer();
                        _duration = Random.Int(7, 10) * 1000;
                    }
                    break;
            }
            return true;
        }
    }
}
