/*
 * Batches 2D drawing into GPU vertex and index buffers and sends it through OpenGL ES 2.0 with as
 * few draw calls as it can. Callers set state (texture and colour via beginQuad, blend mode, clip
 * rect, shader, colour matrix, camera) and then append quads or triangles. Any change the GPU must
 * see first calls Flush, which sends dirty uniforms, binds the texture and draws what is queued.
 * Quads and triangles use separate buffers but share the VertexCount and IndexCount counters, so
 * switching between them also flushes. prepare must run before drawing: on its first call it
 * creates the shaders, buffers and FillPixmap, and every call resets all state.
 */
using System;
using OpenTK.Graphics.ES20;
using velleza.geom;

namespace velleza
{
    public static class Render2D
    {
        /// <summary>
        /// Vertex capacity of the quad buffer; every vertex number up to 16383 fits in the 16-bit
        /// indices written in Initialize.
        /// </summary>
        public const int VERTEX_PER_BATCH = 0x4000; // 16k vertecies per batch
        public const int QUAD_PER_BATCH = VERTEX_PER_BATCH / 4;
        /// <summary>
        /// Six indices per quad (two triangles), so 4096 quads need 24576 indices.
        /// </summary>
        private const int INDEX_PER_BATCH = QUAD_PER_BATCH * 6;
        /// <summary>
        /// Indices queued since the last Flush, counted in whichever buffer BatchingQuads selects;
        /// Flush draws only when this is above zero and then zeroes both counters.
        /// </summary>
        internal static int IndexCount;
        internal static int VertexCount;
        internal static VertexBuffer2D VertexBuffer;
        internal static GPUIndexBuffer IndexBuffer;
        /// <summary>
        /// Separate vertex store for DrawTriangles, used instead of VertexBuffer while
        /// BatchingQuads is false.
        /// </summary>
        internal static VertexBuffer2D TriangleBuffer;
        /// <summary>
        /// DrawTriangles flushes before adding vertices that would push the triangle batch past
        /// this count.
        /// </summary>
        private const int MAX_TRIANGLE_VERTICES = 3072;
        internal static GPUIndexBuffer TriangleIndexBuffer;

        /// <summary>
        /// Flush computes CombinedMatrix as ProjectionMatrix times CameraMatrix (times
        /// ModelMatrix3D when set), and sends it to the shader only while ProjectionDirty is set.
        /// </summary>
        private static Matrix3D ProjectionMatrix = new Matrix3D();
        private static Matrix3D CameraMatrix = new Matrix3D();
        private static Matrix3D CombinedMatrix = new Matrix3D();
        /// <summary>
        /// Optional extra 3D transform appended to the projection product; null means none.
        /// </summary>
        private static Matrix3D ModelMatrix3D = null;
        /// <summary>
        /// RGB used by prepare(clear: true); set by SetBGColor.
        /// </summary>
        private static Vec3 ClearColor = new Vec3();
        /// <summary>
        /// 64×64 pixmap filled in Initialize from a run-length table; fillRect and fillRoundRect
        /// draw with it as their texture.
        /// </summary>
        public readonly static Pixmap FillPixmap = new Pixmap(64, 64);

        /// <summary>
        /// Row indexes into TEXTURE_FLAGS: 0 gives linear filtering with both wrap columns clamped,
        /// 7 gives nearest filtering with both columns repeating.
        /// </summary>
        private const int TEXTURE_NO_REPEAT = 0;
        private const int TEXTURE_REPEAT = 7;

        /// <summary>
        /// Indexed by a 3-bit flags value: bit 0 picks Nearest over Linear, bit 1 sets the second
        /// column to Repeat, bit 2 sets the third column to Repeat. For example flags 6 (bits 1 and
        /// 2) gives Linear, Repeat, Repeat. Flush passes column 0 as both filters and the other two
        /// columns as wrap modes.
        /// </summary>
        static readonly int[,] TEXTURE_FLAGS = new[,]{
                {(int)All.Linear,(int)All.ClampToEdge,(int)All.ClampToEdge},
                {(int)All.Nearest,(int)All.ClampToEdge,(int)All.ClampToEdge},
                {(int)All.Linear,(int)All.Repeat,(int)All.ClampToEdge},
                {(int)All.Nearest,(int)All.Repeat,(int)All.ClampToEdge},
                {(int)All.Linear,(int)All.ClampToEdge,(int)All.Repeat},
                {(int)All.Nearest,(int)All.ClampToEdge,(int)All.Repeat},
                {(int)All.Linear,(int)All.Repeat,(int)All.Repeat},
                {(int)All.Nearest,(int)All.Repeat,(int)All.Repeat},
        };

