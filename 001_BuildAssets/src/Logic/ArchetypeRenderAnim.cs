/*
 * Describes an archetype's animation setup: channel and custom-bone counts, plus a list of
 * movement clips that each pair an AnimationId with a clip path and an optional speed range.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Logic
{
    public enum AnimationId
    {
        None
    }

    public class ArchetypeRenderAnimMovements
    {
        private AnimationId _id;
        private Vector2 _speedRange;
        private string _path;

        public AnimationId Id { get { return _id; } set { _id = value; } }

        /// <summary>
        /// Optional, so a missing element leaves the range at Vector2.Zero.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public Vector2 SpeedRange { get { return _speedRange; } set { _speedRange = value; } }

        public string Path { get { return _path; } set { _path = value; } }
    }

    public class ArchetypeRenderAnim
    {
        private int _numChannels;
        private int _numCustomBones;
        private List<ArchetypeRenderAnimMovements> _movements;

        public int NumChannels { get { return _numChannels; } set { _numChannels = value; } }
        public int NumCustomBones { get { return _numCustomBones; } set { _numCustomBones = value; } }

        /// <summary>
        /// A linear search that returns the position of the first movement with this id, or -1 when
        /// none matches. If several movements share an id, the later ones are never found.
        /// </summary>
        public int GetIndexMovement(AnimationId id)
        {
            int index = 0;
            foreach (ArchetypeRenderAnimMovements mov in _movements)
            {
                if (mov.Id == id)
                { 
                    return index;
                }
                index++;
            }
            return -1;
        }

        public List<ArchetypeRenderAnimMovements> Movements { get { return _movements; } set { _movements = value; } }
    }
}
