using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Grx.Fonts
{
    /// <summary>
    /// Stores the information necessary to draw text on the screen.
    /// </summary>
    internal struct Text
    {
        /// <summary>
        /// The StringBuilder is stored by reference, so edits made before Draw show up in the text
        /// that gets drawn.
        /// </summary>
        public StringBuilder Str;    //text
        public float X;  //Screen x position
        public float Y;  //Screen y position
        public float Scale; //x scale for the font, 1.0f default
        /// <summary>
        /// -1 means left justified, 0 centred, 1 right justified.
        /// </summary>
        public float OriginX; //center x value, -1.0f for left justified, 0.0f for middle, 1.0f for right
        public Color TextColor;   //text color

        public Text(float x, float y, StringBuilder text, float fScale, float originX, Color c )
        {
            Str = text;
            X = x;
            Y = y;
            Scale = fScale;
            OriginX = originX;
            TextColor = c;
        }
    }
    /// <summary>
    /// This class allows to draw text that will be stacked to be renderer when it is required.
    /// </summary>
    internal class ScreenText
    {
        /// <summary>
        /// Each font id has a list of texts queued this frame.
        /// </summary>
        private Dictionary<int, List<Text>> m_deferredTexts;  //Font id - List [Text]

        public ScreenText()
        {
            m_deferredTexts = new Dictionary<int, List<Text>>(4);
        }

        /// <summary>Registers the font id as a container of deferred texts to be drawn</summary>
        public void RegisterFont(int id)
        {
            // Registering the same id twice throws.
            if (m_deferredTexts.ContainsKey(id))
            {
                throw new Exception("Already registered font in ScreenText manager");
            }

            m_deferredTexts.Add(id, new List<Text>(16));
        }

        /// <summary>
        /// Draws text to scene (wraps the text as texture to be 
        /// rendered during core render routine)
        /// </summary>
        public void DrawText(int id, float x, float y, StringBuilder text, float fScale, float originX, Color color)
        {
            List<Text> texts;
            if (m_deferredTexts.TryGetValue(id, out texts))
            {
                Text t = new Text(x, y, text, fScale, originX, color);
                texts.Add(t);

                return;
            }

            // Drawing with an unregistered font id throws.
            throw new Exception("Font not registered");
        }
        public void BeginDraw()
        {

        }
        /// <summary>
        /// Fonts with no queued text still get a BeginDraw and EndDraw pair.
        /// </summary>
        public void Draw(TextureFonts fonts)
        {
            foreach (KeyValuePair<int, List<Text>> pair in m_deferredTexts)
            {
                fonts.BeginDraw(pair.Key);
                foreach (Text t in pair.Value)
                {
                    fonts.DrawText(t.X, t.Y, t.Str, t.Scale, t.TextColor, t.OriginX);
                }

                fonts.EndDraw();
            }
        }
        /// <summary>
        /// Has to run after Draw every frame, or the texts pile up and are drawn again.
        /// </summary>
        public void EndDraw()
        {
            //clear the text previously drawn
            foreach (List<Text> texts in m_deferredTexts.Values)
            {
                texts.Clear();
            }
        }
    }
}
