using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Grx
{
    #region Nulls
    public class Nulls
    {
        private List<Null> _nulls;

        #region constructor
        public Nulls() { _nulls = new List<Null>(); }
        public Nulls(int count) { _nulls = new List<Null>(count); }
        #endregion

        public List<Null> ListNulls { get { return _nulls; } set { _nulls = value; } }
        public Null GetNull(string name)
        {
            foreach (Null item in _nulls)
                if (string.Compare(item.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return item;

            return null;
        }    
    }
    #endregion

    #region NullsReader
    public class NullsReader : ContentTypeReader<Nulls>
    {
        protected override Nulls Read(ContentReader input, Nulls existingInstance)
        {
            Nulls asset = new Nulls();
            asset.ListNulls = input.ReadObject<List<Null>>();
            return asset;
        }
    }
    #endregion
}
