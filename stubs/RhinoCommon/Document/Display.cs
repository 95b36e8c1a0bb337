// Stand-in for RhinoCommon (Rhino is the host; not served here): views, layouts (page views) with their details, viewports. Nothing is drawn.
using System.Collections;
using System.Text.Json.Serialization;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
  public enum ViewportType { StandardModelingViewport = 0, PageViewMainViewport = 1, DetailViewport = 2 }

  /// <summary>Viewport state kept with its view or detail (and stored with them in files).</summary>
  internal class ViewportData
  {
    public Guid Id { get; set; }
    public string Name { get; set; }
    public Point3d Target { get; set; }
    public double Width { get; set; } = 100;
    public double Height { get; set; } = 100;
    public bool IsParallelProjection { get; set; } = true;
    public Dictionary<string, string> UserStrings { get; set; } = new();
  }

  public class ViewEventArgs : EventArgs
  {
    public ViewEventArgs(RhinoView view) { View = view; }
    public RhinoView View { get; }
  }

  public class RhinoViewport
  {
    readonly Func<ViewportData> _data;
    readonly Func<RhinoView> _parent;
    readonly DetailViewObject _detail;
    internal RhinoViewport(Func<ViewportData> data, Func<RhinoView> parent, DetailViewObject detail = null) { _data = data; _parent = parent; _detail = detail; }
    internal ViewportData Data => _data();
    public Guid Id => Data.Id;
    public string Name
    {
      get => _detail != null ? _detail.Name : Data.Name;
      set { if (_detail != null) _detail.Name = value; else Data.Name = value; }
    }
    public RhinoView ParentView => _parent();
    public ViewportType ViewportType => _detail != null ? ViewportType.DetailViewport : ParentView is RhinoPageView ? ViewportType.PageViewMainViewport : ViewportType.StandardModelingViewport;
    public bool IsParallelProjection => _detail?.DetailGeometry.IsParallelProjection ?? Data.IsParallelProjection;
    /// <summary>
    /// Only the target moves and updateCameraLocation is ignored, while Rhino can also move the
    /// camera location with it.
    /// </summary>
    public void SetCameraTarget(Point3d targetLocation, bool updateCameraLocation) => Data.Target = targetLocation;
    public string GetUserString(string key) => key != null && Data.UserStrings.TryGetValue(key, out var v) ? v : null;
    public bool SetUserString(string key, string value)
    {
      if (string.IsNullOrEmpty(key)) return false;
      if (value == null) Data.UserStrings.Remove(key); else Data.UserStrings[key] = value;
      return true;
    }

    /// <summary>Half width and height of the visible model area (detail: its page size divided by the scale).</summary>
    (double w, double h) HalfSize()
    {
      if (_detail != null)
      {
        var d = _detail.DetailGeometry;
        double r = d.PageToModelRatio <= 0 ? 1 : d.PageToModelRatio;
        return (Math.Abs(d.Corner1.X - d.Corner0.X) / 2 / r, Math.Abs(d.Corner1.Y - d.Corner0.Y) / 2 / r);
      }
      if (ParentView is RhinoPageView p) return (p.PageWidth / 2, p.PageHeight / 2);
      return (Data.Width / 2, Data.Height / 2);
    }
    Point3d Center => _detail == null && ParentView is RhinoPageView p ? new Point3d(p.PageWidth / 2, p.PageHeight / 2, 0) : Data.Target;

    /// <summary>Corners of the visible rectangle: lower left, lower right, upper left, upper right.</summary>
    public Point3d[] GetNearRect()
    {
      var (w, h) = HalfSize(); var c = Center;
      return new[] { new Point3d(c.X - w, c.Y - h, c.Z), new Point3d(c.X + w, c.Y - h, c.Z), new Point3d(c.X - w, c.Y + h, c.Z), new Point3d(c.X + w, c.Y + h, c.Z) };
    }

    /// <summary>Centres on the box; an unlocked detail also changes its scale so the box fits.</summary>
    public bool ZoomBoundingBox(BoundingBox box)
    {
      if (!box.IsValid) return false;
      Data.Target = box.Center;
      var size = box.Diagonal;
      if (_detail != null)
      {
        var d = _detail.DetailGeometry;
        if (d.IsProjectionLocked) return false;
        double pw = Math.Abs(d.Corner1.X - d.Corner0.X), ph = Math.Abs(d.Corner1.Y - d.Corner0.Y);
        double r = Math.Min(size.X > 0 ? pw / size.X : double.MaxValue, size.Y > 0 ? ph / size.Y : double.MaxValue);
        if (r < double.MaxValue && r > 0) d.PageToModelRatio = r;
      }
      else { Data.Width = Math.Max(size.X, 1e-9); Data.Height = Math.Max(size.Y, 1e-9); }
      if (ParentView != null) RhinoView.RaiseModified(ParentView);
      return true;
    }
  }

  public class RhinoView
  {
    internal readonly ViewportData MainData = new() { Id = Guid.NewGuid() };
    internal RhinoView(RhinoDoc doc, string name)
    {
      Document = doc; MainData.Name = name;
      MainViewport = new RhinoViewport(() => MainData, () => this);
    }
    public RhinoDoc Document { get; }
    public RhinoViewport MainViewport { get; }
    public virtual RhinoViewport ActiveViewport => MainViewport;
    public Guid ActiveViewportID => ActiveViewport.Id;
    public void Redraw() { }
    public bool Close() => Document.Views.Close(this);

    public static event EventHandler<ViewEventArgs> Create;
    public static event EventHandler<ViewEventArgs> Destroy;
    public static event EventHandler<ViewEventArgs> Modified;
    public static event EventHandler<ViewEventArgs> Rename;
    internal static void RaiseCreate(RhinoView v) => Create?.Invoke(v, new ViewEventArgs(v));
    internal static void RaiseDestroy(RhinoView v) => Destroy?.Invoke(v, new ViewEventArgs(v));
    internal static void RaiseModified(RhinoView v) => Modified?.Invoke(v, new ViewEventArgs(v));
    internal static void RaiseRename(RhinoView v) => Rename?.Invoke(v, new ViewEventArgs(v));
  }

  /// <summary>A layout: a sheet of paper with page-space objects and details.</summary>
  public class RhinoPageView : RhinoView
  {
    double _width, _height;
    Guid _activeDetail;
    internal RhinoPageView(RhinoDoc doc, string name, double width, double height) : base(doc, name) { _width = width; _height = height; }

    public string PageName
    {
      get => MainViewport.Name;
      set { if (value == MainViewport.Name) return; MainViewport.Name = value; RaiseRename(this); }
    }
    /// <summary>Zero-based position among the layouts; setting it moves the layout.</summary>
    public int PageNumber
    {
      get => Document.Views.Pages.IndexOf(this);
      set { var pages = Document.Views.Pages; if (!pages.Remove(this)) return; pages.Insert(Math.Clamp(value, 0, pages.Count), this); RaiseModified(this); }
    }
    public double PageWidth { get => _width; set { if (value == _width) return; _width = value; RaiseModified(this); } }
    public double PageHeight { get => _height; set { if (value == _height) return; _height = value; RaiseModified(this); } }

    static readonly (string name, double w, double h)[] Sheets =
    {
      ("A0", 841, 1189), ("A1", 594, 841), ("A2", 420, 594), ("A3", 297, 420), ("A4", 210, 297), ("A5", 148, 210),
      ("Letter", 215.9, 279.4), ("Legal", 215.9, 355.6), ("Tabloid", 279.4, 431.8), ("ANSI C", 431.8, 558.8), ("ANSI D", 558.8, 863.6),
      ("ANSI E", 863.6, 1117.6), ("ARCH C", 457.2, 609.6), ("ARCH D", 609.6, 914.4), ("ARCH E", 914.4, 1219.2),
    };
    /// <summary>Name of the standard sheet matching the page size, e.g. "A3 (297 x 420 mm)"; null when none matches.</summary>
    public string PaperName
    {
      get
      {
        double s = RhinoMath.UnitScale(Document.PageUnitSystem, UnitSystem.Millimeters);
        double a = Math.Min(_width, _height) * s, b = Math.Max(_width, _height) * s;
        foreach (var p in Sheets)
          if (Math.Abs(a - p.w) < 1 && Math.Abs(b - p.h) < 1)
            return FormattableString.Invariant($"{p.name} ({p.w:0.#} x {p.h:0.#} mm)");
        return null;
      }
    }

    public DetailViewObject[] GetDetailViews() =>
      Document.Objects.Items.OfType<DetailViewObject>().Where(d => !d.IsDeleted && d.Attributes.ViewportId == MainViewport.Id).ToArray();
    public override RhinoViewport ActiveViewport => GetDetailViews().FirstOrDefault(d => d.Id == _activeDetail)?.Viewport ?? MainViewport;
    public bool PageIsActive => ActiveViewport == MainViewport;
    public void SetPageAsActive() => _activeDetail = Guid.Empty;

    /// <summary>Adds a detail between two page corners, looking at the model from the given direction (scale 1:1).</summary>
    public DetailViewObject AddDetailView(string title, Point2d corner0, Point2d corner1, DefinedViewportProjection initialProjection)
    {
      var dv = new DetailView
      {
        Corner0 = new Point3d(Math.Min(corner0.X, corner1.X), Math.Min(corner0.Y, corner1.Y), 0),
        Corner1 = new Point3d(Math.Max(corner0.X, corner1.X), Math.Max(corner0.Y, corner1.Y), 0),
        IsParallelProjection = initialProjection != DefinedViewportProjection.Perspective,
      };
      dv.Viewport.Id = Guid.NewGuid(); dv.Viewport.Name = title;
      var a = Document.CreateDefaultAttributes();
      a.Name = title; a.ViewportId = MainViewport.Id; a.Space = ActiveSpace.PageSpace;
      var id = Document.Objects.AddObject(dv, a, false);
      return Document.Objects.FindId(id) as DetailViewObject;
    }

    /// <summary>New layout of the same size (and page user text); with <paramref name="duplicatePageGeometry"/> its objects and details are copied too.</summary>
    public RhinoPageView Duplicate(bool duplicatePageGeometry)
    {
      var views = Document.Views;
      var copy = views.AddPage(views.UnusedPageName(PageName), _width, _height);
      foreach (var kv in MainData.UserStrings) copy.MainData.UserStrings[kv.Key] = kv.Value;
      if (duplicatePageGeometry)
        foreach (var o in Document.Objects.Items.Where(o => !o.IsDeleted && o.Attributes.Space == ActiveSpace.PageSpace && o.Attributes.ViewportId == MainViewport.Id).ToList())
        {
          var g = o.Geometry.Duplicate();
          if (g is DetailView dv) dv.Viewport = new ViewportData { Id = Guid.NewGuid(), Name = dv.Viewport.Name, Target = dv.Viewport.Target, IsParallelProjection = dv.Viewport.IsParallelProjection, UserStrings = new(dv.Viewport.UserStrings) };
          var a = o.Attributes.Duplicate(); a.ObjectId = Guid.Empty; a.ViewportId = copy.MainViewport.Id;
          Document.Objects.AddObject(g, a, false);
        }
      RaiseCreate(copy);
      return copy;
    }
  }
}

