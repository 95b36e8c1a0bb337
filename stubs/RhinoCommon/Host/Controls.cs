// Stand-in for RhinoCommon (Rhino is the host; not served here): Rhino.UI.Controls (Eto controls Rhino adds) and the appearance settings.
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI.Controls
{
	public static class RhinoLayout
	{
		public enum PaddingType { None = 0, Dialog = 1, Indented = 2, RhinoPanel = 3 }

		internal static Padding PaddingFor(PaddingType type) => type switch
		{
			PaddingType.Dialog => new Padding(8),
			PaddingType.Indented => new Padding(16, 0, 0, 0),
			PaddingType.RhinoPanel => new Padding(4),
			_ => new Padding(0),
		};
	}

	/// <summary>A scrollable page whose padding follows Rhino's dialog layout.</summary>
	public class RhinoScrollableDialogPanel : Scrollable
	{
		public RhinoScrollableDialogPanel(RhinoLayout.PaddingType paddingType = RhinoLayout.PaddingType.Dialog)
		{
			Padding = RhinoLayout.PaddingFor(paddingType);
		}
	}

	/// <summary>A horizontal rule; only its colour is kept (nothing is drawn).</summary>
	public class Divider : Drawable
	{
		public Color Color { get; set; } = Colors.DarkGray;
	}
}

namespace Rhino.ApplicationSettings
{
	public enum PaintColor { NormalStart = 0, NormalEnd = 1, HotStart = 2, HotEnd = 3, PressedStart = 4, PressedEnd = 5, TextEnabled = 6, TextDisabled = 7 }

	/// <summary>The host's colour scheme: Rhino's default light theme.</summary>
	public static class AppearanceSettings
	{
		static readonly Dictionary<PaintColor, System.Drawing.Color> paint = new()
		{
			[PaintColor.NormalStart] = System.Drawing.Color.FromArgb(240, 240, 240),
			[PaintColor.NormalEnd] = System.Drawing.Color.FromArgb(230, 230, 230),
			[PaintColor.TextEnabled] = System.Drawing.Color.Black,
			[PaintColor.TextDisabled] = System.Drawing.Color.Gray,
		};

		public static System.Drawing.Color GetPaintColor(PaintColor whichColor) =>
			paint.TryGetValue(whichColor, out var c) ? c : System.Drawing.Color.FromArgb(240, 240, 240);

		public static void SetPaintColor(PaintColor whichColor, System.Drawing.Color c) => paint[whichColor] = c;
	}
}
