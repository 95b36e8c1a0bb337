// Stand-in for Eto.Forms' Eto.Drawing (not served here): sizes as plain values; colours, fonts, paddings and images are only handed around
// (nothing reads them); nothing is drawn.
using System.Reflection;

namespace Eto.Drawing
{
	public readonly struct Color
	{
		/// <summary>
		/// The components are dropped and the struct holds no fields, so every Color here is alike,
		/// unlike Eto, whose Color keeps its red, green and blue values.
		/// </summary>
		public Color(float red, float green, float blue) { }
		public static Color FromRgb(int rgb) => new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);
	}

	public static class Colors
	{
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

	public enum SystemFont { Default, Bold }

	[Flags]
	public enum FontDecoration { None = 0, Underline = 1 }

	public class Font
	{
		/// <summary>
		/// The size and decoration are ignored here, unlike Eto's Font, which keeps them and
		/// exposes them as properties.
		/// </summary>
		public Font(SystemFont systemFont, float? size = null, FontDecoration decoration = FontDecoration.None) { }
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

	public struct Size
	{
		public Size(int width, int height) { Width = width; Height = height; }
		public int Width { get; set; }
		public int Height { get; set; }
	}

	public struct Padding
	{
		/// <summary>
		/// The values are ignored in every constructor, unlike Eto's Padding, which keeps Left,
		/// Top, Right and Bottom.
		/// </summary>
		public Padding(int all) { }
		public Padding(int horizontal, int vertical) { }
		public Padding(int left, int top, int right, int bottom) { }
		public static implicit operator Padding(int all) => new Padding(all);
	}

	public struct Rectangle { }

	public abstract class Image : Widget
	{
		protected Image(Stream stream) { }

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
