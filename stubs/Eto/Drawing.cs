// Stand-in for Eto.Forms' Eto.Drawing (not served here): colours, fonts, sizes and images as plain values; nothing is drawn.
using System.Reflection;

namespace Eto.Drawing
{
	public readonly record struct Color
	{
		public Color(float red, float green, float blue, float alpha = 1f) { R = red; G = green; B = blue; A = alpha; }
		public float R { get; }
		public float G { get; }
		public float B { get; }
		public float A { get; }
		public static Color FromRgb(int rgb) => new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);
	}

	public static class Colors
	{
		public static Color Transparent => new Color(0, 0, 0, 0);
		public static Color Black => Color.FromRgb(0x000000);
		public static Color White => Color.FromRgb(0xFFFFFF);
		public static Color Red => Color.FromRgb(0xFF0000);
		public static Color Gray => Color.FromRgb(0x808080);
		public static Color DarkGray => Color.FromRgb(0xA9A9A9);
		public static Color LightGrey => Color.FromRgb(0xD3D3D3);
		public static Color DarkOrange => Color.FromRgb(0xFF8C00);
		public static Color DeepSkyBlue => Color.FromRgb(0x00BFFF);
		public static Color Firebrick => Color.FromRgb(0xB22222);
		public static Color LightSkyBlue => Color.FromRgb(0x87CEFA);
		public static Color LightSlateGray => Color.FromRgb(0x778899);
		public static Color MediumBlue => Color.FromRgb(0x0000CD);
		public static Color Tomato => Color.FromRgb(0xFF6347);
	}

	// The system palette of a light theme (there is no desktop to ask).
	public static class SystemColors
	{
		public static Color ControlText => Colors.Black;
		public static Color ControlBackground => Colors.White;
	}

	public enum SystemFont { Default, Bold, Label, TitleBar, ToolTip, MenuBar, Menu, Message, Palette, StatusBar, User }

	[Flags]
	public enum FontDecoration { None = 0, Underline = 1, Strikethrough = 2 }

	public class Font
	{
		public Font(SystemFont systemFont, float? size = null, FontDecoration decoration = FontDecoration.None)
		{
			SystemFont = systemFont;
			Size = size ?? 9f;
			Decoration = decoration;
		}
		public SystemFont? SystemFont { get; }
		public float Size { get; }
		public FontDecoration Decoration { get; }
	}

	public class FontFamily
	{
		public FontFamily(string familyName) { Name = familyName; }
		public string Name { get; }
	}

	// No font engine here: only the generic families are known.
	public static class Fonts
	{
		public static IEnumerable<FontFamily> AvailableFontFamilies =>
			new[] { "sans-serif", "serif", "monospace" }.Select(n => new FontFamily(n));
	}

	public struct Size : IEquatable<Size>
	{
		public Size(int width, int height) { Width = width; Height = height; }
		public int Width { get; set; }
		public int Height { get; set; }
		public static readonly Size Empty = new Size(0, 0);
		public bool Equals(Size other) => Width == other.Width && Height == other.Height;
		public override bool Equals(object obj) => obj is Size s && Equals(s);
		public override int GetHashCode() => HashCode.Combine(Width, Height);
		public static bool operator ==(Size a, Size b) => a.Equals(b);
		public static bool operator !=(Size a, Size b) => !a.Equals(b);
		public override string ToString() => $"{Width},{Height}";
	}

	public struct Padding : IEquatable<Padding>
	{
		public Padding(int all) : this(all, all, all, all) { }
		public Padding(int horizontal, int vertical) : this(horizontal, vertical, horizontal, vertical) { }
		public Padding(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
		public int Horizontal => Left + Right;
		public int Vertical => Top + Bottom;
		public static readonly Padding Empty = new Padding(0);
		public static implicit operator Padding(int all) => new Padding(all);
		public bool Equals(Padding o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
		public override bool Equals(object obj) => obj is Padding p && Equals(p);
		public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
		public static bool operator ==(Padding a, Padding b) => a.Equals(b);
		public static bool operator !=(Padding a, Padding b) => !a.Equals(b);
	}

	public struct Rectangle
	{
		public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
	}

	// An image keeps its encoded bytes (PNG or ICO) and reads its size from the header; it is never decoded.
	public abstract class Image : Widget
	{
		readonly byte[] data;

		protected Image(Stream stream)
		{
			using var copy = new MemoryStream();
			stream.CopyTo(copy);
			data = copy.ToArray();
			Size = ReadSize(data);
		}

		public Size Size { get; }
		public int Width => Size.Width;
		public int Height => Size.Height;
		public byte[] ToByteArray() => (byte[])data.Clone();

		static Size ReadSize(byte[] b)
		{
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
				return new Size(BigEndian(b, 16), BigEndian(b, 20));
			int count = b.Length >= 6 ? b[4] | b[5] << 8 : 0;
			if (b.Length >= 6 + 16 * count && count > 0 && b[0] == 0 && b[1] == 0 && b[2] == 1 && b[3] == 0)
			{
				var largest = Size.Empty;
				for (int i = 0; i < count; i++)
				{
					int w = b[6 + 16 * i] == 0 ? 256 : b[6 + 16 * i], h = b[7 + 16 * i] == 0 ? 256 : b[7 + 16 * i];
					if (w * h > largest.Width * largest.Height) largest = new Size(w, h);
				}
				return largest;
			}
			throw new ArgumentException("The stream holds no PNG or ICO image.");
		}

		static int BigEndian(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

		// A missing resource gives null (callers read resources that may not be embedded).
		internal static T Load<T>(string resourceName, Assembly assembly, Func<Stream, T> create) where T : Image
		{
			using var stream = (assembly ?? Assembly.GetCallingAssembly()).GetManifestResourceStream(resourceName);
			return stream == null ? null : create(stream);
		}
	}

	public class Bitmap : Image
	{
		public Bitmap(Stream stream) : base(stream) { }
		public static Bitmap FromResource(string resourceName, Assembly assembly = null) =>
			Load(resourceName, assembly ?? Assembly.GetCallingAssembly(), s => new Bitmap(s));
	}

	public class Icon : Image
	{
		public Icon(Stream stream) : base(stream) { }
		public static Icon FromResource(string resourceName, Assembly assembly = null) =>
			Load(resourceName, assembly ?? Assembly.GetCallingAssembly(), s => new Icon(s));
	}
}
