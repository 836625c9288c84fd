using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Core.SceneGraph.Data
{
    /// <summary>
    /// Seccion definida por usuario
    /// </summary>
    public class UserSection
    {
        /// <summary>
        /// Tipo de primitiva
        /// </summary>
        public PrimitiveType Primivite;
        /// <summary>
        /// Posiciones
        /// </summary>
        public List<Vector3> Position;
        /// <summary>
        /// Normales
        /// </summary>
        public List<Vector3> Normal;
        /// <summary>
        /// Coordenadas de textura primera dimension
        /// </summary>
        public List<Vector2> UV0;
        /// <summary>
        /// Coordenadas de textura segunda dimension
        /// </summary>
        public List<Vector2> UV1;
        /// <summary>
        /// Colores
        /// </summary>
        public List<Vector4> Color0; 
        /// <summary>
        /// Colores segunda dimension
        /// </summary>
        public List<Vector4> Color1;
        /// <summary>
        /// Indices
        /// </summary>
        public List<UInt16> Indices;

        public List<Pair<string, string>> Textures;

        public string EffectFile;

        /// <summary>
        /// Optional channels are null when their flag is off, so callers must check for null before
        /// adding to them; Position, Indices and Textures always exist.
        /// </summary>
        public UserSection(bool bNormal, bool bUV0, bool bUV1, bool bColor0, bool bColor1)
        {
            Position = new List<Vector3>();
            if (bNormal) Normal = new List<Vector3>();
            else Normal = null;

            // Indices are 16-bit, so one section can address at most 65536 vertices.
            Indices = new List<ushort>();

            if (bUV0) UV0 = new List<Vector2>();
            else UV0 = null;
            if (bUV1) UV1 = new List<Vector2>();
            else UV1 = null;
            if (bColor0) Color0 = new List<Vector4>();
            else Color0 = null;
            if (bColor1) Color1 = new List<Vector4>();
            else Color1 = null;

            Textures = new List<Pair<string, string>>();
            EffectFile = string.Empty;
        }
    }
}
