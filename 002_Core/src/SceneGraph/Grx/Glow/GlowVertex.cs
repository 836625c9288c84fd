using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core.SceneGraph.Grx.Glow
{
	/// <summary>
	/// Vertex format with position and texture coordinate.
	/// </summary>
	struct GlowVertex
	{
		public Vector3 Position;
        public Vector2 UV;

		/// <summary>
		/// size of a GlowVertex instance
		/// </summary>
		public const int SizeInBytes = (3 + 2) * sizeof (float);
		/// <summary>
		/// describes the layout of a GlowVertex
		/// </summary>
		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
						new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
			);
	}
}
