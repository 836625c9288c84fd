/*
 * Plain holder for an icon's draw data: one depth plus arrays fixed at two entries. The same index
 * across the texture id, text, offset, color, rotation and size arrays describes one of the two
 * entries.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Core.MathEx;
using Core.SceneGraph.Grx;
using Core.SceneGraph.Grx.Widgets;

namespace Core.SceneGraph.Grx.Widgets
{
    public class IconSection
    {
        public  float     Depth;

        public  int[]     IdTexture    = new int[2];
        public  string[]  Chrs         = new string[2];
        public  Vector2i[]Offsets      = new Vector2i[2];
        public Vector4[] Colors = new Vector4[2];
        public float[] Rotation   = new float[2];
        public Vector2[] Size = new Vector2[2];
        public IconSection( )
        {
           
        }
    }
}
