// Stand-in for RhinoCommon (Rhino is the host; not served here): PDF export of layouts, handed on to PDFsharp.
// Nothing is drawn: each captured layout becomes one blank page of the layout's paper size.
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Rhino.Display;

namespace Rhino.Display
{
	public class ViewCaptureSettings
	{
		public ViewCaptureSettings(RhinoPageView sourcePageView, int dpi)
		{
			var inches = RhinoMath.UnitScale(sourcePageView.Document.PageUnitSystem, UnitSystem.Inches);
			WidthInPoints = sourcePageView.PageWidth * inches * 72.0;
			HeightInPoints = sourcePageView.PageHeight * inches * 72.0;
		}

		internal double WidthInPoints { get; }
		internal double HeightInPoints { get; }
		public bool DrawBackgroundBitmap { get; set; }
		public bool DrawLockedObjects { get; set; } = true;
	}
}

namespace Rhino.FileIO
{
	public class FilePdf
	{
		readonly List<(double Width, double Height)> pages = new();

		FilePdf() { }

		public static FilePdf Create() => new();

		/// <summary>Adds a page for the captured layout; returns its index.</summary>
		public int AddPage(ViewCaptureSettings settings)
		{
			pages.Add((settings.WidthInPoints, settings.HeightInPoints));
			return pages.Count - 1;
		}

		public void Write(string filename)
		{
			using var pdf = new PdfDocument();
			foreach (var (width, height) in pages)
			{
				var page = pdf.AddPage();
				page.Width = XUnit.FromPoint(width);
				page.Height = XUnit.FromPoint(height);
			}
			pdf.Save(filename);
		}
	}
}
