// Stand-in for RhinoCommon (Rhino is the host; not served here): the document with its tables and events, units, RhinoMath, RhinoApp output.
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino
{
  public enum UnitSystem : byte
  {
    None = 0, Angstroms = 12, Nanometers = 13, Microns = 1, Millimeters = 2, Centimeters = 3, Decimeters = 14, Meters = 4,
    Dekameters = 15, Hectometers = 16, Kilometers = 5, Megameters = 17, Gigameters = 18, Microinches = 6, Mils = 7, Inches = 8,
    Feet = 9, Yards = 19, Miles = 10, PrinterPoints = 20, PrinterPicas = 21, NauticalMiles = 22, AstronomicalUnits = 23,
    LightYears = 24, Parsecs = 25, CustomUnits = 11, Unset = 255,
  }

  public static class RhinoMath
  {
    public const double UnsetValue = -1.23432101234321E+308;
    public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

    /// <summary>Length of one unit in meters (0 for None/Unset/Custom).</summary>
    internal static double Meters(UnitSystem u) => u switch
    {
      UnitSystem.Angstroms => 1e-10, UnitSystem.Nanometers => 1e-9, UnitSystem.Microns => 1e-6, UnitSystem.Millimeters => 1e-3,
      UnitSystem.Centimeters => 1e-2, UnitSystem.Decimeters => 1e-1, UnitSystem.Meters => 1, UnitSystem.Dekameters => 10,
      UnitSystem.Hectometers => 100, UnitSystem.Kilometers => 1000, UnitSystem.Megameters => 1e6, UnitSystem.Gigameters => 1e9,
      UnitSystem.Microinches => 0.0254e-6, UnitSystem.Mils => 0.0254e-3, UnitSystem.Inches => 0.0254, UnitSystem.Feet => 0.3048,
      UnitSystem.Yards => 0.9144, UnitSystem.Miles => 1609.344, UnitSystem.PrinterPoints => 0.0254 / 72, UnitSystem.PrinterPicas => 0.0254 / 6,
      UnitSystem.NauticalMiles => 1852, UnitSystem.AstronomicalUnits => 1.495978707e11, UnitSystem.LightYears => 9.4607304725808e15,
      UnitSystem.Parsecs => 3.08567758149137e16, _ => 0,
    };

    /// <summary>Factor that converts a length in <paramref name="from"/> units to <paramref name="to"/> units (1 when either has no scale).</summary>
    public static double UnitScale(UnitSystem from, UnitSystem to)
    {
      double a = Meters(from), b = Meters(to);
      if (a == 0 || b == 0) return 1.0;
      double ia = Inches(from), ib = Inches(to);
      if (ia > 0 && ib > 0) return ia / ib;
      if (a is >= 1e-10 and <= 1e9 && b is >= 1e-10 and <= 1e9 && IsPowerOfTen(a) && IsPowerOfTen(b))
      {
        int e = (int)Math.Round(Math.Log10(a) - Math.Log10(b));
        return e >= 0 ? Math.Pow(10, e) : 1.0 / Math.Pow(10, -e);
      }
      return a / b;
    }
    static bool IsPowerOfTen(double x) { double l = Math.Log10(x); return Math.Abs(l - Math.Round(l)) < 1e-12; }
    static double Inches(UnitSystem u) => u switch
    {
      UnitSystem.Microinches => 1e-6, UnitSystem.Mils => 1e-3, UnitSystem.Inches => 1, UnitSystem.Feet => 12, UnitSystem.Yards => 36,
      UnitSystem.Miles => 63360, UnitSystem.PrinterPoints => 1.0 / 72, UnitSystem.PrinterPicas => 1.0 / 6, _ => 0,
    };
  }

  public class DocumentEventArgs : EventArgs
  {
    public DocumentEventArgs(RhinoDoc document) { Document = document; }
    public RhinoDoc Document { get; }
  }

  public class DocumentOpenEventArgs : DocumentEventArgs
  {
    public DocumentOpenEventArgs(RhinoDoc document, string fileName, bool merge, bool reference) : base(document) { FileName = fileName; Merge = merge; Reference = reference; }
    public string FileName { get; }
    public bool Merge { get; }
    public bool Reference { get; }
  }

  public class DocumentSaveEventArgs : DocumentEventArgs
  {
    public DocumentSaveEventArgs(RhinoDoc document, bool exportSelected) : base(document) { ExportSelected = exportSelected; }
    public bool ExportSelected { get; }
  }

  /// <summary>A document and a file: raised while the document is written (plug-ins add their data) or read (plug-ins read theirs).</summary>
  public class DocumentFileEventArgs : DocumentEventArgs
  {
    public DocumentFileEventArgs(RhinoDoc document, File3dm file, FileWriteOptions writeOptions, FileReadOptions readOptions) : base(document)
    { File = file; WriteOptions = writeOptions; ReadOptions = readOptions; }
    public File3dm File { get; }
    public FileWriteOptions WriteOptions { get; }
    public FileReadOptions ReadOptions { get; }
  }

  public static partial class RhinoApp
  {
    /// <summary>Command-line output: printed to standard output.</summary>
    public static void WriteLine(string message) => Console.Out.WriteLine(message);
  }

  /// <summary>
  /// An open document. The host creates documents with <see cref="Create"/> and opens/saves them with <see cref="Open(string, out bool)"/>
  /// and <see cref="Save(string)"/>; plug-in document data travels through <see cref="WriteDocumentData"/> / <see cref="ReadDocumentData"/>.
  /// </summary>
  public partial class RhinoDoc
  {
    static readonly List<RhinoDoc> _open = new();
    static uint _nextSerial = 1;
    static RhinoDoc _active;
    uint _undoSerial, _activeUndo;

    RhinoDoc()
    {
      RuntimeSerialNumber = _nextSerial++;
      Layers = new LayerTable(this);
      Objects = new ObjectTable(this);
      InstanceDefinitions = new InstanceDefinitionTable(this);
      DimStyles = new DimStyleTable(this);
      HatchPatterns = new HatchPatternTable(this);
      Linetypes = new LinetypeTable(this);
      Materials = new MaterialTable(this);
      Views = new ViewTable(this);
      Strings = new StringTable();
      Layers.Append(new Layer { Name = "Default" });
    }

    public uint RuntimeSerialNumber { get; }
    public string Path { get; private set; }
    public string Notes { get; set; }
    public bool IsOpening { get; private set; }
    public bool UndoActive { get; private set; }
    public bool RedoActive { get; private set; }
    public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Millimeters;
    public double ModelAbsoluteTolerance { get; set; } = 0.001;
    public double PageAbsoluteTolerance { get; set; } = 0.001;

    public LayerTable Layers { get; }
    public ObjectTable Objects { get; }
    public InstanceDefinitionTable InstanceDefinitions { get; }
    public DimStyleTable DimStyles { get; }
    public HatchPatternTable HatchPatterns { get; }
    public LinetypeTable Linetypes { get; }
    public MaterialTable Materials { get; }
    public ViewTable Views { get; }
    public StringTable Strings { get; }

    // --- registry -------------------------------------------------------------------------------

    public static RhinoDoc ActiveDoc
    {
      get => _active;
      set
      {
        if (value == _active || (value != null && !_open.Contains(value))) return;
        _active = value;
        ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(value));
      }
    }
    public static RhinoDoc FromRuntimeSerialNumber(uint serialNumber) => _open.FirstOrDefault(d => d.RuntimeSerialNumber == serialNumber);

    /// <summary>Makes a new document, raises NewDocument and makes it the active document; from a template file, then reads
    /// that file as Rhino opens it (the file and plug-in data, EndOpenDocument).</summary>
    public static RhinoDoc Create(string modelTemplateFileName = null)
    {
      var doc = New(null);
      if (!string.IsNullOrEmpty(modelTemplateFileName))
      {
        doc.ReadOpened(System.IO.Path.GetFullPath(modelTemplateFileName), new FileReadOptions());
      }
      return doc;
    }

    static RhinoDoc New(string path)
    {
      var doc = new RhinoDoc { Path = path };
      _open.Add(doc);
      NewDocument?.Invoke(null, new DocumentEventArgs(doc));
      ActiveDoc = doc;
      return doc;
    }

    /// <summary>Rhino's order in opening a file: the file read with the plug-ins' data, EndOpenDocument.</summary>
    void ReadOpened(string full, FileReadOptions options)
    {
      IsOpening = true;
      try
      {
        var file = File3dm.Read(full);
        ReadFile3dm(file);
        ReadDocumentData?.Invoke(null, new DocumentFileEventArgs(this, file, null, options));
      }
      finally { IsOpening = false; }
      var e = new DocumentOpenEventArgs(this, full, false, false);
      EndOpenDocument?.Invoke(null, e);
      EndOpenDocumentInitialViewUpdate?.Invoke(null, e);
    }

    /// <summary>Opens a file written by <see cref="Save(string)"/> (or <see cref="File3dm.Write(string, int)"/>); an already open one is returned as is.</summary>
    public static RhinoDoc Open(string filePath, out bool wasAlreadyOpen)
    {
      var full = System.IO.Path.GetFullPath(filePath);
      var open = _open.FirstOrDefault(d => d.Path != null && string.Equals(d.Path, full, StringComparison.Ordinal));
      wasAlreadyOpen = open != null;
      if (open != null) { ActiveDoc = open; return open; }
      if (!File.Exists(full)) return null;
      var doc = New(full);
      doc.ReadOpened(full, new FileReadOptions());
      return doc;
    }
    public static RhinoDoc Open(string filePath) => Open(filePath, out _);

    /// <summary>Writes the document (with the plug-ins' data) to <paramref name="path"/> and makes it the document's path.</summary>
    public bool Save(string path)
    {
      var full = System.IO.Path.GetFullPath(path);
      var file = CreateFile3dm();
      WriteDocumentData?.Invoke(null, new DocumentFileEventArgs(this, file, new FileWriteOptions(), null));
      bool ok = file.Write(full, 8);
      if (ok) Path = full;
      EndSaveDocument?.Invoke(null, new DocumentSaveEventArgs(this, false));
      return ok;
    }

    /// <summary>Closes the document: raises CloseDocument and drops it from the open documents.</summary>
    public void Close()
    {
      if (!_open.Contains(this)) return;
      CloseDocument?.Invoke(null, new DocumentEventArgs(this));
      _open.Remove(this);
      if (_active == this) ActiveDoc = _open.LastOrDefault();
      if (_active == this) { _active = null; ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(null)); }
    }
    public void Dispose() => Close();

    // --- document services -----------------------------------------------------------------------

    public ObjectAttributes CreateDefaultAttributes() => new() { LayerIndex = Layers.CurrentLayerIndex };

    /// <summary>
    /// The description is ignored here, unlike Rhino, which uses it as the name of the undo step.
    /// Each call hands out the next serial number from 1 up and makes it the active one.
    /// EndUndoRecord then accepts only that latest number, and only once.
    /// </summary>
    public uint BeginUndoRecord(string description) { _activeUndo = ++_undoSerial; return _activeUndo; }
    public bool EndUndoRecord(uint undoRecordSerialNumber)
    {
      if (undoRecordSerialNumber == 0 || undoRecordSerialNumber != _activeUndo) return false;
      _activeUndo = 0; return true;
    }

    /// <summary>Changes the model units; with <paramref name="scale"/> model-space geometry and definitions are scaled to keep their real size.</summary>
    public void AdjustModelUnitSystem(UnitSystem newUnitSystem, bool scale)
    {
      double f = RhinoMath.UnitScale(ModelUnitSystem, newUnitSystem);
      if (scale && f != 1)
      {
        var xf = Transform.Scale(Point3d.Origin, f);
        // definitions are scaled, so an instance keeps its own scale: only its placement scales
        void Scale(GeometryBase g) { if (g is InstanceReferenceGeometry r) r.Xform = xf * r.Xform * Transform.Scale(Point3d.Origin, 1 / f); else g.Transform(xf); }
        foreach (var o in Objects.Items.Where(o => !o.IsDeleted))
        {
          if (o.Attributes.Space == ActiveSpace.PageSpace)
          {
            if (o.Geometry is DetailView dv) { dv.PageToModelRatio /= f; dv.Viewport.Target = xf * dv.Viewport.Target; o.Snapshot(); }
            continue;
          }
          Scale(o.Geometry); o.Snapshot();
        }
        foreach (var d in InstanceDefinitions.Items)
          foreach (var m in d.Members) { Scale(m.Geometry); m.Snapshot(); }
      }
      ModelUnitSystem = newUnitSystem;
    }

    internal IEnumerable<GeometryBase> InstanceDefinitionContent(Guid idefId) => InstanceDefinitions.FindIdAny(idefId)?.Members.Select(m => m.Geometry);

    // --- events ----------------------------------------------------------------------------------

    public static event EventHandler<DocumentEventArgs> ActiveDocumentChanged;
    public static event EventHandler<DocumentEventArgs> NewDocument;
    public static event EventHandler<DocumentEventArgs> CloseDocument;
    public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
    public static event EventHandler<DocumentOpenEventArgs> EndOpenDocumentInitialViewUpdate;
    public static event EventHandler<DocumentSaveEventArgs> EndSaveDocument;
    /// <summary>Host hook: raised while a document is written; handlers add plug-in data to <see cref="DocumentFileEventArgs.File"/>.</summary>
    public static event EventHandler<DocumentFileEventArgs> WriteDocumentData;
    /// <summary>Host hook: raised after a file was read into a document; handlers read their plug-in data from <see cref="DocumentFileEventArgs.File"/>.</summary>
    public static event EventHandler<DocumentFileEventArgs> ReadDocumentData;
    public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
    public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
    public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;
    public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
    public static event EventHandler<LayerTableEventArgs> LayerTableEvent;
    public static event EventHandler<InstanceDefinitionTableEventArgs> InstanceDefinitionTableEvent;

    internal static void RaiseAddRhinoObject(RhinoObjectEventArgs e) => AddRhinoObject?.Invoke(e.Document, e);
    internal static void RaiseDeleteRhinoObject(RhinoObjectEventArgs e) => DeleteRhinoObject?.Invoke(e.Document, e);
    internal static void RaiseReplaceRhinoObject(RhinoReplaceObjectEventArgs e) => ReplaceRhinoObject?.Invoke(e.Document, e);
    internal static void RaiseModifyObjectAttributes(RhinoModifyObjectAttributesEventArgs e) => ModifyObjectAttributes?.Invoke(e.Document, e);
    internal static void RaiseLayerTableEvent(LayerTableEventArgs e) => LayerTableEvent?.Invoke(e.Document, e);
    internal static void RaiseInstanceDefinitionTableEvent(InstanceDefinitionTableEventArgs e) => InstanceDefinitionTableEvent?.Invoke(e.Document, e);

    // --- file conversion -------------------------------------------------------------------------

    /// <summary>A file model of this document: tables, objects (definition objects included), layouts, strings and notes.</summary>
    public File3dm CreateFile3dm()
    {
      var f = new File3dm();
      f.Settings.ModelUnitSystem = ModelUnitSystem; f.Settings.PageUnitSystem = PageUnitSystem;
      f.Settings.ModelAbsoluteTolerance = ModelAbsoluteTolerance; f.Settings.PageAbsoluteTolerance = PageAbsoluteTolerance;
      f.Notes = Notes;
      foreach (var l in Layers.Items) f.AllLayers.Append(l.CloneAs<Layer>());
      foreach (var s in DimStyles.Items) f.AllDimStyles.Append(s.CloneAs<DimensionStyle>());
      foreach (var h in HatchPatterns.Items) f.AllHatchPatterns.Append(h.CloneAs<HatchPattern>());
      foreach (var l in Linetypes.Items) f.AllLinetypes.Append(l.CloneAs<Linetype>());
      foreach (var m in Materials.Items) f.AllMaterials.Append(m.CloneAs<Material>());
      foreach (var d in InstanceDefinitions.Items)
      {
        var g = new InstanceDefinitionGeometry { Id = d.Id, Name = d.Name, Description = d.Description, Url = d.Url, UnitSystem = d.UnitSystem, IsDeleted = d.IsDeleted, IsReference = d.IsReference };
        g.CopyUserDataFrom(d);
        foreach (var m in d.Members) g.ObjectIds.Add(f.Objects.AddRaw(m.Geometry, m.Attributes));
        f.AllInstanceDefinitions.Append(g);
      }
      foreach (var o in Objects.Items.Where(o => !o.IsDeleted)) f.Objects.AddRaw(o.Geometry, o.Attributes);
      foreach (var p in Views.Pages)
        f.PageViews.Add(new File3dmPageView { Name = p.PageName, Width = p.PageWidth, Height = p.PageHeight, Viewport = Json.Clone(p.MainData) });
      foreach (var kv in Strings.Items) f.Strings.SetString(kv.Key, kv.Value);
      f.CurrentLayerIndex = Layers.CurrentLayerIndex;
      return f;
    }

    /// <summary>Fills this (new) document from a file: tables keep their ids, objects and layouts are added.</summary>
    public void ReadFile3dm(File3dm file)
    {
      ModelUnitSystem = file.Settings.ModelUnitSystem; PageUnitSystem = file.Settings.PageUnitSystem;
      ModelAbsoluteTolerance = file.Settings.ModelAbsoluteTolerance; PageAbsoluteTolerance = file.Settings.PageAbsoluteTolerance;
      Notes = file.Notes;
      if (file.AllLayers.Count > 0) Layers.Items.Clear();
      foreach (var l in file.AllLayers.Items) Layers.Append(l.CloneAs<Layer>());
      if (Layers.Count == 0) Layers.Append(new Layer { Name = "Default" });
      Layers.CurrentLayerIndex = Math.Clamp(file.CurrentLayerIndex, 0, Layers.Count - 1);
      if (file.AllDimStyles.Count > 0) DimStyles.Items.Clear();
      foreach (var s in file.AllDimStyles.Items) DimStyles.Append(s.CloneAs<DimensionStyle>());
      if (file.AllHatchPatterns.Count > 0) HatchPatterns.Items.Clear();
      foreach (var h in file.AllHatchPatterns.Items) HatchPatterns.Append(h.CloneAs<HatchPattern>());
      foreach (var l in file.AllLinetypes.Items) Linetypes.Append(l.CloneAs<Linetype>());
      foreach (var m in file.AllMaterials.Items) Materials.Append(m.CloneAs<Material>());
      var idefObjects = new HashSet<Guid>();
      foreach (var d in file.AllInstanceDefinitions.Items)
      {
        var members = d.ObjectIds.Select(id => file.Objects.FindId(id)).Where(o => o != null).Select(o => (o.Geometry, o.Attributes)).ToList();
        idefObjects.UnionWith(d.ObjectIds);
        InstanceDefinitions.AddFromFile(d, members);
      }
      foreach (var p in file.PageViews)
      {
        var page = Views.AddPage(p.Name, p.Width, p.Height);
        if (p.Viewport.Id != Guid.Empty) page.MainData.Id = p.Viewport.Id;
        page.MainData.Target = p.Viewport.Target; page.MainData.UserStrings = new(p.Viewport.UserStrings);
      }
      foreach (var o in file.Objects.Items.Where(o => !idefObjects.Contains(o.Id) && !o.Attributes.IsInstanceDefinitionObject))
        Objects.AddObject(o.Geometry, o.Attributes);
      foreach (var kv in file.Strings.Items) Strings.SetString(kv.Key, kv.Value);
      if (Views.Pages.Count > 0) Views.ActiveView = Views.GetStandardRhinoViews().LastOrDefault();
    }
  }
}
