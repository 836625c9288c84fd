using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Build.Assets.Grx
{
    public class Null
    {
        #region private member

        private string _name;
        private Matrix _transform;
        private List<NullParam> _parameters;
        #endregion

        #region constructor
        public Null()
        {
            _parameters = new List<NullParam>();
        }
        #endregion

        #region public interface
        public string Name { get { return _name; } set { _name = value; } }
        public Matrix Transform { get { return _transform; } set { _transform = value; } }
        public List<NullParam> Parameters { get { return _parameters; } set { _parameters = value; } }
        public NullParam SearchParam(string name)
        {
            foreach (NullParam item in _parameters)
                if (item.Name == name)
                    return item;
            return null;
        }
        #endregion
    }

    #region NullReader
    public class NullReader : ContentTypeReader<Null>
    {
        protected override Null Read(ContentReader input, Null existingInstance)
        {
            Null asset = new Null();
            asset.Name = input.ReadString();
            asset.Transform = input.ReadMatrix();
            asset.Parameters = input.ReadObject<List<NullParam>>();
            return asset;
        }
    }
    #endregion
}
