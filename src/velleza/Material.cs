namespace velleza
{
	public class Material
	{
		public Shader3D shader = new Shader3D(false, false, false, true, false);
		public Texture texture;
		public bool blending, depthWrite = true, depthTest = true, culling, hasLight;
		public int blendSrc, blendDst;
		public float repeatX = 1, repeatY = 1;
	}
}
