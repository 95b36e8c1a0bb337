// Stand-in for RhinoCommon (Rhino is the host; not served here): document tables with real look-ups, adds, modifies, deletes and undeletes.
using System.Collections;
using System.Drawing;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.FileIO
{
  /// <summary>Shared table logic: components kept in index order; deleted ones stay (with IsDeleted) so they can be undeleted.</summary>
  public abstract class CommonComponentTable<T> : IEnumerable<T> where T : ModelComponent
  {
    internal readonly List<T> Items = new();
    public int Count => Items.Count;
    public virtual T FindId(Guid id) => id == Guid.Empty ? null : Items.FirstOrDefault(i => i.Id == id && !i.IsDeleted);
    internal T FindIdAny(Guid id) => id == Guid.Empty ? null : Items.FirstOrDefault(i => i.Id == id && !i.IsDeleted) ?? Items.LastOrDefault(i => i.Id == id);
    public T FindIndex(int index) => index >= 0 && index < Items.Count ? Items[index] : null;
    internal T FindNameCore(string name) => name == null ? null : Items.FirstOrDefault(i => !i.IsDeleted && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Appends the component; its id is kept unless empty or used by a live component.</summary>
    internal int Append(T item)
    {
      if (item.Id == Guid.Empty || Items.Any(i => !i.IsDeleted && i.Id == item.Id)) item.Id = Guid.NewGuid();
      item.Index = Items.Count;
      item.Table = this;
      Items.Add(item);
      return item.Index;
    }
    internal string UnusedName(string root)
    {
      for (int n = 1; ; n++) { var name = $"{root} {n:00}"; if (FindNameCore(name) == null) return name; }
    }
    public virtual IEnumerator<T> GetEnumerator() { for (int i = 0; i < Items.Count; i++) yield return Items[i]; }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Rhino.DocObjects.Tables
{
  public abstract class RhinoDocCommonTable<T> : CommonComponentTable<T> where T : ModelComponent
  {
    internal RhinoDocCommonTable(RhinoDoc doc) { Document = doc; }
    public RhinoDoc Document { get; }
    public T this[int index] => index >= 0 && index < Items.Count ? Items[index] : null;
    public virtual bool Delete(T item) => item != null && DeleteAt(item.Index, true);
    internal virtual bool DeleteAt(int index, bool quiet)
    {
      var item = this[index];
      if (item == null || item.IsDeleted) return false;
      item.IsDeleted = true;
      return true;
    }
    internal T AddCopy(T item, bool reference = false)
    {
      var c = item.CloneAs<T>();
      c.IsDeleted = false; c.IsReference = reference;
      Append(c);
      return c;
    }
  }

  public enum LayerTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3 }

  public class LayerTableEventArgs : EventArgs
  {
    internal LayerTableEventArgs(RhinoDoc doc, LayerTableEventType type, int index) { Document = doc; EventType = type; LayerIndex = index; }
    public RhinoDoc Document { get; }
    public LayerTableEventType EventType { get; }
    public int LayerIndex { get; }
    public Layer NewState => Document.Layers[LayerIndex];
  }

  public sealed class LayerTable : RhinoDocCommonTable<Layer>
  {
    internal LayerTable(RhinoDoc doc) : base(doc) { }
    public int CurrentLayerIndex { get; set; }

    void Raise(LayerTableEventType type, int index) => RhinoDoc.RaiseLayerTableEvent(new LayerTableEventArgs(Document, type, index));

    bool NameInUse(string name, Guid parentId, int except) =>
      Items.Any(l => !l.IsDeleted && l.Index != except && l.ParentLayerId == parentId && string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Adds a copy of <paramref name="layer"/>; -1 when the name is empty or used by a sibling.</summary>
    public int Add(Layer layer)
    {
      if (layer == null || string.IsNullOrWhiteSpace(layer.Name) || layer.Name.Contains("::")) return -1;
      var parent = layer.ParentLayerId == Guid.Empty ? Guid.Empty : (FindId(layer.ParentLayerId)?.Id ?? Guid.Empty);
      if (NameInUse(layer.Name, parent, -1)) return -1;
      var c = AddCopy(layer);
      c.ParentLayerId = parent;
      Raise(LayerTableEventType.Added, c.Index);
      return c.Index;
    }
    public int Add(string layerName, Color layerColor) => Add(new Layer { Name = layerName, Color = layerColor });
    public Layer FindName(string layerName) => FindNameCore(layerName);
    public int FindByFullPath(string layerPath, int notFoundReturnValue) =>
      Items.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.FullPath, layerPath?.Trim(), StringComparison.OrdinalIgnoreCase))?.Index ?? notFoundReturnValue;


    /// <summary>Deletes the layer and its sub-layers; fails for the current layer or a layer holding objects.</summary>
    public bool Delete(int layerIndex, bool quiet)
    {
      var l = this[layerIndex];
      if (l == null || l.IsDeleted || layerIndex == CurrentLayerIndex) return false;
      if (Document.Objects.Items.Any(o => !o.IsDeleted && o.Attributes.LayerIndex == layerIndex)) return false;
      foreach (var child in l.GetChildren() ?? Array.Empty<Layer>())
        if (!Delete(child.Index, quiet)) return false;
      l.IsDeleted = true;
      Raise(LayerTableEventType.Deleted, layerIndex);
      return true;
    }
    public bool Delete(Layer layer, bool quiet) => layer != null && Delete(layer.Index, quiet);
    public override bool Delete(Layer item) => Delete(item, true);
    internal bool Modified(int layerIndex) { Raise(LayerTableEventType.Modified, layerIndex); return true; }
    public bool Undelete(int layerIndex)
    {
      var l = this[layerIndex];
      if (l == null || !l.IsDeleted) return false;
      l.IsDeleted = false;
      Raise(LayerTableEventType.Undeleted, layerIndex);
      return true;
    }
  }

  public sealed class LinetypeTable : RhinoDocCommonTable<Linetype>
  {
    internal LinetypeTable(RhinoDoc doc) : base(doc) { }
    public int Add(Linetype linetype)
    {
      if (linetype == null || string.IsNullOrWhiteSpace(linetype.Name) || FindName(linetype.Name) != null) return -1;
      return AddCopy(linetype).Index;
    }
    public int Add(string name, IEnumerable<double> segmentLengths)
    {
      var lt = new Linetype { Name = name };
      lt.Segments.AddRange(segmentLengths ?? Enumerable.Empty<double>());
      return Add(lt);
    }
    public Linetype FindName(string name) => FindNameCore(name);
    public int Find(string name) => FindNameCore(name)?.Index ?? -1;
    public override bool Delete(Linetype item) => item != null && Delete(item.Index, true);
    public bool Delete(int index, bool quiet) =>
      !Document.Layers.Items.Any(l => !l.IsDeleted && l.LinetypeIndex == index) && !Document.Objects.Items.Any(o => !o.IsDeleted && o.Attributes.LinetypeIndex == index) && DeleteAt(index, quiet);
  }

  public sealed class DimStyleTable : RhinoDocCommonTable<DimensionStyle>
  {
    internal DimStyleTable(RhinoDoc doc) : base(doc) { Append(new DimensionStyle { Name = "Default" }); }
    public int CurrentIndex { get; private set; }
    public DimensionStyle Current => this[CurrentIndex];
    public int Add(DimensionStyle dimstyle, bool reference)
    {
      if (dimstyle == null || string.IsNullOrWhiteSpace(dimstyle.Name) || FindName(dimstyle.Name) != null) return -1;
      return AddCopy(dimstyle, reference).Index;
    }
    /// <summary>New style with the current style's settings.</summary>
    public int Add(string name)
    {
      if (string.IsNullOrWhiteSpace(name) || FindName(name) != null) return -1;
      var s = Current.Duplicate(); s.Id = Guid.Empty; s.Name = name; s.ClearAllFieldOverrides(); s.UserDictionary.Clear();
      return AddCopy(s).Index;
    }
    public DimensionStyle FindName(string name) => FindNameCore(name);
    public override DimensionStyle FindId(Guid id) => base.FindId(id);
    public bool Delete(int index, bool quiet) => index != CurrentIndex && DeleteAt(index, quiet);
    public override bool Delete(DimensionStyle item) => item != null && Delete(item.Index, true);
    public bool Modify(DimensionStyle newSettings, int dimstyleIndex, bool quiet)
    {
      var s = this[dimstyleIndex];
      if (s == null || newSettings == null || s.IsDeleted) return false;
      var other = FindName(newSettings.Name);
      if (other != null && other.Index != dimstyleIndex) return false;
      var c = newSettings.Duplicate();
      // Only the fields set below, the overrides, the parent id and the user data are copied onto
      // the stored style in this stub, so any other setting keeps its old value; Rhino's Modify
      // applies all of the new settings.
      s.Name = c.Name; s.TextHeight = c.TextHeight; s.DimensionScale = c.DimensionScale; s.TextGap = c.TextGap; s.Font = c.Font;
      s.TextHorizontalAlignment = c.TextHorizontalAlignment; s.TextVerticalAlignment = c.TextVerticalAlignment;
      s.LeaderTextHorizontalAlignment = c.LeaderTextHorizontalAlignment; s.Overrides = c.Overrides; s.ParentId = c.ParentId;
      s.CopyUserDataFrom(c);
      return true;
    }
  }

  public sealed class HatchPatternTable : RhinoDocCommonTable<HatchPattern>
  {
    internal HatchPatternTable(RhinoDoc doc) : base(doc)
    {
      Append(new HatchPattern { Name = "Solid" });
      foreach (var n in new[] { "Hatch1", "Hatch2", "Hatch3", "HatchDash", "Grid", "Grid60", "Plus", "Squares" }) Append(new HatchPattern { Name = n });
    }
    public int CurrentHatchPatternIndex { get; set; }
    public int Add(HatchPattern pattern)
    {
      if (pattern == null || string.IsNullOrWhiteSpace(pattern.Name) || FindName(pattern.Name) != null) return -1;
      return AddCopy(pattern).Index;
    }
    public HatchPattern FindName(string name) => FindNameCore(name);
    public bool Delete(int index, bool quiet) =>
      index != CurrentHatchPatternIndex && !Document.Objects.Items.Any(o => !o.IsDeleted && o.Geometry is Hatch h && h.PatternIndex == index) && DeleteAt(index, quiet);
    public bool Delete(HatchPattern item, bool quiet) => item != null && Delete(item.Index, quiet);
    public override bool Delete(HatchPattern item) => Delete(item, true);
  }

  public sealed class MaterialTable : RhinoDocCommonTable<Material>
  {
    internal MaterialTable(RhinoDoc doc) : base(doc) { }
    public int Add() => Add(new Material());
    public int Add(Material material) => Add(material, false);
    public int Add(Material material, bool reference) => material == null ? -1 : AddCopy(material, reference).Index;
    public int Find(string materialName, bool ignoreDeletedMaterials) =>
      Items.FirstOrDefault(m => (!ignoreDeletedMaterials || !m.IsDeleted) && string.Equals(m.Name, materialName, StringComparison.OrdinalIgnoreCase))?.Index ?? -1;
    public int Find(Guid materialId, bool ignoreDeletedItems) =>
      Items.FirstOrDefault(m => (!ignoreDeletedItems || !m.IsDeleted) && m.Id == materialId)?.Index ?? -1;
  }

  /// <summary>Document user text (key/value strings; "section\entry" keys for sectioned values).</summary>
  public sealed class StringTable
  {
    internal readonly List<KeyValuePair<string, string>> Items = new();
    internal StringTable() { }
    int IndexOf(string key) => Items.FindIndex(i => i.Key == key);
    public string GetValue(string key) { int i = IndexOf(key); return i < 0 ? null : Items[i].Value; }
    /// <summary>Sets the value and returns the previous one (null when new).</summary>
    public string SetString(string key, string value)
    {
      if (key == null) return null;
      int i = IndexOf(key);
      var old = i < 0 ? null : Items[i].Value;
      if (value == null) { if (i >= 0) Items.RemoveAt(i); }
      else if (i < 0) Items.Add(new(key, value));
      else Items[i] = new(key, value);
      return old;
    }
  }

  public enum InstanceDefinitionTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3 }

  public class InstanceDefinitionTableEventArgs : EventArgs
  {
    internal InstanceDefinitionTableEventArgs(RhinoDoc doc, InstanceDefinitionTableEventType type, int index) { Document = doc; EventType = type; InstanceDefinitionIndex = index; }
    public RhinoDoc Document { get; }
    public InstanceDefinitionTableEventType EventType { get; }
    public int InstanceDefinitionIndex { get; }
    public InstanceDefinition NewState => Document.InstanceDefinitions[InstanceDefinitionIndex];
  }

  public sealed class InstanceDefinitionTable : RhinoDocCommonTable<InstanceDefinition>
  {
    internal InstanceDefinitionTable(RhinoDoc doc) : base(doc) { }
    void Raise(InstanceDefinitionTableEventType type, int index) =>
      RhinoDoc.RaiseInstanceDefinitionTableEvent(new InstanceDefinitionTableEventArgs(Document, type, index));

    public InstanceDefinition Find(string instanceDefinitionName) => FindNameCore(instanceDefinitionName);
    public override InstanceDefinition FindId(Guid id) => base.FindId(id);
    public InstanceDefinition[] GetList(bool ignoreDeleted) => Items.Where(d => !ignoreDeleted || !d.IsDeleted).ToArray();
    /// <summary>A name not used by any definition: the root followed by a two-digit number.</summary>
    public string GetUnusedInstanceDefinitionName(string root) => UnusedName(string.IsNullOrWhiteSpace(root) ? "Block" : root.Trim());

    List<RhinoObject> MakeMembers(Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      var attrs = attributes?.ToList() ?? new List<ObjectAttributes>();
      var shift = Transform.Translation(Point3d.Origin - basePoint);
      var members = new List<RhinoObject>();
      int i = 0;
      foreach (var g in geometry ?? Enumerable.Empty<GeometryBase>())
      {
        if (g == null) { i++; continue; }
        var geom = g.Duplicate();
        if (basePoint != Point3d.Origin) geom.Transform(shift);
        var a = (i < attrs.Count && attrs[i] != null ? attrs[i].Duplicate() : Document.CreateDefaultAttributes());
        a.IsInstanceDefinitionObject = true;
        if (a.ObjectId == Guid.Empty || members.Any(m => m.Id == a.ObjectId)) a.ObjectId = Guid.NewGuid();
        members.Add(Document.Objects.MakeObject(geom, a));
        i++;
      }
      return members;
    }
    void SetMembers(InstanceDefinition d, List<RhinoObject> members)
    {
      d.Members.Clear(); d.Members.AddRange(members);
      d.ObjectIds = members.Select(m => m.Id).ToList();
    }

    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry) => Add(name, description, basePoint, geometry, null);
    public int Add(string name, string description, Point3d basePoint, GeometryBase geometry, ObjectAttributes attributes) =>
      Add(name, description, basePoint, new[] { geometry }, new[] { attributes });
    /// <summary>Adds a definition from copies of the geometry (moved so the base point is the origin); -1 when the name is used or nothing is given.</summary>
    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      if (string.IsNullOrWhiteSpace(name) || Find(name) != null) return -1;
      var members = MakeMembers(basePoint, geometry, attributes);
      if (members.Count == 0) return -1;
      var d = new InstanceDefinition { Name = name, Description = description, Document = Document, UnitSystem = Document.ModelUnitSystem };
      SetMembers(d, members);
      Append(d);
      Raise(InstanceDefinitionTableEventType.Added, d.Index);
      return d.Index;
    }

    /// <summary>Adds a definition read from a file (keeping its id); used when opening documents.</summary>
    internal int AddFromFile(InstanceDefinitionGeometry source, IEnumerable<(GeometryBase g, ObjectAttributes a)> members)
    {
      var d = new InstanceDefinition { Document = Document };
      d.Id = source.Id; d.Name = source.Name; d.Description = source.Description; d.Url = source.Url; d.UnitSystem = source.UnitSystem;
      d.IsDeleted = source.IsDeleted; d.IsReference = source.IsReference;
      d.CopyUserDataFrom(source);
      var list = members.Select(m => { var a = m.a.Duplicate(); a.IsInstanceDefinitionObject = true; return Document.Objects.MakeObject(m.g.Duplicate(), a); }).ToList();
      SetMembers(d, list);
      Append(d);
      return d.Index;
    }

    public bool Modify(InstanceDefinition idef, string newName, string newDescription, bool quiet) => idef != null && Modify(idef.Index, newName, newDescription, quiet);
    public bool Modify(int idefIndex, string newName, string newDescription, bool quiet)
    {
      var d = this[idefIndex];
      if (d == null || d.IsDeleted || string.IsNullOrWhiteSpace(newName)) return false;
      var other = Find(newName);
      if (other != null && other.Index != idefIndex) return false;
      d.Name = newName; d.Description = newDescription;
      Raise(InstanceDefinitionTableEventType.Modified, idefIndex);
      return true;
    }
    public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
    {
      var d = this[idefIndex];
      if (d == null || d.IsDeleted) return false;
      var members = MakeMembers(Point3d.Origin, newGeometry, newAttributes);
      if (members.Count == 0) return false;
      SetMembers(d, members);
      Raise(InstanceDefinitionTableEventType.Modified, idefIndex);
      return true;
    }

    /// <summary>Deletes the definition; with <paramref name="deleteReferences"/> its placed instances go too, otherwise it must be unused.</summary>
    public bool Delete(int idefIndex, bool deleteReferences, bool quiet)
    {
      var d = this[idefIndex];
      if (d == null || d.IsDeleted) return false;
      var refs = References(d, 1);
      if (refs.Length > 0 && !deleteReferences) return false;
      foreach (var r in refs.Where(r => !r.IsInstanceDefinitionGeometry)) Document.Objects.Delete(r, true);
      foreach (var container in Items.Where(c => !c.IsDeleted && c != d))
        if (container.Members.RemoveAll(m => m is InstanceObject io && ((InstanceReferenceGeometry)io.Geometry).ParentIdefId == d.Id) > 0)
          container.ObjectIds = container.Members.Select(m => m.Id).ToList();
      d.IsDeleted = true;
      Raise(InstanceDefinitionTableEventType.Deleted, idefIndex);
      return true;
    }
    public override bool Delete(InstanceDefinition item) => item != null && Delete(item.Index, true, false);
    public bool Undelete(int idefIndex)
    {
      var d = this[idefIndex];
      if (d == null || !d.IsDeleted || Find(d.Name) != null) return false;
      d.IsDeleted = false;
      Raise(InstanceDefinitionTableEventType.Undeleted, idefIndex);
      return true;
    }

    /// <summary>Instances of <paramref name="idef"/>: 0 = top level, 1 = top level and nested, 2 = nested only.</summary>
    internal InstanceObject[] References(InstanceDefinition idef, int wheretoLook)
    {
      bool Refers(RhinoObject o) => o is InstanceObject io && !o.IsDeleted && ((InstanceReferenceGeometry)io.Geometry).ParentIdefId == idef.Id;
      var result = new List<InstanceObject>();
      if (wheretoLook != 2) result.AddRange(Document.Objects.Items.Where(Refers).Cast<InstanceObject>());
      if (wheretoLook != 0) result.AddRange(Items.Where(d => !d.IsDeleted).SelectMany(d => d.Members).Where(Refers).Cast<InstanceObject>());
      return result.ToArray();
    }
  }

  public class ObjectTable : RhinoDocCommonTable<RhinoObject>
  {
    internal ObjectTable(RhinoDoc doc) : base(doc) { }

    /// <summary>Wraps geometry and attributes in the matching object type (not yet in the table).</summary>
    internal RhinoObject MakeObject(GeometryBase geometry, ObjectAttributes attributes)
    {
      var o = RhinoObject.Create(geometry);
      o.Document = Document; o.Geometry = geometry; o.Attributes = attributes;
      o.ShareUserDataWith(geometry);
      if (attributes.ObjectId == Guid.Empty) attributes.ObjectId = Guid.NewGuid();
      o.Id = attributes.ObjectId;
      if (geometry is InstanceReferenceGeometry r) r.Resolver = Document.InstanceDefinitionContent;
      if (geometry is DetailView dv) { dv.Doc = Document; if (dv.Viewport.Id == Guid.Empty) dv.Viewport.Id = Guid.NewGuid(); }
      o.Snapshot();
      return o;
    }

    internal Guid AddObject(GeometryBase geometry, ObjectAttributes attributes, bool copy = true, bool raise = true)
    {
      if (geometry == null) return Guid.Empty;
      var a = attributes == null ? Document.CreateDefaultAttributes() : (copy ? attributes.Duplicate() : attributes);
      a.IsInstanceDefinitionObject = false;
      if (a.ObjectId != Guid.Empty && FindId(a.ObjectId) != null) a.ObjectId = Guid.Empty;
      if (a.ViewportId != Guid.Empty && Document.Views.Find(a.ViewportId) is RhinoPageView) a.Space = ActiveSpace.PageSpace;
      var o = MakeObject(copy ? geometry.Duplicate() : geometry, a);
      Append(o);
      o.Id = a.ObjectId;
      if (raise) RhinoDoc.RaiseAddRhinoObject(new RhinoObjectEventArgs(o));
      return o.Id;
    }

    public Guid Add(GeometryBase geometry, ObjectAttributes attributes) => AddObject(geometry, attributes);
    public Guid AddLine(Line line) => AddLine(line, null);
    public Guid AddLine(Line line, ObjectAttributes attributes) => line.IsValid ? AddObject(new LineCurve(line), attributes, false) : Guid.Empty;
    public Guid AddLine(Point3d from, Point3d to) => AddLine(new Line(from, to));
    public Guid AddPolyline(IEnumerable<Point3d> points, ObjectAttributes attributes) => points == null ? Guid.Empty : AddObject(new PolylineCurve(points), attributes, false);
    public Guid AddText(TextEntity text, ObjectAttributes attributes) => AddObject(text, attributes);
    public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform) => AddInstanceObject(instanceDefinitionIndex, instanceXform, null);
    public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
    {
      var d = Document.InstanceDefinitions[instanceDefinitionIndex];
      if (d == null || d.IsDeleted) return Guid.Empty;
      return AddObject(new InstanceReferenceGeometry(d.Id, instanceXform), attributes, false);
    }
    /// <summary>Adds a rectangle on the plane carrying a new material with the picture as its bitmap texture.</summary>
    public Guid AddPictureFrame(Plane plane, string texturePath, bool asMesh, double width, double height, bool selfIllumination, bool embedBitmap)
    {
      if (width <= 0 || height <= 0 || string.IsNullOrEmpty(texturePath)) return Guid.Empty;
      var m = new Material { Name = Path.GetFileNameWithoutExtension(texturePath), DisableLighting = selfIllumination };
      m.SetBitmapTexture(texturePath);
      int mi = Document.Materials.Add(m);
      var a = Document.CreateDefaultAttributes();
      a.MaterialIndex = mi; a.MaterialSource = ObjectMaterialSource.MaterialFromObject;
      return AddObject(new PlaneSurface(plane, new Interval(0, width), new Interval(0, height)), a, false);
    }

    /// <summary>Adds the pieces of the instance (definition objects moved by its transform); nested instances are exploded when asked.</summary>
    public Guid[] AddExplodedInstancePieces(InstanceObject instance, bool explodeNestedInstances, bool deleteInstance)
    {
      if (instance?.InstanceDefinition == null) return Array.Empty<Guid>();
      var ids = new List<Guid>();
      void Explode(InstanceDefinition d, Transform xform, int depth)
      {
        foreach (var m in d.Members)
        {
          if (explodeNestedInstances && m is InstanceObject nested && nested.InstanceDefinition is { } inner && depth < 64)
          {
            Explode(inner, xform * nested.InstanceXform, depth + 1);
            continue;
          }
          var g = m.Geometry.Duplicate(); g.Transform(xform);
          var a = m.Attributes.Duplicate(); a.ObjectId = Guid.Empty; a.Space = instance.Attributes.Space; a.ViewportId = instance.Attributes.ViewportId;
          ids.Add(AddObject(g, a, false));
        }
      }
      Explode(instance.InstanceDefinition, instance.InstanceXform, 0);
      if (deleteInstance) Delete(instance, true);
      return ids.ToArray();
    }

    public RhinoObject Find(Guid id) => FindId(id);
    public override RhinoObject FindId(Guid id) => base.FindId(id);
    public RhinoObject[] FindByLayer(Layer layer) => layer == null ? Array.Empty<RhinoObject>() : Items.Where(o => !o.IsDeleted && o.Attributes.LayerIndex == layer.Index).ToArray();
    public RhinoObject[] FindByObjectType(ObjectType typeFilter) => Items.Where(o => !o.IsDeleted && (o.ObjectType & typeFilter) != 0).ToArray();
    public RhinoObject[] FindByFilter(ObjectEnumeratorSettings filter) => GetObjectList(filter).ToArray();
    public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings)
    {
      var f = settings ?? new ObjectEnumeratorSettings();
      RhinoPageView page = f.ViewportFilter?.ParentView as RhinoPageView;
      bool pageFilter = page != null && f.ViewportFilter.Id == page.MainViewport.Id;
      return Items.Where(o =>
        (f.DeletedObjects ? o.IsDeleted : !o.IsDeleted)
        && (o.ObjectType & f.ObjectTypeFilter) != 0
        && (f.LayerIndexFilter < 0 || o.Attributes.LayerIndex == f.LayerIndexFilter)
        && (f.ReferenceObjects || !o.IsReference)
        && (f.HiddenObjects || !o.IsHidden) && (f.LockedObjects || !o.IsLocked) && (f.NormalObjects || o.IsHidden || o.IsLocked)
        && (!f.SelectedObjectsFilter || o.Selected)
        && (f.NameFilter == null || string.Equals(o.Name, f.NameFilter, StringComparison.OrdinalIgnoreCase))
        && (f.ViewportFilter == null || (pageFilter ? o.Attributes.Space == ActiveSpace.PageSpace && o.Attributes.ViewportId == page.MainViewport.Id
                                                   : o.Attributes.Space != ActiveSpace.PageSpace && !o.Attributes.HasHideInDetailOverrideSet(f.ViewportFilter.Id))));
    }
    /// <summary>
    /// Both flags are ignored in this stub: every live selected object comes back, whereas Rhino
    /// leaves out lights and grips unless the matching flag is true.
    /// </summary>
    public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => Items.Where(o => !o.IsDeleted && o.Selected).ToArray();
    public int UnselectAll() { int n = 0; foreach (var o in Items.Where(o => o.Selected)) { o.Selected = false; n++; } return n; }

    public bool Delete(Guid objectId, bool quiet) => Delete(FindId(objectId), quiet);
    public bool Delete(RhinoObject obj, bool quiet)
    {
      if (obj == null || obj.IsDeleted || obj.Document != Document || !Items.Contains(obj)) return false;
      obj.IsDeleted = true; obj.Selected = false;
      RhinoDoc.RaiseDeleteRhinoObject(new RhinoObjectEventArgs(obj));
      return true;
    }
    public override bool Delete(RhinoObject item) => Delete(item, true);

    public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
    {
      if (obj == null || obj.IsDeleted || newAttributes == null) return false;
      var a = newAttributes.Duplicate(); a.ObjectId = obj.Id;
      obj.Attributes = a;
      return Commit(obj);
    }

    public bool Replace(Guid objectId, GeometryBase geometry)
    {
      var o = FindId(objectId);
      if (o == null || geometry == null) return false;
      var kind = RhinoObject.Create(geometry).GetType();
      if (kind != o.GetType())
      {
        // the object changes kind: a new object with the same id and attributes takes its place
        var n = MakeObject(geometry.Duplicate(), o.Attributes.Duplicate());
        Items[o.Index] = n; n.Index = o.Index; n.Table = this; n.Id = o.Id; o.IsDeleted = true;
        RaiseReplace(o, n);
        return true;
      }
      o.Geometry = geometry.Duplicate();
      o.ShareUserDataWith(o.Geometry);
      if (o.Geometry is InstanceReferenceGeometry r) r.Resolver = Document.InstanceDefinitionContent;
      return Commit(o);
    }

    /// <summary>Points the instance at another definition (same id, attributes and transform).</summary>
    public bool ReplaceInstanceObject(Guid objectId, int instanceDefinitionIndex)
    {
      var d = Document.InstanceDefinitions[instanceDefinitionIndex];
      if (FindId(objectId) is not InstanceObject io || d == null || d.IsDeleted) return false;
      return Replace(objectId, new InstanceReferenceGeometry(d.Id, io.InstanceXform));
    }


    void RaiseReplace(RhinoObject old, RhinoObject now)
    {
      RhinoDoc.RaiseReplaceRhinoObject(new RhinoReplaceObjectEventArgs(old, now));
      RhinoDoc.RaiseDeleteRhinoObject(new RhinoObjectEventArgs(old));
      RhinoDoc.RaiseAddRhinoObject(new RhinoObjectEventArgs(now));
    }

    /// <summary>
    /// Compares the object with its last committed state: changed geometry replaces the object (replace, delete old, add new
    /// events, as Rhino does); changed attributes raise ModifyObjectAttributes.
    /// </summary>
    internal bool Commit(RhinoObject o)
    {
      if (o.Document != Document) return false;
      o.Attributes.ObjectId = o.Id;
      if (o.Geometry is DetailView dv) dv.Doc = Document;
      var geometryNow = Json.Serialize(o.Geometry);
      bool geometryChanged = geometryNow != o.CommittedGeometry;
      bool attributesChanged = Json.Serialize(o.Attributes) != Json.Serialize(o.CommittedAttributes);
      var oldAttributes = o.CommittedAttributes;
      if (geometryChanged && !o.IsInstanceDefinitionGeometry)
      {
        var old = MakeOld(o);
        o.Snapshot();
        RaiseReplace(old, o);
      }
      else if (attributesChanged && !o.IsInstanceDefinitionGeometry)
      {
        o.Snapshot();
        RhinoDoc.RaiseModifyObjectAttributes(new RhinoModifyObjectAttributesEventArgs(o, oldAttributes, o.Attributes.Duplicate()));
      }
      else o.Snapshot();
      return true;
    }

    RhinoObject MakeOld(RhinoObject o)
    {
      var g = Json.Deserialize<GeometryBase>(o.CommittedGeometry);
      var old = RhinoObject.Create(g);
      old.Document = Document; old.Geometry = g; old.ShareUserDataWith(g); old.Attributes = o.CommittedAttributes.Duplicate(); old.Id = o.Id; old.Index = o.Index;
      old.IsDeleted = true;
      if (g is InstanceReferenceGeometry r) r.Resolver = Document.InstanceDefinitionContent;
      if (g is DetailView dv) dv.Doc = Document;
      old.Snapshot();
      return old;
    }

    /// <summary>Live (not deleted) objects.</summary>
    public override IEnumerator<RhinoObject> GetEnumerator() { for (int i = 0; i < Items.Count; i++) if (!Items[i].IsDeleted) yield return Items[i]; }
  }
}