        /// <summary>
        /// Program currently bound; setShader compares against it to skip redundant binds and
        /// flushes before replacing it.
        /// </summary>
        private static Shader2D CurrentShader;
        private static Shader2D GlobalShader;
        /// <summary>
        /// Variant that also multiplies by a colour matrix uniform; setShader(null) picks it
        /// whenever ColorMatrix is non-null.
        /// </summary>
        private static Shader2D GlobalShaderWithColorMatrix;
        /// <summary>
        /// Set whenever the camera, projection, model matrix or shader changes; cleared in Flush
        /// once the combined matrix has been sent.
        /// </summary>
        private static bool ProjectionDirty = false;
        private static bool ColorMatrixDirty = false;

        /// <summary>
        /// Multiplier applied to every alpha passed to beginQuad; prepare resets it to 1.
        /// </summary>
        private static float GlobalAlpha;

        public static Camera3D Camera = new Camera3D();

        /// <summary>
        /// Premultiplied vertex colour written into every quad and triangle; beginQuad recomputes
        /// it only when its inputs differ from LastColor and LastAlpha, which cache the previous
        /// colour and clamped alpha.
        /// </summary>
        private static Color CurrentColor;
        private static uint LastColor;
        private static float LastAlpha;

        /// <summary>
        /// Texture used for the current batch; beginQuad flushes before changing it or its flags.
        /// </summary>
        private static Texture CurrentTexture;
        private static int CurrentTextureFlags;

        /// <summary>
        /// 2D transform handed to each vertex write; unlike the projection it is not sent to the
        /// shader, so setModelMatrix does not flush.
        /// </summary>
        private static Matrix2D CurrentMatrix = null;

        /// <summary>
        /// While true, Flush still clears the queued geometry but issues no draw call.
        /// </summary>
        public static bool Resizing;

        private const float FOV = 20f;
        /// <summary>
        /// Two times the tangent of half of FOV in radians, about 0.3527 for 20°. setRenderTarget
        /// divides the screen height by it to get the distance at which a 20° view spans exactly
        /// that height, e.g. 1080 / 0.3527 ≈ 3062.
        /// </summary>
        private static System.Single ZDIVISOR = 2f * System.MathF.Tan(Mathf.PI * 0.5f * FOV / 180.0f);

        /// <summary>
        /// setBlendModeExtended casts these straight to BlendingFactorSrc and BlendingFactorDest,
        /// so they must equal the GL blend factor values.
        /// </summary>
        public const int DESTINATION_ALPHA = 772;
        public const int DESTINATION_COLOR = 774;
        public const int ONE = 1;
        public const int ONE_MINUS_DESTINATION_ALPHA = 773;
        public const int ONE_MINUS_DESTINATION_COLOR = 775;
        public const int ONE_MINUS_SOURCE_ALPHA = 771;
        public const int ONE_MINUS_SOURCE_COLOR = 769;
        public const int SOURCE_ALPHA = 770;
        public const int SOURCE_COLOR = 768;
        public const int ZERO = 0;
        /// <summary>
        /// Source and destination factors for blend modes 0..7, chosen by setBlendMode. The normal
        /// mode uses ONE, not SOURCE_ALPHA, as its source factor, which fits the premultiplied
        /// colours beginQuad produces.
        /// </summary>
        private static readonly int[,] BLENDMODES = new[,]{
                {ONE, ONE_MINUS_SOURCE_ALPHA}, //NORMAL
                {ONE, DESTINATION_ALPHA}, //ADD, CLIP
                {DESTINATION_COLOR, ONE_MINUS_SOURCE_ALPHA}, //MULTIPLY
                {ONE, ONE_MINUS_SOURCE_COLOR}, //SCREEN
                {ONE, ONE_MINUS_SOURCE_ALPHA}, //LAYER
                {ONE, DESTINATION_ALPHA}, //ERASE, LAYER_ADD
                {SOURCE_ALPHA, ONE}, //lighter, DROP_SHADOW
                {DESTINATION_COLOR, ONE}, //LIGHTEN
        };

        /// <summary>
        /// True while the scissor test is on; lets clearClipRect skip flushing when nothing is
        /// clipped.
        /// </summary>
        private static bool Clipping = false;
        /// <summary>
        /// Selects the buffer pair the counters refer to: VertexBuffer and IndexBuffer when true,
        /// the triangle buffers otherwise.
        /// </summary>
        private static bool BatchingQuads;

        /// <summary>
        /// Cached blend state, so repeated setBlendModeExtended calls with the same pair neither
        /// flush nor touch GL; (0,0) means blending is off.
        /// </summary>
        private static int CurrentBlendSrc = 0;
        private static int CurrentBlendDst = 0;
        private static bool CurrentBlendEnabled = false;

