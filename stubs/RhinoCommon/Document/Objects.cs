// Stand-in for RhinoCommon (Rhino is the host; not served here): document components (layers, styles, definitions) and document objects.
using System.Collections.Specialized;
using System.Drawing;
using System.Text.Json.Serialization;
using Rhino.Collections;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.Runtime
{
  /// <summary>Base of everything that carries user data: a user dictionary and user strings.</summary>
  public abstract class CommonObject : IDisposable
  {
    ArchivableDictionary _dictionary;
    Dictionary<string, string> _strings;
    public ArchivableDictionary UserDictionary => _dictionary ??= new ArchivableDictionary();
    [JsonInclude, JsonPropertyName("UserData")]
    internal ArchivableDictionary UserDictionaryData { get => _dictionary is { Count: > 0 } ? _dictionary : null; set => _dictionary = value; }
    [JsonInclude, JsonPropertyName("UserStrings")]
    internal Dictionary<string, string> UserStringData { get => _strings is { Count: > 0 } ? _strings : null; set => _strings = value; }

    /// <summary>Sets a user string; a null value removes the key.</summary>
    public bool SetUserString(string key, string value)
    {
      if (string.IsNullOrEmpty(key)) return false;
      _strings ??= new Dictionary<string, string>(StringComparer.Ordinal);
      if (value == null) _strings.Remove(key); else _strings[key] = value;
      return true;
    }
    public string GetUserString(string key) => key != null && _strings != null && _strings.TryGetValue(key, out var v) ? v : null;
    public NameValueCollection GetUserStrings()
    {
      var c = new NameValueCollection();
      if (_strings != null) foreach (var kv in _strings) c.Add(kv.Key, kv.Value);
      return c;
    }
    /// <summary>Makes this object use <paramref name="owner"/>'s user data (a document object keeps its user data on its geometry).</summary>
    internal void ShareUserDataWith(CommonObject owner)
    {
      _dictionary = owner.UserDictionary;
      _strings = owner._strings ??= new Dictionary<string, string>(StringComparer.Ordinal);
    }
    internal void CopyUserDataFrom(CommonObject other)
    {
      _dictionary = other?._dictionary?.Clone();
      _strings = other?._strings == null ? null : new Dictionary<string, string>(other._strings, StringComparer.Ordinal);
    }
    [JsonIgnore] public bool Disposed { get; private set; }
    /// <summary>
    /// Always true in this stub, whereas RhinoCommon asks the native object whether it is valid.
    /// </summary>
    public virtual bool IsValid => true;
    /// <summary>
    /// Only marks the object as disposed, whereas RhinoCommon's Dispose also releases the native
    /// object it wraps.
    /// </summary>
    public void Dispose() { Disposed = true; GC.SuppressFinalize(this); }
  }

  public static class HostUtils
  {
    public static bool RunningOnOSX => OperatingSystem.IsMacOS();
    public static bool RunningInMono => false;
    public static string OperatingSystemProductName => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
    public static string OperatingSystemVersion => Environment.OSVersion.Version.ToString();
    public static string OperatingSystemBuildNumber => Environment.OSVersion.Version.Build.ToString();
    public static string OperatingSystemInstallationType => OperatingSystem.IsWindows() ? "Client" : Environment.OSVersion.Platform.ToString();
  }
}

namespace Rhino.Render
{
  public sealed class TextureMapping : DocObjects.ModelComponent
  {
    public Plane Plane { get; set; }
    public Interval DX { get; set; }
    public Interval DY { get; set; }
    public Interval DZ { get; set; }
    public static TextureMapping CreatePlaneMapping(Plane plane, Interval dx, Interval dy, Interval dz) =>
      plane.IsValid ? new TextureMapping { Id = Guid.NewGuid(), Plane = plane, DX = dx, DY = dy, DZ = dz } : null;
  }
}

namespace Rhino.DocObjects.Custom
{
  /// <summary>Custom user data attached to an object.</summary>
  public abstract class UserData : Runtime.CommonObject { }
}

namespace Rhino.DocObjects
{
  public abstract class ModelComponent : Runtime.CommonObject
  {
    public virtual Guid Id { get; set; }
    public bool HasId => Id != Guid.Empty;
    public virtual string Name { get; set; }
    public virtual int Index { get; set; } = -1;
    [JsonInclude] public virtual bool IsDeleted { get; internal set; }
    [JsonInclude] public virtual bool IsReference { get; internal set; }
    /// <summary>The table holding this component (null when free-standing).</summary>
    [JsonIgnore] internal object Table { get; set; }
    internal T CloneAs<T>() where T : ModelComponent { var c = Json.Clone((T)this); return c; }
  }

