/*
 * Describes one particle vertex for the graphics device: a packed corner offset, a start position,
 * a velocity, a random color and a time, laid back to back in a 36-byte stride.
 */
namespace Core.SceneGraph.Grx.PS
{
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Graphics.PackedVector;
    using Microsoft.Xna.Framework;

    struct ParticleVertex
    {
        public Short2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;

        /// <summary>
        /// Offsets follow the field order (corner 0, position 4, velocity 16, random 28, time 32);
        /// velocity is bound as normal and time as texture coordinate 0, so shaders must read them
        /// under those usages.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(

            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(short) * 2, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(sizeof(short) * 2 + sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(sizeof(short) * 2 + sizeof(float) * 6, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(sizeof(short) * 2 + sizeof(float) * 6 + sizeof(byte) * 4, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0));

        /// <summary>
        /// 4 + 24 + 4 + 4 = 36, which must equal the time element's offset 32 plus its 4 bytes.
        /// </summary>
        public const int SizeInBytes = sizeof(short) * 2 + sizeof(float) * 6 + sizeof(byte) * 4 + sizeof(float);
    }
}
