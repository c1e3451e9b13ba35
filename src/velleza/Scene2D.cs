/*
 * Defines the scene root sprite and a scroll view that appends text blocks. Scene2D keeps one
 * static currentScene; Goto adds the new scene to Stage2D before removing the previous one, and
 * queues a Texture2D garbage collection. GotoByLayout and Goto<T> first load the scene from a
 * layout asset. A scene's natural size is either the design size or the full or safe screen area
 * mapped into its parent's coordinates, recomputed in InvalidateContent. DrawChildren skips
 * drawing while Stage2D hides scenes and fades the scene back in afterwards.
 */
using System;
using velleza.geom;

namespace velleza {

    public class Scene2D : Sprite2D
    {

        public static Scene2D currentScene;

        public const string ACTION_SCENECHANGED = "Scene2DChanged";

        public static Type TransitionType;

        public bool FullScreen = false;

        public bool SafeScreen = false;

        private float _width = 0;
        private float _height = 0;

        /// <summary>
        /// Timer value from the last frame the scene was hidden; -1 when no fade-in is pending.
        /// </summary>
        private int AfterHideTimer = -1;

        internal bool _invalidationCalled = false;

        /// <summary>
        /// Starts centred on the design size at depth 0, with INTERACTIVE_CHILD set.
        /// </summary>
        public Scene2D() : base()
        {
            setFlags(INTERACTIVE_CHILD);
            X = Stage2D.I.designSize.x / 2f;
            Y = Stage2D.I.designSize.y / 2f;
            Depth = 0;
        }

        public override void Init()
        {
            base.Init();
            MarkContentInvalid();
        }

        public virtual void InitCompleted()
        {
        }

        /// <summary>
        /// With FullScreen or SafeScreen, the size is a screen span converted to parent-local
        /// units. Its left edge is screenSafeLeft or 0; its right edge is screenWidth, minus
        /// screenSafeRight in safe mode. On a 1280-wide screen with 40 safe pixels per side, global
        /// x 40..1240 is mapped. Otherwise the design size is used; either way the matrices are
        /// marked dirty.
        /// </summary>
        public override void InvalidateContent()
        {
            if (FullScreen || SafeScreen)
            {
                int screenLeft = SafeScreen ? Device.screenSafeLeft : 0;
                int screenWidth = Device.screenWidth;
                if (SafeScreen)
                {
                    screenWidth -= Device.screenSafeRight;
                }
                var placePoint = Parent.GlobalToLocal(screenLeft, 0);
                float localLeft = placePoint.x;
                float localTop = placePoint.y;
                placePoint = Parent.GlobalToLocal(screenWidth, Device.screenHeight);
                float localRight = placePoint.x;
                float localBottom = placePoint.y;

                _width = localRight - localLeft;
                _height = localBottom - localTop;
            }
            else
            {
                _width = Stage2D.I.designSize.x;
                _height = Stage2D.I.designSize.y;
            }
            setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
        }

        public override float GetNaturalWidth()
        {
            return _width;
        }

        public override float GetNaturalHeight()
        {
            return _height;
        }

        // This is used as a simple switch between different scenes.

        // In the future when we have more complex handling of transitions and so on this would change.
        public static void Goto(Scene2D scene, SceneTransition transition = null)
        {
            // The new scene is added before the previous one is removed; a null scene only removes
            // the old one.
            Scene2D prevScene = currentScene;
            currentScene = scene;
            if (currentScene != null)
            {
                Stage2D.I.AddChild(currentScene);
            }
            if ((prevScene != null) && (prevScene.Parent != null))
            {
                prevScene.RemoveSelf();
            }

            // Deferred with InvokeLater rather than run inside this call.
            Stage2D.I.InvokeLater(new Action(() => Texture2D.GarbageCollect()));
        }

        // Create the xml from the path, and then adds it to the stage
        public static Scene2D GotoByLayout(string path, SceneTransition transition = null)
        {
            Scene2D scene = XmlLoader.loadFromAsset(path, null, null) as Scene2D;
            Goto(scene, transition);
            return scene;
        }

        /// <summary>
        /// Reuses the current scene only when its runtime type is exactly T; a subclass does not
        /// count. The cast throws InvalidCastException if the loaded root is a different Scene2D
        /// type.
        /// </summary>
        public static T Goto<T>(string path, SceneTransition transition = null) where T : Scene2D
        {
            if (currentScene == null || currentScene.GetType() != typeof(T))
            {
                return (T)GotoByLayout(path, transition);
            }
            return currentScene as T;
        }

