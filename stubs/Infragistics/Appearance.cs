// Stands in for the Infragistics Win controls: the shared appearance settings and enumerations the
// designer code sets, and the application style library loader (which loads no style here).
using System.Drawing;

namespace Infragistics.Win
{
    public enum DefaultableBoolean { Default, True, False }
    public enum AutoCompleteMode { Append }
    public enum GradientAlignment { Element }
    public enum GradientStyle { Vertical, Horizontal }
    public enum HeaderStyle { XPThemed }
    public enum TextTrimming { EllipsisCharacter }
    public enum UIElementBorderStyle { Solid, Dotted }

    /// <summary>Colours, text layout and image of an element; the controls here take only Image.</summary>
    public class Appearance
    {
        public Color BackColor { get; set; }
        public Color BackColor2 { get; set; }
        public Color BorderColor { get; set; }
        public Color ForeColor { get; set; }
        public GradientStyle BackGradientStyle { get; set; }
        public GradientAlignment BackGradientAlignment { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public string TextHAlignAsString { get; set; }
        public string TextVAlignAsString { get; set; }
        public object Image { get; set; }
    }
}

namespace Infragistics.Win.AppStyling
{
    public static class StyleManager
    {
        /// <summary>Loads an application style library (.isl): no styling is applied here.</summary>
        public static void Load(string fileName)
        {
        }
    }
}
