/*
 * Loads skeletal animation clips from compiled content into an AnimAsset. AnimAssetReader.Read
 * consumes the stream in one fixed order: a header, the base pose, the per-channel modified flags,
 * an optional locator track, and then one keyframed track per bone. Each track becomes an
 * AnimationChannel holding its Keyframe list. The channels are appended to the asset's Channels
 * list after the asset is constructed, because the constructor only reserves capacity for them.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Grx
{
    /// <summary>
    /// One sample of a track: Time as stored in the stream, with the bone's rotation and position
    /// at that time.
    /// </summary>
    public class Keyframe
    {
        public int Time;
        public Quaternion Rotation;
        public Vector3 Position;

        public Keyframe(int time, Quaternion rotation, Vector3 position)
        {
            Time = time;
            Rotation = rotation;
            Position = position;
        }
    }

    /// <summary>
    /// A named track whose Duration is the clip's duration. Its keyframes are kept in stream order
    /// and are not sorted by Time.
    /// </summary>
    public class AnimationChannel
    {
        private string _bone;
        private int _durationValue;
        private IList<Keyframe> _keyframesValue;

        public AnimationChannel(int duration, string bone, IList<Keyframe> keyframes)
        {
            _bone = bone;
            _durationValue = duration;
            _keyframesValue = keyframes;
        }

        public string Bone { get { return _bone; } set { _bone = value; } }

        public int Duration { get { return _durationValue; } }

        public IList<Keyframe> Keyframes { get { return _keyframesValue; } }
    }

    public class AnimAsset
    {
        /// <summary>
        /// numChannels only sets the initial capacity of Channels; the list starts empty and
        /// AnimAssetReader fills it afterwards.
        /// </summary>
        public AnimAsset(string name, int duration, int numChannels, BaseFrameSkel baseFrame, bool[] bModifiedChannels, AnimationChannel locatorChannel, float fps)
        {
            _animName = name;
            _duration = duration;
            _fps = fps;
            _baseFrame = baseFrame;
            _locatorChannel = locatorChannel;
            _bModifiedChannels = bModifiedChannels;
            _channels = new List<KeyValuePair<string, AnimationChannel>>(numChannels);
        }

        public string Name { get { return _animName; } }
        public int Duration { get { return _duration; } set { _duration = value; } }
        public float FPS { get { return _fps; } set { _fps = value; } }
        /// <summary>
        /// Channels is a list of name-to-channel pairs rather than a dictionary, so duplicate bone
        /// names are kept and stream order is preserved.
        /// </summary>
        public List<KeyValuePair<string, AnimationChannel>> Channels { get { return _channels; } set { _channels = value; } }
        public bool[] ModifiedChannels { get { return _bModifiedChannels; } }
        public BaseFrameSkel BaseFrame { get { return _baseFrame; } set { _baseFrame = value; } }
        public AnimationChannel LocatorChannel { get { return _locatorChannel; } }

        private string _animName;
        private int _duration;
        private float _fps;
        private BaseFrameSkel _baseFrame;
        private bool[] _bModifiedChannels;
        private AnimationChannel _locatorChannel;
        private List<KeyValuePair<string, AnimationChannel>> _channels;
    }

    public class AnimAssetReader : ContentTypeReader<AnimAsset>
    {
        /// <summary>
        /// existingInstance is not used, so every call builds a new asset. Each value is read
        /// purely by position, so this order must match the writer exactly.
        /// </summary>
        protected override AnimAsset Read(ContentReader input, AnimAsset existingInstance)
        {
            string animName = input.ReadString();
            int duration = input.ReadInt32();
            float fps = input.ReadSingle();

            BaseFrameSkel baseFrame = ReadBaseFrame(input);
            bool[] bModifiedChannels = ReadModifiedFlagChannels(input);

            // A false flag means no locator data follows at all, and LocatorChannel stays null.
            bool bHasLocatorChannel = input.ReadBoolean();

            AnimationChannel locatorChannel = null;
            if (bHasLocatorChannel)
            {
                int numKeyLoc = input.ReadInt32();
                List<Keyframe> keyFramesLoc = new List<Keyframe>(numKeyLoc);
                for (int j = 0; j < numKeyLoc; j++)
                {
                    int time = input.ReadInt32();
                    Quaternion rot = input.ReadQuaternion();
                    Vector3 pos = input.ReadVector3();

                    Keyframe keyFrame = new Keyframe(time, rot, pos);
                    keyFramesLoc.Add(keyFrame);
                }

                // The locator track is named Locator and takes the clip duration, like every bone
                // channel.
                locatorChannel = new AnimationChannel(duration, "Locator", keyFramesLoc);
            }


            // Example: a count of 2 followed by tracks for two bones yields two Channels entries,
            // each keyed by the bone name read just before its keyframes.
            int numChannels = input.ReadInt32();
            AnimAsset anim = new AnimAsset(animName, duration, numChannels, baseFrame, bModifiedChannels, locatorChannel, fps);

            for (int i = 0; i < numChannels; i++)
            {
                string boneName = input.ReadString();
                int numKeyframes = input.ReadInt32();
                List<Keyframe> keyFrames = new List<Keyframe>(numKeyframes);
                for (int j = 0; j < numKeyframes; j++)
                {
                    int time = input.ReadInt32();
                    Quaternion rot = input.ReadQuaternion();
                    Vector3 pos = input.ReadVector3();

                    Keyframe keyFrame = new Keyframe(time, rot, pos);
                    keyFrames.Add(keyFrame);
                }

                AnimationChannel channel = new AnimationChannel(duration, boneName, keyFrames);
                anim.Channels.Add(new KeyValuePair<string, AnimationChannel>(boneName, channel));
            }
            return anim;
        }

        /// <summary>
        /// Reads an Int32 count and then that many booleans; a count of 0 gives an empty array.
        /// </summary>
        private bool[] ReadModifiedFlagChannels(ContentReader input)
        {
            int numChannels = input.ReadInt32();
            bool[] mod = new bool[numChannels];
            for (int i = 0; i < numChannels; i++)
            {
                mod[i] = input.ReadBoolean();
            }
            return mod;
        }

        /// <summary>
        /// For each joint the rotation is read before the position. Both are added in step, so
        /// index i in RotateJoints and in PositionJoints refers to the same joint.
        /// </summary>
        private BaseFrameSkel ReadBaseFrame(ContentReader input)
        {
            int numJoints = input.ReadInt32();
            BaseFrameSkel skel = new BaseFrameSkel(numJoints);
            for (int i = 0; i < numJoints; i++)
            {
                Quaternion rot = input.ReadQuaternion();
                Vector3 pos = input.ReadVector3();
                skel.RotateJoints.Add(rot);
                skel.PositionJoints.Add(pos);
            }
            return skel;
        }
    }
}