  public enum ActiveSpace { ModelSpace = 1, PageSpace = 2 }
  public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1 }
  public enum ObjectLinetypeSource { LinetypeFromLayer = 0, LinetypeFromObject = 1 }
  public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1 }
  public enum ObjectPlotColorSource { PlotColorFromLayer = 0, PlotColorFromObject = 1 }
  public enum ObjectPlotWeightSource { PlotWeightFromLayer = 0, PlotWeightFromObject = 1 }
  public enum ObjectMode { Normal = 0, Hidden = 1, Locked = 2 }
  public enum TextHorizontalAlignment : byte { Left = 0, Center = 1, Right = 2 }
  public enum TextVerticalAlignment : byte { Top = 0, MiddleOfTop = 1, BottomOfTop = 2, Middle = 3, MiddleOfBottom = 4, Bottom = 5, BottomOfBoundingBox = 6 }

  [Flags]
  public enum ObjectType : uint
  {
    /// <summary>
    /// Only some of RhinoCommon's object types are listed here (Point and Brep, among others, are
    /// absent); the listed values match RhinoCommon's.
    /// </summary>
    None = 0, Curve = 4, Surface = 8, Mesh = 0x20, Annotation = 0x200,
    InstanceReference = 0x1000, TextDot = 0x2000, Detail = 0x8000,
    /// <summary>Same as <see cref="Detail"/>.</summary>
    Hatch = 0x10000, AnyObject = 0xFFFFFFFF,
  }

  public sealed class Layer : ModelComponent
  {
    public Layer() { }
    public Guid ParentLayerId { get; set; }
    public Color Color { get; set; } = Color.Black;
    public Color PlotColor { get; set; } = Color.Black;
    public double PlotWeight { get; set; }
    public bool IsVisible { get; set; } = true;
    public int LinetypeIndex { get; set; } = -1;
    CommonComponentTable<Layer> Owner => Table as CommonComponentTable<Layer>;
    Layer Parent => ParentLayerId == Guid.Empty ? null : Owner?.FindIdAny(ParentLayerId);

    /// <summary>Names from the root down to this layer, joined by "::".</summary>
    public string FullPath
    {
      get
      {
        var names = new List<string> { Name };
        var seen = new HashSet<Layer> { this };
        for (var p = Parent; p != null && seen.Add(p); p = p.Parent) names.Insert(0, p.Name);
        return string.Join("::", names);
      }
    }
    public Layer[] GetChildren()
    {
      var kids = Owner?.Items.Where(l => !l.IsDeleted && l.ParentLayerId == Id && Id != Guid.Empty).ToArray();
      return kids is { Length: > 0 } ? kids : null;
    }
    /// <summary>Hands the changes to the document's layer table, which raises its Modified event (the table holds this very layer).</summary>
    public bool CommitChanges() => Table is Tables.LayerTable table && !IsDeleted && table.Modified(Index);
    public static string GetLeafName(string fullPath) { if (fullPath == null) return null; int i = fullPath.LastIndexOf("::", StringComparison.Ordinal); return i < 0 ? fullPath : fullPath[(i + 2)..]; }
    public static string GetParentName(string fullPath) { if (fullPath == null) return null; int i = fullPath.LastIndexOf("::", StringComparison.Ordinal); return i < 0 ? string.Empty : fullPath[..i]; }
  }

  public sealed class Linetype : ModelComponent
  {
    public Linetype() { }
    [JsonInclude] internal List<double> Segments { get; set; } = new();
    public int SegmentCount => Segments.Count;
    public int AppendSegment(double length, bool isSolid) { Segments.Add(isSolid ? Math.Abs(length) : -Math.Abs(length)); return Segments.Count - 1; }
  }

  public sealed class Font
  {
    [JsonConstructor] public Font(string familyName) { FamilyName = familyName; }
    [JsonInclude] public string FamilyName { get; internal set; }
    [JsonInclude] public bool Bold { get; internal set; }
    [JsonInclude] public bool Italic { get; internal set; }
    public static Font FromQuartetProperties(string quartetName, bool bold, bool italic) =>
      string.IsNullOrEmpty(quartetName) ? null : new Font(quartetName) { Bold = bold, Italic = italic };
  }

  public class DimensionStyle : ModelComponent
  {
    public enum Field
    {
      TextHeight = 9, DimensionScale = 41, MeasurementScale = 42, TextHorizontalAlignment = 77,
    }
    public DimensionStyle() { }
    public double TextHeight { get; set; } = 1;
    public double DimensionScale { get; set; } = 1;
    public double TextGap { get; set; } = 0.25;
    public Font Font { get; set; } = new Font("Arial");
    public TextHorizontalAlignment TextHorizontalAlignment { get; set; } = TextHorizontalAlignment.Left;
    public TextVerticalAlignment TextVerticalAlignment { get; set; } = TextVerticalAlignment.Top;
    public TextHorizontalAlignment LeaderTextHorizontalAlignment { get; set; } = TextHorizontalAlignment.Left;
    public Guid ParentId { get; set; }
    [JsonInclude] internal HashSet<Field> Overrides { get; set; } = new();
    public bool HasFieldOverrides => Overrides.Count > 0;
    public void SetFieldOverride(Field field) => Overrides.Add(field);
    public void ClearAllFieldOverrides() => Overrides.Clear();
    public bool IsFieldOverriden(Field field) => Overrides.Contains(field);
    public DimensionStyle Duplicate() { var d = Json.Clone(this); d.IsDeleted = false; d.IsReference = false; return d; }
  }

  public sealed class HatchPattern : ModelComponent
  {
    public HatchPattern() { }
  }

  public sealed class Material : ModelComponent
  {
    public Material() { }
    public bool DisableLighting { get; set; }
    public string BitmapTexture { get; set; }
    public bool SetBitmapTexture(string filename) { if (string.IsNullOrEmpty(filename)) return false; BitmapTexture = filename; return true; }
    public bool CommitChanges() => Table != null;
  }

  public class ObjectAttributes : Runtime.CommonObject
  {
    public ObjectAttributes() { }
    public Guid ObjectId { get; set; }
    public string Name { get; set; }
    public int LayerIndex { get; set; }
    public Guid ViewportId { get; set; }
    public ActiveSpace Space { get; set; } = ActiveSpace.ModelSpace;
    public ObjectColorSource ColorSource { get; set; }
    public Color ObjectColor { get; set; } = Color.Black;
    public ObjectPlotColorSource PlotColorSource { get; set; }
    public ObjectPlotWeightSource PlotWeightSource { get; set; }
    public double PlotWeight { get; set; }
    public ObjectLinetypeSource LinetypeSource { get; set; }
    public int LinetypeIndex { get; set; } = -1;
    public ObjectMaterialSource MaterialSource { get; set; }
    public int MaterialIndex { get; set; } = -1;
    public int DisplayOrder { get; set; }
    public ObjectMode Mode { get; set; }
    [JsonInclude] public bool IsInstanceDefinitionObject { get; internal set; }
    [JsonInclude] internal List<Guid> HiddenInDetails { get; set; } = new();
    public bool AddHideInDetailOverride(Guid detailId) { if (detailId == Guid.Empty) return false; if (!HiddenInDetails.Contains(detailId)) HiddenInDetails.Add(detailId); return true; }
    public bool HasHideInDetailOverrideSet(Guid detailId) => HiddenInDetails.Contains(detailId);
    public Guid[] GetHideInDetailOverrides() => HiddenInDetails.ToArray();
    public ObjectAttributes Duplicate() => Json.Clone(this);
  }

  public class ObjectEnumeratorSettings
  {
    public bool NormalObjects { get; set; } = true;
    public bool LockedObjects { get; set; } = true;
    public bool HiddenObjects { get; set; }
    public bool DeletedObjects { get; set; }
    public bool ReferenceObjects { get; set; } = true;
    public bool SelectedObjectsFilter { get; set; }
    public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
    public int LayerIndexFilter { get; set; } = -1;
    public string NameFilter { get; set; }
    public RhinoViewport ViewportFilter { get; set; }
  }

  /// <summary>An object in a document (or inside an instance definition).</summary>
  public class RhinoObject : ModelComponent
  {
    internal RhinoObject() { }
    [JsonIgnore] public RhinoDoc Document { get; internal set; }
    public ObjectAttributes Attributes { get; set; } = new();
    public GeometryBase Geometry { get; internal set; }
    public virtual ObjectType ObjectType => Geometry?.ObjectType ?? ObjectType.None;
    public override string Name { get => Attributes.Name; set => Attributes.Name = value; }
    public bool IsInstanceDefinitionGeometry => Attributes.IsInstanceDefinitionObject;
    public bool IsHidden => Attributes.Mode == ObjectMode.Hidden;
    public bool IsLocked => Attributes.Mode == ObjectMode.Locked;
    internal bool Selected;
    /// <summary>
    /// Returns 1 for any object that is not deleted, also when on is false, and selects hidden or
    /// locked objects too. RhinoCommon returns 0 for an object left unselected and does not select
    /// objects that cannot be selected.
    /// </summary>
    public int Select(bool on) { if (IsDeleted) return 0; Selected = on; return 1; }
    public GeometryBase DuplicateGeometry() => Geometry?.Duplicate();

    // state as last committed, to tell what changed and hand the old state to event handlers
    internal string CommittedGeometry;
    internal ObjectAttributes CommittedAttributes;
    internal void Snapshot() { CommittedGeometry = Json.Serialize(Geometry); CommittedAttributes = Attributes.Duplicate(); }

    /// <summary>Stores the changes made to <see cref="Attributes"/> and <see cref="Geometry"/> and raises the document events.</summary>
    public bool CommitChanges() => Document != null && !IsDeleted && Document.Objects.Commit(this);

    internal static RhinoObject Create(GeometryBase g) => g switch
    {
      DetailView => new DetailViewObject(),
      InstanceReferenceGeometry => new InstanceObject(),
      TextEntity => new TextObject(),
      AnnotationBase => new AnnotationObjectBase(),
      Hatch => new HatchObject(),
      Curve => new CurveObject(),
      _ => new RhinoObject(),
    };
  }

  public class CurveObject : RhinoObject { internal CurveObject() { } }
  public class HatchObject : RhinoObject { internal HatchObject() { } public Hatch HatchGeometry => Geometry as Hatch; }
  public class AnnotationObjectBase : RhinoObject { internal AnnotationObjectBase() { } public AnnotationBase AnnotationGeometry => Geometry as AnnotationBase; }
  public class TextObject : AnnotationObjectBase { internal TextObject() { } public TextEntity TextGeometry => Geometry as TextEntity; }

  public class InstanceObject : RhinoObject
  {
    internal InstanceObject() { }
    InstanceReferenceGeometry Reference => (InstanceReferenceGeometry)Geometry;
    public InstanceDefinition InstanceDefinition => Document?.InstanceDefinitions.FindIdAny(Reference.ParentIdefId);
    public Transform InstanceXform => Reference.Xform;
    public Point3d InsertionPoint => Reference.Xform * Point3d.Origin;
  }

  public class DetailViewObject : RhinoObject
  {
    internal DetailViewObject() { }
    RhinoViewport _viewport;
    public DetailView DetailGeometry { get { var d = (DetailView)Geometry; d.Doc = Document; return d; } }
    public RhinoViewport Viewport => _viewport ??= new RhinoViewport(() => DetailGeometry.Viewport, () => Document?.Views.Find(Attributes.ViewportId), this);
    public bool CommitViewportChanges() => CommitChanges();
  }

  public class RhinoObjectEventArgs : EventArgs
  {
    internal RhinoObjectEventArgs(RhinoObject o) { TheObject = o; }
    public RhinoObject TheObject { get; }
    public RhinoDoc Document => TheObject.Document;
  }

  public class RhinoReplaceObjectEventArgs : EventArgs
  {
    internal RhinoReplaceObjectEventArgs(RhinoObject oldObject, RhinoObject newObject) { OldRhinoObject = oldObject; NewRhinoObject = newObject; }
    public RhinoObject OldRhinoObject { get; }
    public RhinoObject NewRhinoObject { get; }
    public RhinoDoc Document => NewRhinoObject.Document;
  }

  public class RhinoModifyObjectAttributesEventArgs : EventArgs
  {
    internal RhinoModifyObjectAttributesEventArgs(RhinoObject o, ObjectAttributes oldA, ObjectAttributes newA) { RhinoObject = o; OldAttributes = oldA; NewAttributes = newA; }
    public RhinoObject RhinoObject { get; }
    public ObjectAttributes OldAttributes { get; }
    public ObjectAttributes NewAttributes { get; }
    public RhinoDoc Document => RhinoObject.Document;
  }

  /// <summary>A block definition in a document: its member objects live here, not in the object table.</summary>
  public class InstanceDefinition : InstanceDefinitionGeometry
  {
    internal InstanceDefinition() { }
    [JsonIgnore] public RhinoDoc Document { get; internal set; }
    internal List<RhinoObject> Members { get; } = new();
    public RhinoObject[] GetObjects() => Members.ToArray();
    public int ObjectCount => Members.Count;
    public InstanceObject[] GetReferences(int wheretoLook) => Document?.InstanceDefinitions.References(this, wheretoLook) ?? Array.Empty<InstanceObject>();
  }
}

namespace Rhino.Geometry
{
  /// <summary>Block definition record as stored in a file: its objects are in the file's object table.</summary>
  public class InstanceDefinitionGeometry : DocObjects.ModelComponent
  {
    public InstanceDefinitionGeometry() { }
    public string Description { get; set; }
    public string Url { get; set; }
    public UnitSystem UnitSystem { get; set; } = UnitSystem.None;
    [JsonInclude] internal List<Guid> ObjectIds { get; set; } = new();
    public Guid[] GetObjectIds() => ObjectIds.ToArray();
  }
}
