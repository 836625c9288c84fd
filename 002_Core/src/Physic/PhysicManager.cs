/*
 * Wraps a JigLibX physics system as a single game component whose physics step runs on a worker
 * thread, and holds the level's collision data: heightmaps, static primitives, triangle meshes and
 * floor triangles for height queries. Update waits for the previous step to end, updates the
 * per-frame objects, moves the dynamic floors and then raises a start flag. The worker integrates
 * one step, reports each contact to its objects through the skin-id map and raises the end flag,
 * so the step overlaps the rest of the frame. Load builds heightmaps before primitives and floors,
 * and GetFloor answers height queries from the floor quadtree, the heightmap shapes and the moving
 * floor copies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Core.Physic.PhysicObjects;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using Build.Assets.Geometry;
using Build.Assets.Grx;
using Build.Assets.Logic;
using Build.Assets.Physic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Core.Physic
{
    /// <summary>
    /// Single component that owns the physics system, its worker thread and the level's collision
    /// data; its update and draw order come from CreateInstance.
    /// </summary>
    public class PhysicManager : DrawableGameComponent
    {
        /// <summary>
        /// Set once by CreateInstance; Instance returns null before that.
        /// </summary>
        private static PhysicManager _instance;
        /// <summary>
        /// The level asset from Load; non-null means a level is loaded, so Load does nothing and
        /// Unload acts.
        /// </summary>
        private PhysicAsset _asset;

        /// <summary>
        /// Source floors in local space, as given to AddDynamicFloor; entry i matches entry i of
        /// _dynamicFloors, whose copies UpdateDynamicFloors rewrites from these.
        /// </summary>
        private List<PhysicFloorAsset> _localDynamicFloors;

        // Static objects
        private Quadtree _staticFloors;

        /// <summary>
        /// One entry per floor asset added by AddStaticFloors: its owner, null for the level's own
        /// floors, and the world-space triangles it put into the quadtree, so they can be taken out
        /// again.
        /// </summary>
        private List<KeyValuePair<PhysicMultiObject, List<Triangle>>> _staticFloorsOwners;

        // Dynamic floors
        private List<KeyValuePair<PhysicObject, PhysicFloorAsset>> _dynamicFloors;

        // Static objects
        private List<HeightmapObject> _heightmapsLoaded;
        /// <summary>
        /// Bounds of each loaded heightmap, in the same order as _heightmapsLoaded.
        /// </summary>
        private List<BoundingBox> _heightmapsBoundings;
        /// <summary>
        /// Union of all heightmap bounds; it starts as the default box with both corners at the
        /// origin, so the union always contains the origin.
        /// </summary>
        private BoundingBox _heightmapBoundingBox;

        // Static objects
        private List<PhysicObject> _primitivesLoaded;

        /// <summary>
        /// Physic system
        /// </summary>
        private PhysicsSystem _physicSystem;

        /// <summary>
        /// All phycis objects are storaged here
        /// </summary>
        private List<PhysicObject> _allPhysicObjects;

        /// <summary>
        /// List with the objects that need to be updated
        /// </summary>
        private List<PhysicObject> _updatePhysicObjects;

        /// <summary>
        /// Physic objects by the internal id of their collision skin
        /// </summary>
        private Dictionary<int, PhysicObject> _physicObjectsMap;

        /// <summary>
        /// Exposed through ShowDebugVolumes and ShowDebugStats; no other member of this class reads
        /// them.
        /// </summary>
        private bool _bDebugDrawer;
        private bool _bShowDebugStats;
        
        /// <summary>
        /// Elapsed seconds of the last frame, written by Update before it signals the worker and
        /// used by the worker as the step length.
        /// </summary>
        private float _myTimeSeconds;
        /// <summary>
        /// Handshake with the worker: the end flag is raised when a step finishes and lowered by
        /// Update when it asks for the next one; the exit flag makes the worker return.
        /// </summary>
        private bool _bEndProcess;
        private bool _bExitProcess;

        // Dinamic collisions proccess
        private DynamicCollisionManager _dynamicCollisions;

        /// <summary>
        /// Timers of the physic
        /// </summary>
        private Stopwatch _timer;
        /// <summary>
        /// Handed, together with _timer, to Integrate on every step.
        /// </summary>
        private long[] _myArrayTimer;
        private string[] _myArrayConcept;

        /// <summary>
        /// Thread of the physic;
        /// </summary>
        private Thread _processThread;

        /// <summary>
        /// Raised by Update to request one step; the worker lowers it when that step is done.
        /// </summary>
        private bool _bStartProcess;

        /// <summary>
        /// Sets up a sweep-and-prune collision system with sweep tests, no freezing and one
        /// iteration each for collisions, contacts and penetration relaxation, then starts the
        /// worker, which idles until the first Update.
        /// </summary>
        private PhysicManager(Game game)
            : base(game)
        {
            _bDebugDrawer = false;
            _bShowDebugStats = false;
            _bExitProcess = false;

            _dynamicCollisions = new DynamicCollisionManager();

            _physicSystem = new PhysicsSystem();
            _physicSystem.CollisionSystem = new CollisionSystemSAP();
            _physicSystem.EnableFreezing = false;
            _physicSystem.SolverType = PhysicsSystem.Solver.Normal;
            _physicSystem.CollisionSystem.UseSweepTests = true;
            _physicSystem.NumCollisionIterations = 1;
            _physicSystem.NumContactIterations = 1;
            _physicSystem.NumPenetrationRelaxtionTimesteps = 1;

            _heightmapBoundingBox = new BoundingBox();

            // New collection objects;
            _allPhysicObjects = new List<PhysicObject>(2200);
            _updatePhysicObjects = new List<PhysicObject>(128);
            _physicObjectsMap = new Dictionary<int, PhysicObject>(100);

            _heightmapsLoaded = new List<HeightmapObject>(9);
            _heightmapsBoundings = new List<BoundingBox>(9);

            _primitivesLoaded = new List<PhysicObject>(2200);

            _dynamicFloors = new List<KeyValuePair<PhysicObject, PhysicFloorAsset>>(32);
            _localDynamicFloors = new List<PhysicFloorAsset>(32);

            _staticFloorsOwners = new List<KeyValuePair<PhysicMultiObject, List<Triangle>>>(32);

            // Starts raised so the first Update does not wait for a step that was never requested.
            _bEndProcess = true;
            _bStartProcess = false;

            // Thread Static object generation
            _processThread = new Thread(ThreadPhysicProcess);

            // The thread starts here, so creating the instance also starts the worker loop.
            _processThread.Start();
        }

        /// <summary>
        /// Creates the single instance on the first call; later calls return it unchanged and
        /// ignore all three arguments. Load reads the game through the instance, so this must run
        /// first.
        /// </summary>
        public static PhysicManager CreateInstance(Game game, int order, int debugDrawOrder)
        {
            if (null == _instance)
            {
                _instance = new PhysicManager(game);

                _instance.UpdateOrder = order;
                _instance.DrawOrder = debugDrawOrder;
            }

            return _instance;
        }

        public static PhysicManager Instance
        {
            get { return _instance; }
        }

        public void Clear()
        {
            // First: Finish the main proccess.
            // Setting both flags stops the worker thread and prevents Update from waiting on it
            // again; the step it may be running ends before anything is released.
            _bExitProcess = true;
            // Join blocks until the worker has seen the exit flag and returned; nothing in this
            // class starts the worker again.
            _processThread.Join();
            _bEndProcess = true;
            _dynamicCollisions.Clear();

            // Releases every registered object and empties both lists; heightmaps, floors and the
            // skin-id map are left as they are.
            // A copy is walked, since an object's Clear removes it from the list.
            foreach (PhysicObject obj in _allPhysicObjects.ToArray())
            {
                obj.Clear();
            }

            _allPhysicObjects.Clear();
            _updatePhysicObjects.Clear();
        }

        /// <summary>
        /// Loads the level's physics asset once; a second call before Unload does nothing.
        /// Heightmaps come first because the floor quadtree made by the first AddStaticFloors is
        /// sized from their merged bounds, and the primitives' ignore pairs scan the loaded
        /// heightmaps.
        /// </summary>
        public void Load(string path)
        {
            if (_asset == null)
            {
                _asset = _instance.Game.Content.Load<PhysicAsset>(path);

                // Collects the primitives created below so the dynamic collision manager receives
                // them along with the asset's heightmaps and volumes.
                List<PhysicObject> primitives = new List<PhysicObject>(_asset.Volumes.Count);

                // Heightmaps
                AddHeightmaps(_asset.HeightMaps);

                // Collision primitives
                AddCollisionPrimitives(_asset.Volumes, primitives);

                // Static Floor
                AddStaticFloors(null, _asset.Floors, Matrix.Identity);

                _dynamicCollisions.AddActiveVolumes(_asset.HeightMaps, _asset.Volumes, primitives);
            }
        }

        /// <summary>
        /// Undoes Load: heightmaps, level floors and level primitives go, while objects made by the
        /// Create methods and floors with an owner stay. Does nothing if no level is loaded.
        /// </summary>
        public void Unload()
        {
            if (_asset != null)
            {
                // First unload all heightmaps
                foreach (HeightmapObject hmap in _heightmapsLoaded)
                {
                    hmap.Clear();
                }

                // Heightmaps are removed from the list here, but their skin-id map entries are
                // kept.
                _heightmapsLoaded.Clear();

                // The level's floors, the ones Load added with no owner
                foreach (KeyValuePair<PhysicMultiObject, List<Triangle>> floors in _staticFloorsOwners)
                {
                    if (floors.Key == null)
                        _staticFloors.Remove(floors.Value);
                }
                _staticFloorsOwners.RemoveAll(floors => floors.Key == null);

                // Then the primitives
                foreach (PhysicObject prim in _primitivesLoaded)
                {
                    // Each primitive is released and removed from both object lists, so updates
                    // and lookups no longer see it.
                    prim.Clear();
                    _allPhysicObjects.Remove(prim);
                    _updatePhysicObjects.Remove(prim);
                }

                _heightmapsBoundings.Clear();
                _primitivesLoaded.Clear();


                // The floor quadtree keeps the bounds it was built with; a later Load inserts into
                // the same tree.
                _asset = null;
                // Back to the default box, so the next Load merges bounds starting from the origin
                // again.
                _heightmapBoundingBox = new BoundingBox();
            }
        }


        /// <summary>
        /// Creates a physic object based on the asstes recived.
        /// </summary>
        /// <param name="id">Objetc id</param>
        /// <param name="aPhysic">Physic information from the archetype</param>
        /// <param name="physicInfo">Physic generated asset from the tools</param>
        /// <param name="transform">World transform</param>
        /// <param name="position">World position</param>
        /// <param name="name"> Object name</param>
        /// <returns>The physic object created, null if the creation fails</returns>
        public PhysicMultiObject CreatePhysicObject(int id, bool bCreateDummyIfNull, ArchetypePhysic aPhysic, PhysicAsset physicInfo, Matrix transform, Vector3 position, string name, bool bDynamic)
        {
            // With volumes, a multi-object is built from the asset; without them a unit box is
            // created only when bCreateDummyIfNull is set, and otherwise null is returned. aPhysic
            // is read on both paths that create an object.
            if (physicInfo != null && physicInfo.Volumes.Count > 0)
            {
                PhysicMultiObject phyObj = new PhysicMultiObject(id, aPhysic.GroupCollision, aPhysic.IgnoreGroupCollision, physicInfo, transform, position, bDynamic);
                // Ignore pairs are set up before the object is registered, so the scan in
                // AddIgnoreGroups does not meet the object itself.
                AddIgnoreGroups(phyObj, aPhysic.IgnoreGroupCollision);
                AddPhysicObject(phyObj);
                return phyObj;
            }
            else
            {
                if (bCreateDummyIfNull)
                {
                    // A one-volume asset: a box with extents 1, 1, 1, material (0, 1, 1) and no
                    // offset from the object.
                    PhysicAsset dummy = new PhysicAsset();

                    // Create a dumby box
                    PhysicPrimitiveAsset box = new PhysicPrimitiveAsset();

                    box.Type = PhysicPrimitiveAsset.Primitive.Box;
                    box.Name = "Box_Body";
                    box.Distance1 = 1.0f;
                    box.Distance2 = 1.0f;
                    box.Distance3 = 1.0f;
                    box.MaterialParams = new Vector3(0.0f, 1.0f, 1.0f);
                    box.Transform = Matrix.Identity;

                    dummy.Volumes.Add(box);

                    PhysicMultiObject phyObj = new PhysicMultiObject(id, aPhysic.GroupCollision, aPhysic.IgnoreGroupCollision, dummy, transform, position, bDynamic);

                    AddIgnoreGroups(phyObj, aPhysic.IgnoreGroupCollision);
                    AddPhysicObject(phyObj);
                    // Only this path turns gravity on; the asset path leaves it as
                    // PhysicMultiObject set it.
                    phyObj.Body.ApplyGravity = true;
                    return phyObj;

                }

                return null;
            }
        }

        /// <summary>
        /// Creates a physic object based on the asstes recived.
        /// </summary>
        /// <param name="id">Objetc id</param>
        /// <param name="aPhysic">Physic information from the archetype</param>
        /// <param name="size">Box size</param>
        /// <param name="material">Material parameters</param>
        /// <param name="transform">World transform</param>
        /// <param name="position">World position</param>
        /// <param name="name">Inspectors name for the object</param>
        /// <returns></returns>
        public PhysicMultiObject CreateDummyPhysicObject(int id, ArchetypePhysic aPhysic, Vector3 size, Vector3 material, Matrix transform, Vector3 position, String name)
        {
            // Builds an asset with one box of the given extents and material and creates a
            // non-dynamic multi-object with gravity on; unlike CreatePhysicObject it never returns
            // null.
            PhysicAsset dummy = new PhysicAsset();

            // Create a dumby box
            PhysicPrimitiveAsset box = new PhysicPrimitiveAsset();

            box.Type = PhysicPrimitiveAsset.Primitive.Box;
            box.Name = "Box_Body";
            box.Distance1 = size.X;
            box.Distance2 = size.Y;
            box.Distance3 = size.Z;
            box.MaterialParams = material;
            box.Transform = Matrix.Identity;

            dummy.Volumes.Add(box);

            PhysicMultiObject phyObj = new PhysicMultiObject(id, aPhysic.GroupCollision, aPhysic.IgnoreGroupCollision, dummy, transform, position, false);
            AddIgnoreGroups(phyObj, aPhysic.IgnoreGroupCollision);
            AddPhysicObject(phyObj);
            phyObj.Body.ApplyGravity = true;

            return phyObj;
        }

        /// <summary>
        /// Creates a helicopter physic object based on the asstes recived.
        /// </summary>
        /// <param name="id">Objetc id</param>
        /// <param name="aPhysic">Physic information from the archetype</param>
        /// <param name="physicInfo">Physic generated asset from the tools</param>
        /// <param name="transform">World transform</param>
        /// <param name="position">World position</param>
        /// <returns></returns>
        public PhysicHelicopter CreateHelicopter(int id, ArchetypePhysic aPhysic, PhysicAsset physicInfo, Matrix transform, Vector3 position)
        {
            // Returns null when the asset is missing or has no volumes; otherwise the object gets
            // its ignore pairs before it is registered.
            if (physicInfo != null && physicInfo.Volumes.Count > 0)
            {
                PhysicHelicopter phyObj = new PhysicHelicopter(id, aPhysic.GroupCollision, aPhysic.IgnoreGroupCollision, physicInfo, transform, position);
                AddIgnoreGroups(phyObj, aPhysic.IgnoreGroupCollision);
                AddPhysicObject(phyObj);
                return phyObj;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a plane physic object based on the asstes recived.
        /// </summary>
        /// <param name="id">Objetc id</param>
        /// <param name="aPhysic">Physic information from the archetype</param>
        /// <param name="physicInfo">Physic generated asset from the tools</param>
        /// <param name="transform">World transform</param>
        /// <param name="position">World position</param>
        /// <returns></returns>
        public PhysicPlane CreatePlane(int id, ArchetypePhysic aPhysic, PhysicAsset physicInfo, Matrix transform, Vector3 position)
        {
            // Same rules as CreateHelicopter: null without volumes, ignore pairs before
            // registration.
            if (physicInfo != null && physicInfo.Volumes.Count > 0)
            {
                PhysicPlane phyObj = new PhysicPlane(id, aPhysic.GroupCollision, aPhysic.IgnoreGroupCollision, physicInfo, transform, position);
                AddIgnoreGroups(phyObj, aPhysic.IgnoreGroupCollision);
                AddPhysicObject(phyObj);
                return phyObj;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a ship physic object based on the asstes recived.
        /// </summary>
        /// <param name="id">Objetc id</param>
        /// <param name="aPhysic">Physic information from the archetype</param>
        /// <param name="physicInfo">Physic generated asset from the tools</param>
        /// <param name="transform">World transform</param>
        /// <param name="position">World position</param>
        /// <returns></returns>
        public ShipObject CreateShip(int id, ArchetypePhysic aPhysic, PhysicAsset physicInfo, Matrix transform, Vector3 position)
        {
            // Same rules as CreateHelicopter: null without volumes, ignore pairs before
            // registration.
            if (physicInfo != null && physicInfo.Volumes.Count > 0)
            {
                ShipObject phyObj = new ShipObject(id, aPhysic.GroupCollision, aPhysic.IgnoreGroupCollision, physicInfo, transform, position);
                AddIgnoreGroups(phyObj, aPhysic.IgnoreGroupCollision);
                AddPhysicObject(phyObj);
                return phyObj;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sets up ignore pairs both ways between a new object and everything already registered:
        /// the newcomer ignores each item whose group shares a bit with iIgnoreGroup, and each item
        /// whose ignore mask shares a bit with the newcomer's group ignores the newcomer. For the
        /// newcomer side the parameter is used, not pobj.IgnoreGroupCollision. Example: a Character
        /// newcomer is ignored by a heightmap whose ignore mask includes Character.
        /// </summary>
        internal void AddIgnoreGroups(PhysicObject pobj, ArchetypePhysic.PhysicGroup iIgnoreGroup)
        {
            int myGroup = pobj.GroupCollision;

            // All
            foreach (PhysicObject item in _allPhysicObjects)
            {
                // Only active items are ignored by the newcomer; inactive ones, such as level
                // primitives, still collide with it.
                if (item.Body.IsActive)
                {
                    int itemgroup = item.GroupCollision;
                    if ((itemgroup & (int)iIgnoreGroup) != 0)
                    {
                        pobj.AddIgnoreSkin(item);
                    }
                }

                int itemIgroup = item.IgnoreGroupCollision;
                if ((myGroup & itemIgroup) != 0)
                {
                    item.AddIgnoreSkin(pobj);
                }
            }

            // Heightmaps have their own list and are set inactive when added, so they are checked
            // without the active test.
            foreach (HeightmapObject item in _heightmapsLoaded)
            {
                // All
                int itemgroup = item.GroupCollision;
                if ((itemgroup & (int)iIgnoreGroup) != 0)
                {
                    pobj.AddIgnoreSkin(item);
                }

                int itemIgroup = item.IgnoreGroupCollision;
                if ((myGroup & itemIgroup) != 0)
                {
                    item.AddIgnoreSkin(pobj);
                }
            }
        }

        /// <summary>
        /// Undoes the pairs of AddIgnoreGroups in both directions, using the object's own ignore
        /// mask and with no active test, so every item matching the masks is visited.
        /// </summary>
        internal void RemoveIgnoreGroups(PhysicObject pobj)
        {
            // All
            foreach (PhysicObject item in _allPhysicObjects)
            {
                int itemgroup = item.GroupCollision;
                if ((itemgroup & pobj.IgnoreGroupCollision) != 0)
                {
                    pobj.RemoveIgnoreSkin(item);
                }

                int myGroup = pobj.GroupCollision;

                int itemIgroup = item.IgnoreGroupCollision;
                if ((myGroup & itemIgroup) != 0)
                {
                    item.RemoveIgnoreSkin(pobj);
                }
            }

            foreach (HeightmapObject item in _heightmapsLoaded)
            {
                // All
                int itemgroup = item.GroupCollision;
                if ((itemgroup & pobj.IgnoreGroupCollision) != 0)
                {
                    pobj.RemoveIgnoreSkin(item);
                }

                int itemIgroup = item.IgnoreGroupCollision;
                int myGroup = pobj.GroupCollision;
                if ((myGroup & itemIgroup) != 0)
                {
                    item.RemoveIgnoreSkin(pobj);
                }
            }

        }

        /// <summary>
        /// Builds a mesh from a model name at the identity transform; it ignores active Box,
        /// Chains, Plane and StaticMesh items already registered, then is registered itself.
        /// </summary>
        public TriangleMeshObject CreateStaticMesh(int id, ArchetypePhysic.PhysicGroup iGroup, ArchetypePhysic.PhysicGroup iIgnoreGroup, String model, Vector3 material)
        {
            TriangleMeshObject tri = new TriangleMeshObject(id, iGroup, iIgnoreGroup, model, Matrix.Identity, material);
            AddIgnoreGroups(tri, ArchetypePhysic.PhysicGroup.Box | ArchetypePhysic.PhysicGroup.Chains | ArchetypePhysic.PhysicGroup.Plane | ArchetypePhysic.PhysicGroup.StaticMesh);
            AddPhysicObject(tri);
            return tri;
        }

        /// <summary>
        /// Builds a mesh from a tool asset with the given transform and the asset's material; no
        /// ignore pairs are set up on this path.
        /// </summary>
        public TriangleMeshObject CreateStaticMesh(int id, ArchetypePhysic.PhysicGroup iGroup, ArchetypePhysic.PhysicGroup iIgnoreGroup, Matrix matrix, PhysicStaticMeshAsset smesh)
        {
            TriangleMeshObject tri = new TriangleMeshObject(id, iGroup, iIgnoreGroup, smesh, matrix, smesh.MaterialParams);
            AddPhysicObject(tri);
            return tri;
        }

        /// <summary>
        /// Creates a ChainObject from the count, distance, parent and position with id 0; it is
        /// returned without being registered here.
        /// </summary>
        internal ChainObject CreateChain(int num, ArchetypePhysic.PhysicGroup iGroup, ArchetypePhysic.PhysicGroup iIgnoreGroup, PhysicObject parent, float fDistance, Vector3 position)
        {
            return new ChainObject(0, iGroup, iIgnoreGroup, fDistance, num, parent, position, false);
        }

        /// <summary>
        /// Adds heightmaps, primitives and static meshes from another asset on top of the level;
        /// matrix is applied only to the static meshes, and these primitives are not handed to the
        /// dynamic collision manager.
        /// </summary>
        public void CreateFromPhysicInfo(PhysicAsset physicInfo, Matrix matrix)
        {
            // Heightmaps
            AddHeightmaps(physicInfo.HeightMaps);

            // Collision primitives
            AddCollisionPrimitives(physicInfo.Volumes, null);

            // Static meshes
            AddStaticMesh(physicInfo.StaticMeshes, matrix);
        }

        /// <summary>
        /// Registers a floor that moves with an object: the copy is paired with the object, and the
        /// original stays as the local-space source that UpdateDynamicFloors transforms into the
        /// copy on every Update. Both lists grow together, keeping their indices matched.
        /// </summary>
        public void AddDynamicFloor(PhysicObject id, PhysicFloorAsset floor)
        {
            PhysicFloorAsset newFloor = new PhysicFloorAsset(floor.FloorTriangles.Count, floor.Bounds);

            // Copy triangles
            foreach (Triangle t in floor.FloorTriangles)
            {
                Triangle newTriangle = new Triangle();
                newTriangle.Vertex[0] = t.Vertex[0];
                newTriangle.Vertex[1] = t.Vertex[1];
                newTriangle.Vertex[2] = t.Vertex[2];
                newTriangle.Plane = t.Plane;
                newFloor.FloorTriangles.Add(newTriangle);
            }
            _dynamicFloors.Add(new KeyValuePair<PhysicObject, PhysicFloorAsset>(id, newFloor));
            _localDynamicFloors.Add(floor);
        }

        /// <summary>
        /// Transforms each floor's triangles into world space, inserts them into the quadtree and
        /// records them under their owner so RemoveFloors or Unload can take them out. The quadtree
        /// is created on the first call, spanning the merged heightmap bounds at that moment.
        /// </summary>
        internal void AddStaticFloors(PhysicMultiObject id, List<PhysicFloorAsset> list, Matrix transform)
        {
            if (_staticFloors == null)
            {
                BoundingBox bbox;
                GetHeightmapBoundingBox(out bbox);
                _staticFloors = new Quadtree(bbox.Min, bbox.Max, 5);
            }

            foreach (PhysicFloorAsset item in list)
            {
                List<Triangle> triList = new List<Triangle>(8);

                foreach (Triangle t in item.FloorTriangles)
                {
                    Triangle newTriangle = new Triangle();
                    newTriangle.Vertex[0] = Vector3.Transform(t.Vertex[0], transform);
                    newTriangle.Vertex[1] = Vector3.Transform(t.Vertex[1], transform);
                    newTriangle.Vertex[2] = Vector3.Transform(t.Vertex[2], transform);
                    // The plane goes through the same matrix so it stays aligned with the moved
                    // vertices.
                    newTriangle.Plane = Plane.Transform(t.Plane, transform);
                    _staticFloors.Insert(newTriangle);
                    triList.Add(newTriangle);
                }

                _staticFloorsOwners.Add(new KeyValuePair<PhysicMultiObject, List<Triangle>>(id, triList));
            }
        }

        /// <summary>
        /// Removers all the container floors from the physic manager.
        /// </summary>
        /// <param name="id"> Physic id</param>
        public void RemoveFloors(PhysicMultiObject id)
        {
            // Remove dynamic
            for (int i = 0; i < _dynamicFloors.Count; i++)
            {
                // Every dynamic floor belonging to the object is removed.
                if (_dynamicFloors[i].Key.Equals(id))
                {
                    _dynamicFloors.RemoveAt(i);
                    // The two dynamic lists are parallel, so the same index is removed from both.
                    _localDynamicFloors.RemoveAt(i);
                    // Steps back so the entry that moved into slot i is checked as well.
                    i--;
                }
            }

            // Remove static
            for (int i = 0; i < _staticFloorsOwners.Count; i++)
            {
                // The owner has one entry per floor asset; each leaves the quadtree and the list.
                if (id.Equals(_staticFloorsOwners[i].Key))
                {
                    _staticFloors.Remove(_staticFloorsOwners[i].Value);
                    _staticFloorsOwners.RemoveAt(i);
                    // Steps back so the entry that moved into slot i is checked as well.
                    i--;
                }
            }
        }

        /// <summary>
        /// Rewrites each copy in _dynamicFloors from its local source with the owning object's
        /// current transform, so floor queries see where the object ended up after the last step.
        /// Called from Update before the next step is requested.
        /// </summary>
        private void UpdateDynamicFloors()
        {
            int index = 0;
            foreach (PhysicFloorAsset floor in _localDynamicFloors)
            {
                // Update this floor.
                KeyValuePair<PhysicObject, PhysicFloorAsset> kFloor = _dynamicFloors[index];

                Matrix mat;
                // The owner's current world transform; GetXForm writes it into mat.
                kFloor.Key.GetXForm(out mat);
                int tri = 0;
                foreach (Triangle t in floor.FloorTriangles)
                {
                    // Updates its plane
                    Plane newPlane = Plane.Transform(t.Plane, mat);
                    _dynamicFloors[index].Value.FloorTriangles[tri].Plane = newPlane;

                    // Update its vertices
                    int vert = 0;
                    for (int i = 0; i < t.Vertex.Length; i++)
                    {
                        Vector3 vec;
                        Vector3.Transform(ref t.Vertex[i], ref mat, out vec);
                        _dynamicFloors[index].Value.FloorTriangles[tri].Vertex[vert] = vec;
                        vert++;
                    }

                    tri++;
                }

                index++;
            }
        }

        /// <summary>
        /// Gets the object with that id.
        /// </summary>
        /// <param name="id">ID to search for</param>
        /// <returns>The pyhisc object passed by id</returns>
        public PhysicObject GetObjectById(int id)
        {
            // Linear scan that returns the first object with the id, or null; level primitives all
            // use -1, so -1 finds the first object registered with that id.
            foreach (PhysicObject obj in _allPhysicObjects)
            {
                if (obj.Id == id)
                {
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// Sees for a floor and gets its height
        /// </summary>
        /// <param name="pos">Position from the object</param>
        /// <param name="fSnapDistance">Max snap distance allowed</param>
        /// <param name="search">Static or Dynamic</param>
        /// <returns>The floor heigh from the given position</returns>
        public float? GetFloor(Vector3 pos, float fSnapDistance, FloorSearch search, out Vector3 vNormal)
        {
            // Asks the static and dynamic sources as FloorSearch allows, then picks: a dynamic hit
            // wins over a static one, either alone is returned with its normal, and null with a
            // zero normal means no floor lies within fSnapDistance of pos.Y.
            float? outval = null; // Result floor value
            float? dynResult = null; // Result floor value
            Vector3 staticNormal = Vector3.Zero; // Normal from static
            Vector3 dynamicNormal = Vector3.Zero; // Normal from dynamic

            // Get how in case, we mustn't search any if we only will search for dynamic floors.
            if (search != FloorSearch.DynamicFloor)
            {
                outval = GetStaticFloor(ref pos, fSnapDistance, out staticNormal);
            }

            // Get how in case, we mustn't search any if we only will search for static floors.
            if (search != FloorSearch.StaticFloor)
            {
                dynResult = GetDynamicFloor(ref pos, fSnapDistance, out dynamicNormal);
            }

            if (outval.HasValue && dynResult.HasValue)
            {
                // The dynamic floor wins
                vNormal = dynamicNormal;
                return dynResult;
            }

            if (outval.HasValue)
            {
                vNormal = staticNormal;
                return outval;
            }

            if (dynResult.HasValue)
            {
                vNormal = dynamicNormal;
                return dynResult;
            }

            vNormal = Vector3.Zero;
            return null;
        }

        /// <summary>
        /// Looks up floor triangles under pos in the quadtree by X and Z, takes the plane height
        /// closest to pos.Y among those that contain pos in X and Z, and keeps it if nearer than
        /// fSnapDistance; only when that fails are the heightmaps asked.
        /// </summary>
        private float? GetStaticFloor(ref Vector3 pos, float fSnapDistance, out Vector3 vNormal)
        {
            float? outval = null;
            vNormal = Vector3.Zero;
            // First the static ones

            if (_staticFloors != null)
            {
                Vector2 vec = new Vector2(pos.X, pos.Z);
                List<Triangle> tris = _staticFloors.Test(ref vec);
                if (tris != null)
                {
                    // Starts at float.MaxValue so the first containing triangle always wins the
                    // comparison, and so the snap test fails when no triangle contains pos.
                    float dist = float.MaxValue;
                    foreach (Triangle t in tris)
                    {
                        if (PointInTriangle(ref pos, ref t.Vertex[0], ref t.Vertex[1], ref t.Vertex[2]))
                        {
                            // Solves the plane equation Nx*x + Ny*y + Nz*z + D = 0 for y at pos;
                            // with normal (0, 1, 0) and D = -5 the height is 5.
                            float newDist = (-t.Plane.Normal.X * pos.X - t.Plane.Normal.Z * pos.Z - t.Plane.D) / t.Plane.Normal.Y;
                            if (System.Math.Abs(newDist - pos.Y) < System.Math.Abs(dist - pos.Y))
                            {
                                vNormal = t.Plane.Normal;
                                dist = newDist;
                            }
                        }
                    }


                    // Snap to the floor
                    if (System.Math.Abs(dist - pos.Y) < fSnapDistance)
                    {
                        outval = dist;
                    }
                }

                // Now the heightmaps;
                if (outval == null)
                {
                    // Only the first heightmap whose X-Z bounds contain pos is asked; the loop
                    // ends there even when its height is outside the snap range.
                    foreach (HeightmapObject hmap in _heightmapsLoaded)
                    {
                        Heightmap hmShape = hmap.Skin.GetPrimitiveLocal(0) as Heightmap;
                        if (pos.X >= hmShape.Min.X && pos.Z >= hmShape.Min.Z &&
                            pos.X <= hmShape.Max.X && pos.Z <= hmShape.Max.Z)
                        {
                            float height = 0.0f;
                            // Fills both the height and the normal at pos.
                            hmShape.GetHeightAndNormal(ref height, ref vNormal, pos);

                            // Like the triangle path: the height of the floor, within the snap
                            // distance.
                            if (System.Math.Abs(height - pos.Y) < fSnapDistance)
                            {
                                outval = height;
                            }
                            break;
                        }
                    }
                }
            }
            return outval;

        }
        /// <summary>
        /// Same plane-height search as the static path, run over every moving floor copy with no
        /// spatial index; the returned normal is always straight up, whatever the triangle's plane.
        /// </summary>
        private float? GetDynamicFloor(ref Vector3 pos, float fSnapDistance, out Vector3 vNormal)
        {
            float? outval = null;

            // Analyze all the dinamic centers.
            float dist = float.MaxValue;
            foreach (KeyValuePair<PhysicObject, PhysicFloorAsset> floor in _dynamicFloors)
            {
                foreach (Triangle t in floor.Value.FloorTriangles)
                {
                    if (PointInTriangle(ref pos, ref t.Vertex[0], ref t.Vertex[1], ref t.Vertex[2]))
                    {
                        float newDist = (-t.Plane.Normal.X * pos.X - t.Plane.Normal.Z * pos.Z - t.Plane.D) / t.Plane.Normal.Y;
                        if (System.Math.Abs(newDist - pos.Y) < System.Math.Abs(dist - pos.Y))
                        {
                            dist = newDist;
                        }
                    }

                }
            }

            // Snap to the floor
            if (System.Math.Abs(dist - pos.Y) < fSnapDistance)
            {
                outval = dist;
            }

            vNormal = Vector3.UnitY;
            return outval;
        }

        public bool ShowDebugVolumes
        {
            get { return _bDebugDrawer; }
            set { _bDebugDrawer = value; }
        }

        public bool ShowDebugStats
        {
            get { return _bShowDebugStats; }
            set { _bShowDebugStats = value; }
        }

        /// <summary>
        /// True while no step is running: after construction, after each step and after Clear;
        /// false from Update's request until the worker finishes.
        /// </summary>
        public bool ProcessHasEnd
        {
            get { return _bEndProcess; }
        }

        /// <summary>
        /// Makes the worker return after any step it is running and stops Update from waiting;
        /// unlike Clear it neither joins the thread nor releases objects.
        /// </summary>
        public void AbortProcess()
        {
            _bExitProcess = true;
        }

        /// <summary>
        /// Waits for the previous step, then with the worker idle updates the per-frame objects and
        /// moving floors and requests the next step with this frame's elapsed time; that step runs
        /// while other components update and draw.
        /// </summary>
        public override void Update(GameTime time)
        {
            // Spins, yielding with Sleep(0), until the previous step is done or the worker has
            // been told to exit.
            while (!_bEndProcess && !_bExitProcess)
            {
                Thread.Sleep(0);
            }

            _myTimeSeconds = (float)time.ElapsedGameTime.TotalSeconds;

            foreach (PhysicObject obj in _updatePhysicObjects)
            {
                obj.Update();
            }

            UpdateDynamicFloors();

            // The end flag is lowered before the start flag is raised; in the other order a quick
            // step could raise the end flag before Update lowered it, and the next Update would
            // wait forever.
            _bEndProcess = false;
            _bStartProcess = true;

            base.Update(time);
        }

        /// <summary>
        /// Only calls the base Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        private void ThreadPhysicProcess()
        {
            // Pins the worker to hardware thread 3 before entering its loop.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

            while (true)
            {
                // The worker runs one step per start signal and then raises the end flag, which
                // releases the wait in Update; it spins with Sleep(0) between signals. The start
                // flag is lowered first, so a request Update makes once it sees the end flag stays.
                if (_bStartProcess)
                {
                    PhysicProcess();
                    _bStartProcess = false;
                    _bEndProcess = true;
                }

                // Checked after the step, so a step already requested still runs before the worker
                // returns.
                if (_bExitProcess)
                {
                    return;
                }

                Thread.Sleep(0);
            }
        }

        /// <summary>
        /// Runs on the worker: the dynamic collision manager updates first, then JigLibX integrates
        /// one step of _myTimeSeconds, and the contacts of that step are passed on to the objects.
        /// </summary>
        private void PhysicProcess()
        {
            //Integrate the other objects
            _dynamicCollisions.Update();

            _physicSystem.Integrate(_myTimeSeconds, _timer, _myArrayConcept, _myArrayTimer);

            NotifiCollisions();
        }

        /// <summary>
        /// Calls to this method are compiled only when the DEBUG symbol is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void _DrawPhysicFloors()
        {
            List<Triangle> floors = new List<Triangle>(8192);
            foreach (Triangle t in floors)
            {
            }
        }

        public void AddCollisionNofiticationHeightmap(PhysicObject _physicObj)
        {
            CollisionSkin skin = _physicObj.Skin;

            foreach (HeightmapObject item in _heightmapsLoaded)
            {
            }
        }

        //
        // Heightmaps
        //
        public void GetHeightmapBoundingBox(out BoundingBox bbox)
        {
            // Union of all loaded heightmap bounds, including the origin; the default box when
            // none is loaded.
            bbox = _heightmapBoundingBox;
        }

        /// <summary>
        /// Valid indices for the indexed heightmap getters run from 0 up to one below this count.
        /// </summary>
        public int GetNumHeightMaps()
        {
            return _heightmapsLoaded.Count;
        }

        public bool GetHeightmapBoundingBox(int i, out BoundingBox bbox)
        {
            // Throws when i is out of range.
            bbox = _heightmapsBoundings[i];
            return true;
        }

        /// <summary>
        /// Returns an empty string when i is at or past the count; a negative i still throws from
        /// the list indexer.
        /// </summary>
        public string GetHeightmapName(int i)
        {
            if (i < _heightmapsLoaded.Count)
            {
                return _heightmapsLoaded[i].Name;
            }

            return String.Empty;
        }

        internal PhysicsSystem PhysicSystem
        {
            get { return _physicSystem; }
            set { _physicSystem = value; }
        }

        internal DynamicCollisionManager DynamicColiision
        {
            get { return _dynamicCollisions; }
        }

        /// <summary>
        /// Every object joins _allPhysicObjects; only objects whose group lacks the Box bit are
        /// updated each frame and mapped by skin id, so only those receive collision reports. A
        /// duplicate skin id throws from the dictionary.
        /// </summary>
        internal void AddPhysicObject(PhysicObject obj)
        {
            _allPhysicObjects.Add(obj);
            if ((obj.GroupCollision & (int)ArchetypePhysic.PhysicGroup.Box) == 0)
            {
                _updatePhysicObjects.Add(obj);
                // Moving objects switch on the collision of the level primitives around them.
                if (!obj.Body.Immovable)
                {
                    _dynamicCollisions.AddDynamicObject(obj, 0.0f);
                }
                _physicObjectsMap.Add(obj.Skin.InternalID, obj);
            }
        }

        /// <summary>
        /// Undoes AddPhysicObject and the ignore pairs; a null object is ignored.
        /// </summary>
        internal void RemoveObject(PhysicObject obj)
        {
            if (obj != null)
            {
                RemoveIgnoreGroups(obj);
                _physicObjectsMap.Remove(obj.Skin.InternalID);
                _allPhysicObjects.Remove(obj);

                if ((obj.GroupCollision & (int)ArchetypePhysic.PhysicGroup.Box) == 0)
                {
                    _updatePhysicObjects.Remove(obj);
                }
            }
        }

        /// <summary>
        /// Turns each level volume into an immovable, inactive body in the Box group with an empty
        /// ignore mask and ActiveCollisions set; the material's first component is zeroed. The
        /// volume matrix is split into a rotation with translation cleared and a separate position.
        /// These bodies join _allPhysicObjects and _primitivesLoaded without AddPhysicObject, so
        /// they get no skin-id entry and no dynamic registration.
        /// </summary>
        private void AddCollisionPrimitives(List<PhysicPrimitiveAsset> volumes, List<PhysicObject> primitives)
        {
            Vector3 boxSize = Vector3.Zero;
            Matrix matrix = Matrix.Identity;
            ArchetypePhysic.PhysicGroup iGroup = ArchetypePhysic.PhysicGroup.Box;
            ArchetypePhysic.PhysicGroup iIgnroe = ArchetypePhysic.PhysicGroup.None;

            foreach (PhysicPrimitiveAsset volume in volumes)
            {
                Vector3 material = volume.MaterialParams;
                material.X = 0.0f;
                switch (volume.Type)
                {
                    case PhysicPrimitiveAsset.Primitive.Box:
                        volume.GetBox(out matrix, out boxSize);
                        Matrix bxTransform = matrix;
                        bxTransform.Translation = Vector3.Zero;
                        BoxObject boxO = new BoxObject(-1, iGroup, iIgnroe, boxSize, bxTransform, matrix.Translation, material, 10000.0f);
                        boxO.Body.Immovable = true;
                        boxO.Body.SetInactive();
                        boxO.Body.ActiveCollisions = true;
                        boxO.Body.ApplyGravity = false;
                        // With an empty ignore mask the primitive ignores nothing; only items
                        // whose ignore mask contains Box start ignoring it.
                        AddIgnoreGroups(boxO, iIgnroe);

                        _allPhysicObjects.Add(boxO);

                        if ((boxO.GroupCollision & (int)ArchetypePhysic.PhysicGroup.Box) == 0)
                        {
                            _updatePhysicObjects.Add(boxO);
                        }

                        _primitivesLoaded.Add(boxO);

                        if (primitives != null)
                        {
                            primitives.Add(boxO);
                        }
                        break;
                    case PhysicPrimitiveAsset.Primitive.Capsule:
                        float length = 0.0f, radio = 0.0f;
                        volume.GetCapsule(out matrix, out length, out radio);
                        Matrix capMat = matrix;
                        capMat.Translation = Vector3.Zero;
                        CapsuleObject capO = new CapsuleObject(-1, iGroup, iIgnroe, radio, length, capMat, matrix.Translation, material);
                        capO.Body.Immovable = true;
                        capO.Body.ApplyGravity = false;
                        capO.Body.SetInactive();
                        capO.Body.ActiveCollisions = true;
                        AddIgnoreGroups(capO, iIgnroe);

                        _allPhysicObjects.Add(capO);

                        if ((capO.GroupCollision & (int)ArchetypePhysic.PhysicGroup.Box) == 0)
                        {
                            _updatePhysicObjects.Add(capO);
                        }

                        _primitivesLoaded.Add(capO);

                        if (primitives != null)
                        {
                            primitives.Add(capO);
                        }
                        break;
                    case PhysicPrimitiveAsset.Primitive.Sphere:
                        float radious = 0.0f;
                        volume.GetSphere(out matrix, out radious);
                        Matrix spTransform = matrix;
                        spTransform.Translation = Vector3.Zero;
                        SphereObject spO = new SphereObject(-1, iGroup, iIgnroe, radious, spTransform, matrix.Translation, material, PrimitiveProperties.MassTypeEnum.Density, 10.0f);
                        spO.Body.Immovable = true;
                        spO.Body.ApplyGravity = false;
                        spO.Body.SetInactive();
                        spO.Body.ActiveCollisions = true;
                        AddIgnoreGroups(spO, iIgnroe);

                        _allPhysicObjects.Add(spO);

                        if ((spO.GroupCollision & (int)ArchetypePhysic.PhysicGroup.Box) == 0)
                        {
                            _updatePhysicObjects.Add(spO);
                        }

                        _primitivesLoaded.Add(spO);

                        if (primitives != null)
                        {
                            primitives.Add(spO);
                        }
                        break;
                    case PhysicPrimitiveAsset.Primitive.Cylinder:
                        float height = 0.0f, radius = 0.0f;
                        volume.GetCylinder(out matrix, out height, out radius);
                        Matrix cyTransform = matrix;
                        cyTransform.Translation = Vector3.Zero;
                        CylinderObject cyO = new CylinderObject(-1, iGroup, iIgnroe, radius, height, cyTransform, matrix.Translation, material);
                        cyO.Body.Immovable = true;
                        cyO.Body.ApplyGravity = false;
                        cyO.Body.SetInactive();
                        cyO.Body.ActiveCollisions = true;
                        AddIgnoreGroups(cyO, iIgnroe);

                        _allPhysicObjects.Add(cyO);

                        if ((cyO.GroupCollision & (int)ArchetypePhysic.PhysicGroup.Box) == 0)
                        {
                            _updatePhysicObjects.Add(cyO);
                        }

                        _primitivesLoaded.Add(cyO);

                        if (primitives != null)
                        {
                            primitives.Add(cyO);
                        }
                        break;
                    // Other primitive types are skipped without error.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each static mesh is created with the same transform, in the StaticMesh group, with the
        /// ignore mask Box, Chains, Plane and StaticMesh.
        /// </summary>
        private void AddStaticMesh(List<PhysicStaticMeshAsset> smeshes, Matrix matrix)
        {
            foreach (PhysicStaticMeshAsset m in smeshes)
            {
                CreateStaticMesh(-1, ArchetypePhysic.PhysicGroup.StaticMesh, ArchetypePhysic.PhysicGroup.Box | ArchetypePhysic.PhysicGroup.Chains | ArchetypePhysic.PhysicGroup.Plane | ArchetypePhysic.PhysicGroup.StaticMesh, matrix, m);
            }
        }

        /// <summary>
        /// Creates one immovable, inactive heightmap per asset, in the Character group and ignoring
        /// Character and StaticMesh, and maps it by skin id so its contacts are reported. Its
        /// bounds are kept by index and merged into the overall box.
        /// </summary>
        private void AddHeightmaps(List<PhysicHeightMapAsset> heightmaps)
        {
            // Create heightmaps
            foreach (PhysicHeightMapAsset hmap in heightmaps)
            {
                string propName = String.Empty;
                HeightmapObject hm = new HeightmapObject(-1, ArchetypePhysic.PhysicGroup.Character, ArchetypePhysic.PhysicGroup.Character | ArchetypePhysic.PhysicGroup.StaticMesh, base.Game, hmap, propName, Vector3.Zero);

                AddIgnoreGroups(hm, ArchetypePhysic.PhysicGroup.Box | ArchetypePhysic.PhysicGroup.Chains | ArchetypePhysic.PhysicGroup.Plane);
                hm.Immovable = true;
                hm.Body.SetInactive();

                _heightmapsLoaded.Add(hm);
                _heightmapsBoundings.Add(hmap.BoundingBox);
                _physicObjectsMap.Add(hm.Skin.InternalID, hm);

                _heightmapBoundingBox = BoundingBox.CreateMerged(_heightmapBoundingBox, hmap.BoundingBox);
            }
        }

        /// <summary>
        /// Turns each contact of the last step into a report for both objects; a skin missing from
        /// the map gives null for that side and no report to it. The depth is the largest initial
        /// penetration, never below 0: points with 0.02 and 0.05 give 0.05. Body 1 gets the
        /// direction negated and the primitive indices swapped.
        /// </summary>
        private void NotifiCollisions()
        {
            // Notify collision
            foreach (CollisionInfo col in _physicSystem.Collisions)
            {
                PhysicObject p1, p2;
                _physicObjectsMap.TryGetValue(col.SkinInfo.Skin0.InternalID, out p1);
                _physicObjectsMap.TryGetValue(col.SkinInfo.Skin1.InternalID, out p2);

                float dist = 0.0f;
                for (int i = 0; i < col.NumCollPts; i++)
                {
                    if (col.PointInfo[i].Info.InitialPenetration > dist)
                    {
                        dist = col.PointInfo[i].Info.InitialPenetration;
                    }
                }

                if (p1 != null)
                {
                    // Only the position of the first contact point is passed.
                    p1.AddCollision(p2, ref col.PointInfo[0].Position, col.DirToBody0, col.SkinInfo.IndexPrim0, col.SkinInfo.IndexPrim1, 0.0f, dist);
                }

                if (p2 != null)
                {
                    p2.AddCollision(p1, ref col.PointInfo[0].Position, -col.DirToBody0, col.SkinInfo.IndexPrim1, col.SkinInfo.IndexPrim0, 0.0f, dist);
                }
            }
        }

        #region Math

        /// <summary>
        /// Loads a model through the game's content manager.
        /// </summary>
        internal Model LoadModel(String model)
        {
            return base.Game.Content.Load<Model>(model);
        }

        /// <summary>
        /// Area of the triangle projected onto the X-Z plane, half the absolute cross product of
        /// two edges; for (2, 0), (0, 2) and (0, 0) in X and Z it is 0.5 * |2*2 - 0*0| = 2.
        /// </summary>
        static private float TriangleArea(ref Vector3 pointOne, ref Vector3 pointTwo, ref Vector3 pointThree)
        {
            float x1 = pointOne.X - pointThree.X;
            float y1 = pointOne.Z - pointThree.Z;
            float x2 = pointTwo.X - pointThree.X;
            float y2 = pointTwo.Z - pointThree.Z;

            return (.5f * System.Math.Abs(x1 * y2 - y1 * x2));
        }

        /// <summary>
        /// Barycentric test in the X-Z plane, ignoring Y; edges count as inside. For a = (0, 0), b
        /// = (2, 0), c = (0, 2) and p = (0.5, 0.5): dot00 = 4, dot11 = 4, dot01 = 0, dot02 = 1,
        /// dot12 = 1, so u = v = 0.25 and p is inside. A triangle with no X-Z area makes denom
        /// infinite, u or v becomes NaN or infinite, and the test fails.
        /// </summary>
        static private bool PointInTriangle(ref Vector3 p, ref Vector3 a, ref Vector3 b, ref Vector3 c)
        {
            Vector2 v0 = new Vector2(c.X, c.Z) - new Vector2(a.X, a.Z);
            Vector2 v1 = new Vector2(b.X, b.Z) - new Vector2(a.X, a.Z);
            Vector2 v2 = new Vector2(p.X, p.Z) - new Vector2(a.X, a.Z);

            float dot00 = Vector2.Dot(v0, v0);
            float dot01 = Vector2.Dot(v0, v1);
            float dot02 = Vector2.Dot(v0, v2);
            float dot11 = Vector2.Dot(v1, v1);
            float dot12 = Vector2.Dot(v1, v2);

            float denom = 1.0f / (dot00 * dot11 - dot01 * dot01);
            float u = (dot11 * dot02 - dot01 * dot12) * denom;
            float v = (dot00 * dot12 - dot01 * dot02) * denom;

            return (u >= 0) && (v >= 0) && (u + v <= 1);
        }

        #endregion

        #region Enums

        /// <summary>
        /// Chooses which sources GetFloor asks; with Both, a dynamic hit is preferred over a static
        /// one.
        /// </summary>
        public enum FloorSearch
        {
            StaticFloor,
            DynamicFloor,
            Both
        }

        #endregion
    }
}
