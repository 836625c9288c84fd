using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace Build.Assets.Grx
{
    #region CustomFontTexture
    public class CustomFontTexture
    {
        #region private member

        private SpriteFont _spriteFont;   
        private List<Vector2> _cropping;
        #endregion

        #region Cropping
        public List<Vector2> Cropping { get { return _cropping; } set { _cropping = value; } }
        #endregion

        #region SpriteFont
        public SpriteFont SpriteFont { get { return _spriteFont; } set { _spriteFont = value; } }
        #endregion
    }
    #endregion

    #region CustomFontTextureReader
    public class CustomFontTextureReader : ContentTypeReader<CustomFontTexture>
    {
        protected override CustomFontTexture Read(ContentReader input, CustomFontTexture existingInstance)
        {
            CustomFontTexture asset = new CustomFontTexture();
            asset.Cropping = input.ReadObject<List<Vector2>>();
            asset.SpriteFont = input.ReadObject<SpriteFont>();
            return asset;
        }
    }
    #endregion
}
