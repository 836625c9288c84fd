/*
 * Keeps the instances of one section and orders them for drawing. UpdateObjects copies each
 * instance's visibility into Testing and updates only the visible ones. Order sorts the instances
 * by ascending DrawOrder, using this class as the comparer, then hands each instance its sorted
 * position and the four index and material lists to fill through PutSectionIndex. Clear empties
 * all six lists together.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Grx.Data
{
    public class GrxObjectOrder : IComparer<Instance>
    {
        private List<Instance> _objects;
        private List<int> _opaqueOrders;
        private List<int> _opaqueMaterialInfo;
        private List<int> _transOrders;
        private List<int> _transMaterialInfo;

        private List<bool> _testing;
        /// <summary>
        /// One GrxObjectOrder is associated with a section, so they have the same idx.
        /// </summary>
        /// <param name="numObjs">initial capacity of the lists</param>
        public GrxObjectOrder(int numObjs)
        {
            _opaqueOrders = new List<int>(numObjs);
            _opaqueMaterialInfo = new List<int>(numObjs);
            _transOrders = new List<int>(numObjs);
            _transMaterialInfo = new List<int>(numObjs);
            _objects = new List<Instance>(numObjs);
            _testing = new List<bool>(numObjs);
        }
        public void Clear()
        {
            _objects.Clear();
            _opaqueOrders.Clear();
            _opaqueMaterialInfo.Clear();
            _transOrders.Clear();
            _transMaterialInfo.Clear();

            _testing.Clear();
        }
        internal void UpdateObjects(int dtmsec, ref BoundingFrustum _boundingDiscarUpdate)
        {
            int i = 0;
            int v = 0;
            foreach (Instance p in _objects)
            {
                // Testing is written by index, not appended, so it must already hold at least as
                // many entries as Objects, or the List indexer throws ArgumentOutOfRangeException.
                _testing[i] = p.Visible;
                if( _testing[i] == true )
                {
                    v++;
                    p.Update(dtmsec);
                }
                i++;
            }
        }
        /// <summary>
        /// Lower DrawOrder sorts first; e.g. 2 against 5 returns -1.
        /// </summary>
        public int Compare(Instance p1, Instance p2)
        {
            if (p1.DrawOrder < p2.DrawOrder) { return -1; }
            else if (p1.DrawOrder > p2.DrawOrder) { return 1; }
            else return 0;
        }
        public void Order(Vector3 vEyePos)
        {   
            // List.Sort is not stable, so instances with equal DrawOrder may change relative order
            // from one call to the next.
            _objects.Sort(this);
            int idx = 0;
            foreach (Instance p in _objects)
            {
                p.PutSectionIndex(idx, _opaqueOrders, _opaqueMaterialInfo, _transOrders, _transMaterialInfo);
                idx++;
            }
        }
        #region properties
        public List<Instance> Objects { get { return _objects; } }
        public List<int> OpaqueIndexOrders { get { return _opaqueOrders; } }
        public List<int> OpaqueMaterialInfo { get { return _opaqueMaterialInfo; } }
        public List<int> TransIndexOrders { get { return _transOrders; } }
        public List<int> TransMaterialInfo { get { return _transMaterialInfo; } }
        public List<bool> Testing { get { return _testing; } }
        #endregion
    }
}
