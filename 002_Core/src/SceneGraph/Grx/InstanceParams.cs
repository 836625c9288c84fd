/*
 * Holds the per-instance render settings of a drawn object: a shader parameter array indexed by
 * ShaderParams, material flags packed as bits into MaterialGroup, optional bone matrices for
 * vertex blending, and a short list of light indices. DepthBias, AlphaBlend and DepthWrite read
 * and write MaterialGroup bits directly, so the integer given to the constructor and these
 * properties describe the same state. The bone arrays exist only when the constructor is told the
 * instance has blend weights; otherwise they stay null.
 */
using System;
using System.Collections.Generic;

using Build.Assets.Grx;
using Core.MathEx;
using Microsoft.Xna.Framework;


namespace Core.SceneGraph.Grx
{
    public class InstanceParams
    {
        /// <summary>
        /// Sized by the enum's NumValues member, so it has 14 slots; cast a ShaderParams value to
        /// int to index it.
        /// </summary>
        public Core.Collections.Variant[] Parameters 
            = new Core.Collections.Variant[(int)ShaderParams.NumValues];


        /// <summary>
        /// Upper bound on the LightsAffect array; AddLightAffect drops indices past it.
        /// </summary>
        public static readonly int MaxAffectLight = 2;

        public enum ShaderParams
        {
            Ambient_V3, //vec3
            Diffuse_V3, //vec3
            Shiny_F1, //float
            DiffuseTexture_Tex2D, //texRef
            NormalTexture_Tex2D, //texRef
            SpecularTexture_Tex2D, //texRef
            LightmapTexture_Tex2D,
            Alpha_V1, //float
            FogBase_V1,
            FogNear_V1,
            FogFar_V1,
            Visible_Bool, //bool
            SelfIllum_Bool, //bool
            FarProjection_Bool,
            NumValues
        }

        public bool ShowTextures;
        public bool ShowVertexColors;

        bool _haveBlendVertex;
        public int MaterialGroup;

        public int _iTimeStampTempBones = -1;

        public bool _bVisible;
        public bool _bFarProjection;

        public Matrix[] Bones;
        public Matrix[] TempBones;

        public int NumAffectLights;
        public int[] LightsAffect;

        Shading.ShadingTechnique _overrideRenderTech;

        /// <summary>
        /// With bBlendWeights, both bone arrays get AnimatorChannel.NumMaxBones identity matrices,
        /// so the instance starts unposed until bones are written; without it Bones and TempBones
        /// stay null.
        /// </summary>
        public InstanceParams(bool bBlendWeights, int materialGroup)
        {
            if (bBlendWeights)
            {
                Bones = new Matrix[Animation.AnimatorChannel.NumMaxBones];
                TempBones = new Matrix[Animation.AnimatorChannel.NumMaxBones];
                for (int i = 0; i < Bones.Length; i++)
                {
                    Bones[i] = Matrix.Identity;
                    TempBones[i] = Matrix.Identity;
                }
            }

            MaterialGroup = materialGroup;

            ShowTextures = true;
            ShowVertexColors = true;
            _bVisible = true;
            _bFarProjection = false;

            this.NumAffectLights = 0;

            LightsAffect = new int[MaxAffectLight];

            // Starts at ShadingTechniqueCount instead of another technique value until
            // OverrideRenderTech is assigned.
            _overrideRenderTech = Shading.ShadingTechnique.ShadingTechniqueCount;
        }

        public bool DepthBias
        {
            get { return (MaterialGroup & MaterialInfo.DepthBias) != 0; }
            set
            {
                if (value)
                    this.MaterialGroup |= MaterialInfo.DepthBias;
                else
                    this.MaterialGroup &= ~MaterialInfo.DepthBias;
            }
        }
        public bool AlphaBlend
        {
            get { return (MaterialGroup & MaterialInfo.Blending) != 0; }
            set
            {
                if (value)
                    this.MaterialGroup |= MaterialInfo.Blending;
                else
                    this.MaterialGroup &= ~MaterialInfo.Blending;
            }
        }
        /// <summary>
        /// Stored inverted as the NoZWrite bit: DepthWrite reads true while that bit is clear, and
        /// setting it true clears the bit.
        /// </summary>
        public bool DepthWrite
        {
            get { return (MaterialGroup & MaterialInfo.NoZWrite) == 0; }
            set
            {
                if (value)
                    this.MaterialGroup &= ~MaterialInfo.NoZWrite;
                else
                    this.MaterialGroup |= MaterialInfo.NoZWrite;
            }
        }

        public bool HaveBlendVertex
        {
            get { return _haveBlendVertex; }
            set { _haveBlendVertex = value; }
        }

        /// <summary>
        /// Replaces the whole list rather than appending; null or empty only resets the count. The
        /// array must hold at most MaxAffectLight entries, since CopyTo needs room for all of them
        /// in LightsAffect.
        /// </summary>
        public void SetLightAffect(int[] idxLights)
        {
            if (idxLights == null || idxLights.Length == 0)
            {
                NumAffectLights = 0;
                return;
            }

            idxLights.CopyTo(this.LightsAffect, 0);
            NumAffectLights = idxLights.Length;
        }

        /// <summary>
        /// Appends after the current count; once MaxAffectLight (2) indices are stored, further
        /// calls are ignored without error.
        /// </summary>
        public void AddLightAffect(int idx)
        {
            if (NumAffectLights < MaxAffectLight)
            {
                this.LightsAffect[NumAffectLights++] = idx;
            }
        }

        public Shading.ShadingTechnique OverrideRenderTech
        {
            get { return this._overrideRenderTech; }
            set { this._overrideRenderTech = value; }
        }

        public bool Visible
        {
            get
            {
                return this._bVisible;
            }
            set
            {
                this._bVisible = value;
            }
        }

        public bool FarProjection
        {
            get
            {
                return this._bFarProjection;
            }
            set
            {
                this._bFarProjection = value;
            }
        }
   }
}
