/*
 * Holds an archetype's render data: a required model path plus an optional shadow model, skins and
 * animation settings. Optional elements missing from the content file leave their properties null.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Logic
{
    public class ArchetypeRender
    {
        private string _modelPath;
        private string _shadowModelPath;
        private List<ArchetypeRenderSkin> _skins;
        private ArchetypeRenderAnim _anims;

        public string ModelPath { get { return _modelPath; } set { _modelPath = value; } }

        [ContentSerializer(Optional = true)]
        public string ShadowModelPath { get { return _shadowModelPath; } set { _shadowModelPath = value; } }

        [ContentSerializer(Optional = true)]
        public List<ArchetypeRenderSkin> Skins { get { return _skins; } set { _skins = value; } }

        [ContentSerializer(Optional = true)]
        public ArchetypeRenderAnim Anims { get { return _anims; } set { _anims = value; } }
    }
}
