using System;
using System.Collections.Generic;
using Core.Physic.PhysicObjects;

using Microsoft.Xna.Framework;

using Build.Assets.Physic;

namespace Core.Physic
{
    /// <summary>
    /// Clase que se encarga de activar o desactivar la collision en los
    /// objetos dinámicos.
    /// Activa la colisión de los objectos cuando entran dentro de los volumenes
    /// Estos grupos de volumenes pueden generarse de dos maneras:
    ///  - A mano dentro del editor
    ///  - De forma automática tomando como recipientes los HEIGHTMAPS del escenario.
    /// </summary>
    class DynamicCollisionManager
    {
        #region DynamicItemClass
        /// <summary>
        /// One entry per moving object whose position is tested against the volumes each Update.
        /// </summary>
        class DynamicItem
        {
            public PhysicObject PhyObj;
            public float Radius;
            /// <summary>
            /// Indices into _vols that this object is currently counted inside, so entering or
            /// leaving a volume changes the counters only once.
            /// </summary>
            public List<int> InsideOf = new List<int>(9);
        }
        #endregion

        List<DynamicItem> _items;
        List<BoundingBox> _vols;

        /// <summary>
        /// _physics, _activeReferences and _activeVols are indexed by volume, in the same order as
        /// _vols.
        /// </summary>
        List<List<PhysicObject>> _physics;
        /// <summary>
        /// Per volume, one counter per primitive: how many tracked objects are inside that volume
        /// now. Collision is on while the counter is above zero.
        /// </summary>
        List<int[]> _activeReferences;
        bool[] _activeVols;

        #region Inits

        /// <summary>
        /// Constructor
        /// </summary>
        internal DynamicCollisionManager()
        {
            _items = new List<DynamicItem>(8);
            _vols = new List<BoundingBox>(9);
        }
        #endregion

        internal void Clear()
        {
            // Any later call that uses _items or _vols needs the constructor to run again first.
            _items = null;
            _vols = null;
        }

        /// <summary>
        /// Metodo que se encarga de rellenar la lista de volumenes dinamicos, tomando
        /// como referencia los Heightmaps existentes en la zona.
        /// 
        /// Recolecta una lista de los objetos que estan dentro del color.
        /// </summary>
        /// <param name="heightmaps"></param>
        /// <param name="volumes"></param>
        /// <param name="primitives"></param>
        internal void AddActiveVolumes(List<PhysicHeightMapAsset> heightmaps,
                                        List<PhysicPrimitiveAsset> volumes,
                                        List<PhysicObject> primitives)
        {
            // The volumes of an earlier level go, and with them what the objects were inside.
            _vols.Clear();
            foreach (DynamicItem item in _items)
                item.InsideOf.Clear();

            // Añadimos los volumenes de los heightmaps
            _physics = new List<List<PhysicObject>>(heightmaps.Count);
            // Filled only after the primitives have been sorted into volumes, because each array's
            // length is the final count of that volume's primitives.
            _activeReferences = new List<int[]>(heightmaps.Count);

            _activeVols = new bool[heightmaps.Count];

            // idx is never advanced, so only the first entry of _activeVols is written here.
            int idx = 0;
            foreach (PhysicHeightMapAsset heightMapData in heightmaps)
            {
                BoundingBox volHM = heightMapData.BoundingBox;
                // The volume is stretched to the full float range in Y, so containment depends
                // only on the X and Z footprint of the heightmap.
                volHM.Min = new Vector3(volHM.Min.X, float.MinValue, volHM.Min.Z);
                volHM.Max = new Vector3(volHM.Max.X, float.MaxValue, volHM.Max.Z);

                _vols.Add(volHM);

                _physics.Add(new List<PhysicObject>(128));

                _activeVols[idx] = false;
            }

            // Buscamos qué objetos están dentro de los volumenes para
            // poder activar o desactivar su colisión
            int cnt = 0;

            // primitives holds one object per volume of a known type, in the order of volumes.
            foreach (PhysicObject primitive in primitives)
            {
                ContainmentType contType;
                bool added = false;
                BoundingSphere bounSph = BoundingSphere.CreateFromBoundingBox(primitive.Body.CollisionSkin.WorldBoundingBox);
                for (int i = 0; i < _vols.Count; i++)
                {
                    // A sphere around the primitive's world box is used, so a primitive touching a
                    // volume's corner can count as inside.
                    _vols[i].Contains(ref bounSph, out contType);
                    if (contType != ContainmentType.Disjoint)
                    {
                        // New grow of volume taking the first primitive one
                        _physics[i].Add(primitive);

                        // The volume grows to take in the primitive, and later primitives are
                        // tested against the grown box, so the result depends on the order of the
                        // primitives.
                        _vols[i] = BoundingBox.CreateMerged(_vols[i], primitive.Body.CollisionSkin.WorldBoundingBox);
                        added = true;
                        cnt++;
                    }
                }

                // A primitive can be added to several overlapping volumes, and it then has one
                // counter in each.
                if (!added)
                {
                    // Aunque no lo cubra ningún volumen... 
                    // lo añadimos al volumen más cercano

                    int nearestVol = -1;
                    float nearestDist = float.MaxValue;
                    for (int v = 0; v < _vols.Count; v++)
                    {
                        // The centre of the box on the ground plane.
                        Vector3 center = (_vols[v].Max + _vols[v].Min) * 0.5f;
                        center.Y = 0.0f;
                        float dist = Vector3.DistanceSquared(center, bounSph.Center);
                        if (dist < nearestDist)
                        {
                            nearestDist = dist;
                            nearestVol = v;
                        }
                    }
                    // nearestVol stays -1 only when there are no volumes, and then the primitive is
                    // left untracked.
                    if (nearestVol != -1)
                    {
                        _physics[nearestVol].Add(primitive);

                        _vols[nearestVol] = BoundingBox.CreateMerged(_vols[nearestVol], primitive.Body.CollisionSkin.WorldBoundingBox);
                    }
                }
            }

            // Configuración inicial OPCIONAL .... 
            // se puede configurar el estado inicial los objetos en los volumenes
            for (int i = 0; i < _physics.Count; i++)
            {
                // Every tracked primitive starts with collision off and a counter of zero, so it
                // switches on only when an object enters its volume.
                _activeReferences.Add(new int[_physics[i].Count]);
                for (int p = 0; p < _activeReferences[i].Length; p++)
                {
                    _physics[i][p].ActiveCollision = false;
                    _activeReferences[i][p] = 0;
                }
            }
        }

