/*
 * Names the shading techniques; ShadingTechniqueCount, last at value 4, counts the others.
 */
namespace Core.SceneGraph.Grx
{
    public class Shading
    {
		public enum ShadingTechnique
		{
			ShadingModel,
			ShadowMap,
			ShadingModelVertex,
			ShadowWhite,
			ShadingTechniqueCount
			
		}
		
        public Shading() {}
    }
}
