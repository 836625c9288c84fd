/*
 * A skin has four cluster slots, each null until assigned.
 */
namespace Build.Assets.Logic
{
    public class ArchetypeRenderSkinCluster
    {
    }

    public class ArchetypeRenderSkin
    {
        public ArchetypeRenderSkinCluster[] Clusters = new ArchetypeRenderSkinCluster[4];
    }
}
