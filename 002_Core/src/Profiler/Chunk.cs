/*
 * Times nested named blocks as a tree of chunks. Open starts a chunk under a parent with one open
 * reference; IncReferences and Close bracket each further use, and time accrues only when the
 * count falls back to zero. ResetUpdate zeroes a subtree's times, CheckIntegrity confirms
 * everything was closed, and Write and Dump report the tree as XML or as text lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Core.SceneGraph.Grx;

namespace Core.Profiler
{
    /// <summary>
    /// One node of the profiler's tree: a named block, its time in this frame and its children.
    /// References counts the opens not yet closed; nested reopens are timed from the first open.
    /// </summary>
    public class Chunk
    {
        private string                      _Name;
        private Chunk                       _Parent;
        private int                         _References;
        private float                       _UpdateTime;
        private float                       _OpenTime;
        private Dictionary<string, Chunk>   _Children = new Dictionary<string, Chunk>();

        /// <summary>
        /// Resets every field and drops the children, so one instance can be opened anew.
        /// </summary>
        public void Open(string szName, Chunk parent, float fTime)
        {
            _Name = szName;
            _Parent = parent;
            _References = 0;
            _UpdateTime = 0;
            _Children.Clear();
            IncReferences(fTime);
        }

        public void IncReferences(float fTime)
        {
            // Only the outermost open sets the start: opened at 10, reopened at 12, closed at 15
            // and again at 20 adds 10.
            if (_References == 0)
                _OpenTime = fTime;
            _References++;
        }

        public void Close(float fTime)
        {
            _References--;
            // Time sums over several open–close pairs until ResetUpdate.
            if (_References == 0)
                _UpdateTime += fTime - _OpenTime;
        }

        public void AddChild(Chunk chunk)
        {
            // Dictionary.Add throws if a child of the same name is already present.
            _Children.Add(chunk.Name, chunk);
        }

        public Chunk SeekAncestor(string szName)
        {
            // Starts at the parent, so the chunk itself never matches; the comparison ignores case
            // in the current culture.
            for (Chunk c = _Parent; c != null; c = c._Parent)
            {
                if (c._Name.Equals(szName, StringComparison.CurrentCultureIgnoreCase))
                    return c;
            }
            return null;
        }

        public void ResetUpdate()
        {
            _UpdateTime = 0;
            foreach (Chunk c in _Children.Values)
                c.ResetUpdate();
        }

        /// <summary>
        /// True when this chunk and all below it are closed.
        /// </summary>
        public bool CheckIntegrity()
        {
            if (_References != 0)
                return false;
            foreach (Chunk c in _Children.Values)
            {
                if (!c.CheckIntegrity())
                    return false;
            }
            return true;
        }

        public void Write(ref string szBuffer)
        {
            // The name is XML-escaped and the time is written in the invariant culture, so the
            // decimal separator is a dot; children nest inside the element.
            szBuffer += "<CHUNK name=\"" + System.Security.SecurityElement.Escape(_Name) + "\" time=\"" +
                _UpdateTime.ToString(CultureInfo.InvariantCulture) + "\">";
            foreach (Chunk c in _Children.Values)
                c.Write(ref szBuffer);
            szBuffer += "</CHUNK>";
        }

        /// <summary>
        /// One line per chunk, indented by depth: name, milliseconds and share of fTotalTime.
        /// </summary>
        public void Dump(float fTotalTime, int depth, bool bConsole, ref float fLine)
        {
            // A zero total shows 0% instead of dividing by zero; 2 ms of an 8 ms total shows
            // 25.0%.
            float fPercent = fTotalTime > 0 ? _UpdateTime * 100 / fTotalTime : 0;
            Engine.DrawText(0, depth * 16f, fLine, Microsoft.Xna.Framework.Color.White, 1f, "{0} {1:F3} ms {2:F1}%", _Name, _UpdateTime, fPercent);
            if (bConsole)
                Console.WriteLine("{0}{1} {2:F3} ms {3:F1}%", new string(' ', depth * 2), _Name, _UpdateTime, fPercent);
            // Each chunk takes one 16-pixel line, and its children follow depth-first, indented 16
            // pixels a level on screen and two spaces a level in the console.
            fLine += 16;
            foreach (Chunk c in _Children.Values)
                c.Dump(fTotalTime, depth + 1, bConsole, ref fLine);
        }

        public string Name
        {
            get { return _Name; }
        }

        public Chunk Parent
        {
            get { return _Parent; }
        }

        public int References
        {
            get { return _References; }
        }

        public float UpdateTime
        {
            get { return _UpdateTime; }
        }

        public Dictionary<string, Chunk> Children
        {
            get { return _Children; }
        }
    }
}
