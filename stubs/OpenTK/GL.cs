// Stands in for OpenTK.Graphics.ES20 (Xamarin's OpenGL ES 2.0 binding): calls draw nothing; Gen/Create calls hand out fresh ids, status queries answer success.
using System;
using System.Threading;

namespace OpenTK.Graphics.ES20
{
	public enum All { Nearest = 0x2600, Linear = 0x2601, Repeat = 0x2901, ClampToEdge = 0x812F }
	[Flags] public enum ClearBufferMask { DepthBufferBit = 0x100, StencilBufferBit = 0x400, ColorBufferBit = 0x4000 }
	public enum EnableCap { CullFace = 0x0B44, DepthTest = 0x0B71, StencilTest = 0x0B90, Blend = 0x0BE2, ScissorTest = 0x0C11 }
	public enum StencilFunction { Equal = 0x0202, Always = 0x0207 }
	public enum StencilOp { Keep = 0x1E00, Incr = 0x1E02 }
	public enum BlendingFactorSrc { }
	public enum BlendingFactorDest { }
	public enum BufferTarget { ArrayBuffer = 0x8892, ElementArrayBuffer = 0x8893 }
	public enum BufferUsage { StaticDraw = 0x88E4, DynamicDraw = 0x88E8 }
	public enum BeginMode { Triangles = 4 }
	public enum DrawElementsType { UnsignedShort = 0x1403 }
	public enum VertexAttribPointerType { UnsignedByte = 0x1401, Float = 0x1406 }
	public enum ShaderType { FragmentShader = 0x8B30, VertexShader = 0x8B31 }
	public enum ShaderParameter { CompileStatus = 0x8B81 }
	public enum ProgramParameter { LinkStatus = 0x8B82 }
	public enum StringName { Version = 0x1F02 }
	public enum TextureUnit { Texture0 = 0x84C0 }
	public enum TextureTarget { Texture2D = 0x0DE1 }
	public enum TextureParameterName { TextureMagFilter = 0x2800, TextureMinFilter = 0x2801, TextureWrapS = 0x2802, TextureWrapT = 0x2803 }
	public enum TextureWrapMode { Repeat = 0x2901, ClampToEdge = 0x812F }
	public enum TextureMinFilter { Nearest = 0x2600 }
	public enum TextureMagFilter { Nearest = 0x2600, Linear = 0x2601 }
	public enum PixelStoreParameter { UnpackAlignment = 0x0CF5 }
	public enum PixelInternalFormat { Rgba = 0x1908 }
	public enum PixelFormat { Rgba = 0x1908 }
	public enum PixelType { UnsignedByte = 0x1401 }

	public static class GL
	{
		static int lastId;
		static int NewId() => Interlocked.Increment(ref lastId);

		public static void ActiveTexture(TextureUnit texture) { }
		public static void AttachShader(int program, int shader) { }
		public static void BindBuffer(BufferTarget target, int buffer) { }
		public static void BindTexture(TextureTarget target, int texture) { }
		public static void BlendFunc(BlendingFactorSrc sfactor, BlendingFactorDest dfactor) { }
		public static void BufferData(BufferTarget target, IntPtr size, IntPtr data, BufferUsage usage) { }
		public static void BufferData<T>(BufferTarget target, IntPtr size, T[] data, BufferUsage usage) { }
		public static void Clear(ClearBufferMask mask) { }
		public static void ClearColor(float red, float green, float blue, float alpha) { }
		public static void ClearStencil(int s) { }
		public static void ColorMask(bool red, bool green, bool blue, bool alpha) { }
		public static void CompileShader(int shader) { }
		public static int CreateProgram() => NewId();
		public static int CreateShader(ShaderType type) => NewId();
		public static void DeleteBuffers(int n, ref int buffers) { }
		public static void DeleteProgram(int program) { }
		public static void DeleteShader(int shader) { }
		public static void DeleteTextures(int n, ref int textures) { }
		public static void DepthMask(bool flag) { }
		public static void Disable(EnableCap cap) { }
		public static void DrawElements(BeginMode mode, int count, DrawElementsType type, IntPtr indices) { }
		public static void Enable(EnableCap cap) { }
		public static void EnableVertexAttribArray(int index) { }
		public static void GenBuffers(int n, out int buffers) => buffers = NewId();
		public static int GenTexture() => NewId();
		public static int GetAttribLocation(int program, string name) => NewId();
		public static void GetProgram(int program, ProgramParameter pname, out int @params) => @params = 1;
		public static void GetShader(int shader, ShaderParameter pname, out int @params) => @params = 1;
		public static string GetShaderInfoLog(int shader) => "";
		public static string GetString(StringName name) => "OpenGL ES 2.0";
		public static int GetUniformLocation(int program, string name) => NewId();
		public static void LinkProgram(int program) { }
		public static void PixelStore(PixelStoreParameter pname, int param) { }
		public static void Scissor(int x, int y, int width, int height) { }
		public static void ShaderSource(int shader, string @string) { }
		public static void StencilFunc(StencilFunction func, int @ref, int mask) { }
		public static void StencilOp(StencilOp fail, StencilOp zfail, StencilOp zpass) { }
		public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, IntPtr pixels) { }
		public static void TexSubImage2D(TextureTarget target, int level, int xoffset, int yoffset, int width, int height, PixelFormat format, PixelType type, IntPtr pixels) { }
		public static void TexParameter(TextureTarget target, TextureParameterName pname, int param) { }
		public static void Uniform1(int location, float v0) { }
		public static void Uniform2(int location, float v0, float v1) { }
		public static void Uniform3(int location, float v0, float v1, float v2) { }
		public static void Uniform4(int location, float v0, float v1, float v2, float v3) { }
		public static unsafe void UniformMatrix4(int location, int count, bool transpose, float* value) { }
		public static void UseProgram(int program) { }
		public static void VertexAttribPointer(int index, int size, VertexAttribPointerType type, bool normalized, int stride, IntPtr ptr) { }
		public static void VertexAttribPointer(int index, int size, VertexAttribPointerType type, bool normalized, int stride, int offset) { }
		public static void Viewport(int x, int y, int width, int height) { }
	}
}

namespace OpenTK.Graphics.ES30
{
	// Shader2D.cs and Shader3D.cs import this namespace; nothing in it is called.
	public static class GL { }
}
