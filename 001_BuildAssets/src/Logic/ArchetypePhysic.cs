/*
 * Records which physics collision group an archetype belongs to and which groups it ignores,
 * serialized as readable names instead of bit values. Two integer bit masks hold the state. The
 * public properties expose the masks as PhysicGroup flags and are excluded from serialization. The
 * content serializer instead reads and writes two private string properties, which convert between
 * comma-separated names and bits.
 */
using System;

using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Logic
{
    public class ArchetypePhysic
    {
        /// <summary>
        /// Entry j must be the name of flag 1 &lt;&lt; j, because GroupCollisionName turns an index
        /// straight into a bit. A new group therefore needs its flag and its name at the same
        /// position.
        /// </summary>
        private static string[] PhysicGroupNames =
        {
            PhysicGroup.Islands             .ToString(),
            PhysicGroup.StaticMesh          .ToString(),
            PhysicGroup.StaticProp          .ToString(),
            PhysicGroup.DynamicProp         .ToString(),
            PhysicGroup.Ship                .ToString(),
            PhysicGroup.Helicopter          .ToString(),
            PhysicGroup.Plane               .ToString(),
            PhysicGroup.Chains              .ToString(),
            PhysicGroup.Human               .ToString(),
            PhysicGroup.Cargo               .ToString(),
            PhysicGroup.DestroyPiece        .ToString(),
            PhysicGroup.Box                 .ToString(),
            PhysicGroup.Character           .ToString(),
            PhysicGroup.Water               .ToString(),
            PhysicGroup.DroppedObject       .ToString(),
            PhysicGroup.StaticIgnore        .ToString(),
            PhysicGroup.PlayerObject        .ToString(),
            PhysicGroup.HelicopterObject    .ToString()
        };

        [Flags]
        public enum PhysicGroup
        {
            None            = 0,
            Islands         = 1,
            StaticMesh      = 1 << 1,
            StaticProp      = 1 << 2,
            DynamicProp     = 1 << 3,
            Ship            = 1 << 4,
            Helicopter      = 1 << 5,
            Plane           = 1 << 6,
            Chains          = 1 << 7,
            Human           = 1 << 8,
            Cargo           = 1 << 9,
            DestroyPiece    = 1 << 10,
            Box             = 1 << 11,
            Character       = 1 << 12,
            Water           = 1 << 13,
            DroppedObject   = 1 << 14,
            StaticIgnore    = 1 << 15,
            PlayerObject    = 1 << 16,
            HelicopterObject= 1 << 17,
            /// <summary>
            /// A composite of six groups with value 1111; it has no entry in PhysicGroupNames.
            /// </summary>
            IgnoreStaticMesh= Islands | StaticMesh | StaticProp | Ship | Plane | DestroyPiece,
        }

        [ContentSerializerIgnore]
        public PhysicGroup GroupCollision
        {
            get { return (PhysicGroup)_group; }
        }

        [ContentSerializerIgnore]
        public PhysicGroup IgnoreGroupCollision
        {
            get { return (PhysicGroup)_ignoreGroups; }
        }

        /// <summary>
        /// Getter example: a mask of 17 (Islands | Ship) gives "Islands,Ship". In the setter, an
        /// empty string clears the mask. Otherwise each comma-separated name is parsed
        /// case-insensitively and ORed in, so a composite such as IgnoreStaticMesh sets all six of
        /// its bits. An unknown name makes Enum.Parse throw.
        /// </summary>
        [ContentSerializer]
        private string IgnoreCollisionNames
        {
            get
            {
                string names = string.Empty;

                for (int j = 0; j < PhysicGroupNames.Length; ++j)
                {
                    if ((_ignoreGroups & (int)Enum.Parse(typeof(PhysicGroup), PhysicGroupNames[j], true)) != 0)
                        names += PhysicGroupNames[j] + ',';
                }

                return names.TrimEnd(',');
            }
            set
            {
                _ignoreGroups = 0;
                if (value != string.Empty)
                {
                    string[] groups = value.Split(',');
                    foreach (string group in groups)
                    {
                        int flag = (int)Enum.Parse(typeof(PhysicGroup), group, true);
                        _ignoreGroups |= flag;
                    }
                }
            }
        }

        /// <summary>
        /// Holds one group only. The getter names the lowest set bit, and the setter stores the
        /// single bit found by a case-insensitive match. A name with no match leaves the group
        /// unchanged, while an empty string sets it to 0.
        /// </summary>
        [ContentSerializer]
        private string GroupCollisionName
        {
            get
            {
                string name = string.Empty;
                for (int j = 0; j < PhysicGroupNames.Length; ++j)
                {
                    int flag = 1 << j;

                    if ((_group & flag) != 0)
                    { 
                        name = PhysicGroupNames[j];
                        break;
                    }
                }

                return name;
            }
            set
            {
                if (value != string.Empty)
                {
                    for (int j = 0; j < PhysicGroupNames.Length; ++j)
                    {
                        if (string.Compare(PhysicGroupNames[j], value, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _group = 1 << j;
                            break;
                        }
                    }
                }
                else
                {
                    _group = 0;
                }
            }
        }

        private int _ignoreGroups;
        private int _group;
    }
}
