/*
 * Loads a map's model instances into the scene step by step and keeps them for removal and fog
 * changes, all through static state. Initialize must run first to create the model list. LoadMap
 * then loads the asset map and preloads nine lightmap textures, and Load is called with steps 0,
 * 1, 2 and so on. Each step creates one instance, places it, chooses its render settings from its
 * name and adds it to the scene. Unload removes every tracked instance from the scene, and
 * SetFogParams turns a fog factor into near and far distances for all of them when the factor has
 * changed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Core.SceneGraph.Grx;
using Nemesis = Build.Assets.Nemesis;

namespace Core.SceneGraph
{
    public class SceneMap
    {
        static List<InstanceXNAModel> _models;
        /// <summary>
        /// Set by LoadMap, read by each Load step and dropped by Unload.
        /// </summary>
        static Build.Assets.Nemesis.AssetMap2 _assetMap;

        public static void Initialize()
        {
            _models = new List<InstanceXNAModel>(128);
        }

        public static void Uninitialize()
        {
            Unload();

            _models = null;
        }

        /// <summary>
        /// Returns whether the asset map loaded; the nine lightmaps are loaded whatever the result.
        /// </summary>
        public static bool LoadMap(string path)
        {
            _assetMap = Grx.Engine.LoadMap(path, true);

            // Load key light maps.
            Grx.Engine.LoadTexture2D(@"art\terrain\islands\pictures\t_environment\1lightmap", false);
            Grx.Engine.LoadTexture2D(@"art\terrain\islands\pictures\t_environment\2lightmap", false);
            Grx.Engine.LoadTexture2D(@"art\terrain\islands\pictures\t_environment\3lightmap", false);
            Grx.Engine.LoadTexture2D(@"art\terrain\islands\pictures\t_environment\4lightmap", false);
            Grx.Engine.LoadTexture2D(@"art\terrain\islands\pictures\t_environment\5lightmap", false);
            Grx.Engine.LoadTexture2D(@"art\terrain\islands\pictures\t_environment\6lightmap", false);
            Grx.Engine.LoadTexture2D(@"art\terrain\islands\pictures\t_environment\7lightmap", false);
            Grx.Engine.LoadTexture2D(@"art\terrain\islands\pictures\t_environment\8lightmap", false);
            Grx.Engine.LoadTexture2D(@"art\terrain\islands\pictures\t_environment\9lightmap", false);

            return (_assetMap != null);
        }

        /// <summary>
        /// Each call walks every instance of every zone with a running index that starts at 0, and
        /// creates only the instance whose index equals iStep, so callers step iStep upward from 0.
        /// Any exception is logged and the call returns false.
        /// </summary>
        public static bool Load(int iStep)
        {
            bool bRet = false;

            try
            {
                int instanceLoaded = -1;

                #region Lighting

                // The lights are set once, on the first step, before that step's instance is
                // created.
                if (iStep == 0)
                {
                    // Luces.
                    Vector3 vFillDir = new Vector3(0, -1f, 1f) * -1f;
                    vFillDir.Normalize();
                    Vector4 fillColor = new Vector4(0.6f, 0.6f, 0.6f, 0f);
                    _assetMap.LightFill.Setup(Build.Assets.Grx.LightType.Ambient, "Fill", fillColor, Vector3.Zero, vFillDir, Vector2.Zero, Vector2.Zero, false);
                    GrxScene.FillLight.Set(_assetMap.LightFill);

                    // The key light direction runs from the second point to the first, normalized.
                    Vector3 vKeyDir = new Vector3(2013f, 3800f, 1795f) - new Vector3(-2190f, -256f, -432f);
                    vKeyDir.Normalize();
                    Vector4 keyColor = new Vector4(0.859f, 1f, 1f, 0f);
                    _assetMap.LightKey.Setup(Build.Assets.Grx.LightType.Ambient, "Key", keyColor, Vector3.Zero, vKeyDir, Vector2.Zero, Vector2.Zero, false);
                    GrxScene.KeyLight.Set(_assetMap.LightKey);

                    GrxScene.SetLights(_assetMap.Lights); // Set ambient map lights on shadowmap.
                }

                #endregion

                for (int x = 0; x < _assetMap.GroupZones.Count; x++)
                {
                    // Instancias de meshes en el mapa
                    foreach(Nemesis.AssetMap2.Instance mapInstance in _assetMap.GroupZones[x].Instances)
                    {
                        instanceLoaded ++;

                        if(instanceLoaded == iStep)
                        {
                            // Map instances are created as visible, standard and static.
                            InstanceXNAModel instance = Grx.Engine.CreateInstanceModel(mapInstance.Name, FlagsObject.Visible | FlagsObject.Standar | FlagsObject.Static);

                            instance.SetXForm(mapInstance.XForm);
                            instance.SetScale(ref mapInstance.Scale);
                            instance.UpdateWorld();

                            // Add Keys Light.
                            if (mapInstance.Lights.Count > 0)
                            {
                                // Only the first light entry is read; its arrays apply to sections
                                // 0, 1, 2 and so on, in order.
                                int seccion = 0;
                                foreach (int[] secval in mapInstance.Lights[0].LightsIndexSection)
                                {
                                    instance.SetLightAffect(seccion, secval);
                                    seccion++;
                                }
                            }

                            // The name is lower-cased so the substring checks ignore case. The
                            // checks are exclusive and run in order, so a name containing both
                            // "fondo" and "shadow" is treated as "fondo".
                            string name = mapInstance.Name.ToLower();

                            // Fondos.
                            if (name.Contains("fondo"))
                            {   // Fondos no reciven sombras ni emiten.
                                instance.Flags |= FlagsObject.Refraction;
                                instance.SetRenderTechnique(Grx.Shading.ShadingTechnique.ShadingModelVertex);
                                instance.DrawOrder = 1000;     // Forzamos render al final de los opacos para que no crucen las alturas de los otros objetos.
                            }
                            else if(name.Contains("shadow"))
                            {
                                instance.SetDepthBias(true);
                                instance.DrawOrder = 1;     // forzamos las capas mas arriba son pintadas en el mismo orden que 3dsmax para mejorar el fill-hits.
                            }
                            else
                            {
                                instance.Flags |= FlagsObject.Reflection | FlagsObject.Refraction;
                                instance.DrawOrder = 100;
                            }

                            // Iluminacion de puntos en cada mapa.
                            int startktex = name.IndexOf("_mod");
                            if (startktex != -1)
                            {
                                // The character just before "_mod" is read as a digit by
                                // subtracting 48, the code of '0'; "rock3_mod" gives 3 and loads
                                // the 3lightmap texture, one of those preloaded in LoadMap.
                                int ktex = name[startktex - 1] - 48; // 0 to 9
                                string texname = @"art\terrain\islands\pictures\t_environment\" + ktex.ToString() + "lightmap";
                                Texture2D tex = Grx.Engine.LoadTexture2D(texname,true);
                                instance.SetParameter(InstanceParams.ShaderParams.LightmapTexture_Tex2D, tex);
                            }

                            // Adding the instance to _models as well as the scene lets Unload and
                            // SetFogParams reach it.
                            GrxScene.AddToScene(instance);
                            _models.Add(instance);
                        }
                    }
                }

                // The running index ends at the instance count minus one, so this is true only on
                // the step that loads the last instance. With three instances, steps 0 and 1 give
                // false, step 2 gives true and step 3 gives false; an empty map always gives
                // false.
                bRet = (instanceLoaded == iStep);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return bRet;
        }

        public static void Unload ()
        {
            _assetMap = null;

            // Skipped when Initialize has not run or Uninitialize has cleared the list.
            if (_models != null)
            {
                foreach (InstanceXNAModel i in _models)
                    GrxScene.Remove(i);

                _models.Clear();
            }
        }

        /// <summary>
        /// True once any instance has been loaded.
        /// </summary>
        public static bool IsLoaded()
        {
            return (_models.Count > 0);
        }

        /// <summary>
        /// Starts at -1 so the first fog value between 0 and 1 always counts as a change.
        /// </summary>
        static float _fMyFogFactor = -1f;

        public static void SetFogParams(float fFogParam)
        {
            float fStart, fEnd;

            // Parameters are pushed only when UpdateNearFog reports a change; otherwise the models
            // keep their previous fog.
            if (UpdateNearFog(fFogParam, out fStart, out fEnd))
            {
                foreach (InstanceXNAModel modelInstance in _models)
                {
                    modelInstance.SetParameter(InstanceParams.ShaderParams.FogNear_V1, fStart);
                    modelInstance.SetParameter(InstanceParams.ShaderParams.FogFar_V1, fEnd);
                }
            }
        }

        public static bool UpdateNearFog(float fFogParam, out float fNearDistance, out float fFarDistance)
        {
            // Changes of 0.005 or less are ignored and return the defaults 800 and 1100, which
            // SetFogParams discards.
            if (MathHelper.Distance(_fMyFogFactor, fFogParam) > 0.005f)
            {
                _fMyFogFactor = fFogParam;

                // As the factor goes from 0 to 1, near shrinks from 800 to 0 and far from 1100 to
                // 600; a factor of 0.5 gives 400 and 850.
                fNearDistance = (800f - (800f * _fMyFogFactor));
                fFarDistance = (1100f - (500f * _fMyFogFactor));
                return true;
            }

            fNearDistance = 800f;
            fFarDistance = 1100f;
            return false;
        }

        public static List<InstanceXNAModel> Models
        {
            get
            {
                return _models;
            }

            // Replacing the list changes what Unload and SetFogParams act on.
            set
            {
                _models = value;
            }
        }

        /// <summary>
        /// All state is static, so an instance carries nothing.
        /// </summary>
        public SceneMap()
        {

        }
    }
}
