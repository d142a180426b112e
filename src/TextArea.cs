/*
 * Holds one named text field of a skin: where ImageScreen draws it, its font, size and colour, and
 * the current text that SetText replaces.
 */
using System.Windows.Forms;
using System.Drawing;

namespace VLCRemote
{
    class TextArea
    {
        public string Name { get; set; }
        public Font Font { get; set; }
        public string Value { get; set; }
        public System.Drawing.Rectangle Rectangle { get; set; }
        public System.Drawing.Color Color { get; set; }

        public TextArea(string name, int x, int y, int width, int height, string fontName, float size, string initialValue, System.Drawing.Color color)
        {
            Name = name;
            // The style is always Regular; only the font name and size come from the skin.
            Font = new Font(fontName, size, FontStyle.Regular);
            Rectangle = new Rectangle(x, y, width, height);
            Value = initialValue;
            Color = color;
        }
    }
}
