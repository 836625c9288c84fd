using Microsoft.Xna.Framework;
using Core.Build.Assets;
using Microsoft.Xna.Framework.Graphics;

namespace Core.SceneGraph.Grx
{
}
