using Microsoft.Xna.Framework;

namespace Core.Cameras
{
}
