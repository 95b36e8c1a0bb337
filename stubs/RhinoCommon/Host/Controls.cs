// Stand-in for RhinoCommon (Rhino is the host; not served here): Rhino.UI.Controls (Eto controls Rhino adds) and the appearance settings.
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI.Controls
{
	public static class RhinoLayout
	{
		public enum PaddingType { None = 0, Dialog = 1 }

		internal static Padding PaddingFor(PaddingType type) => type switch
		{
			PaddingType.Dialog => new Padding(8),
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
	public enum PaintColor { NormalStart = 0 }

	/// <summary>The host's colour scheme: Rhino's default light theme.</summary>
	public static class AppearanceSettings
	{
		public static System.Drawing.Color GetPaintColor(PaintColor whichColor) => System.Drawing.Color.FromArgb(240, 240, 240);
	}
}
