/*
 * Reads a primitive list as an Int32 count followed by that many primitives. Each is read through
 * ReadObject, so the registered PhysicPrimitiveAsset reader decodes it. A count of 0 reads nothing
 * further.
 */
using Microsoft.Xna.Framework.Content;


namespace Build.Assets.Physic
{
    public class PhysicPrimitiveListAssetContentReader : ContentTypeReader<PhysicPrimitiveListAsset>
    {
        protected override PhysicPrimitiveListAsset Read(ContentReader input, PhysicPrimitiveListAsset existingInstance)
        {
            int count = input.ReadInt32();
            PhysicPrimitiveListAsset primitivelist = new PhysicPrimitiveListAsset(count);
            for (int p = 0; p < count; p++)
            {
                PhysicPrimitiveAsset prim = input.ReadObject<PhysicPrimitiveAsset>();
                primitivelist.PrimitiveList.Add(prim);
            }
            return primitivelist;
        }
    }
}
