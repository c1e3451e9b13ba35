/*
 * Caches the GL state last set for 3D drawing (material, shader, buffers, blending, depth and
 * culling), so each setter issues GL calls only for what changed. clear must run first in each
 * pass, because it resets the cache and sets the GL state to match it. setMaterial binds a shader
 * and forgets the cached buffers, so a later setGeometry rebinds them to the new shader.
 */
using OpenTK.Graphics.ES20;
using static OpenTK.Graphics.ES20.GL;

namespace velleza
{
	public static class GLState
	{
		private static Material material;
		private static Shader3D shader;
		private static VertexBuffer3D vertexBuffer;
		private static GPUIndexBuffer triangles;
		private static bool blending = false;
		private static int blendSrc;
		private static int blendDst;
		private static bool depthWrite;
		private static bool depthTest;
		private static bool culling;
		private static Camera3D camera;
		public static void clear ()
		{
				shader = null;
				vertexBuffer = null;
				triangles = null;
				blending = false;
				material = null;
				// -1 acts as unset, so the first blended material normally issues BlendFunc.
				blendSrc = -1;
				blendDst = -1;
				depthWrite = false;
				depthTest = false;
				camera = null;
				culling = true;
				// The depth mask is switched on just for the clear because glClear leaves depth
				// untouched while writes are masked; it ends off to match depthWrite.
				DepthMask( true ); Clear( ClearBufferMask.DepthBufferBit ); DepthMask( false );
				
				Disable( EnableCap.DepthTest );
				Disable( EnableCap.Blend );
				Disable( EnableCap.ScissorTest );
				Enable( EnableCap.CullFace );
				Disable( EnableCap.StencilTest );
				ColorMask( true, true, true, true );
		}
		public static void setCamera( Camera3D cam )
		{
				if (cam != camera) {
						camera = cam;
						// Matrices go only to a bound shader; if none is bound yet, setMaterial
						// pushes them when it binds one.
						if (shader != null) {
								shader.SetProjectionMatrix( camera.getProjectionMatrix() );
							shader.SetCameraMatrix( camera.getViewMatrix() );
						}
				}
		}
		public static void setMaterial( Material mat )
		{
				if (mat != material) {
						material = mat;
						if (shader != mat.shader) {
								shader = mat.shader;
								shader.Bind();
								if (camera != null) {
										shader.SetProjectionMatrix( camera.getProjectionMatrix() );
									shader.SetCameraMatrix( camera.getViewMatrix() );
								}
								vertexBuffer = null;
								triangles = null;
						}
						if (mat.blending != blending) {
								if ((blending = mat.blending))
								{
									Enable( EnableCap.Blend );
								}
								else
					Disable( EnableCap.Blend );
						}
						// Factors are applied only while blending is on, so a non-blended
						// material's factors are never sent.
						if ( blending && (mat.blendSrc != blendSrc || mat.blendDst != blendDst) ) BlendFunc( (BlendingFactorSrc)(blendSrc=mat.blendSrc), (BlendingFactorDest)(blendDst=mat.blendDst) );
						if (mat.depthWrite != depthWrite)
						{
								DepthMask( depthWrite = mat.depthWrite );
						}
						if (mat.depthTest != depthTest) {
								if ((depthTest = mat.depthTest)) {
										Enable( EnableCap.DepthTest );
								} else {
										Disable( EnableCap.DepthTest );
								}
						}
						if (mat.culling != culling) {
								if ((culling = mat.culling)) {
										Enable( EnableCap.CullFace );
								} else {
										Disable( EnableCap.CullFace );
								}
						}
				}
		}
		public static void setGeometry( Shader3D shader, VertexBuffer3D vertexBuffer, GPUIndexBuffer triangles )
		{
				if (vertexBuffer != GLState.vertexBuffer) {
						shader.Bind( GLState.vertexBuffer = vertexBuffer );
				}
				if (triangles != GLState.triangles) {
						shader.Bind( GLState.triangles = triangles );
				}
		}
	}
}