namespace Rhino.DocObjects.Tables
{
  using Rhino.Display;

  public sealed class ViewTable : IEnumerable<RhinoView>
  {
    readonly List<RhinoView> _standard = new();
    internal readonly List<RhinoPageView> Pages = new();
    RhinoView _active;
    internal ViewTable(RhinoDoc doc)
    {
      Document = doc;
      foreach (var n in new[] { "Top", "Front", "Right", "Perspective" })
      {
        var v = new RhinoView(doc, n);
        v.MainData.IsParallelProjection = n != "Perspective";
        _standard.Add(v);
      }
      _active = _standard[3];
    }
    public RhinoDoc Document { get; }
    internal bool Contains(RhinoView v) => _standard.Contains(v) || (v is RhinoPageView p && Pages.Contains(p));

    public RhinoView ActiveView
    {
      get => _active;
      set { if (value == null || !Contains(value) || value == _active) return; _active = value; }
    }
    public bool ModelSpaceIsActive => _active is not RhinoPageView;
    public bool RedrawEnabled { get; set; } = true;
    public void Redraw() { if (RedrawEnabled) foreach (var v in this) v.Redraw(); }

    internal string UnusedPageName(string root)
    {
      var name = root;
      for (int n = 1; Pages.Any(p => string.Equals(p.PageName, name, StringComparison.OrdinalIgnoreCase)); n++) name = $"{root} ({n})";
      return name;
    }
    internal RhinoPageView AddPage(string title, double pageWidth, double pageHeight)
    {
      var p = new RhinoPageView(Document, title ?? UnusedPageName($"Page {Pages.Count + 1}"), pageWidth, pageHeight);
      Pages.Add(p);
      _active = p;
      return p;
    }
    /// <summary>Adds a layout (named "Page n" when no title is given), makes it active and raises RhinoView.Create.</summary>
    public RhinoPageView AddPageView(string title, double pageWidth, double pageHeight)
    {
      var p = AddPage(title, pageWidth, pageHeight);
      RhinoView.RaiseCreate(p);
      return p;
    }
    public RhinoPageView AddPageView(string title) => AddPageView(title, 297, 210);

    public RhinoView Find(Guid mainViewportId) => this.FirstOrDefault(v => v.MainViewport.Id == mainViewportId && mainViewportId != Guid.Empty);
    public RhinoPageView[] GetPageViews() => Pages.ToArray();
    public RhinoView[] GetStandardRhinoViews() => _standard.ToArray();
    /// <summary>Removes the view; a layout takes its page objects and details with it.</summary>
    internal bool Close(RhinoView view)
    {
      if (view is RhinoPageView p)
      {
        if (!Pages.Remove(p)) return false;
        foreach (var o in Document.Objects.Items.Where(o => !o.IsDeleted && o.Attributes.Space == ActiveSpace.PageSpace && o.Attributes.ViewportId == p.MainViewport.Id).ToList())
          Document.Objects.Delete(o, true);
      }
      else if (!_standard.Remove(view)) return false;
      if (_active == view) _active = _standard.FirstOrDefault() ?? (RhinoView)Pages.FirstOrDefault();
      RhinoView.RaiseDestroy(view);
      return true;
    }

    public IEnumerator<RhinoView> GetEnumerator() => _standard.Concat<RhinoView>(Pages).ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
