/*
 * Builds small XNB files by hand and loads them through a real ContentManager to check that each
 * game asset reader turns the written fields into the expected object. Each test passes Load the
 * list of type readers that the file declares, plus a body that writes the primary object's
 * fields. Load writes asset.xnb into a per-test temporary folder and then loads it back. Inside a
 * body, the number given to w.Obj is the 1-based position, in that list, of the reader for the
 * next object, and Obj(0) stands for a null, as the null PhysicInfo check shows. Value-type fields
 * and list counts are written bare, with no such number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Build.Assets.Geometry;
using Build.Assets.Grx;
using Build.Assets.Nemesis;
using Build.Assets.Physic;
using Xunit;
using static Core.Tests.XnbWriter;

namespace Core.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary folder, and
    /// Dispose deletes that folder with everything in it.
    /// </summary>
    public class AssetReaderTests : IDisposable
    {
        readonly string _dir = Directory.CreateTempSubdirectory("xnb").FullName;

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// AssetReaderGraphicsTests uses this too. A fresh ContentManager on each call means no
        /// loaded asset is cached between calls. The file is always named asset.xnb, so it loads
        /// under the name asset.
        /// </summary>
        internal static T Load<T>(string dir, IServiceProvider services, string[] readers, Action<BinaryWriter> body)
        {
            XnbWriter.Write(Path.Combine(dir, "asset.xnb"), readers, body);
            return new ContentManager(services, dir).Load<T>("asset");
        }

        T Load<T>(string[] readers, Action<BinaryWriter> body)
        {
            // An empty service container is enough for readers that create no graphics resources;
            // the font test passes the game's services instead.
            return Load<T>(_dir, new GameServiceContainer(), readers, body);
        }

        /// <summary>
        /// Writes one primitive's fields in the order the primitive reader reads them: the name as
        /// the enum's text, the type as its int, a transform moved by d1 along Y, three dimensions
        /// and the material parameters. For a Box with 1, 2, 3 the test reads back scale (1, 2, 3)
        /// and translation (0, 1, 0). A Sphere reads d1 as its radius, and a Capsule reads d1 as
        /// its length and d2 as its radius.
        /// </summary>
        static void Primitive(BinaryWriter w, PhysicPrimitiveAsset.Primitive type, float d1, float d2, float d3)
        {
            w.Write(type.ToString());
            w.Write((int)type);
            w.Write(Matrix.CreateTranslation(0, d1, 0));
            w.Write(d1);
            w.Write(d2);
            w.Write(d3);
            w.Write(new Vector3(0.5f, 0.2f, 0.1f));
        }

        [Fact]
        public void ModelDataExtra_ReadsSkinningMaterialsAndNulls()
        {
            // Reader positions used by Obj below: 2 skinning, 3 joint list, 5 string, 10 material
            // info, 11 int list, 12 nulls, 13 null list, 14 null, 15 parameter list, 16 parameter.
            ModelDataExtra data = Load<ModelDataExtra>(new[] {
                Of<ModelDataExtraReader>(), Of<SkinningDataReader>(), Of<ListReader<Joint>>(),
                Of<ReflectiveReader<Joint>>(), Mg("StringReader"), Mg("Int32Reader"), Mg("QuaternionReader"),
                Mg("Vector3Reader"), Mg("MatrixReader"), Of<MaterialInfoReader>(), Of<ListReader<int>>(),
                Of<NullsReader>(), Of<ListReader<Null>>(), Of<NullReader>(), Of<ListReader<NullParam>>(),
                Of<NullParamReader>() }, w =>
            {
                // Skinning data that holds a list with one joint.
                w.Obj(2); w.Obj(3); w.Write(1);
                // Joint fields go through the reflective reader, so the string name carries its
                // reader position while the int, quaternions, vectors and matrix are written bare;
                // the -1 comes back as IdxParent.
                w.Str(5, "root"); w.Write(-1); w.Write(Quaternion.Identity); w.Write(Vector3.Up);
                w.Write(Quaternion.Identity); w.Write(Vector3.Zero); w.Write(Matrix.CreateTranslation(0, -1, 0));
                // Material info holds two int lists of one entry each: the hash 77 and the
                // TwoSided draw flag.
                w.Obj(10); w.Obj(11); w.Write(1); w.Write(77); w.Obj(11); w.Write(1); w.Write(MaterialInfo.TwoSided);
                // A null object in the place of the physics info.
                w.Obj(0);
                w.Obj(12); w.Obj(13); w.Write(1);
                // The name is written as Hook but looked up below as hook, so the test relies on
                // the lookup finding it despite the different case.
                w.Obj(14); w.Write("Hook"); w.Write(Matrix.CreateTranslation(1, 2, 3)); w.Obj(15); w.Write(1);
                // The parameter's type is written as the enum's int and its value as text, which
                // comes back as the string 2.5.
                w.Obj(16); w.Write("mass"); w.Write((int)NullParam.NullType.Float); w.Write("2.5");
            });

            Joint joint = data.Skinning.Joints[0];
            Assert.Equal("root", joint.Name);
            Assert.Equal(-1, joint.IdxParent);
            Assert.Equal(Vector3.Up, joint.ObjPosition);
            Assert.Equal(Matrix.CreateTranslation(0, -1, 0), joint.InvBindPose);
            Assert.Equal(new[] { 77 }, data.Materials.MaterialHash);
            Assert.Equal(new[] { MaterialInfo.TwoSided }, data.Materials.DrawFlags);
            Assert.Null(data.PhysicInfo);
            Null hook = data.Nulls.GetNull("hook");
            Assert.Equal(new Vector3(1, 2, 3), hook.Transform.Translation);
            Assert.Equal(NullParam.NullType.Float, hook.SearchParam("mass").Type);
            Assert.Equal("2.5", hook.SearchParam("mass").Value);
        }

        [Fact]
        public void PhysicAsset_ReadsHeightmapFloorPrimitiveAndStaticMesh()
        {
            // Positions: 2 height map list, 3 height map, 4 bounding box, 5 float array, 7 floor
            // list, 8 floor, 9 triangle list, 10 triangle, 11 Vector3 array, 13 plane, 14
            // primitive list, 15 primitive, 16 static mesh list, 17 static mesh, 18 Vector3 list,
            // 19 index list.
            PhysicAsset asset = Load<PhysicAsset>(new[] {
                Of<PhysicAssetContentReader>(), Of<ListReader<PhysicHeightMapAsset>>(),
                Of<PhysicHeightMapAssetContentReader>(), Mg("BoundingBoxReader"), Of<ArrayReader<float>>(),
                Mg("SingleReader"), Of<ListReader<PhysicFloorAsset>>(), Of<PhysicFloorAssetContentReader>(),
                Of<ListReader<Triangle>>(), Of<TriangleAssetContentReader>(), Of<ArrayReader<Vector3>>(),
                Mg("Vector3Reader"), Mg("PlaneReader"), Of<ListReader<PhysicPrimitiveAsset>>(),
                Of<PhysicPrimitiveAssetContentReader>(), Of<ListReader<PhysicStaticMeshAsset>>(),
                Of<PhysicStaticMeshAssetContentReader>(), Of<ListReader<Vector3>>(),
                Of<ListReader<TriangleVertexIndicesAsset>>(), Of<TriangleVertexIndicesAssetContentReader>() }, w =>
            {
                w.Obj(2); w.Write(1); w.Obj(3);
                // Name, width 2, height 3, position and scale; the heights array below holds width
                // × height = 6 values.
                w.Write("ground"); w.Write(2); w.Write(3); w.Write(new Vector3(-5, 0, -5)); w.Write(new Vector2(10, 5));
                w.Obj(4); w.Write(Vector3.Zero); w.Write(new Vector3(10, 6, 10));
                // Array counts are written as uint and list counts as int. The heights are 0 to 5,
                // so Heights[5] reads back as 5.
                w.Obj(5); w.Write(6u); for (int i = 0; i < 6; i++) w.Write((float)i);

                // One floor, which holds a list of one triangle.
                w.Obj(7); w.Write(1); w.Obj(8);
                w.Obj(9); w.Write(1); w.Obj(10);
                w.Obj(11); w.Write(3u); w.Write(Vector3.Zero); w.Write(Vector3.UnitZ); w.Write(Vector3.UnitX);
                // After the three vertices come the plane, with normal Up and distance -2, and
                // then the floor's own bounds, which reuse reader 4.
                w.Obj(13); w.Write(Vector3.Up); w.Write(-2f);
                w.Obj(4); w.Write(Vector3.Zero); w.Write(Vector3.One);

                w.Obj(14); w.Write(1); w.Obj(15); Primitive(w, PhysicPrimitiveAsset.Primitive.Box, 1, 2, 3);

                w.Obj(16); w.Write(1); w.Obj(17); w.Write("rock");
                // The mesh's vertex list has three vertices. The index triple below is written
                // bare as 0, 2, 1 and must come back in that order.
                w.Obj(18); w.Write(3); w.Write(Vector3.Zero); w.Write(Vector3.UnitX); w.Write(Vector3.UnitZ);
                w.Obj(19); w.Write(1); w.Write(0); w.Write(2); w.Write(1);
                w.Write(new Vector3(0.3f, 0.4f, 0.5f));
            });

            PhysicHeightMapAsset map = asset.HeightMaps[0];
            Assert.Equal("ground", map.Name);
            Assert.Equal(new[] { 2, 3 }, new[] { map.Width, map.Height });
            Assert.Equal(new Vector3(-5, 0, -5), map.Position);
            Assert.Equal(new Vector2(10, 5), map.Scale);
            Assert.Equal(new Vector3(10, 6, 10), map.BoundingBox.Max);
            Assert.Equal(5f, map.Heights[5]);

            Triangle tri = asset.Floors[0].FloorTriangles[0];
            Assert.Equal(Vector3.UnitX, tri.Vertex[2]);
            Assert.Equal(new Plane(Vector3.Up, -2), tri.Plane);
            Assert.Equal(Vector3.One, asset.Floors[0].Bounds.Max);

            Vector3 scale;
            Matrix transform;
            asset.Volumes[0].GetBox(out transform, out scale);
            Assert.Equal("Box", asset.Volumes[0].Name);
            Assert.Equal(new Vector3(1, 2, 3), scale);
            Assert.Equal(Vector3.Up, transform.Translation);
            Assert.Equal(new Vector3(0.5f, 0.2f, 0.1f), asset.Volumes[0].MaterialParams);

            PhysicStaticMeshAsset mesh = asset.StaticMeshes[0];
            Assert.Equal("rock", mesh.Name);
            Assert.Equal(Vector3.UnitZ, mesh.VertexList[2]);
            Assert.Equal(new TriangleVertexIndicesAsset(0, 2, 1), mesh.IndexList[0]);
            Assert.Equal(new Vector3(0.3f, 0.4f, 0.5f), mesh.MaterialParams);
        }

        [Fact]
        public void PrimitiveList_ReadsEachPrimitiveInOrder()
        {
            // Only two readers here: the list reader reads the count bare, and each element
            // carries the primitive reader's position 2.
            PhysicPrimitiveListAsset list = Load<PhysicPrimitiveListAsset>(new[] {
                Of<PhysicPrimitiveListAssetContentReader>(), Of<PhysicPrimitiveAssetContentReader>() }, w =>
            {
                w.Write(2);
                w.Obj(2); Primitive(w, PhysicPrimitiveAsset.Primitive.Sphere, 4, 0, 0);
                w.Obj(2); Primitive(w, PhysicPrimitiveAsset.Primitive.Capsule, 6, 1.5f, 0);
            });

            Matrix transform;
            float radius, length;
            list.PrimitiveList[0].GetSphere(out transform, out radius);
            Assert.Equal(PhysicPrimitiveAsset.Primitive.Sphere, list.PrimitiveList[0].Type);
            Assert.Equal(4f, radius);
            list.PrimitiveList[1].GetCapsule(out transform, out length, out radius);
            Assert.Equal(PhysicPrimitiveAsset.Primitive.Capsule, list.PrimitiveList[1].Type);
            Assert.Equal(new[] { 6f, 1.5f }, new[] { length, radius });
        }

        [Fact]
        public void AnimAsset_ReadsBaseFrameLocatorAndChannels()
        {
            // With a single reader, every field is written bare, in the order the reader takes
            // them: name, duration, frame rate, the base frame's joints, the modified-channel
            // flags, the locator and then the named channels.
            AnimAsset anim = Load<AnimAsset>(new[] { Of<AnimAssetReader>() }, w =>
            {
                w.Write("walk"); w.Write(1000); w.Write(30f);
                w.Write(1); w.Write(Quaternion.Identity); w.Write(Vector3.Up);
                w.Write(2); w.Write(false); w.Write(true);
                // The true is read as a flag before the locator's keyframes. The locator's bone
                // name is not in the data, yet the test expects Locator, so the reader supplies
                // that name.
                w.Write(true); w.Write(1); w.Write(0); w.Write(Quaternion.Identity); w.Write(new Vector3(0, 0, 2));
                // One channel named hip with two keyframes, each written as time, rotation and
                // position.
                w.Write(1); w.Write("hip"); w.Write(2);
                w.Write(0); w.Write(Quaternion.Identity); w.Write(Vector3.Zero);
                w.Write(1000); w.Write(Quaternion.CreateFromYawPitchRoll(1, 0, 0)); w.Write(Vector3.UnitX);
            });

            Assert.Equal("walk", anim.Name);
            Assert.Equal(1000, anim.Duration);
            Assert.Equal(30f, anim.FPS);
            Assert.Equal(Vector3.Up, anim.BaseFrame.PositionJoints[0]);
            Assert.Equal(new[] { false, true }, anim.ModifiedChannels);
            Assert.Equal("Locator", anim.LocatorChannel.Bone);
            Assert.Equal(new Vector3(0, 0, 2), anim.LocatorChannel.Keyframes[0].Position);
            Assert.Equal("hip", anim.Channels[0].Key);
            Keyframe last = anim.Channels[0].Value.Keyframes[1];
            Assert.Equal(1000, last.Time);
            Assert.Equal(Quaternion.CreateFromYawPitchRoll(1, 0, 0), last.Rotation);
            Assert.Equal(Vector3.UnitX, last.Position);
        }

        [Fact]
        public void Skydome_ReadsAndClampsToMinimums()
        {
            SkydomeAsset sky = Load<SkydomeAsset>(new[] { Of<SkydomeAssetReader>() }, w =>
            {
                // Radius 500, height 0, rings 1 and segments 16. The reader raises the height of 0
                // to 0.00001 and the single ring to 2, and keeps the other values as written.
                w.Write(500f); w.Write(0f); w.Write(1); w.Write(16); w.Write("clouds"); w.Write("stars");
            });

            Assert.Equal(500f, sky.Radius);
            Assert.Equal(0.00001f, sky.Height);
            Assert.Equal(2, sky.Rings);
            Assert.Equal(16, sky.Segments);
            Assert.Equal(new[] { "clouds", "stars" }, new[] { sky.Texture1, sky.Texture2 });
        }

        [Fact]
        public void Water_ReadsParamsAndColors()
        {
            WaterAsset water = Load<WaterAsset>(new[] { Of<WaterAssetReader>() }, w =>
            {
                w.Write(0.5f); w.Write(new Vector2(2, 3)); w.Write(new Vector2(0.1f, 0.2f));
                w.Write(0.3f); w.Write(4f); w.Write(1.5f);
                // Colours are written as Vector3 and come back as Color: UnitZ gives Blue (0, 0,
                // 255), UnitY gives Lime (0, 255, 0) and One gives White.
                w.Write(Vector3.UnitZ); w.Write(Vector3.UnitY); w.Write(Vector3.One);
                w.Write(0.6f); w.Write(0.7f); w.Write(0.8f); w.Write(0.9f);
            });

            Assert.Equal(0.5f, water.BumpHeight);
            Assert.Equal(new Vector2(2, 3), water.TextureScale);
            Assert.Equal(new Vector2(0.1f, 0.2f), water.BumpSpeed);
            Assert.Equal(new[] { 0.3f, 4f, 1.5f }, new[] { water.FresnelBias, water.FresnelPower, water.HDRMultiplier });
            Assert.Equal(Color.Blue, water.DeepWaterColor);
            Assert.Equal(Color.Lime, water.ShallowWaterColor);
            Assert.Equal(Color.White, water.ReflectionColor);
            Assert.Equal(new[] { 0.6f, 0.7f, 0.8f, 0.9f },
                new[] { water.ReflectionAmount, water.WaterAmount, water.WaveAmplitude, water.WaveFrequency });
        }

        [Fact]
        public void MD5AnimAndMesh_LoadEmptyAssets()
        {
            // An empty body is enough: both readers return an object without reading any field.
            Assert.NotNull(Load<MD5AnimAsset>(new[] { Of<MD5AnimAssetReader>() }, w => { }));
            Assert.NotNull(Load<MD5MeshAsset>(new[] { Of<MD5MeshAssetReader>() }, w => { }));
        }

        [Fact]
        public void AssetMap2_ReadsLightsZonesAndInstances()
        {
            // Positions: 2 light, 3 light type, 5 string, 10 light list, 11 affect-light list, 12
            // affect light, 13 list of int arrays, 14 int array.
            AssetMap2 map = Load<AssetMap2>(new[] {
                Of<AssetMap2ContentReader>(), Of<ReflectiveReader<Light>>(), Of<EnumReader<LightType>>(),
                Mg("Int32Reader"), Mg("StringReader"), Mg("Vector4Reader"), Mg("Vector3Reader"),
                Mg("Vector2Reader"), Mg("BooleanReader"), Of<ListReader<Light>>(),
                Of<ListReader<AssetMap2.Instance.AffectLight>>(), Of<ReflectiveReader<AssetMap2.Instance.AffectLight>>(),
                Of<ListReader<int[]>>(), Of<ArrayReader<int>>() }, w =>
            {
                // Writes one light through the reflective reader: the type as the enum's int, the
                // name with its reader position, then the vectors, ending with angles (0.5, 1) and
                // the shadow flag set to true.
                Action<LightType, string> light = (type, name) =>
                {
                    w.Obj(2); w.Write((int)type); w.Str(5, name); w.Write(Vector4.One); w.Write(Vector3.Up);
                    w.Write(Vector3.Down); w.Write(new Vector2(1, 10)); w.Write(new Vector2(1, 100));
                    w.Write(new Vector2(0.5f, 1)); w.Write(true);
                };
                w.Write(1);
                // The fill and key lights are written as single objects; the spot light comes in a
                // list with one item.
                light(LightType.Omni, "fill");
                light(LightType.Directional, "key");
                w.Obj(10); w.Write(1); light(LightType.Spot, "spot");

                // Group names and counts. The asserts read this data as a group that holds one
                // empty sub-zone and the one instance that follows.
                w.Write("zone"); w.Write(1); w.Write(1);
                w.Write("sub"); w.Write(0); w.Write(0);
                w.Write("house"); w.Write(Matrix.CreateTranslation(4, 0, 0)); w.Write(new Vector3(2, 2, 2));
                w.Obj(11); w.Write(1); w.Obj(12); w.Str(5, "roof");
                // The instance's light indices: a list of one int array, whose uint count 2 is
                // followed by 3 and 1.
                w.Obj(13); w.Write(1); w.Obj(14); w.Write(2u); w.Write(3); w.Write(1);
            });

            Assert.Equal(LightType.Omni, map.LightFill.Type);
            Assert.Equal("key", map.LightKey.Name);
            Light spot = map.Lights[0];
            Assert.Equal(LightType.Spot, spot.Type);
            Assert.Equal(Vector3.Up, spot.Position);
            Assert.Equal(new Vector2(0.5f, 1), spot.Angles);
            Assert.True(spot.Shadow);
            Assert.Empty(map.GroupZones[0].Zones[0].Instances);
            AssetMap2.Instance house = map.GroupZones[0].Instances[0];
            Assert.Equal("house", house.Name);
            Assert.Equal(new Vector3(4, 0, 0), house.XForm.Translation);
            Assert.Equal(new Vector3(2, 2, 2), house.Scale);
            Assert.Equal("roof", house.Lights[0].Name);
            Assert.Equal(new[] { 3, 1 }, house.Lights[0].LightsIndexSection[0]);
        }
    }

    /// <summary>
    /// Kept apart from AssetReaderTests because loading a texture needs the game's graphics
    /// services. The Graphics collection gives it the same GraphicsFixture as the other graphics
    /// tests.
    /// </summary>
    [Collection("Graphics")]
    public class AssetReaderGraphicsTests : IDisposable
    {
        readonly GraphicsFixture _gfx;
        readonly string _dir = Directory.CreateTempSubdirectory("xnb").FullName;

        public AssetReaderGraphicsTests(GraphicsFixture gfx) { _gfx = gfx; }

        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void CustomFontTexture_ReadsCroppingAndSpriteFont()
        {
            CustomFontTexture font = null;
            // The load goes through the fixture's Run and uses the game's services, so the texture
            // reader can reach the graphics device.
            _gfx.Run(() => font = AssetReaderTests.Load<CustomFontTexture>(_dir, _gfx.Game.Services, new[] {
                Of<CustomFontTextureReader>(), Of<ListReader<Vector2>>(), Mg("Vector2Reader"),
                Mg("SpriteFontReader"), Mg("Texture2DReader"), Of<ListReader<Rectangle>>(), Mg("RectangleReader"),
                Of<ListReader<char>>(), Mg("CharReader"), Of<ListReader<Vector3>>(), Mg("Vector3Reader") }, w =>
            {
                // The cropping list with one Vector2, then the SpriteFont object.
                w.Obj(2); w.Write(1); w.Write(new Vector2(3, 4));
                w.Obj(4);
                // A 1×1 texture in Color format with one mip level, whose 4 data bytes make one
                // white pixel.
                w.Obj(5); w.Write((int)SurfaceFormat.Color); w.Write(1); w.Write(1); w.Write(1);
                w.Write(4); w.Write(new byte[] { 255, 255, 255, 255 });
                // The SpriteFont's glyph rectangle list and cropping rectangle list, each holding
                // one rectangle (0, 0, 1, 1).
                for (int i = 0; i < 2; i++)
                {
                    w.Obj(6); w.Write(1); w.Write(0); w.Write(0); w.Write(1); w.Write(1);
                }
                w.Obj(8); w.Write(1); w.Write('A');
                // Line spacing 12 and character spacing 1, then a kerning list with one entry, and
                // false for no default character.
                w.Write(12); w.Write(1f);
                w.Obj(10); w.Write(1); w.Write(new Vector3(0, 1, 0));
                w.Write(false);
            }));

            Assert.Equal(new Vector2(3, 4), font.Cropping[0]);
            Assert.Equal(new[] { 'A' }, font.SpriteFont.Characters);
            Assert.Equal(12, font.SpriteFont.LineSpacing);
            Assert.Equal(1, font.SpriteFont.Texture.Width);
        }
    }
}
