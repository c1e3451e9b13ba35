/*
 * Renders the game with OpenGL ES 2, with GameView acting as its own renderer. On each drawn frame
 * it initializes the game once, drains the touches queued by TouchListener, runs the actions
 * queued through Threading, then ticks Platform. Touches arrive on the UI thread and reach the
 * render thread through a fixed ring buffer. ContextFactory and ConfigChooser pick the EGL context
 * and framebuffer config; the chooser falls back through a fixed series of attribute sets until
 * one matches.
 */
using Android.Content;
using Android.Opengl;
using Android.Util;
using Android.Views;
using velleza;
using Java.Lang;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;

namespace Velleza
{
    public class GameView : GLSurfaceView, GLSurfaceView.IRenderer
    {
        /// <summary>
        /// Screen size stays zero until the first OnSurfaceChanged, and OnDrawFrame does nothing
        /// while ScreenWidth is zero.
        /// </summary>
        public static int ScreenWidth;
        public static int ScreenHeight;
        public TouchListener touchListener;
        public static bool GameInitialized;
        
        public GameView(Android.Content.Context ctx) : base(ctx)
        {
            SetEGLContextClientVersion(2);
            SetEGLContextFactory(new ContextFactory());
            // Requests no translucency, depth and stencil buffers, and no antialiasing, so
            // ConfigChooser goes straight to its attribute list without antialiasing.
            SetEGLConfigChooser(new ConfigChooser(false, true, true, 0));

            SetRenderer(this);
            // The EGL context is kept across pauses, and frames are drawn only when a render is
            // requested rather than continuously.
            PreserveEGLContextOnPause = true;
            RenderMode = Rendermode.WhenDirty;
            SetOnTouchListener(touchListener = new TouchListener());
            FocusableInTouchMode = Focusable = true;
        }

        public void OnDrawFrame(IGL10 gl)
        {
            if (ScreenWidth == 0)
            {
                return;
            }
                
            if (!GameInitialized)
            {
                // Set before Init and Begin so this setup runs once; it happens on the render
                // thread after the surface size is known.
                GameInitialized = true;
                GameActivity.Game.Init();
                GameActivity.Game.Begin();
            }
            
            // Order per frame is input first, then queued game-thread actions such as back
            // presses, then the game tick.
            touchListener.Process();
            Threading.ProcessGameThreadMethods();
            Platform.Tick(GameActivity.Game, true);
        }

        public void OnSurfaceChanged(IGL10 gl, int width, int height)
        {
            // Resize is called only when the size actually changes and a Game exists; the first
            // call also unblocks OnDrawFrame.
            if (width != ScreenWidth || height != ScreenHeight)
            {
                ScreenWidth = width;
                ScreenHeight = height;
                if (GameActivity.Game != null)
                {
                    GameActivity.Game.Resize();
                }
            }
        }

        public void OnSurfaceCreated(IGL10 gl, EGLConfig config)
        {
        }
    }

    /// <summary>
    /// Ring buffer of touch events stored as three floats each (type, x, y), written on touch and
    /// read once per frame.
    /// </summary>
    public class TouchListener : Object, View.IOnTouchListener
    {
        const int QUEUE_SIZE = 128;
        /// <summary>
        /// Holds 128 slots of 3 floats. One slot is always left empty to tell full from empty, so
        /// at most 127 events wait at once.
        /// </summary>
        private float[] touchQueue = new float[QUEUE_SIZE * 3];
        private int touchReadPtr = 0;
        private int touchWritePtr = 0;

        public void Process()
        {
            int n = 0;
            while (true)
            {
                if (touchReadPtr == touchWritePtr)
                {
                    break;
                }

                // At most 16 events are dispatched per frame; the rest stay queued for later
                // frames.
                if (n++ >= 16)
                {
                    break;
                }

                int ev = (int)touchQueue[touchReadPtr];
                float x = touchQueue[touchReadPtr + 1];
                float y = touchQueue[touchReadPtr + 2];

                // Advances by one event and wraps; for example, read position 381 plus 3 is 384,
                // which wraps to 0.
                touchReadPtr = (touchReadPtr + 3) % touchQueue.Length;

                switch (ev)
                {
                    case 0:
                        Input.dispatchPointer(0, x, y);
                        break;
                    case 1:
                        Input.dispatchPointer(1, x, y);
                        break;
                    default:
                        Input.dispatchPointer(2, x, y);
                        break;
                }
            }
        }

        public void QueueMotionEvent(float type, float x, float y)
        {
            var p = touchWritePtr;
            // When the buffer is full the new event is dropped rather than overwriting an old one.
            if ((p + 3) % touchQueue.Length == touchReadPtr) return;
            touchQueue[p + 0] = type;
            touchQueue[p + 1] = x;
            touchQueue[p + 2] = y;
            p = (p + 3) % touchQueue.Length;
            touchWritePtr = p;
        }

