/*
 * Fixed-size stack of objects: GetObject takes the slot at the pointer, clears it and advances,
 * giving default once Size objects are out; ReleaseObject steps back and stores the returned
 * object there.
 */
using System;
using System.Linq;

namespace Core.Collections
{
    public class SmartPool<T>
    {
        int _Size;
        T[] _Objects;

        int _Pointer;

        public SmartPool(int size)
        {
            _Size = size;
            _Objects = new T[_Size];
            _Pointer = 0;
        }
        /// <summary>
        /// The array should hold at least Size entries, because GetObject indexes up to Size - 1
        /// and Size is not changed here.
        /// </summary>
        public void AddObjects(T[] objects)
        {
            _Objects = objects;
        }
        public T GetObject()
        {
            T t = default(T);

            if (_Pointer < _Size)
            {
                t = _Objects[_Pointer];
                _Objects[_Pointer] = default(T);
                ++_Pointer;
            }

            return t;
        }
        /// <summary>
        /// Release object from pool
        /// </summary>
        /// <param name="Object">object given back to the pool</param>
        public void ReleaseObject(T Object)
        {
            if (_Pointer > 0)
            {
                --_Pointer;
                _Objects[_Pointer] = Object;
            }
        }

        public int Size { get { return _Size; } }
    }
}
