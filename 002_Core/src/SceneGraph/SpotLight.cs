/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace Core.SceneGraph
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class SpotLight
    {
        public SpotLight()
        {
        }
    }
}
