using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Build.Assets.Grx;
using Build.Assets.Nemesis;
using Build.Assets.Geometry;
using Build.Assets.Physic;

namespace Core.Tests
{
    /// <summary>
    /// Writes small uncompressed .xnb files (platform 'd', version 5) for the content readers.
    /// The reader list holds type names as MonoGame resolves them: Of&lt;T&gt;() for a public reader
    /// (ours, or MonoGame's ListReader/ArrayReader/EnumReader/ReflectiveReader), Mg("Int32Reader")
    /// for MonoGame's internal ones. A generic reader needs the reader of its element in the list.
    /// The first reader reads the root object; a nested object read with ReadObject is written as
    /// Obj(its reader's 1-based index, 0 for null) followed by its data; value types inside lists
    /// and arrays are written without an index. Shared resources (counted by shared) follow the root
    /// object in the body, each as Obj(reader) and its data.
    /// </summary>
    public static class XnbWriter
    {
        public static string Of<TReader>() { return typeof(TReader).AssemblyQualifiedName; }

        public static string Mg(string reader) { return "Microsoft.Xna.Framework.Content." + reader; }

        public static void Write(string path, string[] readers, Action<BinaryWriter> body, int shared = 0)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            w.Write7BitEncodedInt(readers.Length);
            foreach (string reader in readers)
            {
                w.Write(reader);
                w.Write(0);     // reader version
            }
            w.Write7BitEncodedInt(shared);
            w.Obj(1);
            body(w);
            w.Flush();

            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                file.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
                file.Write((int)data.Length + 10);
                file.Write(data.ToArray());
            }
        }

        /// <summary>
        /// A Model: a cube of half size 1 about the origin, one bone "root", one mesh with one part
        /// drawn by the effect at effectPath (relative to the model), no culling (two-sided
        /// material), and a ModelDataExtra Tag. A skinned cube binds every vertex to joint "root".
        /// </summary>
        public static void Cube(string path, string effectPath, bool skinned)
        {
            string[] readers = { Mg("ModelReader"), Mg("StringReader"), Mg("VertexBufferReader"), Mg("IndexBufferReader"),
                Mg("ExternalReferenceReader"), Of<ModelDataExtraReader>(), Of<SkinningDataReader>(), Of<ListReader<Joint>>(),
                Of<ReflectiveReader<Joint>>(), Of<MaterialInfoReader>(), Of<ListReader<int>>(), Mg("Int32Reader"),
                Mg("QuaternionReader"), Mg("Vector3Reader"), Mg("MatrixReader"), Mg("VertexDeclarationReader") };
            Write(path, readers, w =>
            {
                w.Write(1u); w.Str(2, "root"); w.Write(Matrix.Identity);
                w.Write((byte)0); w.Write(0u);
                w.Write(1); w.Str(2, "cube"); w.Write((byte)1); w.Write(Vector3.Zero); w.Write((float)Math.Sqrt(3)); w.Obj(0);
                w.Write(1); w.Write(0); w.Write(8); w.Write(0); w.Write(12); w.Obj(0);
                w.Obj(1); w.Obj(2); w.Obj(3);
                w.Write((byte)1);

                w.Obj(6);
                if (skinned)
                {
                    w.Obj(7); w.Obj(8); w.Write(1);
                    w.Str(2, "root"); w.Write(-1); w.Write(Quaternion.Identity); w.Write(Vector3.Zero);
                    w.Write(Quaternion.Identity); w.Write(Vector3.Zero); w.Write(Matrix.Identity);
                }
                else
                    w.Obj(0);
                w.Obj(10); w.Obj(11); w.Write(1); w.Write(0); w.Obj(11); w.Write(1); w.Write(MaterialInfo.TwoSided);
                w.Obj(0); w.Obj(0);

                // Vertex buffer: position and normal, plus blend indices and weights when skinned.
                w.Obj(3); w.Write(skinned ? 56 : 24); w.Write(skinned ? 4 : 2);
                w.Write(0); w.Write((int)VertexElementFormat.Vector3); w.Write((int)VertexElementUsage.Position); w.Write(0);
                w.Write(12); w.Write((int)VertexElementFormat.Vector3); w.Write((int)VertexElementUsage.Normal); w.Write(0);
                if (skinned)
                {
                    w.Write(24); w.Write((int)VertexElementFormat.Vector4); w.Write((int)VertexElementUsage.BlendIndices); w.Write(0);
                    w.Write(40); w.Write((int)VertexElementFormat.Vector4); w.Write((int)VertexElementUsage.BlendWeight); w.Write(0);
                }
                w.Write(8u);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1);
                    w.Write(corner); w.Write(corner / (float)Math.Sqrt(3));
                    if (skinned)
                    {
                        w.Write(Vector4.Zero); w.Write(Vector4.UnitX);
                    }
                }
                w.Obj(4); w.Write(true); w.Write(72);
                foreach (char c in "026064137175015054237276013032457476")
                    w.Write((ushort)(c - '0'));
                w.Obj(5); w.Write(effectPath);
            }, 3);
        }

        /// <summary>
        /// An AnimAsset of duration ms at 30 fps whose channel for joint "root" and whose locator
        /// both move linearly from the origin to move.
        /// </summary>
        public static void Anim(string path, int duration, Vector3 move)
        {
            Write(path, new[] { Of<AnimAssetReader>() }, w =>
            {
                w.Write("anim"); w.Write(duration); w.Write(30f);
                w.Write(1); w.Write(Quaternion.Identity); w.Write(Vector3.Zero);
                w.Write(1); w.Write(true);
                w.Write(true);
                for (int c = 0; c < 2; c++)
                {
                    w.Write(2);
                    w.Write(0); w.Write(Quaternion.Identity); w.Write(Vector3.Zero);
                    w.Write(duration); w.Write(Quaternion.Identity); w.Write(move);
                    if (c == 0)
                    {
                        w.Write(1); w.Write("root");
                    }
                }
            });
        }

        /// <summary>
        /// An AssetMap2 of one zone holding an instance of model at each position, with fill, key
        /// and the given static lights (colour, position and range).
        /// </summary>
        public static void Map(string path, string model, Vector3[] positions, Vector4[] lights)
        {
            string[] readers = { Of<AssetMap2ContentReader>(), Of<ReflectiveReader<Light>>(), Of<EnumReader<LightType>>(),
                Mg("Int32Reader"), Mg("StringReader"), Mg("Vector4Reader"), Mg("Vector3Reader"), Mg("Vector2Reader"),
                Mg("BooleanReader"), Of<ListReader<Light>>(), Of<ListReader<AssetMap2.Instance.AffectLight>>(),
                Of<ReflectiveReader<AssetMap2.Instance.AffectLight>>(), Of<ListReader<int[]>>(), Of<ArrayReader<int>>() };
            Write(path, readers, w =>
            {
                Action<Vector3, float> light = (position, range) =>
                {
                    w.Obj(2); w.Write((int)LightType.Omni); w.Str(5, "light"); w.Write(Vector4.One); w.Write(position);
                    w.Write(Vector3.Down); w.Write(new Vector2(0, range)); w.Write(new Vector2(0, range * range));
                    w.Write(Vector2.Zero); w.Write(false);
                };
                w.Write(1);
                light(Vector3.Zero, 0);
                light(Vector3.Zero, 0);
                w.Obj(10); w.Write(lights.Length);
                foreach (Vector4 l in lights)
                    light(new Vector3(l.X, l.Y, l.Z), l.W);
                w.Write("zone"); w.Write(0); w.Write(positions.Length);
                foreach (Vector3 position in positions)
                {
                    w.Write(model); w.Write(Matrix.CreateTranslation(position)); w.Write(Vector3.One);
                    w.Obj(11); w.Write(0);
                }
            });
        }

        public static void Obj(this BinaryWriter w, int reader) { w.Write7BitEncodedInt(reader); }

        /// <summary>A string read with ReadObject: the StringReader's index, then the string.</summary>
        public static void Str(this BinaryWriter w, int reader, string s) { w.Obj(reader); w.Write(s); }

        public static void Write(this BinaryWriter w, Vector2 v) { w.Write(v.X); w.Write(v.Y); }

        public static void Write(this BinaryWriter w, Vector3 v) { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); }

        public static void Write(this BinaryWriter w, Vector4 v) { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); w.Write(v.W); }

        public static void Write(this BinaryWriter w, Quaternion q) { w.Write(q.X); w.Write(q.Y); w.Write(q.Z); w.Write(q.W); }

        public static void Write(this BinaryWriter w, Matrix m)
        {
            for (int i = 0; i < 16; i++)
                w.Write(m[i]);
        }

        static readonly string[] PhysicAssetReaders = {
            Of<PhysicAssetContentReader>(), Of<ListReader<PhysicHeightMapAsset>>(),
            Of<PhysicHeightMapAssetContentReader>(), Mg("BoundingBoxReader"), Of<ArrayReader<float>>(),
            Mg("SingleReader"), Of<ListReader<PhysicFloorAsset>>(), Of<PhysicFloorAssetContentReader>(),
            Of<ListReader<Triangle>>(), Of<TriangleAssetContentReader>(), Of<ArrayReader<Vector3>>(),
            Mg("Vector3Reader"), Mg("PlaneReader"), Of<ListReader<PhysicPrimitiveAsset>>(),
            Of<PhysicPrimitiveAssetContentReader>(), Of<ListReader<PhysicStaticMeshAsset>>(),
            Of<PhysicStaticMeshAssetContentReader>() };

        /// <summary>A level's physics (static meshes left out) as its .xnb.</summary>
        public static void Write(string path, PhysicAsset asset)
        {
            Write(path, PhysicAssetReaders, w =>
            {
                w.Obj(2); w.Write(asset.HeightMaps.Count);
                foreach (PhysicHeightMapAsset map in asset.HeightMaps)
                {
                    w.Obj(3); w.Write(map.Name); w.Write(map.Width); w.Write(map.Height);
                    w.Write(map.Position); w.Write(map.Scale);
                    w.Obj(4); w.Write(map.BoundingBox.Min); w.Write(map.BoundingBox.Max);
                    w.Obj(5); w.Write((uint)map.Heights.Length);
                    foreach (float h in map.Heights) w.Write(h);
                }
                w.Obj(7); w.Write(asset.Floors.Count);
                foreach (PhysicFloorAsset floor in asset.Floors)
                {
                    w.Obj(8); w.Obj(9); w.Write(floor.FloorTriangles.Count);
                    foreach (Triangle t in floor.FloorTriangles)
                    {
                        w.Obj(10); w.Obj(11); w.Write(3u);
                        foreach (Vector3 v in t.Vertex) w.Write(v);
                        w.Obj(13); w.Write(t.Plane.Normal); w.Write(t.Plane.D);
                    }
                    w.Obj(4); w.Write(floor.Bounds.Min); w.Write(floor.Bounds.Max);
                }
                w.Obj(14); w.Write(asset.Volumes.Count);
                foreach (PhysicPrimitiveAsset prim in asset.Volumes)
                {
                    w.Obj(15); w.Write(prim.Name); w.Write((int)prim.Type); w.Write(prim.Transform);
                    w.Write(prim.Distance1); w.Write(prim.Distance2); w.Write(prim.Distance3); w.Write(prim.MaterialParams);
                }
                w.Obj(16); w.Write(0);
            });
        }
    }
}
