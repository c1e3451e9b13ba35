using System.Collections.Generic;

namespace velleza
{
	public class MeshPart
	{
		public Material material;
		public int offset;
		public int count;
	}

	// a list of parts: Table3D reads its Count, Container3D its Length
	public class MeshParts : List<MeshPart>
	{
		public int Length => Count;
	}

	public class Mesh3D
	{
		public MeshParts parts;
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
			parts = new MeshParts();
			for (int i = 0; i < p.Count; i++)
			{
				var list = p[i].ToList<object>("indices");
				parts.Add(new MeshPart { material = new Material(), offset = indices.Count, count = list.Count });
				indices.AddRange(list);
			}
			indexBuffer = new GPUIndexBuffer(indices.Count, false);
			for (int i = 0; i < indices.Count; i++)
				indexBuffer[i] = (short)indices[i].ToInt();
			indexBuffer.Upload(true);
		}
	}
}
