using System;
using System.Collections.Generic;

namespace Core.SceneGraph.Grx.Data
{
    /// <summary>
    /// This class allows to cache and store objects in dictionary.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class ObjectCache<T> where T : IDisposable
    {
        private Dictionary<string, T> m_objects;   //id - object

        public ObjectCache(int capacity)
        {
            m_objects = new Dictionary<string, T>(capacity);
        }

        /// <summary>Clear whole dictionary</summary>
        public void Clear()
        {
            foreach (T item in m_objects.Values)
            {
                item.Dispose();
            }

            m_objects.Clear();
        }

        /// <summary>Clear out only all dictionary objects</summary>
        public void DisposeObjects()
        {
            foreach (T item in m_objects.Values)
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// Tries to add an object with the given key.
        /// </summary>
        /// <returns>True if object has been added to the cache</returns>
        public bool AddObject(string key, T obj)
        {
            if (m_objects.ContainsKey(key))
            {
                return false;
            }
            m_objects.Add(key, obj);
            return true;
        }

        public bool TryGetObject(string key, out T obj)
        {
            return m_objects.TryGetValue(key, out obj);
        }
    }
}