        //compatible with XmlLoader, to load cacheAsBitmap
        private void InvalidateSpriteForInit(Sprite2D sprite)
        {
            //invalidate sprite before sprite cacheAsBitmap
            sprite.InvalidateContentIfRequired();
            //update children
            for (var child = sprite.FirstChild; child != null; child = child.Next)
            {
                // Depth-first, so each parent is invalidated before its children.
                InvalidateSpriteForInit(child);
            }
        }

        internal override void SetInStage()
        {
            base.SetInStage();
            // Runs over the scene and every descendant after the base stage setup.
            InvalidateSpriteForInit(this);
        }

        /// <summary>
        /// Returns the longest duration found, or 0 if there is no UISprite. A UISprite plays the
        /// names and its children are not searched; any other sprite recurses into its children.
        /// </summary>
        public float SetAnimation(Sprite2D sprite, string[] name, bool queue = false)
        {
            float duration = 0;
            if (sprite is UISprite uiSprite)
            {
                duration = Mathf.Max(uiSprite.PlayAnimation(name, queue), duration);
            }
            else
            {
                for (Sprite2D child = sprite.FirstChild; child != null; child = child.Next)
                {
                    duration = Mathf.Max(SetAnimation(child, name, queue), duration);
                }
            }
            return duration;
        }

        /// <summary>
        /// The getter always returns an empty string. The setter splits on commas, so "idle,walk"
        /// plays two names, with queue false.
        /// </summary>
        public string Animation
        {
            get
            {
                return "";
            }
            set
            {
                if (value != null)
                {
                    SetAnimation(this, value.Split(","), false);
                }
            }
        }

        /// <summary>
        /// Same as Animation but passes queue as true.
        /// </summary>
        public string QueueAnimation
        {
            get
            {
                return "";
            }
            set
            {
                if (value != null)
                {
                    SetAnimation(this, value.Split(","), true);
                }
            }
        }

        /// <summary>
        /// While HideSceneCount is non-zero, children are not drawn and AfterHideTimer keeps moving
        /// to the current time. Once it is zero, Alpha is the elapsed timer value divided by 250,
        /// up to 1; 125 after the last hidden frame gives 0.5.
        /// </summary>
        public override void DrawChildren()
        {
            if (Stage2D.I.HideSceneCount == 0)
            {
                if (AfterHideTimer != -1)
                {
                    float alpha = (Platform.GetTimer() - AfterHideTimer) / 250f;
                    if (alpha >= 1f)
                    {
                        Alpha = 1f;
                        AfterHideTimer = -1;
                    }
                    else
                    {
                        Alpha = alpha;
                    }
                }
                base.DrawChildren();
            }
            else
            {
                AfterHideTimer = Platform.GetTimer();
            }
        }
    }

    /// <summary>
    /// Single-column scroll view whose children are text blocks added by appendText or appendHtml.
    /// </summary>
    class ScrollTextView : ScrollView {
        public ScrollTextView() : base()
        {
            colCount = 1;
            reversed = false;
        }

        public String fontName;
        public float fontSize;
        public bool supportsSmiley;
        /// <summary>
        /// When true, sortedChildren is reversed before and after each AddChild; if AddChild
        /// appends, the new child ends up first.
        /// </summary>
        public bool reversed;
        public float kerning;

        /// <summary>
        /// Builds a multiline Label with the view's font settings and colour, as wide as the view's
        /// natural width.
        /// </summary>
        public void appendText(string text, int alignment = 0)
        {
            Label child = new Label();
            child.HAlign = alignment;
            child.Multiline = true;
            child.Face = fontName;
            child.Size = fontSize;
            child.Color = Color;
            child.Kerning = kerning;
            child.Width = GetNaturalWidth();
            child.Text = text;

            if (reversed)
                sortedChildren.Reverse();
            AddChild(child);
            if (reversed)
                sortedChildren.Reverse();
        }

        public void appendHtml(string html)
        {
            HtmlLabel child = new HtmlLabel();
            // The width limit leaves out the horizontal padding; Text is set only after the child
            // has been added.
            child.MaxWidth = GetNaturalWidth() - (paddingLeft + paddingRight);

            if (reversed)
                sortedChildren.Reverse();
            AddChild(child);
            if (reversed)
                sortedChildren.Reverse();

            child.Text = html;
        }

        public void clear()
        {
            RemoveAllChildren();
        }
    }
}
