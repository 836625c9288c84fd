/*
 * Declares an empty MD5 animation asset whose reader consumes no input and returns a new, empty
 * instance on every call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Grx
{
    public class MD5AnimAsset
    {
        public MD5AnimAsset()
        {

        }
    }

    public class MD5AnimAssetReader : ContentTypeReader<MD5AnimAsset>
    {
        protected override MD5AnimAsset Read(ContentReader input, MD5AnimAsset existingInstance)
        {
            MD5AnimAsset anim = new MD5AnimAsset();
            return anim;
        }
    }
}
