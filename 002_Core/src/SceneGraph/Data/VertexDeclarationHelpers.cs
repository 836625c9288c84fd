/*
 * Describes vertex layouts. FlagsData gives each vertex component one bit and names the
 * combinations in use, and each struct below lays out the fields of the combination with the same
 * name, in the order position, normal, first UV, second UV, first color, second color.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using Core.SceneGraph.Grx;

namespace Core.SceneGraph.Data
{
    #region Tyoes
    /// <summary>
    /// Each component is a single bit, so a layout is the OR of its parts: POS_N_U0 is 0x001 |
    /// 0x002 | 0x004 = 0x007.
    /// </summary>
    public enum FlagsData
    {
        Position = 0x001,
        Normal = 0x002,
        UV0 = 0x004,
        UV1 = 0x008,
        Color0 = 0x010,
        Color1 = 0x020,

        POS = Position,
        POS_N = Position | Normal,

        POS_C0 = Position | Color0,
        POS_N_C0 = Position | Normal | Color0,

        POS_N_U0 = Position | Normal | UV0,
        POS_N_U0_U1 = Position | Normal | UV0 | UV1,

        POS_N_U0_U1_C0 = Position | Normal | UV0 | UV1 | Color0,
        POS_N_U0_C0 = Position | Normal | UV0 | Color0,

        POS_N_U0_U1_C0_C1 = Position | Normal | UV0 | UV1 | Color0 | Color1,
    }
    #endregion

    #region POS
    struct POS
    {
        public Vector3 Position;
    }

    struct POS_C0
    {
        public Vector3 Position;
        public Vector4 Color0;
    }

    struct POS_N
    {
        public Vector3 Position;
        public Vector3 Normal;
    }

    struct POS_N_C0
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector4 Color;
    }

    /// <summary>
    /// With only float-based fields, a struct's size is the sum of its parts: here 12 + 12 + 8 = 32
    /// bytes.
    /// </summary>
    struct POS_N_U0
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 UV0;
    }

    struct POS_N_U0_C0
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 UV0;
        public Vector4 Color0;
    }

    struct POS_N_U0_U1
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 UV0;
        public Vector2 UV1;
    }

    struct POS_N_U0_U1_C0
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 UV0;
        public Vector2 UV1;
        public Vector4 Color0;
    }

    /// <summary>
    /// The widest layout, matching all six bits (0x03F), takes 12 + 12 + 8 + 8 + 16 + 16 = 72
    /// bytes.
    /// </summary>
    struct POS_N_U0_U1_C0_C1
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 UV0;
        public Vector2 UV1;
        public Vector4 Color0;
        public Vector4 Color1;
    }
    #endregion
}
