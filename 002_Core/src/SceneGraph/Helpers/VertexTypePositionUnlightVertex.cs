using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Helpers
{
    /// <summary>
    /// Vertex with position, normal and texture coordinate, as the helper shapes build them.
    /// </summary>
    struct VertexTypePositionUnlightVertex
    {
        public Vector3 Pos;
        public Vector3 Normal;
        public Vector2 UV;
    }
}
