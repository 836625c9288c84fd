/*
 * Holds geometry as a list of sections, each with its own primitive type, index list, effect file
 * and textures. Each section's vertex data is packed into one of nine interleaved layouts, chosen
 * by which attribute arrays are non-null. AddSection builds a section in memory and grows the
 * model's bounding box. Upload then creates per-section vertex declarations, vertex and index
 * buffers and loads effects and textures, and Draw binds one uploaded section and runs its effect
 * passes. FromBoundingBox and FromBoundingSphere each build a one-section model through
 * AddSection. All AddSection calls should come before Upload, and Upload before Draw, because the
 * GPU arrays are sized to the section count at upload time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Core.SceneGraph.Data;
using System.IO;

namespace Core.SceneGraph.Grx.Data
{
    public class CustomModel
    {
        /// <summary>
        /// Device used by Draw to bind buffers and draw; Upload creates its buffers on the device
        /// passed to it instead.
        /// </summary>
        private GraphicsDevice _gdevice;

        public static String PathTextureError;

        /// <summary>
        /// One entry per AddSection call, in call order; the index given to every getter and to
        /// Draw is a position in this list.
        /// </summary>
        private List<Section> sections;

        /// <summary>
        /// velements, vdecl, vbuffer and ibuffer are filled by Upload with one entry per section at
        /// the same index as in sections.
        /// </summary>
        private List<VertexElement[]> velements;
        private VertexDeclaration[] vdecl;
        private VertexBuffer[] vbuffer;
        private IndexBuffer[] ibuffer;
        /// <summary>
        /// Union of the positions of all sections; the first AddSection replaces it rather than
        /// merging into it.
        /// </summary>
        private BoundingBox boundingBox;

        /// <summary>
        /// True until Upload completes and again after Dispose, so it tells whether the per-section
        /// GPU arrays are currently built.
        /// </summary>
        private bool bDisposed;

        /// <summary>
        /// Static, so one cache serves every model; it exists only once InitTexture2DCache has run.
        /// </summary>
        private static ObjectCache<Texture2D> m_tex2dCache;

        #region Factory methods

        public CustomModel(GraphicsDevice gdevice)
        {
            sections = new List<Section>();
            _gdevice = gdevice;

            // Starts as disposed because no GPU resources exist until Upload runs.
            bDisposed = true;
        }

        /// <summary>
        /// Builds a 12-edge wireframe of bbox as one LineList section with a flat colour. Corner k
        /// takes Max.X when bit 2 of k is set, Max.Y when bit 1 is set and Max.Z when bit 0 is set,
        /// e.g. corner 5 (binary 101) is (Max.X, Min.Y, Max.Z).
        /// </summary>
        public static CustomModel FromBoundingBox(GraphicsDevice gdevice, BoundingBox bbox, Vector4 color)
        {
            // positions
            CustomModel model = new CustomModel(gdevice);
            Vector3[] positions = new Vector3[8];
            ushort[] indices = new ushort[24];
            Vector4[] colors = new Vector4[8];

            positions[0] = new Vector3(bbox.Min.X, bbox.Min.Y, bbox.Min.Z);
            positions[1] = new Vector3(bbox.Min.X, bbox.Min.Y, bbox.Max.Z);
            positions[2] = new Vector3(bbox.Min.X, bbox.Max.Y, bbox.Min.Z);
            positions[3] = new Vector3(bbox.Min.X, bbox.Max.Y, bbox.Max.Z);
            positions[4] = new Vector3(bbox.Max.X, bbox.Min.Y, bbox.Min.Z);
            positions[5] = new Vector3(bbox.Max.X, bbox.Min.Y, bbox.Max.Z);
            positions[6] = new Vector3(bbox.Max.X, bbox.Max.Y, bbox.Min.Z);
            positions[7] = new Vector3(bbox.Max.X, bbox.Max.Y, bbox.Max.Z);

            // indices
            indices[0] = 0; indices[1] = 1;
            // With the pair above, these pairs walk the Min.X face 0-1-3-2-0; every edge joins two
            // corners whose numbers differ in exactly one bit.
            indices[2] = 1; indices[3] = 3;
            indices[4] = 3; indices[5] = 2;
            indices[6] = 2; indices[7] = 0;

            // 0-4 joins the two X faces; the next four pairs walk the Max.X face 4-5-7-6-4, ending
            // on the following line.
            indices[8] = 0; indices[9] = 4;
            indices[10] = 4; indices[11] = 5;
            indices[12] = 5; indices[13] = 7;
            indices[14] = 7; indices[15] = 6;

            indices[16] = 6; indices[17] = 4;
            // The last three pairs join the remaining corners of the two X faces, giving 12 edges
            // in all.
            indices[18] = 2; indices[19] = 6;
            indices[20] = 3; indices[21] = 7;
            indices[22] = 1; indices[23] = 5;

            // colors
            for (int i = 0; i < colors.Length; ++i)
            {
                // Every corner gets the same colour; since only positions and colours are passed
                // below, AddSection picks the POS_C0 layout and counts 24 / 2 = 12 lines.
                colors[i] = color;
            }

            // add section to model
            model.AddSection(PrimitiveType.LineList, positions, null, null, null, colors, null, indices, null, "shaders\\nomaterial", Engine.RuntimeMode);

            return model;
        }

        /// <summary>
        /// Builds a sphere of the given radius centred on the origin as one TriangleList section
        /// with normals and a flat colour. The polar angle is split into nsegments steps per
        /// hemisphere: ring uv (1 to nsegments-1) has 4*uv points and the equator has 4*nsegments.
        /// With nsegments = 1 the result is an octahedron: two poles and four equator points.
        /// </summary>
        public static CustomModel FromBoundingSphere(GraphicsDevice gdevice, Vector4 color, float radius, int nsegments)
        {
            // compute vertex and index counts of the sphere
            int numVertices = 4 * nsegments * nsegments + 2;
            int numIndices = 3 * 8 * nsegments * (nsegments + 1);

            CustomModel model = new CustomModel(gdevice);
            // Vertex count is 2 poles + 2 * 4*(1+...+(n-1)) mirrored ring points + 4n equator
            // points = 4n^2+2, e.g. n = 3 gives 2 + 24 + 12 = 38. Indices are ushort, so nsegments
            // up to 127 (64518 vertices) keeps every vertex number in range.
            Vector3[] positions = new Vector3[numVertices];
            ushort[] indices = new ushort[numIndices];
            Vector4[] colors = new Vector4[numVertices];
            Vector3[] normals = new Vector3[numVertices];

            // Index 0 is the top pole and index 1 the bottom pole; after them, each ring point
            // above the equator sits at an even index with its mirror below at the next odd index.
            int i = 0;
            positions[i].X = 0; positions[i].Y = radius; positions[i].Z = 0;
            normals[i] = MakeNormal(positions[i]);
            ++i;
            positions[i].X = 0; positions[i].Y = -radius; positions[i].Z = 0;
            normals[i] = MakeNormal(positions[i]);
            ++i;

            for (int uv = 1; uv < nsegments; ++uv)
            {
                float angle; // to find points between 0&deg; & 90&deg;
                // Polar angle from +Y: ring uv lies at uv/nsegments of a quarter turn, e.g. n = 4,
                // uv = 2 gives 45 degrees.
                angle = MathHelper.Pi * (0.5f * uv / nsegments);
                float sinuv, cosuv;
                sinuv = (float)(System.Math.Sin(angle));
                cosuv = (float)(System.Math.Cos(angle));

                // For each point along a longitude line
                for (int vert = 0; vert < 4 * uv; ++vert)
                {
                    // Azimuth advances a quarter turn every uv points, so ring uv gets 4*uv evenly
                    // spaced points; ring 1 gets 0, 90, 180 and 270 degrees.
                    angle = MathHelper.Pi * (0.5f * vert / uv);
                    float sinvert, cosvert;
                    sinvert = (float)(System.Math.Sin(angle));
                    cosvert = (float)(System.Math.Cos(angle));

                    // coordinates are always (x,y,z) -- y is toward the "top",
                    // z is left/right, and x is close/away.  The values follow the
                    // "on circle" idiom:  x = cos stuff ; z = sin stuff
                    //  this is because they are angles from the x axis.
                    float xcoord1 = sinuv * cosvert;
                    float ycoord1 = cosuv;
                    float zcoord1 = sinuv * sinvert;

                    positions[i].X = xcoord1 * radius; positions[i].Y = ycoord1 * radius; positions[i].Z = zcoord1 * radius;
                    normals[i] = MakeNormal(positions[i]);
                    ++i;

                    // Duplicated vertex but with -k coordinate to make geometry symmetric into k
                    positions[i].X = xcoord1 * radius; positions[i].Y = -ycoord1 * radius; positions[i].Z = zcoord1 * radius;
                    normals[i] = MakeNormal(positions[i]);
                    ++i;
                }
            }

            // The equator is written once, not mirrored, after all ring pairs, starting at index 2
            // + 4n(n-1); e.g. n = 3 starts it at 26.
            for (int vert = 0; vert < 4 * nsegments; ++vert)
            {
                float angle; // to find points around the equator
                angle = MathHelper.Pi * (0.5f * vert / nsegments);
                float sinuv, cosuv;
                sinuv = (float)(System.Math.Sin(angle));
                cosuv = (float)(System.Math.Cos(angle));

                float xcoord2 = cosuv;
                float ycoord2 = sinuv;

                // set the vertex and normal
                positions[i].X = xcoord2 * radius; positions[i].Y = 0; positions[i].Z = ycoord2 * radius;
                normals[i] = MakeNormal(positions[i]);
                ++i; // finished this vertex
            }

            int index = 0;

            // ioffset gains 2 for every ring point in the loop below, so when that loop ends it
            // equals the equator's first vertex index, 2 + 4n(n-1).
            int ioffset = 2;

            for (int uv = 1; uv < nsegments; ++uv)
            {
                for (int vert = 0; vert < 4 * uv; ++vert)
                {
                    // Advances by the two vertices (upper and mirrored) written for this ring
                    // point.
                    ioffset = ioffset + 2;
                    // vert3 is the quadrant (0-3) and vert2 the step within it; index01 is the
                    // point at the same step and quadrant in ring uv-1, which has uv-1 points per
                    // quadrant. E.g. uv = 3, vert = 7 gives vert3 = 2, vert2 = 1, index01 = 5.
                    // Doubling SphereIdx selects the upper copy, and SphereIdx wraps vert+1 = 4*uv
                    // back to 0 to close the ring.
                    int vert2 = vert % uv;
                    int vert3 = vert / uv;
                    int index01 = (uv - 1) * vert3 + vert2;

                    // Normal quad indices
                    indices[index++] = (ushort)(2 * SphereIdx(uv, vert));         // C Top
                    indices[index++] = (ushort)(2 * SphereIdx(uv - 1, index01)); // A Left 
                    indices[index++] = (ushort)(2 * SphereIdx(uv, vert + 1));         // D Right 

                    // The mirrored triangle lists the same points in reverse order using the odd
                    // (lower) copies; reflecting through Y = 0 flips the winding, and reversing
                    // the order keeps both hemispheres facing the same way.
                    indices[index++] = (ushort)(1 + 2 * SphereIdx(uv, vert + 1));     // D 
                    indices[index++] = (ushort)(1 + 2 * SphereIdx(uv - 1, index01));    // B 
                    indices[index++] = (ushort)(1 + 2 * SphereIdx(uv, vert));     // C 

                    // Right triangle
                    if (vert2 > 0)
                    {
                        // At a quadrant boundary (vert2 = 0) the point lines up with a single
                        // point of the ring above, so one triangle is enough; otherwise this
                        // second triangle fills the gap back to the previous point of ring uv-1.
                        // For uv = 1 vert2 is always 0, so each ring-1 point gets only its fan
                        // triangle to the pole.
                        indices[index++] = (ushort)(2 * SphereIdx(uv, vert));        // C
                        indices[index++] = (ushort)(2 * SphereIdx(uv - 1, index01 - 1));   // tr A
                        indices[index++] = (ushort)(2 * SphereIdx(uv - 1, index01));   // A 

                        indices[index++] = (ushort)(1 + 2 * SphereIdx(uv - 1, index01));  // B 
                        indices[index++] = (ushort)(1 + 2 * SphereIdx(uv - 1, index01 - 1));  // tr B
                        indices[index++] = (ushort)(1 + 2 * SphereIdx(uv, vert));     // C 
                    }
                }
            }

            // Create end indices
            for (int vert = 0; vert < 4 * nsegments; ++vert)
            {
                // Same quadrant split as above, now against the last ring, nsegments-1; each
                // equator point is a single vertex shared by the upper and mirrored triangles.
                int vert2 = (vert) % nsegments;
                int vert3 = (vert) / nsegments;

                int idx2 = (nsegments - 1) * vert3 + vert2;
                int nextvert = vert + 1;

                // Equator points are addressed directly from ioffset, not through SphereIdx, so
                // the wrap from the last point back to the first is done here.
                if (nextvert == (4 * nsegments))
                {
                    nextvert = 0;
                }
                // for each section, use the quad on the left, and place a trangle on the right

                // Normal quad indices
                indices[index++] = (ushort)(ioffset + vert);         // C Top
                // With nsegments = 1 the last ring is ring 0, so SphereIdx returns 0 and these
                // triangles fan straight to the poles at indices 0 and 1.
                indices[index++] = (ushort)(2 * SphereIdx(nsegments - 1, idx2));    // A Left 
                indices[index++] = (ushort)(ioffset + nextvert);         // D Right 

                indices[index++] = (ushort)(ioffset + nextvert); // D 
                indices[index++] = (ushort)(1 + 2 * SphereIdx(nsegments - 1, idx2)); // B 
                indices[index++] = (ushort)(ioffset + vert);  // C 

                // Right triangle
                if (vert2 > 0)
                {
                    indices[index++] = (ushort)(ioffset + vert);        // C
                    indices[index++] = (ushort)(2 * SphereIdx(nsegments - 1, idx2 - 1));   // tr A
                    indices[index++] = (ushort)(2 * SphereIdx(nsegments - 1, idx2));   // A 

                    indices[index++] = (ushort)(1 + 2 * SphereIdx(nsegments - 1, idx2)); // B 
                    indices[index++] = (ushort)(1 + 2 * SphereIdx(nsegments - 1, idx2 - 1));  // tr B
                    indices[index++] = (ushort)(ioffset + vert);  // C 
                }
            }

            for (i = 0; i < colors.Length; ++i)
            {
                colors[i] = color;
            }

            // Submitted as a TriangleList, so the device reads each index triple as one triangle.
            model.AddSection(PrimitiveType.TriangleList, positions, normals, null, null, colors, null, indices, null, "shaders\\nomaterial", Engine.RuntimeMode);

            return model;
        }

        /// <summary>
        /// Creates the shared cache once; later calls leave the existing cache in place.
        /// </summary>
        public static void InitTexture2DCache()
        {
            if (m_tex2dCache == null)
                m_tex2dCache = new ObjectCache<Texture2D>(4);
        }

        /// <summary>
        /// Requires InitTexture2DCache to have run, since m_tex2dCache is assigned only there; it
        /// empties the cache but keeps the instance.
        /// </summary>
        public static void EndTexture2DCache()
        {
            m_tex2dCache.Clear();
        }
        #endregion

        #region Private functions

        /// <summary>
        /// Gives the position of point j of ring i within one hemisphere, counting the pole as 0.
        /// Rings before i hold 4*(1+...+(i-1)) = 2i(i-1) points, so ring i begins at 1 + 2i(i-1). A
        /// single add or subtract brings j into 0..4i-1, which covers j from -4i to 8i-1. E.g. (2,
        /// 8): 8 wraps to 0, giving 1 + 4 = 5. Callers double the result for the upper copy and add
        /// 1 for the lower one.
        /// </summary>
        static ushort SphereIdx(int i, int j)
        {
            if (i == 0)
                return 0;
            if (j < 0)
                j += 4 * i;
            if (j >= 4 * i)
                j -= 4 * i;
            return (ushort)(1 + 2 * i * (i - 1) + j);
        }

        /// <summary>
        /// Unit vector from the origin through v, which is the outward normal for a sphere centred
        /// on the origin.
        /// </summary>
        static Vector3 MakeNormal(Vector3 v) { Vector3 N = v; N.Normalize(); return N; }

        #endregion

        public bool IsDisposed
        {
            get
            {
                return bDisposed;
            }
        }

        /// <summary>
        /// Builds one section from parallel per-vertex arrays, where a null array means that
        /// attribute is absent. The set of non-null arrays must match one of the nine layouts in
        /// the switch below; otherwise an exception is thrown, e.g. for positions with uv0 but no
        /// normals. position must be non-null, since its length sets the vertex count and every
        /// other array is read from 0 to position.Length-1. indices is stored by reference.
        /// </summary>
        public void AddSection(PrimitiveType primitive, Vector3[] position, Vector3[] normal, Vector2[] uv0, Vector2[] uv1, Vector4[] color0, Vector4[] color1, ushort[] indices, Pair<string, string>[] textures, string effectFile, bool bCompiledResources)
        {
            Section n = new Section();

            n.bCompiled = bCompiledResources;

            // Setup initial values
            n.Used = 0;
            n.ElementsCount = 0;

            // Used flags must have the same order than 'n' specification
            if (position != null)
            {
                n.Used |= (int)FlagsData.Position; n.ElementsCount++;
            }
            if (normal != null)
            {
                n.Used |= (int)FlagsData.Normal;   n.ElementsCount++;
            }
            if (uv0 != null)
            {
                n.Used |= (int)FlagsData.UV0;      n.ElementsCount++;
            }
            if (uv1 != null)
            {
                n.Used |= (int)FlagsData.UV1;      n.ElementsCount++;
            }
            if (color0 != null)
            {
                n.Used |= (int)FlagsData.Color0;   n.ElementsCount++;
            }
            if (color1 != null)
            {
                n.Used |= (int)FlagsData.Color1;   n.ElementsCount++;
            }

            // Set indices
            n.Indices = indices;

            // To save memory, init texture as null
            if (textures != null && textures.Length > 0)
            {
                // The first string of each pair is kept as the name GetTextureParamName returns,
                // and the second as the file Upload loads; the texture itself stays null until
                // then.
                n.Textures = new Pair<string, Texture2D>[textures.Length];
                n.TextureFiles = new string[textures.Length];
                
                for (int i = 0; i < textures.Length; ++i)
                {
                    string tx2dname = textures[i].First;
                    n.Textures[i] = new Pair<string, Texture2D>(tx2dname, null);
                    n.TextureFiles[i] = textures[i].Second;
                }
            }

            n.EffectFile = effectFile;
            
            // Primitive counts follow from the index count: 24 LineList indices make 12 lines, 5
            // LineStrip indices make 4 segments, 36 TriangleList indices make 12 triangles and 5
            // TriangleStrip indices make 3 triangles.
            switch (primitive)
            {
                case PrimitiveType.LineList:
                    n.Primitive = PrimitiveType.LineList;
                    n.PrimiviteCount = n.Indices.Length / 2;
                    break;
                case PrimitiveType.LineStrip:
                    n.Primitive = PrimitiveType.LineStrip;
                    n.PrimiviteCount = n.Indices.Length - 1;
                    break;
                case PrimitiveType.TriangleList:
                    n.Primitive = PrimitiveType.TriangleList;
                    n.PrimiviteCount = n.Indices.Length / 3;
                    break;
                case PrimitiveType.TriangleStrip:
                    n.Primitive = PrimitiveType.TriangleStrip;
                    n.PrimiviteCount = n.Indices.Length - 2;
                    break;
                    
            }
            // The vertex count comes from positions alone, so every other supplied array must be
            // at least this long.
            n.VertexCount = position.Length;

            // Dispatches on the exact mask, so a given combination fills one stream struct here
            // and selects the matching buffer case in Upload.
            switch (n.Used)
            {
            // POSITION
            case (int)FlagsData.POS:
                Copy_POS(n, position);
                break;
            // POSITION, NORMAL
            case (int)FlagsData.POS_N:
                Copy_POS_N(n, position, normal);
                break;
            // POSITION, NORMAL, UV0
            case (int)FlagsData.POS_N_U0:
                Copy_POS_N_U0(n, position, normal, uv0);
                break;
            // POSITION, NORMAL, UV0, UV1
            case (int)FlagsData.POS_N_U0_U1:
                Copy_POS_N_U0_U1(n, position, normal, uv0, uv1);
                break;
            // POSITION, COLOR0
            case (int)FlagsData.POS_C0:
                Copy_POS_C0(n, position, color0);
                break;
            // POSITION, NORMAL, COLOR0
            case (int)FlagsData.POS_N_C0:
                Copy_POS_N_C0(n, position, normal, color0);
                break;
            // POSITION, NORMAL, UV0, COLOR0
            case (int)FlagsData.POS_N_U0_C0:
                Copy_POS_N_U0_C0(n, position, normal, uv0, color0);
                break;
            // POSITION, NORMAL, UV0, UV1, COLOR0
            case (int)FlagsData.POS_N_U0_U1_C0:
                Copy_POS_N_U0_U1_C0(n, position, normal, uv0, uv1, color0);
                break;
            // POSITION, NORMAL, UV0, UV1, COLOR0, COLOR1
            case (int)FlagsData.POS_N_U0_U1_C0_C1:
                Copy_POS_N_U0_U1_C0_C1(n, position, normal, uv0, uv1, color0, color1);
                break;
            // Another not supported stream type
            default:
                throw new Exception("Not exist this custom geometry stream type");
            }

            // The default BoundingBox is a zero-size box at the origin, so the first section
            // replaces it instead of merging; merging would make every model's box include the
            // origin.
            if (sections.Count > 0)
            {
                BoundingBox bb = BoundingBox.CreateFromPoints(position);
                boundingBox = BoundingBox.CreateMerged(boundingBox, bb);
            }
            else
            {
                boundingBox = BoundingBox.CreateFromPoints(position);
            }

            // Appended only after the copy and box update succeed, so a layout exception leaves
            // sections and the box unchanged.
            sections.Add(n);
        }

        // POS
        private void Copy_POS(Section n, Vector3[] position)
        {
            // Each Copy_ method packs the separate arrays into one array of interleaved vertex
            // structs sized by position.Length; Upload later passes that array to SetData for the
            // matching layout.
            n.Stream_POS = new POS[position.Length];

            for (int i = 0; i < position.Length; ++i)
            {
                n.Stream_POS[i].Position = position[i];
            }
        }

        // POS + N
        private void Copy_POS_N(Section n, Vector3[] position, Vector3[] normal)
        {
            n.Stream_POS_N = new POS_N[position.Length];

            for (int i = 0; i < position.Length; ++i)
            {
                n.Stream_POS_N[i].Position = position[i];
                n.Stream_POS_N[i].Normal = normal[i];
            }
        }

        // POS + N + UV0 + UV1 + C0 + C1
        private void Copy_POS_N_U0_U1_C0_C1(Section n, Vector3[] position, Vector3[] normal, Vector2[] uv0, Vector2[] uv1, Vector4[] color0, Vector4[] color1)
        {
            n.Stream_POS_N_U0_U1_C0_C1 = new POS_N_U0_U1_C0_C1[position.Length];

            for (int i = 0; i < position.Length; ++i)
            {
                n.Stream_POS_N_U0_U1_C0_C1[i].Position = position[i];
                n.Stream_POS_N_U0_U1_C0_C1[i].Normal = normal[i];
                n.Stream_POS_N_U0_U1_C0_C1[i].UV0 = uv0[i];
                n.Stream_POS_N_U0_U1_C0_C1[i].UV1 = uv1[i];
                n.Stream_POS_N_U0_U1_C0_C1[i].Color0 = color0[i];
                n.Stream_POS_N_U0_U1_C0_C1[i].Color1 = color1[i];
            }
        }

        // POS + N + UV0
        private void Copy_POS_N_U0(Section n, Vector3[] position, Vector3[] normal, Vector2[] UV0)
        {
            n.Stream_POS_N_U0 = new POS_N_U0[position.Length];

            for (int i = 0; i < position.Length; ++i)
            {
                n.Stream_POS_N_U0[i].Position = position[i];
                n.Stream_POS_N_U0[i].Normal = normal[i];
                n.Stream_POS_N_U0[i].UV0 = UV0[i];
            }
        }

        // POS + N + UV0 + UV1
        private void Copy_POS_N_U0_U1(Section n, Vector3[] position, Vector3[] normal, Vector2[] UV0, Vector2[] UV1)
        {
            n.Stream_POS_N_U0_U1 = new POS_N_U0_U1[position.Length];

            for (int i = 0; i < position.Length; ++i)
            {
                n.Stream_POS_N_U0_U1[i].Position = position[i];
                n.Stream_POS_N_U0_U1[i].Normal = normal[i];
                n.Stream_POS_N_U0_U1[i].UV0 = UV0[i];
                n.Stream_POS_N_U0_U1[i].UV1 = UV1[i];
            }
        }

        // POS + N + UV0 + C0
        private void Copy_POS_N_U0_C0(Section n, Vector3[] position, Vector3[] normal, Vector2[] uv0, Vector4[] color0)
        {
            n.Stream_POS_N_U0_C0 = new POS_N_U0_C0[position.Length];

            for (int i = 0; i < position.Length; ++i)
            {
                n.Stream_POS_N_U0_C0[i].Position = position[i];
                n.Stream_POS_N_U0_C0[i].Normal = normal[i];
                n.Stream_POS_N_U0_C0[i].UV0 = uv0[i];
                n.Stream_POS_N_U0_C0[i].Color0 = color0[i];
            }
        }

        // POS + N + UV0 + UV1 + C0
        private void Copy_POS_N_U0_U1_C0(Section n, Vector3[] position, Vector3[] normal, Vector2[] uv0, Vector2[] uv1, Vector4[] color0)
        {
            n.Stream_POS_N_U0_U1_C0 = new POS_N_U0_U1_C0[position.Length];

            for (int i = 0; i < position.Length; ++i)
            {
                n.Stream_POS_N_U0_U1_C0[i].Position = position[i];
                n.Stream_POS_N_U0_U1_C0[i].Normal = normal[i];
                n.Stream_POS_N_U0_U1_C0[i].UV0 = uv0[i];
                n.Stream_POS_N_U0_U1_C0[i].UV1 = uv1[i];
                n.Stream_POS_N_U0_U1_C0[i].Color0 = color0[i];
            }
        }

        // POS + C0
        private void Copy_POS_C0(Section n, Vector3[] position, Vector4[] color0)
        {
            n.Stream_POS_C0 = new POS_C0[position.Length];

            for (int i = 0; i < position.Length; ++i)
            {
                n.Stream_POS_C0[i].Position = position[i];
                n.Stream_POS_C0[i].Color0 = color0[i];
            }
        }

        private void Copy_POS_N_C0(Section n, Vector3[] position, Vector3[] normal, Vector4[] color0)
        {
            n.Stream_POS_N_C0 = new POS_N_C0[position.Length];

            for (int i = 0; i < position.Length; ++i)
            {
                n.Stream_POS_N_C0[i].Position = position[i];
                n.Stream_POS_N_C0[i].Normal = normal[i];
                // This layout names its colour field Color rather than Color0.
                n.Stream_POS_N_C0[i].Color = color0[i];
            }
        }

        /// <summary>
        /// Builds GPU resources for each section in turn: element list, declaration, vertex buffer,
        /// 16-bit index buffer, then effect and textures. Every array is recreated at the current
        /// section count, so calling it again rebuilds everything. content is used only for
        /// sections with a non-empty effect file or textures marked compiled.
        /// </summary>
        public void Upload(GraphicsDevice gdevice, ContentManager content)
        {
            // initialize all arrays
            velements = new List<VertexElement[]>();

            vdecl = new VertexDeclaration[sections.Count];
            vbuffer = new VertexBuffer[sections.Count];
            ibuffer = new IndexBuffer[sections.Count];

            // offset accumulates each element's byte size so the elements sit back to back; e.g.
            // position, normal and colour get offsets 0, 12 and 24, for a 40-byte stride.
            for (int j = 0; j < sections.Count; ++j)
            {
                // A manual texture index
                byte texCoordIndex = 0;

                // A manual offset
                short offset = 0;

                // Create and initialize the VertexElements
                VertexElement[] element = new VertexElement[sections[j].ElementsCount];

                // Elements are added in the fixed order position, normal, UV0, UV1, Color0,
                // Color1, which must match the field order of the stream structs filled by
                // AddSection. ElementsCount sized the array for exactly the set bits.
                int used = sections[j].Used;
                int idx = 0;
                if ((used & (int)FlagsData.Position) != 0)
                {
                    element[idx] = new VertexElement(offset, VertexElementFormat.Vector3, VertexElementUsage.Position, 0);
                    offset += 12; // sizeof(Vector3)
                    ++idx;
                }

                if ((used & (int)FlagsData.Normal) != 0)
                {
                    element[idx] = new VertexElement(offset, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0);
                    offset += 12; // sizeof(Vector3)
                    ++idx;
                }

                if ((used & (int)FlagsData.UV0) != 0)
                {
                    // texCoordIndex gives UV0 usage index 0 and UV1 usage index 1.
                    element[idx] = new VertexElement(offset, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, texCoordIndex++);
                    offset += 8; // sizeof(Vector2)
                    ++idx;
                }

                if ((used & (int)FlagsData.UV1) != 0)
                {
                    element[idx] = new VertexElement(offset, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, texCoordIndex++);
                    offset += 8; // sizeof(Vector2)
                    ++idx;
                }

                if ((used & (int)FlagsData.Color0) != 0)
                {
                    element[idx] = new VertexElement(offset, VertexElementFormat.Vector4, VertexElementUsage.Color, 0);
                    offset += 16; //sizeof(Vector4)
                    ++idx;
                }

                if ((used & (int)FlagsData.Color1) != 0)
                {
                    element[idx] = new VertexElement(offset, VertexElementFormat.Vector4, VertexElementUsage.Color, 1);
                    offset += 16; //sizeof(Vector4)
                    ++idx;
                }

                // Append this vertex element declaration to this list
                velements.Add(element);

                vdecl[j] = new VertexDeclaration(velements[j]);

                int sizeInBytes;
                // Same layout switch as AddSection, picking the one stream array that was filled
                // for this mask.
                switch (sections[j].Used)
                {
                    case (int)FlagsData.POS:
                        sizeInBytes = vdecl[j].VertexStride * sections[j].Stream_POS.Length;
                        vbuffer[j] = new VertexBuffer(gdevice, vdecl[j], sizeInBytes, BufferUsage.WriteOnly);
                        vbuffer[j].SetData(sections[j].Stream_POS);
                        break;
                    case (int)FlagsData.POS_N:
                        sizeInBytes = vdecl[j].VertexStride * sections[j].Stream_POS_N.Length;
                        vbuffer[j] = new VertexBuffer(gdevice, vdecl[j], sizeInBytes, BufferUsage.WriteOnly);
                        vbuffer[j].SetData(sections[j].Stream_POS_N);
                        break;
                    case (int)FlagsData.POS_C0:
                        sizeInBytes = vdecl[j].VertexStride * sections[j].Stream_POS_C0.Length;
                        vbuffer[j] = new VertexBuffer(gdevice, vdecl[j], sizeInBytes, BufferUsage.WriteOnly);
                        vbuffer[j].SetData(sections[j].Stream_POS_C0);
                        break;
                    case (int)FlagsData.POS_N_C0:
                        sizeInBytes = vdecl[j].VertexStride * sections[j].Stream_POS_N_C0.Length;
                        vbuffer[j] = new VertexBuffer(gdevice, vdecl[j], sizeInBytes, BufferUsage.WriteOnly);
                        vbuffer[j].SetData(sections[j].Stream_POS_N_C0);
                        break;
                    case (int)FlagsData.POS_N_U0:
                        sizeInBytes = vdecl[j].VertexStride * sections[j].Stream_POS_N_U0.Length;
                        vbuffer[j] = new VertexBuffer(gdevice, vdecl[j], sizeInBytes, BufferUsage.WriteOnly);
                        vbuffer[j].SetData(sections[j].Stream_POS_N_U0);
                        break;
                    case (int)FlagsData.POS_N_U0_U1:
                        sizeInBytes = vdecl[j].VertexStride * sections[j].Stream_POS_N_U0_U1.Length;
                        vbuffer[j] = new VertexBuffer(gdevice, vdecl[j], sizeInBytes, BufferUsage.WriteOnly);
                        vbuffer[j].SetData(sections[j].Stream_POS_N_U0_U1);
                        break;
                    case (int)FlagsData.POS_N_U0_C0:
                        sizeInBytes = vdecl[j].VertexStride * sections[j].Stream_POS_N_U0_C0.Length;
                        vbuffer[j] = new VertexBuffer(gdevice, vdecl[j], sizeInBytes, BufferUsage.WriteOnly);
                        vbuffer[j].SetData(sections[j].Stream_POS_N_U0_C0);
                        break;
                    case (int)FlagsData.POS_N_U0_U1_C0:
                        sizeInBytes = vdecl[j].VertexStride * sections[j].Stream_POS_N_U0_U1_C0.Length;
                        vbuffer[j] = new VertexBuffer(gdevice, vdecl[j], sizeInBytes, BufferUsage.WriteOnly);
                        vbuffer[j].SetData(sections[j].Stream_POS_N_U0_U1_C0);
                        break;
                    case (int)FlagsData.POS_N_U0_U1_C0_C1:
                        sizeInBytes = vdecl[j].VertexStride * sections[j].Stream_POS_N_U0_U1_C0_C1.Length;
                        vbuffer[j] = new VertexBuffer(gdevice, vdecl[j], sizeInBytes, BufferUsage.WriteOnly);
                        vbuffer[j].SetData(sections[j].Stream_POS_N_U0_U1_C0_C1);
                        break;
                    default:
                        throw new Exception("Stream type not found");
                }

                // ibuffer
                int indexSizeBytes = 2 * sections[j].Indices.Length;
                // Sixteen-bit elements match the ushort index arrays.
                ibuffer[j] = new IndexBuffer(gdevice, IndexElementSize.SixteenBits, indexSizeBytes, BufferUsage.WriteOnly);
                ibuffer[j].SetData(sections[j].Indices);

                // If no exist the current effect, creates a basic effect by default
                if (sections[j].EffectFile != null &&
                    sections[j].EffectFile.Length > 0)
                {
                    // ContentManager returns one shared instance for a repeated asset name, so
                    // cloning gives this section its own parameter values, which Draw overwrites
                    // on every call.
                    if (sections[j].bCompiled)
                    {
                        Effect effect = content.Load<Effect>(sections[j].EffectFile);
                        sections[j].Effect = effect.Clone();
                    }
                }
                else
                {
                    // A null or empty effect file gives a BasicEffect created on the device passed
                    // to Upload.
                    sections[j].Effect = new BasicEffect(gdevice);
                }

                if (sections[j].Textures != null)
                {
                    // Only link the textures of compiled resources
                    for (int i = 0; i < sections[j].Textures.Length; ++i)
                    {
                        // Texture files are loaded only for compiled sections; otherwise the
                        // texture half of each pair stays null.
                        if (sections[j].bCompiled)
                        {
                            sections[j].Textures[i].Second = content.Load<Texture2D>(sections[j].TextureFiles[i]);
                        }
                    }
                }
            }

            // Set only after every section is built, so an exception above leaves the model
            // reporting disposed.
            bDisposed = false;
        }

        /// <summary>
        /// Drops the model's references to element lists, declarations and buffers but keeps the
        /// sections, so Upload can rebuild them. Upload must have run before this, since velements
        /// is created there. Afterwards the per-section GPU getters and Draw need another Upload,
        /// because their arrays are null.
        /// </summary>
        public void Dispose()
        {
            // Delete all vertex element
            velements.Clear();

            vdecl = null;

            vbuffer = null;

            ibuffer = null;

            bDisposed = true;
        }

        public int NumSections
        {
            get { return sections.Count; }
        }

        /// <summary>
        /// Section getters take an index from 0 to NumSections-1, in AddSection order.
        /// </summary>
        public PrimitiveType GetPrimitiveType(int v)
        {
            return sections[v].Primitive;
        }

        public int GetPrimitiveCount(int v)
        {
            return sections[v].PrimiviteCount;
        }

        public int GetVertexCount(int v)
        {
            return sections[v].VertexCount;
        }

        /// <summary>
        /// Valid only after Upload, like the declaration and buffer getters below.
        /// </summary>
        public VertexElement[] GetVextexElements(int v)
        {
            return velements[v];
        }

        public VertexDeclaration GetVertexDecl(int v)
        {
            return vdecl[v];
        }

        public VertexBuffer GetVertexBuffer(int v)
        {
            return vbuffer[v];
        }

        public IndexBuffer GetIndexBuffer(int v)
        {
            return ibuffer[v];
        }

        public Effect GetEffect(int v)
        {
            return sections[v].Effect;
        }

        /// <summary>
        /// Returns 0 for a section added without textures, because Textures stays null in that
        /// case.
        /// </summary>
        public int NumTextures(int v)
        {
            if (sections[v].Textures != null)
            {
                return sections[v].Textures.Length;
            }
            else
            {
                return 0;
            }
        }

        public string GetTextureParamName(int v, int idxtex)
        {
            return sections[v].Textures[idxtex].First;
        }

        /// <summary>
        /// Null until Upload loads it for a compiled section.
        /// </summary>
        public Texture2D GetTexture(int v, int idxtex)
        {
            return sections[v].Textures[idxtex].Second;
        }

        public BoundingBox BBox
        {
            get { return boundingBox; }
        }

        /// <summary>
        /// Shares m's sections list rather than copying it, so sections added later through either
        /// model appear in both, while each model keeps its own bounding box. No GPU arrays are
        /// taken from m, so this model still needs Upload before Draw.
        /// </summary>
        internal void Copy(CustomModel m)
        {
            sections = m.sections;
            boundingBox = m.boundingBox;
        }

        /// <summary>
        /// Draws only the section whose index equals section; an index outside 0..NumSections-1
        /// draws nothing. It uses the constructor's device and the buffers built by Upload. The
        /// section's effect must expose the parameters set below, and only meshParams[0] is read,
        /// for its bones.
        /// </summary>
        internal void Draw(ref Matrix modelMatrix, RenderDataContext context, InstanceParams[] meshParams, int section)
        {
            for (int i = 0; i < sections.Count; ++i)
            {
                if (i != section)
                    continue;

                Effect effect = GetEffect(i);

                // The inverse transpose of the world matrix keeps normals perpendicular to
                // surfaces when the world matrix scales unevenly.
                Matrix worldInverse;
                Matrix.Invert(ref modelMatrix, out worldInverse);
                Matrix worldInverseTranspose;
                Matrix.Transpose(ref worldInverse, out worldInverseTranspose);

                Matrix worldViewProjection;
                // XNA uses row vectors, so the world transform comes first, then view-projection.
                Matrix.Multiply(ref modelMatrix, ref context.ViewProjectionMatrix, out worldViewProjection);

                effect.Parameters["WorldInverseTranspose"].SetValue(worldInverseTranspose);
                effect.Parameters["WorldViewProjection"].SetValue(worldViewProjection);
                effect.Parameters["World"].SetValue(modelMatrix);
                effect.Parameters["ViewInverse"].SetValue(context.ViewInvMatrix);
                if (meshParams[0].Bones != null)
                {
                    effect.Parameters["Bones"].SetValue(meshParams[0].Bones);
                }

                effect.Parameters["View"].SetValue(context.ViewMatrix);
                effect.Parameters["Projection"].SetValue(context.ProjectionMatrix);

                EffectTechnique technique = effect.CurrentTechnique;
                EffectPassCollection pc = technique.Passes;

                // Buffers are bound once before the pass loop because every pass draws the same
                // geometry.
                _gdevice.SetVertexBuffer(vbuffer[i]);
                _gdevice.Indices = ibuffer[i];

                foreach (EffectPass pass in pc)
                {
                    // A failing pass is written to the console and the remaining passes still run.
                    try
                    {
                        pass.Apply();
                        // Base vertex, minimum vertex index and start index are all 0, so the
                        // whole section is drawn; e.g. the bounding-box model draws 8 vertices as
                        // 12 lines.
                        _gdevice.DrawIndexedPrimitives(GetPrimitiveType(i), 0, 0, GetVertexCount(i), 0, GetPrimitiveCount(i));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                // Only one index can match section, so the loop stops after drawing it.
                break;
            }
        }
    }
}
