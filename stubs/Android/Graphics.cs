// Stands in for Mono.Android's Android.Graphics, Android.Opengl and the Javax.Microedition.Khronos EGL types: bitmaps decoded through StbImageSharp, and a GL surface whose render thread draws frames.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.Content;
using Android.Views;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using StbImageSharp;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public static Color Transparent => new Color(0);
		public static Color White => new Color(-1);
	}

	public class Rect : Java.Lang.Object { }

	public class Bitmap : Java.Lang.Object
	{
		internal Bitmap(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }
		public int Height { get; }
		public void Recycle() { }
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InScaled, InDither, InJustDecodeBounds, InPurgeable, InInputShareable;
		}

		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			try
			{
				var image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
				return new Bitmap(image.Width, image.Height);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object { }

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { }
	}
}

namespace Android.Opengl
{
	public enum Rendermode { WhenDirty = 0, Continuously = 1 }

	public static class GLUtils
	{
		public static void TexImage2D(int target, int level, Android.Graphics.Bitmap bitmap, int border) { }
	}

	public class GLSurfaceView : View
	{
		const int FrameMillis = 16;
		readonly object sync = new object();
		IRenderer renderer;
		int width, height;
		bool sizeChanged, requestRender = true;

		public GLSurfaceView(Context context) : base(context) { }

		public Rendermode RenderMode { get; set; } = Rendermode.Continuously;
		public bool PreserveEGLContextOnPause { get; set; }

		public void SetEGLContextClientVersion(int version) { }
		public void SetEGLContextFactory(IEGLContextFactory factory) { }
		public void SetEGLConfigChooser(IEGLConfigChooser configChooser) { }

		public void SetRenderer(IRenderer renderer)
		{
			this.renderer = renderer;
			new Thread(GuardedRun) { IsBackground = true, Name = "GLThread" }.Start();
		}

		public void RequestRender()
		{
			lock (sync)
			{
				requestRender = true;
				Monitor.PulseAll(sync);
			}
		}

		public void SurfaceChanged(int width, int height)
		{
			lock (sync)
			{
				this.width = width;
				this.height = height;
				sizeChanged = requestRender = true;
				Monitor.PulseAll(sync);
			}
		}

		void GuardedRun()
		{
			var created = false;
			var clock = Stopwatch.StartNew();
			while (true)
			{
				bool changed;
				int w, h;
				lock (sync)
				{
					while (width == 0 || !requestRender && RenderMode == Rendermode.WhenDirty) Monitor.Wait(sync);
					changed = sizeChanged;
					sizeChanged = requestRender = false;
					w = width;
					h = height;
				}
				if (!created) renderer.OnSurfaceCreated(null, null);
				created = true;
				if (changed) renderer.OnSurfaceChanged(null, w, h);
				clock.Restart();
				renderer.OnDrawFrame(null);
				var wait = FrameMillis - (int)clock.ElapsedMilliseconds;
				if (wait > 0) Thread.Sleep(wait);
			}
		}

		public interface IRenderer
		{
			void OnSurfaceCreated(IGL10 gl, EGLConfig config);
			void OnSurfaceChanged(IGL10 gl, int width, int height);
			void OnDrawFrame(IGL10 gl);
		}

		public interface IEGLContextFactory
		{
			EGLContext CreateContext(IEGL10 egl, EGLDisplay display, EGLConfig eglConfig);
			void DestroyContext(IEGL10 egl, EGLDisplay display, EGLContext context);
		}

		public interface IEGLConfigChooser
		{
			EGLConfig ChooseConfig(IEGL10 egl, EGLDisplay display);
		}
	}
}

namespace Javax.Microedition.Khronos.Egl
{
	public class EGLConfig : Java.Lang.Object { }

	public class EGLContext : Java.Lang.Object { }

	public class EGLDisplay : Java.Lang.Object { }

	public interface IEGL10
	{
		bool EglChooseConfig(EGLDisplay display, int[] attribList, EGLConfig[] configs, int configSize, int[] numConfig);
		EGLContext EglCreateContext(EGLDisplay display, EGLConfig config, EGLContext shareContext, int[] attribList);
		bool EglDestroyContext(EGLDisplay display, EGLContext context);
	}

	public static class EGL10
	{
		public const int EglNone = 0x3038;
		public static readonly EGLContext EglNoContext = new EGLContext();
	}
}

namespace Javax.Microedition.Khronos.Opengles
{
	public interface IGL10 { }
}