        // Reduce GL calls when multiple image with same texture are drawn side by side
        // eg. lots of tiles.
        private static bool TextureDirty = false;
        /// <summary>
        /// Current colour matrix; whether it is null decides which global shader setShader(null)
        /// chooses.
        /// </summary>
        private static Matrix3D ColorMatrix = null;

        /// <summary>
        /// Called once, from the first prepare. Builds both global shaders, the quad and triangle
        /// buffers, and the pixels of FillPixmap.
        /// </summary>
        private static void Initialize()
        {
            // Output is the texel times the vertex colour; since vertex colours are premultiplied,
            // the result stays premultiplied.
            GlobalShader = Shader2D.Create(@"
            void mainImage(sampler2D texture)
            {
                gl_FragColor = texture2D(texture, vUv.xy).xyzw * vColor.xyzw ;
            }
            ");

            GlobalShaderWithColorMatrix = Shader2D.Create(@"
            uniform mat4 uColorMatrix;
            void mainImage(sampler2D texture)
            {
                gl_FragColor = texture2D(texture, vUv.xy).xyzw * vColor.xyzw * uColorMatrix;
            }
            ");
            
            VertexBuffer = new VertexBuffer2D(VERTEX_PER_BATCH);
            IndexBuffer = new GPUIndexBuffer(INDEX_PER_BATCH, false);
            // Quad i owns vertices 4i..4i+3 and is drawn as triangles (0,1,2) and (0,2,3); for
            // quad 2, entries 12..17 hold 8, 9, 10, 8, 10, 11. The pattern never changes, so it is
            // uploaded once here and reused for every batch.
            for (int i = 0; i < QUAD_PER_BATCH; i++)
            {
                IndexBuffer[i * 6] = (short)(i * 4);
                IndexBuffer[i * 6 + 1] = (short)(i * 4 + 1);
                IndexBuffer[i * 6 + 2] = (short)(i * 4 + 2);
                IndexBuffer[i * 6 + 3] = (short)(i * 4);
                IndexBuffer[i * 6 + 4] = (short)(i * 4 + 2);
                IndexBuffer[i * 6 + 5] = (short)(i * 4 + 3);
            }
            IndexBuffer.Upload(true);
            TriangleBuffer = new VertexBuffer2D(MAX_TRIANGLE_VERTICES);
            // Holds 1024 indices; DrawTriangles flushes when a call would go past its Count.
            TriangleIndexBuffer = new GPUIndexBuffer(1024, true);

            //Initialize fillpixmap
            int[] data = new int[]
            {
                64, 0, 63, 243, 0, 63, 240, 0, 63, 231, 0, 63, 211, 0, 63, 190, 0, 63, 170, 0, 63, 139, 0, 63, 107, 0,
                63, 75, 0, 63, 33, 0, 62, 242, 1, 0, 62, 198, 0, 62, 144, 0, 62, 88, 0, 62, 27, 0, 61, 215, 0, 61, 142, 0,
                61, 70, 0, 60, 239, 7, 0, 60, 160, 0, 60, 74, 0, 59, 231, 4, 0, 59, 135, 0, 58, 254, 34, 0, 58, 180, 0,
                58, 64, 0, 57, 205, 0, 57, 81, 0, 56, 206, 1, 0, 56, 70, 0, 55, 180, 0, 54, 250, 39, 0, 54, 136, 0,
                53, 219, 9, 0, 52, 254, 65, 0, 52, 143, 0, 51, 209, 7, 0, 50, 243, 42, 0, 49, 254, 85, 0, 49, 141, 0,
                48, 177, 3, 0, 47, 200, 10, 0, 46, 215, 21, 0, 45, 220, 28, 0, 44, 222, 33, 0, 43, 215, 26, 0,
                42, 202, 22, 0, 41, 175, 11, 0, 40, 139, 3, 0, 38, 243, 87, 0, 37, 210, 43, 0, 35, 254, 143, 8, 0,
                34, 219, 66, 0, 32, 249, 135, 9, 0, 31, 183, 37, 0, 29, 202, 70, 0, 27, 204, 77, 0, 24, 254, 180, 65, 0,
                22, 230, 136, 35, 0, 19, 239, 160, 74, 5, 0, 16, 215, 142, 70, 7, 0, 11, 234, 194, 143, 85, 27, 0,
                1, 245, 238, 230, 211, 192, 168, 134, 95, 55, 17, 0,
                -1
            };

            //Fill in a solid circle
            int index = 0;
            int y = 0;
            // Each row is: the count of leading opaque pixels, then non-zero alpha values for the
            // pixels after them, then a 0 ending the row; -1 where a row would start ends the
            // table. A row 5, 200, 0 would make pixels 0–4 opaque white, pixel 5 0xC8C8C8C8, and
            // pixels 6–63 fully transparent.
            while (data[index] != -1)
            {
                int size = data[index++];
                for (int x = 0; x < size; x++)
                    FillPixmap.SetPixel(x, y, 0xffffffff);
                while (data[index] != 0)
                {
                    int alpha = data[index++];
                    // Alpha goes into all four channels, giving premultiplied white at that
                    // coverage.
                    FillPixmap.SetPixel(size, y, (uint)((alpha << 24) | (alpha << 16) | (alpha << 8) | alpha));
                    size++;
                }
                for (; size < 64; size++)
                    FillPixmap.SetPixel(size, y, 0);
                // Skips the 0 that ends the row.
                index++;
                y++;
            }
            FillPixmap.MarkDirty(0, 0, 64, 64);

        }

        private static bool Initialized = false;
        /// <summary>
        /// Resets the renderer for a new pass. It discards anything still queued, because the
        /// counters are zeroed before setRenderTarget's Flush. It restores the screen target,
        /// disables scissor, depth, blend and culling, and can clear to the background colour. Then
        /// it binds a global shader and resets colour and alpha to opaque white.
        /// </summary>
        public static void prepare(bool clear = false, bool frameStart = false)
        {
            if (!Initialized)
            {
                Initialized = true;
                Initialize();
            }
            IndexCount = VertexCount = 0;
            CurrentTexture = null;
            CurrentTextureFlags = 0;
            CameraMatrix.identity();

            ColorMatrix = null;
            ModelMatrix3D = null;

            setRenderTarget(null);

            GL.Disable(EnableCap.ScissorTest);
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.CullFace);

            GL.DepthMask(false);
            GL.ColorMask(true, true, true, true);
            if (clear)
            {
                GL.ClearColor(ClearColor.X, ClearColor.Y, ClearColor.Z, 1f);
                GL.Clear(ClearBufferMask.ColorBufferBit);
            }

            Clipping = false;

            BatchingQuads = true;

            // Clearing CurrentShader first makes setShader see a change, so a global shader is
            // bound again and all uniforms are marked dirty.
            CurrentShader = null;
            Render2D.setShader(null);

            // Matches the GL state after Disable(Blend) above, since (0,0) means off.
            CurrentBlendSrc = CurrentBlendDst = 0;
            CurrentBlendEnabled = false;

            CurrentColor.Alpha = CurrentColor.Red = CurrentColor.Green = CurrentColor.Blue = 0xff;
            GlobalAlpha = 1f;

            // Cache matches the white, fully opaque CurrentColor set just above, so beginQuad with
            // 0xffffff and alpha 1 skips recomputing.
            LastColor = 0xffffff;
            LastAlpha = 1f;
        }

        /**
         * Set the camera matrix for the 2D render
         */
        public static void setCameraMatrix(Matrix2D matrix)
        {
            // A null matrix is ignored. The flush draws queued vertices with the old camera,
            // because the camera only reaches the shader inside Flush.
            if (matrix != null)
            {
                Flush();
                CameraMatrix.copyFrom2D(matrix);
                ProjectionDirty = true;
            }
        }

        /**
         * Resets the camera back to default. This sets the projection matrix back to the camera with screen size.
         */
        public static void resetCameraMatrix()
        {
            Flush();
            CameraMatrix.identity();
            ProjectionDirty = true;
        }

        public static void setModelMatrix(Matrix2D matrix, bool pixelSnapping)
        {
            CurrentMatrix = matrix;
        }

        public static Matrix2D getModelMatrix()
        {
            return CurrentMatrix;
        }

        /// <summary>
        /// Flushes first because the model matrix is folded into the projection uniform in Flush;
        /// null removes it.
        /// </summary>
        public static void setModelMatrix3D(Matrix3D matrix)
        {
            Flush();
            ModelMatrix3D = matrix;
            ProjectionDirty = true;
        }

        /// <summary>
        /// Takes effect on the next beginQuad, which multiplies its alpha by this value; the colour
        /// already set stays as it is.
        /// </summary>
        public static void setGlobalAlpha(float alpha)
        {
            GlobalAlpha = alpha;
        }

        public static float getGlobalAlpha()
        {
            return GlobalAlpha;
        }

        /// <summary>
        /// Clips later drawing to the rectangle after mapping two opposite corners through
        /// CurrentMatrix's affine part. Negative extents, e.g. from mirroring, are made positive by
        /// moving the origin. GL scissor counts y from the bottom, so y becomes screenHeight − top
        /// − height: on a 600-pixel screen, top 100 and height 50 give 450.
        /// </summary>
        public static void setClipRect(float x, float y, float width, float height)
        {
            Flush();

            // Prefetch matrix values
            float m0 = CurrentMatrix.m00;
            float m1 = CurrentMatrix.m01;
            float m2 = CurrentMatrix.m02;
            float m3 = CurrentMatrix.m10;
            float m4 = CurrentMatrix.m11;
            float m5 = CurrentMatrix.m12;

            // Set x/y first
            float x2 = x + width;
            float y2 = y + height;
            float tx1 = x * m0 + y * m1 + m2;
            float ty1 = x * m3 + y * m4 + m5;
            float tx2 = x2 * m0 + y2 * m1 + m2;
            float ty2 = x2 * m3 + y2 * m4 + m5;
            width = tx2 - tx1;
            height = ty2 - ty1;
            // Check to handle negative
            if (width < 0f)
            {
                tx1 += width;
                width = -width;
            }
            if (height < 0f)
            {
                ty1 += height;
                height = -height;
            }

            GL.Enable(EnableCap.ScissorTest);
            GL.Scissor((int)tx1, (int)(Device.screenHeight - ty1 - height), (int)width, (int)(height));
            Clipping = true;
        }

        public static void clearClipRect()
        {
            if (Clipping)
            {
                Flush();
                GL.Disable(EnableCap.ScissorTest);
                Clipping = false;
            }
        }

        /// <summary>
        /// A negative mode turns blending off; modes above 7 are clamped to 7 and looked up in
        /// BLENDMODES.
        /// </summary>
        public static void setBlendMode(int mode)
        {
            if (mode < 0)
            {
                setBlendModeExtended(0, 0);
            }
            else
            {
                if (mode > 7)
                {
                    mode = 7;
                }
                setBlendModeExtended(BLENDMODES[mode, 0], BLENDMODES[mode, 1]);
            }
        }

        /// <summary>
        /// Any pair other than (0,0) enables blending with those factors. A change flushes first so
        /// queued geometry keeps the old blending. Because ZERO is 0, the pair (ZERO, ZERO) is
        /// taken as off.
        /// </summary>
        public static void setBlendModeExtended(int src, int dst)
        {
            if (CurrentBlendSrc != src || CurrentBlendDst != dst)
            {
                Flush();
                CurrentBlendSrc = src;
                CurrentBlendDst = dst;

                if (src == 0 && dst == 0)
                {
                    if (CurrentBlendEnabled)
                    {
                        GL.Disable(EnableCap.Blend);
                        CurrentBlendEnabled = false;
                    }
                }
                else
                {
                    if (!CurrentBlendEnabled)
                    {
                        GL.Enable(EnableCap.Blend);
                        CurrentBlendEnabled = true;
                    }
                    GL.BlendFunc((BlendingFactorSrc)src, (BlendingFactorDest)dst);
                }
            }
        }

        /// <summary>
        /// Sends pending state and draws the batch, in this order: combined projection, colour
        /// matrix, texture bind, then a draw from the buffer pair BatchingQuads selects. The
        /// counters are zeroed even when no draw happens (nothing queued, no shader, or Resizing),
        /// so queued geometry is never carried over.
        /// </summary>
        public static void Flush()
        {
            if (IndexCount > 0)
            {
                if (CurrentShader != null)
                {
                    if (ProjectionDirty)
                    {
                        ProjectionDirty = false;
                        Matrix3D.multiply(ProjectionMatrix, CameraMatrix, CombinedMatrix);
                        if (ModelMatrix3D != null)
                        {
                            Matrix3D.multiply(CombinedMatrix, ModelMatrix3D, CombinedMatrix);
                        }
                        CurrentShader.SetProjectionMatrix(CombinedMatrix);
                    }
                    if (ColorMatrixDirty)
                    {
                        ColorMatrixDirty = false;
                        // A null colour matrix only clears the flag; setShader has already
                        // switched to the shader without that uniform.
                        if (ColorMatrix != null)
                        {
                            CurrentShader.SetColorMatrix(ColorMatrix);
                        }
                    }
                    if (CurrentTexture != null && TextureDirty)
                    {
                        int flags = CurrentTextureFlags;
                        CurrentTexture.bind(0, TEXTURE_FLAGS[flags, 0], TEXTURE_FLAGS[flags, 0], TEXTURE_FLAGS[flags, 1], TEXTURE_FLAGS[flags, 2]);
                        TextureDirty = false;
                    }
                    if (!Resizing)
                    {
                        if (BatchingQuads)
                        {
                            CurrentShader.Draw(VertexBuffer, VertexCount, IndexBuffer, IndexCount);
                        }
                        else
                        {
                            CurrentShader.Draw(TriangleBuffer, VertexCount, TriangleIndexBuffer, IndexCount);
                        }
                    }
                }
            }
            IndexCount = VertexCount = 0;
        }

        /// <summary>
        /// Sets colour and texture for the following quads. Each RGB byte of color is scaled by
        /// alpha × GlobalAlpha, clamped to 0..1, so the colour is premultiplied. For 0x80FF00 at
        /// 0.5: red 64, green 127, blue 0, alpha byte 127. The top byte of color is ignored here.
        /// </summary>
        public static void beginQuad(Texture texture, uint color, float alpha, int flags = 0)
        {
            alpha *= GlobalAlpha;
            if (alpha != LastAlpha || color != LastColor)
            {
                if (alpha < 0f)
                {
                    alpha = 0f;
                }
                else if (alpha > 1f)
                {
                    alpha = 1f;
                }

                CurrentColor.Red = (byte)(((color >> 16) & 0xff) * alpha);
                CurrentColor.Green = (byte)(((color >> 8) & 0xff) * alpha);
                CurrentColor.Blue = (byte)((color & 0xff) * alpha);
                CurrentColor.Alpha = (byte)(alpha * 255f);
                LastAlpha = alpha;
                LastColor = color;
            }

            // A null texture keeps the current one. Otherwise flags is clamped to 0..7, and a new
            // texture or new flags flushes the batch and marks the texture for binding in the next
            // Flush.
            if (texture != null)
            {
                if (flags < 0)
                {
                    flags = 0;
                } else if (flags > TEXTURE_FLAGS.GetUpperBound(0))
                {
                    flags = TEXTURE_FLAGS.GetUpperBound(0);
                }
                if (flags != CurrentTextureFlags || texture != CurrentTexture)
                {
                    Flush();
                    CurrentTexture = texture;
                    CurrentTextureFlags = flags;
                    TextureDirty = true;
                }
            }
        }

        /// <summary>
        /// Quad and triangle batches share the counters but use different buffers, so the other
        /// kind must be flushed before switching.
        /// </summary>
        private static void SwitchToQuadMode()
        {
            if (!BatchingQuads)
            {
                Flush();
                BatchingQuads = true;
            }
        }

        private static void SwitchToTriangleMode()
        {
            if (BatchingQuads)
            {
                Flush();
                BatchingQuads = false;
            }
        }

        /// <summary>
        /// The capacity check counts two floats per vertex, so count/2 vertices are added. Indices
        /// are relative to this call's vertices and are shifted by the vertices already queued:
        /// with 10 queued, indices 0, 1, 2 become 10, 11, 12. Vertices are written with
        /// CurrentMatrix and CurrentColor.
        /// </summary>
        public static void DrawTriangles(float[] vertices, int count, short[] indices, int indexCount)
        {
            SwitchToTriangleMode();
            if (VertexCount + count / 2 > MAX_TRIANGLE_VERTICES || IndexCount + indexCount > TriangleIndexBuffer.Count)
            {
                Flush();
            }
            int vertDelta = VertexCount;
            // Advances by the number Triangle returns.
            VertexCount += TriangleBuffer.Triangle(VertexCount, CurrentMatrix, vertices, count, ref CurrentColor);
            for (var i = 0; i < indexCount; i++)
            {
                TriangleIndexBuffer[IndexCount++] = (short)(vertDelta + indices[i]);
            }
        }

        /// <summary>
        /// Appends one quad from four explicit corners, texture coordinates and optional z values,
        /// using CurrentColor. Nothing is drawn when the last beginQuad alpha was 0 or below.
        /// </summary>
        public static void drawTextureQuad(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, float tX1, float tY1, float tX2, float tY2, float tX3, float tY3, float tX4, float tY4, float z1 = 0, float z2 = 0, float z3 = 0, float z4 = 0)
        {
            if (LastAlpha <= 0f)
            {
                return;
            }
            SwitchToQuadMode();
            if (VertexCount + 4 > VERTEX_PER_BATCH || IndexCount + 6 > INDEX_PER_BATCH)
            {
                Flush();
            }
            VertexBuffer.Quad(VertexCount, CurrentMatrix, ref CurrentColor, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, tX1, tY1, tX2, tY2, tX3, tY3, tX4, tY4);
            VertexCount += 4;
            IndexCount += 6;
        }

        /// <summary>
        /// Like the overload above, but the caller supplies the colour and LastAlpha is not
        /// consulted.
        /// </summary>
        public static void drawTextureQuad(ref Color color, float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, float tX1, float tY1, float tX2, float tY2, float tX3, float tY3, float tX4, float tY4, float z1 = 0, float z2 = 0, float z3 = 0, float z4 = 0)
        {
            SwitchToQuadMode();
            if (VertexCount + 4 > VERTEX_PER_BATCH || IndexCount + 6 > INDEX_PER_BATCH)
            {
                Flush();
            }
            VertexBuffer.Quad(VertexCount, CurrentMatrix, ref color, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, tX1, tY1, tX2, tY2, tX3, tY3, tX4, tY4);
            VertexCount += 4;
            IndexCount += 6;
        }

        /// <summary>
        /// Appends a quad at (x, y) of the given size with one UV pair per corner, in the corner
        /// order VertexBuffer.Quad uses.
        /// </summary>
        public static void drawTexture(float x, float y, float width, float height, float u1, float v1, float u2, float v2, float u3, float v3, float u4, float v4)
        {
            if ( LastAlpha <= 0f)
            {
                return;
            }
            SwitchToQuadMode();
            if (VertexCount + 4 > VERTEX_PER_BATCH || IndexCount + 6 > INDEX_PER_BATCH)
            {
                Flush();
            }
            VertexBuffer.Quad(VertexCount, CurrentMatrix, ref CurrentColor, x, y, width, height, u1, v1, u2, v2, u3, v3, u4, v4);
            VertexCount += 4;
            IndexCount += 6;
        }

        /// <summary>
        /// Offsets the position by the texture's drawX and drawY and uses its draw size and four
        /// corner UVs; a null texture draws nothing.
        /// </summary>
        public static void drawTexture2D(Texture2D texture, float x, float y)
        {
            if (texture != null)
            {
                x += texture.drawX;
                y += texture.drawY;
                drawTexture(x, y, texture.drawWidth, texture.drawHeight, texture.x1, texture.y1, texture.x2, texture.y2, texture.x3, texture.y3, texture.x4, texture.y4);
            }
        }

        /// <summary>
        /// Writes quads in chunks. Each VertexBuffer.Quad call returns how many fitted, which adds
        /// 4 vertices and 6 indices per quad, and a flush comes before each following chunk. The
        /// last chunk stays queued for a later Flush.
        /// </summary>
        public static void DrawQuads(Quad[] quads, int count)
        {
            SwitchToQuadMode();
            int index = 0;
            while (true)
            {
                int batchSize = VertexBuffer.Quad(VertexCount, ref CurrentColor, quads, index, count);
                index += batchSize;
                count -= batchSize;
                VertexCount += batchSize << 2;
                IndexCount += batchSize * 6;
                if (count <= 0)
                {
                    break;
                }
                Flush();
            }
        }

        /// <summary>
        /// CurrentColor.Alpha is a byte, so only a fully transparent colour is skipped.
        /// </summary>
        public static void DrawQuad(ref Quad quad)
        {
            if (CurrentColor.Alpha <= 0)
            {
                return;
            }
            SwitchToQuadMode();
            if (VertexCount + 4 > VERTEX_PER_BATCH || IndexCount + 6 > INDEX_PER_BATCH)
            {
                Flush();
            }
            VertexBuffer.Quad(VertexCount, ref quad, ref CurrentColor);
            VertexCount += 4;
            IndexCount += 6;
        }

        /// <summary>
        /// Multiplies alpha by the colour's top byte, so 0x80FFFFFF at alpha 1 draws at about 0.5.
        /// Samples the 0..0.5 UV square of FillPixmap with flags 7, nearest and repeating.
        /// </summary>
        public static void fillRect(float x, float y, float width, float height, uint color, float alpha = 1f)
        {
            alpha *= ((color >> 24) & 0xff) / 255f;
            if (alpha > 0f)
            {
                beginQuad(FillPixmap, color, alpha, TEXTURE_REPEAT);
                drawTexture(x, y, width, height, 0, 0, 0.5f, 0, 0.5f, 0.5f, 0, 0.5f);
            }
        }

        /// <summary>
        /// Draws seven quads from FillPixmap with flags 0. The four radius-sized corners each use
        /// the full UV square, with the coordinates flipped per corner. The top and bottom strips
        /// between them and a full-width middle band use the 0..0.5 square, as fillRect does.
        /// </summary>
        public static void fillRoundRect(float x, float y, float width, float height, uint color, float alpha, float radius)
        {
            alpha *= ((color >> 24) & 0xff) / 255f;
            if (alpha > 0f)
            {
                beginQuad(FillPixmap, color, alpha, TEXTURE_NO_REPEAT);
                drawTexture(x, y, radius, radius, 1f, 1f, 0, 1f, 0, 0, 1f, 0);
                drawTexture(x + radius, y, width - (radius * 2f), radius, 0, 0, 0.5f, 0, 0.5f, 0.5f, 0, 0.5f);
                drawTexture(x + width - radius, y, radius, radius, 0, 1f, 1f, 1f, 1f, 0, 0, 0);
                drawTexture(x, y + height - radius, radius, radius, 1f, 0, 0, 0, 0, 1f, 1f, 1f);
                drawTexture(x + radius, y + height - radius, width - (radius * 2f), radius, 0, 0, 0.5f, 0, 0.5f, 0.5f, 0, 0.5f);
                drawTexture(x + width - radius, y + height - radius, radius, radius, 0, 0, 1f, 0, 1f, 1f, 0, 1f);
                drawTexture(x, y + radius, width, height - (radius * 2f), 0, 0, 0.5f, 0, 0.5f, 0.5f, 0, 0.5f);
            }
        }

        public static void fillGradientRect(float x, float y, float width, float height, uint color1, uint color2)
        {
        }

        public static void fillGradientRoundRect(float x, float y, float width, float height, float radius, uint color1, uint color2)
        {
        }

        /// <summary>
        /// Keeps only the low 24 bits as RGB; used by the next prepare(clear: true), which clears
        /// with alpha 1.
        /// </summary>
        public static void SetBGColor(int color)
        {
            ClearColor.X = (color >> 16 & 0xff) / 255f;
            ClearColor.Y = (color >> 8 & 0xff) / 255f;
            ClearColor.Z = (color & 0xff) / 255f;
        }

        public static void drawShape(float[] vert, int[] indexes, int vertexCount, int indexCount)
        {
        }

        /// <summary>
        /// Any target flushes and marks the projection dirty. For null, the viewport becomes the
        /// full screen and the projection is rebuilt from Camera. The camera is centred on the
        /// screen and looks at z 0 from a distance of height / ZDIVISOR.
        /// </summary>
        public static void setRenderTarget(Texture target)
        {
            Flush();
            if (target == null)
            {
                float width = Device.screenWidth;
                float height = Device.screenHeight;
                GL.Viewport(0, 0, (int)width, (int)height);
                Camera.x = width / 2f;
                Camera.y = height / 2f;
                Camera.YUp = -1;
                Camera.fov = FOV;
                Camera.far = 100000;
                Camera.setTarget(Camera.x, Camera.y, 0);
                Camera.z = -height / ZDIVISOR;
                ProjectionMatrix = Camera.getCombinedMatrix();
            }
            ProjectionDirty = true;
        }

        /// <summary>
        /// Null picks the global shader matching whether a colour matrix is set. Switching flushes
        /// with the old program, binds the new one, and marks texture, colour matrix and projection
        /// dirty so the next Flush re-sends them.
        /// </summary>
        public static void setShader(Shader2D shader = null)
        {
            if (shader == null) {
                shader = ColorMatrix == null ? GlobalShader : GlobalShaderWithColorMatrix;
            }
            if (shader != CurrentShader)
            {
                Flush();
                CurrentShader = shader;
                shader.Bind();
                //force to reset the values
                TextureDirty = ColorMatrixDirty = ProjectionDirty = true;
            }
        }

        /// <summary>
        /// Level 0 starts writing a mask: the stencil is cleared to 0, colour writes are off, and
        /// every fragment drawn increments the stencil. Any other level stops writing and draws
        /// only where (stencil &amp; 1) == 1, i.e. where the mask was covered an odd number of
        /// times; a pixel covered twice holds 2 and fails.
        /// </summary>
        public static void beginMask(int level)
        {
            Flush();
            if (level == 0)
            {
                GL.Enable(EnableCap.StencilTest);
                GL.ClearStencil(0);
                GL.Clear(ClearBufferMask.StencilBufferBit);
                GL.StencilFunc(StencilFunction.Always, 0, 1);
                GL.StencilOp(StencilOp.Incr, StencilOp.Incr, StencilOp.Incr);
                GL.ColorMask(false, false, false, false);
            }
            else
            {
                GL.ColorMask(true, true, true, true);
                GL.StencilOp(StencilOp.Keep, StencilOp.Keep, StencilOp.Keep);
                GL.StencilFunc(StencilFunction.Equal, 1, 1);
            }
        }

        /// <summary>
        /// Flushes first so queued geometry is still drawn with the stencil test on.
        /// </summary>
        public static void endMask()
        {
            Flush();
            GL.Disable(EnableCap.StencilTest);
        }

        public static void DrawTriangles(Vertex2D[] vertices, short[] triangles)
        {
            SwitchToTriangleMode();
        }

        /// <summary>
        /// Compares by reference. A change flushes, then calls setShader(null), which picks between
        /// the two global shaders, so any custom shader set earlier is replaced.
        /// </summary>
        public static void SetColorMatrix( Matrix3D matrix)
        {
            if (ColorMatrix != matrix)
            {
                Flush();
                ColorMatrix = matrix;
                ColorMatrixDirty = true;
                setShader(null);
            }
        }

        public static Matrix3D GetColorMatrix()
        {
            return ColorMatrix;
        }
    }
}
