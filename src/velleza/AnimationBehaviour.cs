/*
 * Runs one Animation on the sprite it is attached to. init gives each timeline a pooled iterator,
 * chained in timeline order. update offsets the time by the delay, scales it by speed and advances
 * every unfinished iterator until all report done. A finished pass either restarts for another
 * repeat or calls Complete, which fires the callbacks and applies the show, hide, remove and
 * stay-on-top settings. dispose returns the iterators to the pool and attaches any queued
 * NextAnimation to the same sprite.
 */
using velleza.behaviour;
using System;
using System.Linq;

namespace velleza {
    public class AnimationBehaviour : Behaviour {
        private Action completeHandler;
        internal Animation animation;
        private float speed;
        private bool FirstRun = false;
        private int RepeatCount = 0;
        private AnimationTimelineIterator FirstIterator = null;
        private AnimationTimelineIterator LastIterator = null;
        public AnimationBehaviour NextAnimation = null;
        private bool _savedStayOnTop = false;

        public AnimationBehaviour(Animation animation, Action completeHandler, float speed) {
            this.animation = animation;
            this.completeHandler = completeHandler;
            this.speed = speed;
        }

        public override void init() {
            base.init();
            FirstRun = true;
            // Playback position lives in these iterators rather than in the timelines, which Clone
            // shares between animations.
            for (int i=0; i<animation.timelines.Count; i++) {
                Timeline tl = animation.timelines[i];
                AnimationTimelineIterator it = AnimationTimelineIterator.Get();
                it.Timeline = tl;
                if (FirstIterator == null)
                    FirstIterator = it;
                else
                    LastIterator.Next = it;
                LastIterator = it;
            }
            animation.OnInit?.Invoke(this.parent);
        }

        // update behaviour
        public override bool update(float time) {
            if (animation == null) { return false; }

            // calculate current time offset depending of speed
            float delay = animation.DelayAmount;
            // Until the time passes DelayAmount no timeline runs; returning true keeps the
            // behaviour alive.
            if (delay > time) {
                return true;
            }
            // On the first update past the delay, a show-only or hide-only animation that doesn't
            // match the sprite's visibility stops without calling Complete, so no completion
            // callbacks fire.
            if (FirstRun) {
                FirstRun = false;
                // handle show / hide animations
                if ((animation.OnlyVisible && !parent.Visible) || (animation.OnlyHidden && parent.Visible)) { return false; }

                Animation.Current = animation;
                animation.OnStart?.Invoke(this.parent);
                if (animation.StayOnTop) {
                    _savedStayOnTop = this.parent.StayOnTop;
                    this.parent.StayOnTop = true;
                }
            }
            // Example: delay 100, speed 2 and time 350 give a timeline time of (350 - 100) * 2 =
            // 500.
            time -= delay;
            time *= this.speed;


            bool completed = true;
            AnimationTimelineIterator it = FirstIterator;
            while (it != null) {
                if (!it.Completed) {
                    // A null timeline counts as finished, and a finished iterator is skipped on
                    // later updates.
                    if (it.Timeline == null || it.Timeline.Update(time, this.parent, it)) {
                        it.Completed = true;
                    } else {
                        completed = false;
                    }
                }
                it = it.Next;
            }

            // when all the timelines have been done we stop
            if (completed) {
                RepeatCount++;
                // A negative Repeat loops forever; Repeat 1 completes after the first pass because
                // RepeatCount is then 1, and Repeat 3 runs three passes.
                if (animation.Repeat < 0 || RepeatCount < animation.Repeat) {
                    it = FirstIterator;
                    while (it != null) {
                        it.Completed = false;
                        // Clearing Frame1 and Index makes Timeline.Update resolve its first two
                        // frames again, so target keys are sampled anew each pass.
                        it.Frame1 = it.Frame2 = null;
                        it.Index = 0;
                        it = it.Next;
                    }
                    this.startTime = Platform.GetTimer();
                    return true;
                } else {
                    Complete();
                    return false;
                }
            }

            return true;
        }

        public void Complete() {
            completeHandler?.Invoke();
            Animation.Current = animation;
            animation.OnComplete?.Invoke(this.parent);
            // ShowOnComplete wins over HideOnComplete when both are set.
            if (animation.ShowOnComplete && this.parent != null)
                this.parent.Visible = true;
            else if (animation.HideOnComplete && this.parent != null)
                this.parent.Visible = false;
            if (animation.RemoveOnComplete && this.parent != null)
                this.parent.RemoveSelf();
            // StayOnTop goes back to the value saved in update, and only on a sprite that is not
            // disposed.
            if ( this.parent!=null && !this.parent.IsDisposed && animation.StayOnTop) {
                this.parent.StayOnTop = _savedStayOnTop;
            }
        }

        // dispose behavior, it will be removed from node at this point
        public override void dispose() {
            // LastIterator is null when the animation had no timelines or the chain was already
            // returned, so this block then does nothing.
            if (LastIterator != null) {
                AnimationTimelineIterator it = FirstIterator;
                while (it != null) {
                    it.Timeline = null;
                    it.Completed = false;
                    it.Index = 0;
                    it.Frame1 = it.Frame2 = null;
                    it = it.Next;
                }
                // CACHE is pointed at the first cleared iterator so AnimationTimelineIterator.Get
                // hands these iterators out again.
                LastIterator.Next = AnimationTimelineIterator.CACHE;
                AnimationTimelineIterator.CACHE = FirstIterator;
                LastIterator.Next = null;
                LastIterator = FirstIterator = null;
            }
            // A queued animation starts only on a sprite that is still alive; Play clears
            // NextAnimation on interrupted behaviours before removing them, so their queue is
            // dropped.
            if (NextAnimation != null && parent != null && !parent.IsDisposed) {
                parent.AddBehaviour(NextAnimation);
                NextAnimation = null;
            }
        }
    }
}
