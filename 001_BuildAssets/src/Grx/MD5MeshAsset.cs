/*
 * Declares an empty MD5 mesh asset whose reader consumes no input and returns a new, empty
 * instance on every call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Grx
{
    public class MD5MeshAsset
    {
        public MD5MeshAsset()
        {

        }
    }

    public class MD5MeshAssetReader : ContentTypeReader<MD5MeshAsset>
    {
        protected override MD5MeshAsset Read(ContentReader input, MD5MeshAsset existingInstance)
        {
            MD5MeshAsset mesh = new MD5MeshAsset();
            return mesh;
        }
    }
}