        /// <summary>
        /// Añade un objeto de la lista
        /// </summary>
        /// <param name="pobj"></param>
        /// <param name="radius"></param>
        internal void AddDynamicObject(PhysicObject pobj, float radius)
        {
            DynamicItem d = new DynamicItem();
            d.PhyObj = pobj;
            // Radius is the size of the sphere placed at the object's position to test it against
            // the volumes.
            d.Radius = radius;

            _items.Add(d);
        }

        /// <summary>
        /// Quita un objeto de la lista
        /// </summary>
        /// <param name="pobj"></param>
        internal void RemoveDynamicObject(PhysicObject pobj)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                // Matches by Id and removes only the first match. The volume counters this object
                // raised are not lowered here.
                if (_items[i].PhyObj.Id == pobj.Id)
                {
                    _items.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Método que se encarga de comprobar si los objetos dentro de la 
        /// lista se han posicionado dentro de algún volumen.
        /// 
        /// Activa la colisión de los objetos que entren dentro de ese volumen
        /// Y la desactiva de los que están dentro pero salen del mismo.
        /// </summary>
        internal void Update()
        {
            ContainmentType type;
            int cntVols = _vols.Count;
            {
                BoundingSphere sphere;
                for (int i = 0; i < _items.Count; i++)
                {
                    DynamicItem item = _items[i];

                    // Objects whose own collision is off are skipped, so their InsideOf lists and
                    // the counters stay as they were.
                    if (item.PhyObj.ActiveCollision)
                    {
                        Vector3 posObj = item.PhyObj.Position;

                        for (int vol = 0; vol < cntVols; vol++)
                        {
                            sphere = new BoundingSphere(posObj, item.Radius);
                            _vols[vol].Contains(ref sphere, out type);

                            if (type != ContainmentType.Disjoint)
                            {
                                // Esta incluido
                                if (!item.InsideOf.Contains(vol))
                                {
                                    item.InsideOf.Add(vol);
                                    int max = _activeReferences[vol].Length;
                                    for (int j = 0; j < max; j++)
                                    {
                                        // Collision is switched on only on the change from 0 to 1,
                                        // so a second object in the same volume changes nothing.
                                        if (_activeReferences[vol][j] == 0)
                                        {
                                            _physics[vol][j].ActiveCollision = true;
                                        }
                                        _activeReferences[vol][j]++;
                                    }
                                }
                            }
                            else
                            {
                                // No esta incluido
                                if ((item.InsideOf.Count > 0) && item.InsideOf.Remove(vol))
                                {
                                    // si ha dejado de estar incluido
                                    int max = _activeReferences[vol].Length;
                                    for (int j = 0; j < max; j++)
                                    {
                                        _activeReferences[vol][j]--;
                                        // Collision is switched off only when the last object
                                        // inside the volume leaves, and no other volume holding
                                        // the primitive has one inside.
                                        if (_activeReferences[vol][j] == 0 && !ActiveInOtherVolume(_physics[vol][j]))
                                        {
                                            _physics[vol][j].ActiveCollision = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tells if a volume holding the primitive still counts an object inside.
        /// </summary>
        bool ActiveInOtherVolume(PhysicObject primitive)
        {
            for (int vol = 0; vol < _physics.Count; vol++)
            {
                int p = _physics[vol].IndexOf(primitive);
                if (p != -1 && _activeReferences[vol][p] > 0)
                    return true;
            }
            return false;
        }
    }
}
