// Stand-in for Android.Graphics of Mono.Android: Color, PorterDuff and Drawable (no drawing).
namespace Android.Graphics
{
    public partial struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
        public static Color LightBlue => new Color(unchecked((int)0xFFADD8E6));
        /// <summary>
        /// Accepts any hex string of up to eight digits and pads the alpha with F; Android also
        /// takes colour names, which throw here.
        /// </summary>
        public static Color ParseColor(string colorString) => new Color(unchecked((int)System.Convert.ToUInt32(colorString.TrimStart('#').PadLeft(8, 'F'), 16)));
        public static implicit operator int(Color color) => color.argb;
    }

    public partial class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcAtop = 9,
            Multiply = 13
        }
    }
}

namespace Android.Graphics.Drawables
{
    public partial class Drawable : Java.Lang.Object
    {
        public Color? ColorFilter { get; private set; }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
    }
}
