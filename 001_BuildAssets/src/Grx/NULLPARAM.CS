using System;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Build.Assets.Grx
{
    public class NullParam
    {
        #region enum NullType
        public enum NullType
        {
            Text,
            Boolean,
            Integer,
            SmallInteger,
            Float
        }
        #endregion

        #region private member

        private string _name;
        private NullType _type;
        private string _value;
        #endregion

        #region public interface
        public string Name { get { return _name; } set { _name = value; } }
        public NullType Type { get { return _type; } set { _type = value; } }
        public string Value { get { return _value; } set { _value = value; } }
        #endregion
    }

    #region NullParamReader
    public class NullParamReader : ContentTypeReader<NullParam>
    {
        protected override NullParam Read(ContentReader input, NullParam existingInstance)
        {
            NullParam asset = new NullParam();
            asset.Name = input.ReadString();
            asset.Type = (NullParam.NullType)input.ReadInt32();
            asset.Value = input.ReadString();
            return asset;
        }
    }
    #endregion
}
