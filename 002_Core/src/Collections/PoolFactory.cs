/*
 * Keeps one pool per class ID, taking the ID from the type's GetClassID method and finding it
 * again by the type's short name. CreatePool<T> must run before RequestElement<T> or
 * RequestClassID<T> can succeed. Two maps share the work: type name to ID, and ID to pool.
 */
using System.Collections.Generic;
using System;
using System.Reflection;

namespace Core.Collections
{
    public class PoolFactory
    {
        private Dictionary<int, IPool> _PoolMap;
        private Dictionary<string, int> _KeyMap;
        

        public PoolFactory()
        {
            _PoolMap = new Dictionary<int, IPool>();
            _KeyMap = new Dictionary<string, int>();
        }

        public void CreatePool<T>(int nSize) where T: class, new()
        {
            Type tType = typeof(T);
            // GetMethod with only a name finds public members. Invoke with no target and no
            // arguments needs GetClassID to be static and parameterless. A type without that
            // method gets no pool.
            MethodInfo tInfOper = tType.GetMethod("GetClassID");
            if (tInfOper != null)
            {
                int nID = (int) tInfOper.Invoke(null, null); 
                // A second CreatePool for an ID already present is ignored, so the first pool and
                // its size are kept.
                if (!_PoolMap.ContainsKey(nID))
                {
                    var tPool = new Pool<T>(nSize);
                    _PoolMap.Add(nID, tPool);
                    _KeyMap.Add(tType.Name, nID);
                }
            }
        }

        public T RequestElement<T>() where T: class, new()
        {
            // Stays null when no pool was created under T's name.
            T rv = null;
            Type tType = typeof(T);
            if (_KeyMap.ContainsKey(tType.Name))
            {
                int nID = _KeyMap[tType.Name];
                if (_PoolMap.ContainsKey(nID))
                {
                    Pool<T> tPool = _PoolMap[nID] as Pool<T>;
                    rv = tPool.RequestElement();
                }
            }

            return rv;
        }

        public int RequestClassID<T>() where T : class, new()
        {
            // -1 marks a type that has no pool.
            int nRv = -1;
            Type tType = typeof(T);
            if (_KeyMap.ContainsKey(tType.Name))
            {
                nRv = _KeyMap[tType.Name];
              
            }

            return nRv;
        }


        public void Reset()
        {
            foreach (var item in _PoolMap)
            {
                IPool tPool = item.Value;
                tPool.Reset();
            }

        }

    }
}
