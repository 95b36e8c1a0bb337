// Stand-in for RhinoCommon (Rhino is the host; not served here): File3dm as a plain JSON file of its own format, binary archives for plug-in data.
using System.Collections;
using System.Drawing;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.FileIO
{
  /// <summary>The JSON conventions of the file format (also used to copy geometry and attributes).</summary>
  internal static class Json
  {
    internal static readonly JsonSerializerOptions Options = new()
    {
      IgnoreReadOnlyProperties = true,
      DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
      NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
      Converters = { new ColorConverter(), new DictionaryConverter(), new JsonStringEnumConverter() },
    };
    internal static string Serialize<T>(T value) => JsonSerializer.Serialize(value, Options);
    internal static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    internal static T Clone<T>(T value) => value == null ? default : Deserialize<T>(Serialize(value));

    sealed class ColorConverter : JsonConverter<Color>
    {
      public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
      {
        var s = reader.GetString() ?? "";
        return s.StartsWith('#') ? Color.FromArgb(Convert.ToInt32(s[1..], 16)) : Color.FromName(s);
      }
      public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value.IsNamedColor ? value.Name : "#" + value.ToArgb().ToString("X8"));
    }

    /// <summary>Dictionary entries keep their value type: {"Version","Name","Items":[{"Key","Type","Value"}]}.</summary>
    sealed class DictionaryConverter : JsonConverter<ArchivableDictionary>
    {
      static readonly Dictionary<Type, string> Tags = new()
      {
        [typeof(bool)] = "bool", [typeof(int)] = "int", [typeof(long)] = "long", [typeof(float)] = "float", [typeof(double)] = "double",
        [typeof(string)] = "string", [typeof(Guid)] = "guid", [typeof(Point3d)] = "point3d", [typeof(Vector3d)] = "vector3d",
        [typeof(Color)] = "color", [typeof(ArchivableDictionary)] = "dictionary", [typeof(byte[])] = "bytes", [typeof(string[])] = "strings",
        [typeof(int[])] = "ints", [typeof(double[])] = "doubles", [typeof(Guid[])] = "guids", [typeof(bool[])] = "bools", [typeof(Point3d[])] = "points",
      };
      public override ArchivableDictionary Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
      {
        var node = JsonNode.Parse(ref reader);
        var d = new ArchivableDictionary((int?)node["Version"] ?? 0, (string)node["Name"]);
        foreach (var item in node["Items"]?.AsArray() ?? new JsonArray())
        {
          var type = Tags.First(t => t.Value == (string)item["Type"]).Key;
          d.SetRaw((string)item["Key"], item["Value"].Deserialize(type, options));
        }
        return d;
      }
      public override void Write(Utf8JsonWriter writer, ArchivableDictionary value, JsonSerializerOptions options)
      {
        writer.WriteStartObject();
        writer.WriteNumber("Version", value.Version);
        if (value.Name != null) writer.WriteString("Name", value.Name);
        writer.WriteStartArray("Items");
        foreach (var kv in value.Items)
        {
          writer.WriteStartObject();
          writer.WriteString("Key", kv.Key);
          writer.WriteString("Type", Tags[kv.Value.GetType()]);
          writer.WritePropertyName("Value");
          JsonSerializer.Serialize(writer, kv.Value, kv.Value.GetType(), options);
          writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
      }
    }
  }

  public class FileReadOptions
  {
    public bool ImportMode { get; set; }
    public bool ImportReferenceMode { get; set; }
  }

  public class FileWriteOptions
  {
    public bool WriteGeometryOnly { get; set; }
    public bool WriteSelectedObjectsOnly { get; set; }
  }

  enum ArchiveTag : byte { ChunkVersion = 1, Dictionary = 2, Bytes = 3 }

  /// <summary>Writes tagged values to a stream (plug-in document data).</summary>
  public class BinaryArchiveWriter
  {
    readonly BinaryWriter _w;
    public BinaryArchiveWriter(Stream stream) { _w = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true); }
    void Tag(ArchiveTag t) => _w.Write((byte)t);
    public void Write3dmChunkVersion(int major, int minor) { Tag(ArchiveTag.ChunkVersion); _w.Write(major); _w.Write(minor); }
    public void WriteDictionary(ArchivableDictionary dictionary) { Tag(ArchiveTag.Dictionary); _w.Write(Json.Serialize(dictionary ?? new ArchivableDictionary())); }
    public void WriteByteArray(IEnumerable<byte> value) { var b = value?.ToArray() ?? Array.Empty<byte>(); Tag(ArchiveTag.Bytes); _w.Write(b.Length); _w.Write(b); }
    public void Flush() => _w.Flush();
  }

  /// <summary>Reads values back in the order they were written; a mismatch throws (as a damaged archive would).</summary>
  public class BinaryArchiveReader
  {
    readonly BinaryReader _r;
    public BinaryArchiveReader(Stream stream) { _r = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true); }
    void Expect(ArchiveTag t)
    {
      var got = (ArchiveTag)_r.ReadByte();
      if (got != t) throw new IOException($"Archive holds {got} where {t} was read");
    }
    public void Read3dmChunkVersion(out int major, out int minor) { Expect(ArchiveTag.ChunkVersion); major = _r.ReadInt32(); minor = _r.ReadInt32(); }
    public ArchivableDictionary ReadDictionary() { Expect(ArchiveTag.Dictionary); return Json.Deserialize<ArchivableDictionary>(_r.ReadString()); }
    public byte[] ReadByteArray() { Expect(ArchiveTag.Bytes); return _r.ReadBytes(_r.ReadInt32()); }
  }

  public class File3dmCommonComponentTable<T> : CommonComponentTable<T> where T : ModelComponent
  {
    internal File3dmCommonComponentTable(File3dm file) { File = file; }
    internal File3dm File { get; }
    /// <summary>Adds a copy of the component (its id is kept when free).</summary>
    public int Add(T item) => item == null ? -1 : Append(item.CloneAs<T>());
  }

  public class File3dmLayerTable : File3dmCommonComponentTable<Layer>
  {
    internal File3dmLayerTable(File3dm f) : base(f) { }
  }
  public class File3dmDimStyleTable : File3dmCommonComponentTable<DimensionStyle>
  {
    internal File3dmDimStyleTable(File3dm f) : base(f) { }
    public DimensionStyle FindName(string name) => FindNameCore(name);
  }
  public class File3dmHatchPatternTable : File3dmCommonComponentTable<HatchPattern>
  {
    internal File3dmHatchPatternTable(File3dm f) : base(f) { }
    public HatchPattern FindName(string name) => FindNameCore(name);
  }
  public class File3dmLinetypeTable : File3dmCommonComponentTable<Linetype>
  {
    internal File3dmLinetypeTable(File3dm f) : base(f) { }
    public Linetype FindName(string name) => FindNameCore(name);
  }
  public class File3dmMaterialTable : File3dmCommonComponentTable<Material>
  {
    internal File3dmMaterialTable(File3dm f) : base(f) { }
  }

  public class File3dmInstanceDefinitionTable : File3dmCommonComponentTable<InstanceDefinitionGeometry>
  {
    internal File3dmInstanceDefinitionTable(File3dm f) : base(f) { }
    public InstanceDefinitionGeometry FindName(string name) => FindNameCore(name);
    /// <summary>Adds a definition whose objects (moved so the base point is the origin) go to the file's object table.</summary>
    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      if (string.IsNullOrWhiteSpace(name) || FindNameCore(name) != null) return -1;
      var attrs = attributes?.ToList() ?? new List<ObjectAttributes>();
      var d = new InstanceDefinitionGeometry { Name = name, Description = description };
      int i = 0;
      foreach (var g in geometry ?? Enumerable.Empty<GeometryBase>())
      {
        var geom = g.Duplicate();
        geom.Transform(Transform.Translation(Point3d.Origin - basePoint));
        var a = i < attrs.Count && attrs[i] != null ? attrs[i].Duplicate() : new ObjectAttributes();
        a.IsInstanceDefinitionObject = true;
        d.ObjectIds.Add(File.Objects.AddRaw(geom, a, copy: false));
        i++;
      }
      return d.ObjectIds.Count == 0 ? -1 : Append(d);
    }
  }

  public sealed class File3dmObject : ModelComponent
  {
    internal File3dmObject() { }
    public ObjectAttributes Attributes { get; set; } = new();
    public GeometryBase Geometry { get; set; }
    public override Guid Id { get => Attributes.ObjectId; set => Attributes.ObjectId = value; }
    public override string Name { get => Attributes.Name; set => Attributes.Name = value; }
  }

  public class File3dmObjectTable : File3dmCommonComponentTable<File3dmObject>
  {
    internal File3dmObjectTable(File3dm f) : base(f) { }
    internal Guid AddRaw(GeometryBase geometry, ObjectAttributes attributes, bool copy = true)
    {
      if (geometry == null) return Guid.Empty;
      var o = new File3dmObject { Geometry = copy ? geometry.Duplicate() : geometry, Attributes = copy ? attributes?.Duplicate() ?? new() : attributes ?? new() };
      if (o.Geometry is InstanceReferenceGeometry r) r.Resolver = File.InstanceDefinitionContent;
      Append(o);
      return o.Id;
    }
  }

  public class File3dmPlugInData
  {
    internal File3dmPlugInData(Guid id, byte[] data) { PlugInId = id; Data = data; }
    public Guid PlugInId { get; }
    internal byte[] Data { get; }
  }

  /// <summary>Plug-in document data stored in the file: one archive per plug-in.</summary>
  public class File3dmPlugInDataTable : IEnumerable<File3dmPlugInData>
  {
    internal readonly List<File3dmPlugInData> Items = new();
    internal File3dmPlugInDataTable(File3dm file) { File = file; }
    File3dm File { get; }
    /// <summary>Hands a reader over the plug-in's data to <paramref name="dataReader"/>; false when it fails or throws.</summary>
    public bool TryRead(File3dmPlugInData pluginData, Func<File3dm, BinaryArchiveReader, bool> dataReader)
    {
      if (pluginData == null || dataReader == null) return false;
      try
      {
        using var ms = new MemoryStream(pluginData.Data, writable: false);
        return dataReader(File, new BinaryArchiveReader(ms));
      }
      catch (Exception) { return false; }
    }
    /// <summary>Stores what <paramref name="dataWriter"/> writes as the plug-in's data (replacing earlier data of that plug-in).</summary>
    public void Write(Guid plugInId, Action<BinaryArchiveWriter> dataWriter)
    {
      using var ms = new MemoryStream();
      var w = new BinaryArchiveWriter(ms);
      dataWriter(w);
      w.Flush();
      Items.RemoveAll(p => p.PlugInId == plugInId);
      Items.Add(new File3dmPlugInData(plugInId, ms.ToArray()));
    }
    public IEnumerator<File3dmPlugInData> GetEnumerator() => Items.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class File3dmStringTable
  {
    internal readonly List<KeyValuePair<string, string>> Items = new();
    public void SetString(string key, string value)
    {
      int i = Items.FindIndex(x => x.Key == key);
      if (value == null) { if (i >= 0) Items.RemoveAt(i); }
      else if (i < 0) Items.Add(new(key, value)); else Items[i] = new(key, value);
    }
  }

  public class File3dmSettings
  {
    public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Millimeters;
    public double ModelAbsoluteTolerance { get; set; } = 0.001;
    public double PageAbsoluteTolerance { get; set; } = 0.001;
  }

  /// <summary>A layout as stored in the file.</summary>
  public class File3dmPageView
  {
    public string Name { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    [JsonInclude] internal ViewportData Viewport { get; set; } = new() { Id = Guid.NewGuid() };
  }

  /// <summary>
  /// A model file held in memory. <see cref="Write(string, int)"/> / <see cref="Read(string)"/> use a plain JSON file of this
  /// stand-in's own format (settings, tables, objects, layouts, strings, notes and plug-in data).
  /// </summary>
  public class File3dm : IDisposable
  {
    public File3dm()
    {
      AllLayers = new(this); AllDimStyles = new(this); AllHatchPatterns = new(this); AllLinetypes = new(this); AllMaterials = new(this);
      AllInstanceDefinitions = new(this); Objects = new(this); PlugInData = new(this);
    }
    public File3dmSettings Settings { get; private set; } = new();
    public File3dmLayerTable AllLayers { get; }
    public File3dmDimStyleTable AllDimStyles { get; }
    public File3dmHatchPatternTable AllHatchPatterns { get; }
    public File3dmLinetypeTable AllLinetypes { get; }
    public File3dmMaterialTable AllMaterials { get; }
    public File3dmInstanceDefinitionTable AllInstanceDefinitions { get; }
    public File3dmObjectTable Objects { get; }
    public File3dmPlugInDataTable PlugInData { get; }
    public File3dmStringTable Strings { get; } = new();
    public List<File3dmPageView> PageViews { get; } = new();
    public string Notes { get; set; }
    public int CurrentLayerIndex { get; set; }
    public int ArchiveVersion { get; private set; }
    public void Dispose() { }

    internal IEnumerable<GeometryBase> InstanceDefinitionContent(Guid idefId) =>
      AllInstanceDefinitions.FindIdAny(idefId)?.ObjectIds.Select(id => Objects.FindIdAny(id)?.Geometry).Where(g => g != null);

    sealed class Model
    {
      public int ArchiveVersion { get; set; }
      public File3dmSettings Settings { get; set; }
      public string Notes { get; set; }
      public int CurrentLayerIndex { get; set; }
      public List<Layer> Layers { get; set; }
      public List<Linetype> Linetypes { get; set; }
      public List<DimensionStyle> DimStyles { get; set; }
      public List<HatchPattern> HatchPatterns { get; set; }
      public List<Material> Materials { get; set; }
      public List<InstanceDefinitionGeometry> InstanceDefinitions { get; set; }
      public List<ObjectRecord> Objects { get; set; }
      public List<File3dmPageView> PageViews { get; set; }
      public List<StringRecord> Strings { get; set; }
      public List<PlugInRecord> PlugInData { get; set; }
    }
    sealed class ObjectRecord { public ObjectAttributes Attributes { get; set; } public GeometryBase Geometry { get; set; } }
    sealed class StringRecord { public string Key { get; set; } public string Value { get; set; } }
    sealed class PlugInRecord { public Guid PlugInId { get; set; } public byte[] Data { get; set; } }

    /// <summary>
    /// The version only sets the number stored in the file; every value gives the same JSON
    /// content, unlike RhinoCommon, which writes the 3dm format of the Rhino version asked for.
    /// Zero or less becomes 80, and a single-digit major version is multiplied by ten, so 7 is
    /// stored as 70 and 8 as 80.
    /// </summary>
    static int NormalizeVersion(int version) => version <= 0 ? 80 : version < 10 ? version * 10 : version;

    string ToJson(int version) => JsonSerializer.Serialize(new Model
    {
      ArchiveVersion = NormalizeVersion(version),
      Settings = Settings, Notes = Notes, CurrentLayerIndex = CurrentLayerIndex,
      Layers = AllLayers.Items, Linetypes = AllLinetypes.Items, DimStyles = AllDimStyles.Items, HatchPatterns = AllHatchPatterns.Items,
      Materials = AllMaterials.Items, InstanceDefinitions = AllInstanceDefinitions.Items,
      Objects = Objects.Items.Select(o => new ObjectRecord { Attributes = o.Attributes, Geometry = o.Geometry }).ToList(),
      PageViews = PageViews, Strings = Strings.Items.Select(i => new StringRecord { Key = i.Key, Value = i.Value }).ToList(), PlugInData = PlugInData.Items.Select(p => new PlugInRecord { PlugInId = p.PlugInId, Data = p.Data }).ToList(),
    }, Json.Options);

    static File3dm FromJson(string json)
    {
      var m = JsonSerializer.Deserialize<Model>(json, Json.Options);
      if (m?.Settings == null) return null;
      var f = new File3dm
      {
        Settings = m.Settings, Notes = m.Notes, CurrentLayerIndex = m.CurrentLayerIndex, ArchiveVersion = m.ArchiveVersion,
      };
      void Load<T>(CommonComponentTable<T> table, List<T> items) where T : ModelComponent
      {
        foreach (var i in items ?? new List<T>()) { int keep = table.Items.Count; table.Items.Add(i); i.Index = keep; i.Table = table; }
      }
      Load(f.AllLayers, m.Layers); Load(f.AllLinetypes, m.Linetypes); Load(f.AllDimStyles, m.DimStyles);
      Load(f.AllHatchPatterns, m.HatchPatterns); Load(f.AllMaterials, m.Materials); Load(f.AllInstanceDefinitions, m.InstanceDefinitions);
      foreach (var o in m.Objects ?? new()) f.Objects.AddRaw(o.Geometry, o.Attributes, copy: false);
      f.PageViews.AddRange(m.PageViews ?? new());
      foreach (var i in m.Strings ?? new()) f.Strings.SetString(i.Key, i.Value);
      foreach (var p in m.PlugInData ?? new()) f.PlugInData.Items.Add(new File3dmPlugInData(p.PlugInId, p.Data ?? Array.Empty<byte>()));
      return f;
    }

    /// <summary>Reads a file written by <see cref="Write(string, int)"/>; null when it is missing or not such a file.</summary>
    public static File3dm Read(string path)
    {
      try { return File.Exists(path) ? FromJson(File.ReadAllText(path)) : null; }
      catch (JsonException) { return null; }
    }
    public bool Write(string path, int version)
    {
      try
      {
        var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllText(path, ToJson(version));
        return true;
      }
      catch (IOException) { return false; }
      catch (UnauthorizedAccessException) { return false; }
    }
    public byte[] ToByteArray() => Encoding.UTF8.GetBytes(ToJson(ArchiveVersion));
    public static File3dm FromByteArray(byte[] bytes)
    {
      if (bytes == null || bytes.Length == 0) return null;
      try { return FromJson(Encoding.UTF8.GetString(bytes)); }
      catch (JsonException) { return null; }
    }
  }
}
