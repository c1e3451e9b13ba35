/*
 * Client-side 2D vertex batches live in unmanaged memory. Quad and Triangle write transformed
 * vertices into that memory at caller-chosen vertex offsets, and GPUShader points GL attributes
 * straight at those bytes with no buffer object bound. VertexBuffer3D instead uploads its vertices
 * into a GL buffer object. GPUShader must be compiled before use. Its Bind methods skip redundant
 * GL calls through two static caches shared by all shader instances, and Bind() clears both caches
 * whenever a program becomes current. Finalizers post GL deletions to the game thread, because GL
 * calls belong on the thread that owns the context.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using OpenTK.Graphics.ES20;
using velleza.geom;

namespace velleza
{
    /// <summary>
    /// A fixed-size block of Vertex2D values. Every offset is counted in vertices, not bytes. Only
    /// the bulk Quad overload and Triangle stop at Capacity; every other writer expects the caller
    /// to leave room for the vertices it writes.
    /// </summary>
    public class VertexBuffer2D
    {
        /// <summary>
        /// This base address is the one GPUShader.Bind hands to VertexAttribPointer. GL reads the
        /// memory at draw time, so the object must stay reachable while draws using it are pending.
        /// </summary>
        internal IntPtr BufferHandle;
        internal unsafe Vertex2D* Buffer;
        /// <summary>
        /// The number of Vertex2D slots, not a byte count.
        /// </summary>
        internal int Capacity;

        public unsafe VertexBuffer2D(int capacity)
        {
            // AllocHGlobal does not zero the block, so each slot holds garbage until some writer
            // fills it.
            BufferHandle=System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(Vertex2D) * capacity);
            unsafe{
            Buffer=(Vertex2D*)BufferHandle.ToPointer();
            Capacity = capacity;
            }
        }
        /// <summary>
        /// The finalizer releases the block. After this runs, no pointer taken from Buffer or
        /// BufferHandle may be used, including one GL still holds.
        /// </summary>
        ~VertexBuffer2D()
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(BufferHandle);
        }

        /// <summary>
        /// Writes four consecutive vertices starting at offset, one for each arbitrary corner. Each
        /// corner's x and y go through the affine matrix, z is copied unchanged, and the UV pair
        /// with the same number goes with it. The caller must keep offset + 4 within Capacity.
        /// </summary>
        public void Quad(int offset, Matrix2D matrix, ref Color color, float x1, float y1, float z1, float x2, float y2, float z2, float x3, float y3, float z3, float x4, float y4, float z4, float tX1, float tY1, float tX2, float tY2, float tX3, float tY3, float tX4, float tY4)
        {
            // The first matrix row gives x' = a·x + b·y + c and the second gives y' = d·x + e·y +
            // f. For example, with a=1, b=0, c=10, d=0, e=1, f=5, the point (2,3) becomes (12,8).
            float a=matrix.m00;
            float b=matrix.m01;
            float c=matrix.m02;
            float d=matrix.m10;
            float e=matrix.m11;
            float f=matrix.m12;

            unsafe{
                Vertex2D *v=Buffer+offset;
                v->Pos.X=x1 * a + y1 * b + c;
                v->Pos.Y=x1 * d + y1 * e + f;
                v->Pos.Z=z1;
                v->UV.X=tX1;
                v->UV.Y=tY1;
                v->Color=color;
                ++v;

                v->Pos.X=x2 * a + y2 * b + c;
                v->Pos.Y=x2 * d + y2 * e + f;
                v->Pos.Z=z2;
                v->UV.X=tX2;
                v->UV.Y=tY2;
                v->Color=color;
                ++v;

                v->Pos.X=x3 * a + y3 * b + c;
                v->Pos.Y=x3 * d + y3 * e + f;
                v->Pos.Z=z3;
                v->UV.X=tX3;
                v->UV.Y=tY3;
                v->Color=color;
                ++v;

                v->Pos.X=x4 * a + y4 * b + c;
                v->Pos.Y=x4 * d + y4 * e + f;
                v->Pos.Z=z4;
                v->UV.X=tX4;
                v->UV.Y=tY4;
                v->Color=color;
            }
        }

        /// <summary>
        /// Writes an axis-aligned rectangle as four vertices with Z=0, in the corner order (x,y),
        /// (x2,y), (x2,y2), (x,y2), each taking UV pair 1 to 4. With the identity matrix and x=10,
        /// y=20, width=30, height=40, the corners are (10,20), (40,20), (40,60), (10,60).
        /// </summary>
        public void Quad(int offset, Matrix2D matrix, ref Color color, float x, float y, float width, float height, float u1, float v1, float u2, float v2, float u3, float v3, float u4, float v4)
        {
            float x2=x + width;
            float y2=y + height;

            float a=matrix.m00;
            float b=matrix.m01;
            float c=matrix.m02;
            float d=matrix.m10;
            float e=matrix.m11;
            float f=matrix.m12;

            // Each product is computed once and reused by the two corners that share that x or y.
            float xa=x * a;
            float xd=x * d;
            float x2a=x2 * a;
            float x2d=x2 * d;
            float yb=y * b;
            float ye=y * e;
            float y2b=y2 * b;
            float y2e=y2 * e;

            // sumb/sume hold the terms shared by the y-edge corners and sumb2/sume2 those of the
            // y2 edge, so each corner below needs only one more addition per axis.
            float sumb=yb + c;
            float sume=ye + f;
            float sumb2=y2b + c;
            float sume2=y2e + f;

            unsafe{
                Vertex2D *v=Buffer + offset;
                v->Pos.X=xa + sumb;
                v->Pos.Y=xd + sume;
                v->Pos.Z=0f;
                v->UV.X=u1;
                v->UV.Y=v1;
                v->Color=color;
                ++v;

                v->Pos.X=x2a + sumb;
                v->Pos.Y=x2d + sume;
                v->Pos.Z=0f;
                v->UV.X=u2;
                v->UV.Y=v2;
                v->Color=color;
                ++v;

                v->Pos.X=x2a + sumb2;
                v->Pos.Y=x2d + sume2;
                v->Pos.Z=0f;
                v->UV.X=u3;
                v->UV.Y=v3;
                v->Color=color;
                ++v;

                v->Pos.X=xa + sumb2;
                v->Pos.Y=xd + sume2;
                v->Pos.Z=0f;
                v->UV.X=u4;
                v->UV.Y=v4;
                v->Color=color;
            }
        }
        /// <summary>
        /// Copies quads whose positions are already final, with no matrix applied, and gives every
        /// vertex the one color. It stops when the quads run out or when four more vertices no
        /// longer fit. It returns the number of quads written, so the caller advances its offset by
        /// four times that number.
        /// </summary>
        public int Quad(int offset, ref Color color, Quad[] quads, int quadOffset, int quadCount)
        {
            int quadsWritten=0;
            unsafe{
                // vOutMax is the last slot where a whole quad still fits. With Capacity 10 and
                // offset 0, quads go to slots 0 and 4; the next start, 8, is greater than 6, so 2
                // is returned.
                Vertex2D *vOutMax=Buffer + Capacity - 4;
                Vertex2D *vOut=Buffer + offset;

                // Pinning keeps the managed array in place while the loop reads it. The caller
                // must keep quadOffset + quadCount within quads.Length.
                fixed(Quad *pQuad = quads)
                {
                    Quad *quad = pQuad + quadOffset;
                    Quad *quadMax=quad + quadCount;
                    while (quad < quadMax && vOut <= vOutMax)
                    {
                        vOut->Pos=quad->P1;
                        vOut->UV=quad->UV1;
                        vOut->Color=color;
                        ++vOut;

                        vOut->Pos=quad->P2;
                        vOut->UV=quad->UV2;
                        vOut->Color=color;
                        ++vOut;

                        vOut->Pos=quad->P3;
                        vOut->UV=quad->UV3;
                        vOut->Color=color;
                        ++vOut;

                        vOut->Pos=quad->P4;
                        vOut->UV=quad->UV4;
                        vOut->Color=color;
                        ++vOut;

                        ++quad;
                        ++quadsWritten;
                    }
                }
            }
            return quadsWritten;
        }

        /// <summary>
        /// Writes one prebuilt quad with the same vertex layout, without checking capacity.
        /// </summary>
        public void Quad(int offset, ref Quad quad, ref Color color)
        {
            unsafe{
                Vertex2D *v=Buffer + offset;

                v->Pos=quad.P1;
                v->UV=quad.UV1;
                v->Color=color;
                ++v;

                v->Pos=quad.P2;
                v->UV=quad.UV2;
                v->Color=color;
                ++v;

                v->Pos=quad.P3;
                v->UV=quad.UV3;
                v->Color=color;
                ++v;

                v->Pos=quad.P4;
                v->UV=quad.UV4;
                v->Color=color;
            }
        }

        /// <summary>
        /// Reads verts as interleaved x,y pairs, and vertCount counts floats, not points: 6 floats
        /// give 3 vertices. Each point goes through the affine matrix, with UV (0,0) and Z 0. The
        /// return value counts vertices written, so the caller can advance its offset and build
        /// indices from it.
        /// </summary>
        public int Triangle(int offset, Matrix2D matrix, float[] verts, int vertCount, ref Color color)
        {
            float a=matrix.m00;
            float b=matrix.m01;
            float c=matrix.m02;
            float d=matrix.m10;
            float e=matrix.m11;
            float f=matrix.m12;

            int verticesWritten=0;
            unsafe{
                // Here the limit is exclusive and checked per vertex. With Capacity 100, offset 98
                // and 6 floats, only 2 vertices are written and 2 is returned.
                Vertex2D *vOutMax=Buffer + Capacity;

                Vertex2D *vOut=Buffer + offset;

                fixed(float *pVerts = verts)
                {
                    float *v=pVerts;
                    float *vMax=v + vertCount;
                    while (v < vMax && vOut < vOutMax)
                    {
                        var x=*v;
                        ++v;
                        var y=*v;
                        ++v;

                        vOut->Pos.X=x * a + y * b + c;
                        vOut->Pos.Y=x * d + y * e + f;
                        vOut->Pos.Z=0f;
                        vOut->UV.X=0;
                        vOut->UV.Y=0;
                        vOut->Color=color;
                        ++vOut;
                        ++verticesWritten;
                    }
                }
            }
            return verticesWritten;
        }
    }
    /// <summary>
    /// Vertices kept in a GL buffer object, created lazily on the first Upload. A handle of -1
    /// means no buffer exists yet.
    /// </summary>
    public class VertexBuffer3D
    {
        internal int GPUHandle=-1;

        /// <summary>
        /// The finalizer may run on a thread without the GL context, so the deletion is queued for
        /// the game thread.
        /// </summary>
        ~VertexBuffer3D()
        {
            if (GPUHandle != -1)
            {
                unsafe{
                    // Copying the handle to a local lets the closure keep it after the field is
                    // reset to -1.
                    int bufferHandle=GPUHandle;
                    Velleza.Threading.RunOnGameThread(() => GL.DeleteBuffers(1, ref bufferHandle));
                }
                GPUHandle=-1;
            }
        }

        /// <summary>
        /// Each call binds the buffer to ArrayBuffer and replaces its whole data store with
        /// StaticDraw data. The buffer stays bound afterwards.
        /// </summary>
        public void Upload(Vertex3D[] vertices)
        {
            if (GPUHandle == -1)
            {
                unsafe{
                    int bufferHandle;
                    GL.GenBuffers(1, out bufferHandle);
                    GPUHandle=bufferHandle;
                }
            }
            GL.BindBuffer(BufferTarget.ArrayBuffer, GPUHandle);
            unsafe{
                // The byte size is vertices.Length × Vertex3D.Byte, so 100 vertices take 100
                // strides.
                GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(vertices.Length * Vertex3D.Byte), vertices, BufferUsage.StaticDraw);
            }
        }
    }
    /// <summary>
    /// Wraps one GL program. Compile must succeed before any other member is used. Location fields
    /// take GL's value of -1 when a name is not active in the linked program, and GL ignores
    /// uniform calls made with location -1.
    /// </summary>
    public class GPUShader
    {
        private int AttrPos;
        private int AttrColor;
        private int AttrUV;

        private int UniProjectionMatrix;
        private int UniCameraMatrix;
        private int UniModelMatrix;
        private int UniRepeat;
        private int UniLightPosition;
        private int UniLightColor;
        private int UniLightRadius;
        private int UniColorMatrix;
        private int UniTexture;
        /// <summary>
        /// Holds the locations of "user0" and "user1", so SetUser accepts only index 0 or 1; any
        /// other index throws IndexOutOfRangeException.
        /// </summary>
        private int[] UniUser = new int[2];

        internal int GPUHandle=-1;

        /// <summary>
        /// Compiles both stages, and CreateShader throws on the first failure. It then links the
        /// program, makes it current, checks the link, and only after that looks up attribute and
        /// uniform locations by the names the GLSL must declare.
        /// </summary>
        public void Compile(string vertexCode, string fragmentCode)
        {
            var vertexShader=CreateShader(vertexCode, ShaderType.VertexShader);
            var fragmentShader=CreateShader(fragmentCode, ShaderType.FragmentShader);

            GPUHandle=GL.CreateProgram();
            GL.AttachShader(GPUHandle, vertexShader);
            GL.AttachShader(GPUHandle, fragmentShader);
            GL.LinkProgram(GPUHandle);
            GL.UseProgram(GPUHandle);

            int isLinked;
            GL.GetProgram(GPUHandle, ProgramParameter.LinkStatus, out isLinked);

            // Resetting the handle to -1 keeps the finalizer from deleting the program a second
            // time.
            if (isLinked != 1)
            {
                GL.DeleteProgram(GPUHandle);
                GPUHandle=-1;
                throw new Exception("Cant compile program");
            }
            AttrPos=GL.GetAttribLocation(GPUHandle, "pos");
            AttrColor=GL.GetAttribLocation(GPUHandle, "color");
            AttrUV=GL.GetAttribLocation(GPUHandle, "uv");

            UniProjectionMatrix=GL.GetUniformLocation(GPUHandle, "projection");
            UniCameraMatrix=GL.GetUniformLocation(GPUHandle, "camera");
            UniModelMatrix=GL.GetUniformLocation(GPUHandle, "model");
            UniRepeat=GL.GetUniformLocation(GPUHandle, "repeat");
            UniTexture=GL.GetUniformLocation(GPUHandle, "texture");
            UniLightPosition=GL.GetUniformLocation(GPUHandle, "lightPosition");
            UniLightColor=GL.GetUniformLocation(GPUHandle, "lightColor");
            UniLightRadius=GL.GetUniformLocation(GPUHandle, "lightRadius");
            UniColorMatrix=GL.GetUniformLocation(GPUHandle, "uColorMatrix");
            UniUser[0]=GL.GetUniformLocation(GPUHandle, "user0");
            UniUser[1]=GL.GetUniformLocation(GPUHandle, "user1");
        }
        /// <summary>
        /// Attribute locations belong to each program, while the caches are static. Clearing them
        /// here forces the next Bind of a vertex buffer to re-issue its pointers for this program.
        /// </summary>
        public void Bind()
        {
            GL.UseProgram(GPUHandle);
            _currentVertexBuffer=null;
            _currentIndexBuffer=null;
        }
        /// <summary>
        /// Sends one 4×4 matrix from the pinned raw array without transposing, so raw must already
        /// be in GL's column-major order.
        /// </summary>
        public void SetProjectionMatrix(Matrix3D matrix)
        {
            unsafe{
                fixed(float *p = matrix.raw)
                {
                    GL.UniformMatrix4(UniProjectionMatrix, 1, false, p);
                }
            }
        }
        public void SetCameraMatrix(Matrix3D matrix)
        {
            unsafe{
                fixed(float *p = matrix.raw)
                {
                    GL.UniformMatrix4(UniCameraMatrix, 1, false, p);
                }
            }
        }
        public void SetColorMatrix(Matrix3D matrix)
        {
            unsafe{
                fixed(float *p = matrix.raw)
                {
                    GL.UniformMatrix4(UniColorMatrix, 1, false, p);
                }
            }
        }
        public void SetModelMatrix(Matrix3D matrix)
        {
            unsafe{
                fixed(float *p = matrix.raw)
                {
                    GL.UniformMatrix4(UniModelMatrix, 1, false, p);
                }
            }
        }
        public void SetRepeat(float x, float y)
        {
            GL.Uniform2(UniRepeat, x, y);
        }
        public void SetUser(int index, float x)
        {
            GL.Uniform1(UniUser[index], x);
        }
        public void SetUser(int index, float x, float y)
        {
            GL.Uniform2(UniUser[index], x, y);
        }
        public void SetLightPosition(float x, float y, float z)
        {
            GL.Uniform3(UniLightPosition, x, y, z);
        }
        /// <summary>
        /// The color is unpacked as 0xRRGGBB; the top byte is ignored and alpha is fixed at 1. For
        /// example, 0xFF8000 becomes (1.0, 0.502, 0.0, 1.0).
        /// </summary>
        public void SetLightColor(uint color)
        {
            GL.Uniform4(UniLightColor, ((color >> 16) & 0xff) / 255.0f, ((color >> 8) & 0xff) / 255.0f, ((color >> 0) & 0xff) / 255.0f, 1);
        }
        public void SetLightRadius(float radius)
        {
            GL.Uniform1(UniLightRadius, radius);
        }

        ~GPUShader()
        {
            if (GPUHandle != -1)
            {
                int programHandle=GPUHandle;
                Velleza.Threading.RunOnGameThread(() => GL.DeleteProgram(programHandle));
                GPUHandle=-1;
            }
        }

        /// <summary>
        /// Returns a compiled shader object. On failure it deletes the shader and throws with the
        /// info log, the status, the GL version string, Device.IsVirtual and the full source. A
        /// null log or version is replaced first so the message can still be built.
        /// </summary>
        private int CreateShader(string source, ShaderType type)
        {
            int shader=GL.CreateShader(type);
            GL.ShaderSource(shader, source);
            GL.CompileShader(shader);

            int status;
            GL.GetShader(shader, ShaderParameter.CompileStatus, out status);

            if (status != 1)
            {
                string info=GL.GetShaderInfoLog(shader);
                if (info == null)
                    info="";

                GL.DeleteShader(shader);

                string version=GL.GetString(StringName.Version);
                if (version == null)
                    version="unknown";

                throw new System.InvalidOperationException($"Shader Compilation Failed: {info} [Status={status} GL={version} Sim={Device.IsVirtual}] Code={source}");
            }
            return shader;
        }
        /// <summary>
        /// Binds the vertex buffer, then draws indexCount unsigned-short indices as triangles, so
        /// vertex indices are limited to 0 through 65535. Dynamic index buffers are read from
        /// client memory; the others come from their GL buffer, starting at byte 0.
        /// </summary>
        public void Draw(VertexBuffer2D vertexBuffer, int vertexCount, GPUIndexBuffer indexBuffer, int indexCount)
        {
            Bind(vertexBuffer);

            if (indexBuffer.IsDynamic)
            {
                // With element buffer 0 bound, the last DrawElements argument is a raw address
                // into indexBuffer.Buffer. The index cache is cleared so a later Bind(indexBuffer)
                // binds the buffer again.
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
                unsafe{
                    var ptr=((IntPtr)indexBuffer.Buffer).ToInt64();
                    GL.DrawElements(BeginMode.Triangles, indexCount, DrawElementsType.UnsignedShort, (IntPtr)ptr);
                }
                _currentIndexBuffer=null;
            }
            else
            {
                Bind(indexBuffer);
                GL.DrawElements(BeginMode.Triangles, indexCount, DrawElementsType.UnsignedShort, IntPtr.Zero);
            }
        }

        /// <summary>
        /// This cache is shared by every GPUShader and by both vertex buffer types, and it compares
        /// object references.
        /// </summary>
        private static object _currentVertexBuffer=null;
        /// <summary>
        /// Unbinds ArrayBuffer so each attribute pointer is an absolute address into the unmanaged
        /// block. With stride Vertex2D.Byte, the layout is position as 3 floats at 0, color as 4
        /// normalized bytes at 12, and UV as 2 floats at 16. The pointers are set up only when the
        /// buffer changes.
        /// </summary>
        public void Bind(VertexBuffer2D vertexBuffer)
        {
            if (vertexBuffer != _currentVertexBuffer)
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
                unsafe{
                    var ptr=vertexBuffer.BufferHandle.ToInt64();

                    GL.EnableVertexAttribArray(AttrPos);
                    GL.VertexAttribPointer(AttrPos, 3, VertexAttribPointerType.Float, false, Vertex2D.Byte, (IntPtr)(ptr));

                    GL.EnableVertexAttribArray(AttrColor);
                    GL.VertexAttribPointer(AttrColor, 4, VertexAttribPointerType.UnsignedByte, true, Vertex2D.Byte, (IntPtr)(ptr + 12));

                    GL.EnableVertexAttribArray(AttrUV);
                    GL.VertexAttribPointer(AttrUV, 2, VertexAttribPointerType.Float, false, Vertex2D.Byte, (IntPtr)(ptr + 16));
                }

                _currentVertexBuffer=vertexBuffer;
            }
        }
        /// <summary>
        /// Offsets here are relative to the bound GL buffer. Only position (at 0) and UV (at 12)
        /// are described, with stride Vertex3D.Byte.
        /// </summary>
        public void Bind(VertexBuffer3D vertexBuffer)
        {
            if (_currentVertexBuffer != vertexBuffer)
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBuffer.GPUHandle);

                GL.EnableVertexAttribArray(AttrPos);
                GL.VertexAttribPointer(AttrPos, 3, VertexAttribPointerType.Float, false, Vertex3D.Byte, 0);

                GL.EnableVertexAttribArray(AttrUV);
                GL.VertexAttribPointer(AttrUV, 2, VertexAttribPointerType.Float, false, Vertex3D.Byte, 12);

                _currentVertexBuffer=vertexBuffer;
            }
        }
        private static object _currentIndexBuffer=null;
        /// <summary>
        /// The element buffer is rebound only when a different index buffer is passed.
        /// </summary>
        public void Bind(GPUIndexBuffer indexBuffer)
        {
            if (_currentIndexBuffer != indexBuffer)
            {
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, indexBuffer.GPUHandle);
                _currentIndexBuffer=indexBuffer;
            }
        }
        /// <summary>
        /// Draws from whatever vertex and index buffers are currently bound. offset counts indices
        /// and is shifted left by 1 to give bytes at 2 per unsigned short, so offset 6 starts at
        /// byte 12.
        /// </summary>
        public void Draw(int offset, int count)
        {
            GL.DrawElements(BeginMode.Triangles, count, DrawElementsType.UnsignedShort, (IntPtr)(offset << 1));
        }
    }
}
