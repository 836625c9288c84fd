using System.Collections.Generic;
using System.Linq;

namespace Core.Collections
{
    /// <summary>
    /// Elements are never removed; Reset only rewinds the pointer, so the same instances get handed
    /// out again.
    /// </summary>
    public class Pool<T> : IPool where T : new()
    {
        int _Pointer;
        int _ReallocCounter;
        int _Size;
        int _Grow;
        List<T> _Elements;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nSize">initial objects to instanciate in the pool</param>
        public Pool(int nSize)
        {
            _Pointer = 0;
            _ReallocCounter = 0;
            _Size = nSize;
            _Grow = nSize;
            _Elements = new List<T>(_Size);
            Allocate(_Size);            
        }
        // implements IPool interface
        void IPool.Reset()
        {
            _Pointer = 0;
        }
        int IPool.GetEffectiveSize()
        {
            return _Pointer;
        }
        int IPool.GetReallocCount()
        {
            return _ReallocCounter;
        }
        #region methods
        /// <summary>
        /// This method allow get an added element, and in case that pool level is not enough,
        /// pool will grow the number of the elements, from initial size + adding other size.
        /// </summary>
        /// <returns>the next free element</returns>
        public T RequestElement()
        {
            // check to see if it's needed to realloc
            if (_Pointer >= _Elements.Capacity )
            {
                // Each growth adds the starting size, e.g. 10 gives 10, 20, 30 elements.
                _Elements.Capacity += _Grow;
                Allocate(_Grow);
                _ReallocCounter++;
            }

            return _Elements[_Pointer++];
        }
        /// <summary>
        /// Allocate n elements in pool
        /// </summary>
        /// <param name="nElements">number of elements to add</param>
        protected void Allocate(int nElements)
        {
            for (uint i = 0; i < nElements; ++i)
            {
                // For value types default(T) is not null, so those are stored as default values;
                // reference types get a new T.
                T tobject = (default(T) != null) ? default(T) : new T();
                _Elements.Add(tobject);
            }
        }
        #endregion
    }
}
