/*
 * Per-scene counts of objects, vertices and faces, which Clear resets to zero together.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Scene
{
    struct Stats
    {
        public int m_numObjects;
        public int m_numVertices;
        public int m_numFaces;
        
        public void Clear()
        {
            m_numObjects = 0;
            m_numVertices = 0;
            m_numFaces = 0;
        }    
    }
}
