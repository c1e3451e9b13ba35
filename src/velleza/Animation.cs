using velleza.behaviour;
using velleza.geom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace velleza {
    public class Animation : Sprite2D {
        private static Dictionary<string, Action<Sprite2D, float>> TimelineTypes = new Dictionary<string, Action<Sprite2D, float>>();

        public List<Timeline> timelines = new List<Timeline>();
        public bool RemoveOnComplete = false;
        public bool HideOnComplete = false;
        public bool ShowOnComplete = false;
        public int Repeat = 1;
        public Action<Sprite2D> OnComplete;
        public Action<Sprite2D> OnStart;
        public Action<Sprite2D> OnInit;
        public static Sprite2D GlobalGuide;
        public Sprite2D Guide;
        public static Animation Current;
        public string Interrupt = null;
        public bool OnlyVisible = false;
        public bool OnlyHidden = false;
        public bool OnShow = false;
        public bool VisibleOnShow = false;
        public bool _AutoShow = true;
        public bool Enabled = true;
        public float DelayAmount = 0f;

        public static void RegisterType(string name, Action<Sprite2D, float> setter) {
            TimelineTypes[name] = setter;
        }

        // create a timeline for the given property, the setter is taken from the registered types
        public Timeline CreateTimeline(string name) {
            if (name == null || name == "")
                return null;
            if (TimelineTypes.TryGetValue(name, out Action<Sprite2D, float> setter)) {
                PropertyTimeline tl = new PropertyTimeline(this, setter);
                timelines.Add(tl);
                return tl;
            }
            return null;
        }

        public Animation Clone() {
            return new Animation { timelines = timelines, RemoveOnComplete = RemoveOnComplete, HideOnComplete = HideOnComplete, OnlyVisible = OnlyVisible, OnlyHidden = OnlyHidden, OnShow = OnShow, VisibleOnShow = VisibleOnShow, Name = Name, _AutoShow=_AutoShow, OnComplete = OnComplete, OnStart = OnStart, OnInit = OnInit, Repeat = Repeat, DelayAmount = DelayAmount, Guide = Guide };
        }

        internal override void _AllocateMatrices() { }

        // create a position animation timeline
        public Timeline Position() {
            PositionTimeline pt = new PositionTimeline(this);
            timelines.Add(pt);
            return pt;
        }

        // create an animation position timeline
        public Timeline AnimPosition() {
            AnimPositionTimeline pt = new AnimPositionTimeline(this);
            timelines.Add(pt);
            return pt;
        }

        // create an scale animation timeline
        public Timeline Scale() {
            ScaleTimeline st = new ScaleTimeline(this);
            timelines.Add(st);
            return st;
        }

        // create an animation scale timeline
        public Timeline AnimScale() {
            AnimScaleTimeline st = new AnimScaleTimeline(this);
            timelines.Add(st);
            return st;
        }

        // create an alpha animation timeline
        public Timeline Alpha() {
            AlphaTimeline at = new AlphaTimeline(this);
            timelines.Add(at);
            return at;
        }

        // create an animation alpha timeline
        public Timeline AnimAlpha() {
            AnimAlphaTimeline at = new AnimAlphaTimeline(this);
            timelines.Add(at);
            return at;
        }

        // create an animation rotation timeline
        public Timeline AnimRotation() {
            AnimRotationTimeline tl = new AnimRotationTimeline(this);
            timelines.Add(tl);
            return tl;
        }

        // add a color timeline
        public Timeline Color() {
            ColorTimeline at = new ColorTimeline(this);
            timelines.Add(at);
            return at;
        }

        // add a UISprite width timeline
        public Timeline Width() {
            WidthTimeline at = new WidthTimeline(this);
            timelines.Add(at);
            return at;
        }

        // add a UISprite height timeline
        public Timeline Height() {
            HeightTimeline at = new HeightTimeline(this);
            timelines.Add(at);
            return at;
        }

        // add a UISprite width and height timeline
        public Timeline Size() {
            SizeTimeline at = new SizeTimeline(this);
            timelines.Add(at);
            return at;
        }

        // add a property timeline, the property setter function is passed directly
        public Timeline Property(Action<Sprite2D,float> Setter) {
            PropertyTimeline at = new PropertyTimeline(this,Setter);
            timelines.Add(at);
            return at;
        }

        // add a timeline for a named property (does not apply any value)
        public Timeline Property1(string propertyName) {
            Property1Timeline at = new Property1Timeline(this, propertyName);
            timelines.Add(at);
            return at;
        }

        // create a call timeline that executes given function
        public Animation Call(float time, Action func) {
            CallTimeline tl = new CallTimeline(this, func);
            tl.Key1(time, 0, null);
            timelines.Add(tl);
            return this;
        }

        // create a sound timeline that plays given sound
        public Animation Sound(float time, string name, bool multi = true) {
            SoundTimeline tl = new SoundTimeline(this, name, multi);
            tl.Key1(time, 0, null);
            timelines.Add(tl);
            return this;
        }

        // play the animation - handleCompleted function will be called when animation completes
        public Animation Play(Sprite2D sprite, System.Action completeHandler = null, float speed = 1, Boolean queue = false) {
            if (sprite != null) {
                if (Interrupt != null) {
                    List<AnimationBehaviour> existing = new List<AnimationBehaviour>();
                    for (Behaviour beh = sprite.FirstBehaviour; beh != null; beh = beh.next) {
                        if (beh is AnimationBehaviour ab && ab.isRunning() && ab.animation != null && ab.animation.Name != null) {
                            if (Interrupt == "" || Interrupt == "*" || ab.animation.Name.Contains(Interrupt))
                                existing.Add(ab);
                        }
                    }
                    foreach (AnimationBehaviour ab in existing) {
                        ab.NextAnimation = null;
                        sprite.RemoveBehaviour(ab);
                    }
                }
                AnimationBehaviour beh2 = new AnimationBehaviour(this, completeHandler, speed);
                // handle if queued animation is requested, if any existing animtion and no next, queue this animation
                if (queue) {
                    for (AnimationBehaviour next = sprite.GetBehaviour<AnimationBehaviour>(); next != null; next = next.NextAnimation) {
                        if (next.NextAnimation == null) {
                            next.NextAnimation = beh2;
                            return this;
                        }
                    }
                }
                sprite.AddBehaviour(beh2);
            }
            return this;
        }

        // remove the node after animation completes
        public Animation Remove() {
            RemoveOnComplete = true;
            return this;
        }

        // hide the node after animation completes
        public Animation Hide() {
            HideOnComplete = true;
            return this;
        }

        // tells if animation should set visible to true when animation starts
        public Animation AutoShow(bool value) {
            _AutoShow = value;
            return this;
        }

        // wait n milliseconds before starting the animation
        public Animation Delay(float delay) {
            DelayAmount = delay;
            return this;
        }

        // calculate the duration of the animation. If a sprite is provided, returns 0 when
        // the show / hide condition of the animation does not apply to the sprite
        public float Duration(Sprite2D sprite = null) {
            if (sprite != null) {
                // handle show / hide animations
                if ((OnlyVisible && !sprite.Visible) || (OnlyHidden && sprite.Visible)) { return 0; }
            }

            float duration = 0;
            foreach (Timeline tl in timelines) {
                float keyDuration = tl.calcDuration();
                if (keyDuration > duration)
                    duration = keyDuration;
            }
            return duration + DelayAmount;
        }

        // tells if a sprite is currently animating
        public static Boolean IsAnimating(Sprite2D sprite) {
            return sprite.HasBehaviour<AnimationBehaviour>();
        }

    }
}
