/*
 * 2D display object that renders a 3D scene through its own Camera3D, with its game objects kept
 * in a singly linked list. Draw flushes the pending 2D batch and resets GL state. It then updates
 * every live object, unlinks dead ones and draws the mesh parts of the rest. Finally it prepares
 * the 2D renderer again so later sprites can draw.
 */
using OpenTK.Graphics.ES20;

namespace velleza
{
	public class Container3D : Sprite2D
	{
		private const int DeadFlag = 4;
		
		public Camera3D camera { get; internal set; } = new Camera3D();
		private GameObject GOHEAD, GOTAIL;
		public float LightRadius = 6;
		public float LightX, LightY, LightZ;
		public uint LightColor;

		public float cameraX { get {return camera.x;} set {camera.x = value;} }
		public float cameraY { get {return camera.y;} set {camera.y = value;} }
		public float cameraZ { get {return camera.z;} set {camera.z = value;} }
		public float cameraFOV { get {return camera.fov;} set {camera.fov = value;camera.markTransformDirty();} }
		public float cameraFar { get {return camera.far;} set {camera.far = value;camera.markTransformDirty();}}
		public float cameraNear { get {return camera.near;} set {camera.near = value;camera.markTransformDirty();}}
		public float lookAtX { get {return camera.target.X;} set {camera.target.X = value;camera.markTransformDirty(); } }
		public float lookAtY { get {return camera.target.Y;} set {camera.target.Y = value;camera.markTransformDirty(); } }
		public float lookAtZ { get {return camera.target.Z;} set {camera.target.Z = value;camera.markTransformDirty(); } }

		public void addGameObject(GameObject go)
		{
			// Null objects, cameras and objects already owned by a container are ignored.
			if (go == null || go is Camera3D || go._container != null) return;
			
			if (GOHEAD == null)
			{
				GOHEAD = GOTAIL = go;
			}
			else
			{
				GOTAIL._next = go;
				GOTAIL = go;
			}

			go._next = null;
			go._container = this;
		}

		public override void Draw()
		{
			Render2D.Flush();
			
			camera.setupViewport();
			GLState.clear();
			GLState.setCamera( camera );
			// p trails c as the last kept node, so a dead node can be unlinked in place.
			GameObject c = GOHEAD, p = null;
			while (c!=null)
			{
				if (!c.hasFlag(DeadFlag)) { c.update(); }
				// Checked again after update, so an object that marks itself dead during update is
				// removed in the same pass and never drawn.
				if (c.hasFlag(DeadFlag)) {
					if (p == null) GOHEAD = GOHEAD._next; else p._next = c._next;
					if (c == GOTAIL) GOTAIL = p;
					c._container = null;
					
				} else {
					
					var mesh = c._mesh;
					if (mesh != null) {
						for (int i=0; i<mesh.parts.Length; i++) {
							var part = mesh.parts[i];
							var material = part.material;
							GLState.setMaterial( material );
							GLState.setGeometry( material.shader, mesh.vertexBuffer, mesh.indexBuffer );
						
							var shader = material.shader;
							shader.SetModelMatrix( c.getWorldMatrix() );
							if (material.texture != null) {
								// The texture repeats only along an axis whose repeat count
								// exceeds 1; light uniforms are set only for textured materials
								// with hasLight.
								material.texture.bind( 0, TextureMinFilter.Nearest, TextureMagFilter.Nearest, material.repeatX > 1 ? TextureWrapMode.Repeat : TextureWrapMode.ClampToEdge, material.repeatY > 1 ? TextureWrapMode.Repeat : TextureWrapMode.ClampToEdge );
								shader.SetRepeat( material.repeatX, material.repeatY );
								if (material.hasLight) { shader.SetLightPosition( LightX, LightY, LightZ ); shader.SetLightRadius( LightRadius ); shader.SetLightColor( LightColor ); }
							}
							shader.Draw( part.offset, part.count );
						}
					}
					p = c;
				}
				c = c._next;
			}
			
			Render2D.prepare();
		}
	}
}
