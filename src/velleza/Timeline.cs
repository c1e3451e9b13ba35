/*
 * Holds a list of keyframes and plays them in pairs. Update, called by AnimationBehaviour with the
 * animation time and a per-sprite iterator, finds the current pair, turns the elapsed time into a
 * 0-1 ratio, applies easing and hands both keys to Apply, which subclasses override to write a
 * sprite property. Keys that name a target are resolved into local coordinates by GetFrame only
 * when their pair is reached. The Key methods return the timeline and End returns the owning
 * Animation, so calls chain.
 */
using velleza.geom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace velleza {
    public class Timeline {
        public List<AnimationFrame> Frames = new List<AnimationFrame>();
        public Animation animation;

        /// <summary>
        /// Frames keep insertion order and Update walks them in that order, so keys should be added
        /// with rising times.
        /// </summary>
        public Timeline Key2(float time, float x, float y, Func<float, float> easing = null) {
            AnimationFrame frame = new AnimationFrame();
            frame.Time = time;
            frame.X = x;
            frame.Y = y;
            frame.Easing = easing;
            Frames.Add(frame);
            return this;
        }

        public Timeline Key1(float time, float x, Func<float, float> easing = null) {
            return Key2(time, x, 0f, easing);
        }

        /// <summary>
        /// The name is resolved only when the frame is reached; X and Y are then an offset from the
        /// target's position.
        /// </summary>
        public Timeline TargetKey(float time, string name, float x = 0, float y = 0, Func<float, float> easing = null) {
            AnimationFrame frame = new AnimationFrame();
            frame.Time = time;
            frame.X = x;
            frame.Y = y;
            frame.TargetName = name;
            frame.Easing = easing;
            Frames.Add(frame);
            return this;
        }

        // if target is defined, will return a modified frame converted to local coordinates
        // if target name is "SELF" then returns frame using the current animation offsets of the sprite
        private AnimationFrame GetFrame(int index, Sprite2D source) {
            AnimationFrame f = Frames[index];
            if (f.TargetName != null && source != null && source.Parent != null) {
                if (f.TargetName == "POINTER") {
                    // Example: pointer at (300, 200) and a sprite with X 120 and AnimX 20 give X =
                    // 300 - 100 + f.X = 200 + f.X.
                    Point2D pos = source.Parent.LocalPointerPos;
                    return new AnimationFrame { Time = f.Time, X = (pos.x - (source.X - source.AnimX)) + f.X, Y = (pos.y - (source.Y - source.AnimY)) + f.Y, CX = f.CX, CY = f.CY, IsBezier = f.IsBezier, Easing = f.Easing };
                }
                Sprite2D targetSprite = null;
                if (f.TargetName == "SELF") {
                    // SELF ignores the key's X and Y and captures the sprite's current AnimX and
                    // AnimY, so the segment starts from wherever the sprite is.
                    return new AnimationFrame { Time = f.Time,X = source.AnimX,Y=source.AnimY,CX=f.CX,CY=f.CY,IsBezier=f.IsBezier,Easing=f.Easing };
                } else {
                    string[] names = f.TargetName.Split(".");
                    // A GUIDE path uses the animation's Guide, falling back to the static
                    // GlobalGuide; if both are null, GUIDE is then looked up like any other name.
                    if (names[0] == "GUIDE") {
                        targetSprite = animation.Guide ?? Animation.GlobalGuide;
                        Console.WriteLine("Guide => " + targetSprite);
                    }
                    if (targetSprite == null) {
                        if (names[0] == "Parent")
                            targetSprite = source.Parent;
                        else
                            targetSprite = velleza.Stage2D.I.GetChildByNameRecursive(names[0]);
                    }
                    // Each later segment walks the path: Parent moves up, ^name searches the
                    // current target's descendants, and any other segment ends the walk at the
                    // target reached so far, as in Panel.^Button.Parent.
                    if (targetSprite != null && names.Length > 1) {
                        for (int i=1; i<names.Length && targetSprite!=null; i++) {
                            string name = names[i];
                            if (name == "Parent")
                                targetSprite = targetSprite.Parent;
                            else if (name.Length<2 || name[0]!='^')
                                break;
                            else
                                targetSprite = targetSprite.GetChildByNameRecursive(name.Substring(1));
                        }
                    }
                }
                // The target's position plus the key offset is converted from the target's parent
                // space to the source's parent space; with no target, or a target without a
                // parent, the stored frame is returned unchanged.
                if (targetSprite!=null && targetSprite.Parent != null) {
                    Point2D pos = targetSprite.Parent.ToCoordinateSystem(source.Parent, targetSprite.X + f.X, targetSprite.Y + f.Y);
                    return new AnimationFrame { Time = f.Time, X = pos.x - (source.X - source.AnimX), Y = pos.y - (source.Y - source.AnimY), CX = f.CX, CY = f.CY, IsBezier = f.IsBezier, Easing = f.Easing };
                }
            }
            return f;
        }

        public virtual bool Update(float time, Sprite2D sprite, AnimationTimelineIterator it) {
            // empty tl
            int frameIndex = it.Index;
            // Fewer than two keys leave nothing to interpolate, so the timeline reports done at
            // once.
            if (Frames.Count < 2 || frameIndex >= (Frames.Count - 1)) { return true; }

            if (time < Frames[0].Time) {
                return false;
            }
            // With auto-show on, every update from the first key onward makes the sprite visible
            // and renderable.
            if (animation._AutoShow)
                sprite.setFlags(Sprite2D.VISIBLE | Sprite2D.RENDERABLE);

            // get next two frames
            if (frameIndex == 0 && it.Frame1 == null) {
                // Frame1 is null on a fresh or reset iterator, so the first pair is resolved once
                // per pass and cached in the iterator.
                it.Frame1 = GetFrame(0, sprite);
                it.Frame2 = GetFrame(1, sprite);
            }

            AnimationFrame frame1 = it.Frame1;
            AnimationFrame frame2 = it.Frame2;

            float duration = frame2.Time - frame1.Time;
            float x1 = frame1.X;
            float y1 = frame1.Y;
            float x2 = frame2.X;
            float y2 = frame2.Y;

            // Example: keys at 200 and 700 with time 450 give a ratio of 0.5; any time past 700 is
            // clamped to 1.
            float ratio = (time - frame1.Time) / duration;
            if (ratio > 1) {
                ratio = 1;
            }

            // A Bezier key draws a quadratic curve from the previous key through control point
            // (CX, CY), writing AnimX and AnimY directly and skipping Apply.
            if (frame2.IsBezier) {
                float t = frame2.Easing != null ? frame2.Easing(ratio) : ratio;
                float cx = frame2.CX;
                float cy = frame2.CY;
                float oneMinusT = 1 - t;
                float oneMinusTSquared = oneMinusT * oneMinusT;
                float twoTTimesOneMinusT = 2 * oneMinusT * t;
                float tSquared = t * t;
                sprite.AnimX = oneMinusTSquared * x1 + twoTTimesOneMinusT * cx + tSquared * x2;
                sprite.AnimY = oneMinusTSquared * y1 + twoTTimesOneMinusT * cy + tSquared * y2;
            } else {
                Apply(sprite, x1, y1, x2, y2, frame2.Easing != null ? frame2.Easing.Invoke(ratio) : ratio);
            }
            // At most one segment ends per call, so a large time step finishes later segments on
            // later updates. Example: with three keys, ending the first segment moves to index 1;
            // ending the second makes frameIndex + 1 equal 3, and the timeline reports done.
            if (ratio == 1) {
                frameIndex++;
                if ((frameIndex + 1) >= Frames.Count) {
                    return true;
                }
                it.Frame1 = it.Frame2;
                it.Frame2 = GetFrame(frameIndex + 1, sprite);
                it.Index = frameIndex;
            }
            return false;
        }

        /// <summary>
        /// Example: Lerp(10, 20, 0.25) returns 12.5.
        /// </summary>
        public float Lerp(float v1, float v2, float ratio) {
            return v1 + ((v2 - v1) * ratio);
        }

        // Applies animation coordinates to the object. x1 and y1 represent source, while x2,y2 represent
        // target. ratio will calculated to represent which forward location value should be after applying
        // easing suggestion
        public virtual void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {

        }

        // ends timeline (aka forks it back to animation property)
        public Animation End() {
            return this.animation;
        }

        // calcul the timeline duration
        public float calcDuration() {
            // The duration is the time of the last key added, or 0 with no keys; it does not
            // include the animation's delay.
            if (Frames.Count <= 0) { return 0; }
            return Frames[Frames.Count - 1].Time;
        }
    }
}