        public void QueueMotionEvent(MotionEvent e)
        {
            int type = -1;
            // Down and PointerDown map to 0, Move to 1, and Up, Cancel and PointerUp to 2; other
            // actions are ignored. Coordinates come from GetX and GetY, which give the event's
            // first pointer.
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                case MotionEventActions.PointerDown:
                    type = 0;
                    break;
                case MotionEventActions.Move:
                    type = 1;
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                case MotionEventActions.PointerUp:
                    type = 2;
                    break;
            }
            if (type != -1)
            {
                QueueMotionEvent(type, e.GetX(), e.GetY());
            }
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            QueueMotionEvent(e);
            return true;
        }
    }

    class ContextFactory : Object, GLSurfaceView.IEGLContextFactory
    {
        /// <summary>
        /// Creates a context with no shared context, using a fixed attribute list ended by EglNone.
        /// </summary>
        public EGLContext CreateContext(IEGL10 egl, EGLDisplay display, EGLConfig eglConfig)
        {
            int[] attrib_list = { 0x3098, 2, EGL10.EglNone };
            return egl.EglCreateContext(display, eglConfig, EGL10.EglNoContext, attrib_list);
        }

        public void DestroyContext(IEGL10 egl, EGLDisplay display, EGLContext context)
        {
            egl.EglDestroyContext(display, context);
        }
    }

    class ConfigChooser : Object, GLSurfaceView.IEGLConfigChooser
    {
        private bool translucent;
        private bool depthBuffer;
        private bool stencilBuffer;
        private int antialiasing;

        public ConfigChooser(bool translucent, bool depthBuffer, bool stencilBuffer, int antialiasing)
        {
            this.translucent = translucent;
            this.depthBuffer = depthBuffer;
            this.stencilBuffer = stencilBuffer;
            this.antialiasing = antialiasing;
        }

        /// <summary>
        /// Tries attribute sets in order and returns the first that yields exactly one config. The
        /// order is the requested sample count, then 2 samples when more than 2 were asked, then NV
        /// coverage sampling with 2 samples, then no antialiasing, then an empty list. It returns
        /// null if all fail, and skips the antialiasing steps when antialiasing is below 1.
        /// </summary>
        public EGLConfig ChooseConfig(IEGL10 egl, EGLDisplay display)
        {
            int EGL_OPENGL_ES2_BIT = 4;
            Log.Verbose("EGL", "Choose config (2) " + translucent);
            // With translucent false and depth and stencil true, as GameView passes, the bits are
            // 0, 16 and 8.
            int translucentBits = translucent ? 8 : 0;
            int depthBits = depthBuffer ? 16 : 0;
            int stencilBits = stencilBuffer ? 8 : 0;

            EGLConfig[] config = new EGLConfig[1];
            int[] numConfig = new int[1];

            if (antialiasing >= 1)
            {
                int[] attribList = { 0x3025, depthBits, 0x3026, stencilBits, 0x3021, translucentBits,
					0x3032, 1, 0x3031, antialiasing, 0x3040, EGL_OPENGL_ES2_BIT, EGL10.EglNone };
                egl.EglChooseConfig(display, attribList, config, 1, numConfig);
                Log.Verbose("EGL", "Match AA=" + antialiasing + ", depth + stencil : " + numConfig[0]);
                if (numConfig[0] == 1)
                {
                    return config[0];
                }

                if (antialiasing > 2)
                {
                    int[] attribList2 = { 0x3025, depthBits, 0x3026, stencilBits, 0x3021, translucentBits,
					0x3032, 1, 0x3031, 2, 0x3040, EGL_OPENGL_ES2_BIT, EGL10.EglNone };
                    egl.EglChooseConfig(display, attribList2, config, 1, numConfig);
                    Log.Verbose("EGL", "Match AA=2, depth + stencil : " + numConfig[0]);
                    if (numConfig[0] == 1)
                    {
                        return config[0];
                    }
                }

                int EGL_COVERAGE_BUFFERS_NV = 0x30E0;
                int EGL_COVERAGE_SAMPLES_NV = 0x30E1;
                int[] attribListNV = { 0x3025, depthBits, 0x3026, stencilBits, 0x3021, translucentBits,
					EGL_COVERAGE_BUFFERS_NV, 1, EGL_COVERAGE_SAMPLES_NV, 2, 0x3040, EGL_OPENGL_ES2_BIT, EGL10.EglNone };
                egl.EglChooseConfig(display, attribListNV, config, 1, numConfig);
                Log.Verbose("EGL", "Match AANV, depth + stencil : " + numConfig[0]);
                if (numConfig[0] == 1)
                {
                    return config[0];
                }
            }

            /* Don't insist on antialiasing */
            int[] attribList1 = { 0x3025, depthBits, 0x3026, stencilBits, 0x3021, translucentBits, 0x3040, EGL_OPENGL_ES2_BIT, EGL10.EglNone };
            egl.EglChooseConfig(display, attribList1, config, 1, numConfig);
            Log.Verbose("EGL", "Matched depth + stencil : " + numConfig[0] + "(" + translucentBits + ")");
            if (numConfig[0] == 1)
            {
                return config[0];
            }

            // Last resort: the attribute list holds only the terminator, so no attributes are
            // requested.
            int[] attribList3 = { EGL10.EglNone };
            egl.EglChooseConfig(display, attribList3, config, 1, numConfig);
            if (numConfig[0] == 1)
            {
                return config[0];
            }

            Log.Verbose("EGL", "Matched any : " + numConfig[0]);

            /* At this point, nothing matched. */
            return null;
        }
    }
}
