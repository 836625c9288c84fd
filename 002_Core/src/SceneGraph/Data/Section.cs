/*
 * Plain data holder for one mesh section: primitive type and counts, one array field per vertex
 * layout, 16-bit indices, texture file names with their loaded textures, and an effect file with
 * its loaded effect.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Build.Assets.Grx;

namespace Core.SceneGraph.Data
{
    internal class Section
    {
        #region Interleaved Arrays
        public PrimitiveType Primitive;
        public Int32 PrimiviteCount;
        public int VertexCount;

        public POS[] Stream_POS;
        public POS_N[] Stream_POS_N;
        public POS_N_U0_U1_C0_C1[] Stream_POS_N_U0_U1_C0_C1;
        public POS_N_U0_C0[] Stream_POS_N_U0_C0;
        public POS_N_U0_U1_C0[] Stream_POS_N_U0_U1_C0;
        public POS_N_U0[] Stream_POS_N_U0;
        public POS_N_U0_U1[] Stream_POS_N_U0_U1;
        public POS_C0[] Stream_POS_C0;
        public POS_N_C0[] Stream_POS_N_C0;

        #endregion
        /// <summary>
        /// UInt16 indices can address vertex positions 0 to 65535 only, so a section's vertex
        /// streams are limited to that many entries.
        /// </summary>
        public UInt16[] Indices;

        public string[] TextureFiles;
        public Pair<string, Texture2D>[] Textures;

        public string EffectFile;
        public Effect Effect;

        public bool bCompiled;
        public int Used;
        public int ElementsCount;

        public Section() { }
    }
}
