// Stand-in for Android.Graphics and its drawables: colours and shapes are kept as set, bitmaps keep
// their size, nothing is drawn.
using System;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public Color(int argb) { A = (byte)(argb >> 24); R = (byte)(argb >> 16); G = (byte)(argb >> 8); B = (byte)argb; }

        public int ToArgb() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public static implicit operator int(Color c) { return c.ToArgb(); }

        public static Color Rgb(int r, int g, int b) { return new Color(r, g, b); }
        public static Color Argb(int a, int r, int g, int b) { return new Color(r, g, b, a); }
        /// <summary>
        /// Hex is read with or without '#', and bad text throws FormatException; Android's
        /// ParseColor reads hex only after '#', takes names such as red otherwise, and throws
        /// IllegalArgumentException for unknown text.
        /// </summary>
        public static Color ParseColor(string s)
        {
            string h = s.TrimStart('#');
            int v = int.Parse(h, System.Globalization.NumberStyles.HexNumber);
            return h.Length == 6 ? new Color(unchecked((int)0xFF000000) | v) : new Color(v);
        }

        public static Color Transparent { get { return new Color(0, 0, 0, 0); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Gray { get { return new Color(0x88, 0x88, 0x88); } }
        public static Color DarkGray { get { return new Color(0x44, 0x44, 0x44); } }
        public static Color LightGray { get { return new Color(0xCC, 0xCC, 0xCC); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0); } }
        public static Color LightPink { get { return new Color(255, 182, 193); } }

        public override string ToString() { return "#" + R.ToString("X2") + G.ToString("X2") + B.ToString("X2"); }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface Default { get; } = new Typeface();
        public static Typeface DefaultBold { get; } = new Typeface();
        /// <summary>
        /// Family and style are ignored; Android returns a typeface in the asked style.
        /// </summary>
        public static Typeface Create(Typeface family, TypefaceStyle style) { return new Typeface(); }
    }

    public class PorterDuff
    {
        public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Multiply, Screen }
    }

    public class Paint : Java.Lang.Object { }

    public class Point : Java.Lang.Object
    {
        public int X;
        public int Y;
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Width() { return Right - Left; }
        public int Height() { return Bottom - Top; }
    }

    public class Bitmap : Java.Lang.Object
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        /// <summary>
        /// Empty; Android frees the pixels and marks the bitmap recycled.
        /// </summary>
        public void Recycle() { }
    }

    // Decodes a PNG's size from its header; other files count as 1x1.
    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream s)
        {
            byte[] head = new byte[24];
            int n = s.Read(head, 0, 24);
            if (n == 24 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
            {
                return new Bitmap { Width = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19], Height = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23] };
            }
            // Android gives null for data it cannot decode; here only an empty stream gives null.
            return n > 0 ? new Bitmap { Width = 1, Height = 1 } : null;
        }

        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName)) return null;
            using (Stream s = File.OpenRead(pathName)) return DecodeStream(s);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public static Drawable CreateFromPath(string pathName)
        {
            Bitmap b = BitmapFactory.DecodeFile(pathName);
            return b == null ? null : new BitmapDrawable(b) { Path = pathName };
        }

        public string Path { get; internal set; }
        public int Alpha { get; set; } = 255;
        /// <summary>
        /// Ignored here; Android tints the drawable with it.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    }

    public class ResourceDrawable : Drawable
    {
        public int ResourceId { get; }
        public ResourceDrawable(int id) { ResourceId = id; }
    }

    public class BitmapDrawable : Drawable
    {
        public Bitmap Bitmap { get; }
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
    }

    public class ColorDrawable : Drawable
    {
        public Color Color { get; set; }
        public ColorDrawable(Color color) { Color = color; }
    }

    public class GradientDrawable : Drawable
    {
        public Color Color { get; private set; }
        public float CornerRadius { get; private set; }
        public float[] CornerRadii { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }
        public ShapeType Shape { get; private set; }

        public void SetColor(int argb) { Color = new Color(argb); }
        public void SetColor(Color color) { Color = color; }
        public void SetCornerRadius(float radius) { CornerRadius = radius; }
        public void SetCornerRadii(float[] radii) { CornerRadii = radii; }
        public void SetStroke(int width, Color color) { StrokeWidth = width; StrokeColor = color; }
        public void SetShape(ShapeType shape) { Shape = shape; }
    }

    public class PaintDrawable : Drawable
    {
        public Color Color { get; }
        public PaintDrawable(Color color) { Color = color; }
    }

    public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }
}
