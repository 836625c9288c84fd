using Build.Assets.Logic;
using Build.Assets.Physic;
using JigLibX.Collision;
using JigLibX.Geometry;
using Microsoft.Xna.Framework;

namespace Core.Physic.PhysicObjects
{
    /// <summary>
    /// Terrain from a heightmap asset: primitive 0 of its skin is the height field.
    /// </summary>
    public class HeightmapObject : PhysicObject
    {
        private string _name;

        public HeightmapObject(int id, ArchetypePhysic.PhysicGroup iGroup, ArchetypePhysic.PhysicGroup iIgnoreGroup, Game game, PhysicHeightMapAsset asset, string name, Vector3 position)
            : base(id, iGroup, iIgnoreGroup, name, false)
        {
            _name = asset.Name;

            // Heights run row by row along Z, Scale apart, from the asset's position.
            Heightmap heightmap = new Heightmap(asset.Heights, asset.Width, asset.Height, asset.Position, asset.Scale);
            collision.AddPrimitive(heightmap, new MaterialProperties(0.0f, 0.5f, 0.5f));
            body.CollisionSkin = collision;
            body.Immovable = true;
            body.ApplyGravity = false;
            body.MoveTo(position, Matrix.Identity);
            body.EnableBody();
        }

        public bool Immovable
        {
            get { return body.Immovable; }
            set { body.Immovable = value; }
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
