using System.Collections.Generic;

namespace velleza
{
	public class MeshPart
	{
		public Material material;
		public int offset;
		public int count;
	}

	public class Mesh3D
	{
		public MeshPart[] parts;
		public VertexBuffer3D vertexBuffer;
		public GPUIndexBuffer indexBuffer;

		public void loadFromJson(Dynamic data)
		{
			var v = data.ToList<object>("vertices");
			var vertices = new Vertex3D[v.Count / 5];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i].Pos = new Vec3 { X = v[i * 5].ToFloat(), Y = v[i * 5 + 1].ToFloat(), Z = v[i * 5 + 2].ToFloat() };
				vertices[i].UV = new Vec2(v[i * 5 + 3].ToFloat(), v[i * 5 + 4].ToFloat());
			}
			vertexBuffer = new VertexBuffer3D();
			vertexBuffer.Upload(vertices);

			var p = data.ToList<Dynamic>("parts");
			var indices = new List<object>();
			parts = new MeshPart[p.Count];
			for (int i = 0; i < parts.Length; i++)
			{
				var list = p[i].ToList<object>("indices");
				parts[i] = new MeshPart { material = new Material(), offset = indices.Count, count = list.Count };
				indices.AddRange(list);
			}
			indexBuffer = new GPUIndexBuffer(indices.Count, false);
			for (int i = 0; i < indices.Count; i++)
				indexBuffer[i] = (short)indices[i].ToInt();
			indexBuffer.Upload(true);
		}
	}
}
