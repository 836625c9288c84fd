/*
 * Plain data record for one textured piece of a widget: texture id, optional source rectangle,
 * offset, color and draw depth.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Core.MathEx;
using Core.SceneGraph.Grx;
using Core.SceneGraph.Grx.Widgets;

namespace Core.SceneGraph.Grx.Widgets
{
    public class TextureSection
    {
        public int             idTexture;
        public Rectangle?      Source;
        public Vector2i        Offset;
        public Color           Color;
        public float           Depth;
      

        public TextureSection()
        {
           
        }

     
    }
}
