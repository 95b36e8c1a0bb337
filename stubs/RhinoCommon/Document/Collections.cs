// Stand-in for RhinoCommon (Rhino is the host; not served here): typed user dictionaries and point lists.
using System.Collections;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Collections
{
  /// <summary>Typed key/value store kept on objects, layers, definitions and in plug-in document data.</summary>
  public class ArchivableDictionary : IEnumerable<KeyValuePair<string, object>>
  {
    readonly Dictionary<string, object> _items = new(StringComparer.Ordinal);
    public ArchivableDictionary() { }
    public ArchivableDictionary(int version, string name) { Version = version; Name = name; }
    public int Version { get; set; }
    public string Name { get; set; }
    public int Count => _items.Count;
    public string[] Keys => _items.Keys.ToArray();
    public bool ContainsKey(string key) => key != null && _items.ContainsKey(key);
    public bool Remove(string key) => key != null && _items.Remove(key);
    public void Clear() => _items.Clear();

    public object this[string key]
    {
      get => _items[key];
      set => SetItem(key, value);
    }

    internal static object Copy(object v) => v switch
    {
      ArchivableDictionary d => d.Clone(),
      Array a => a.Clone(),
      _ => v,
    };

    static bool Supported(object v) => v is bool or int or long or float or double or string or Guid or Point3d or Vector3d
      or Color or ArchivableDictionary or byte[] or string[] or int[] or double[] or Guid[] or bool[] or Point3d[];

    bool SetItem(string key, object value)
    {
      if (key == null) throw new ArgumentNullException(nameof(key));
      if (value == null) return false; // as Rhino: a null value is not set, the key keeps what it had
      if (value.GetType().IsEnum) value = value.ToString();
      if (!Supported(value)) throw new ArgumentException($"Unsupported value type for key '{key}'");
      _items[key] = value;
      return true;
    }

    public bool Set(string key, bool val) => SetItem(key, val);
    public bool Set(string key, int val) => SetItem(key, val);
    public bool Set(string key, double val) => SetItem(key, val);
    public bool Set(string key, string val) => SetItem(key, val);
    public bool Set(string key, Guid val) => SetItem(key, val);
    public bool Set(string key, ArchivableDictionary val) => SetItem(key, val);

    public bool SetEnumValue<T>(string key, T enumValue) where T : struct, IConvertible => SetItem(key, enumValue.ToString());

    public T GetEnumValue<T>(string key) where T : struct, IConvertible
    {
      if (!TryGetEnumValue(key, out T v)) throw new KeyNotFoundException(key);
      return v;
    }

    public bool TryGetEnumValue<T>(string key, out T enumValue) where T : struct, IConvertible
    {
      enumValue = default;
      if (key == null || !_items.TryGetValue(key, out var v)) return false;
      if (v is string s) return Enum.TryParse(s, out enumValue);
      if (v is int i && Enum.IsDefined(typeof(T), i)) { enumValue = (T)Enum.ToObject(typeof(T), i); return true; }
      return false;
    }

    bool TryGet<T>(string key, out T value)
    {
      value = default;
      if (key != null && _items.TryGetValue(key, out var v))
      {
        if (v is T t) { value = t; return true; }
        if (typeof(T) == typeof(double) && v is int or long or float) { value = (T)(object)Convert.ToDouble(v); return true; }
        if (typeof(T) == typeof(int) && v is long l && l >= int.MinValue && l <= int.MaxValue) { value = (T)(object)(int)l; return true; }
      }
      return false;
    }

    T Get<T>(string key)
    {
      if (key == null || !_items.ContainsKey(key)) throw new KeyNotFoundException(key);
      if (!TryGet(key, out T v)) throw new InvalidCastException($"Value of '{key}' is not a {typeof(T).Name}");
      return v;
    }
    T Get<T>(string key, T defaultValue) => TryGet(key, out T v) ? v : defaultValue;

    public bool TryGetValue(string key, out object value) { value = null; return key != null && _items.TryGetValue(key, out value); }
    public bool TryGetBool(string key, out bool value) => TryGet(key, out value);
    public bool TryGetDouble(string key, out double value) => TryGet(key, out value);
    public bool TryGetString(string key, out string value) => TryGet(key, out value);
    public bool TryGetGuid(string key, out Guid value) => TryGet(key, out value);

    public bool GetBool(string key, bool defaultValue) => Get(key, defaultValue);
    public int GetInteger(string key, int defaultValue) => Get(key, defaultValue);
    public int Getint(string key, int defaultValue) => Get(key, defaultValue);
    public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
    public string GetString(string key) => Get<string>(key);
    public string GetString(string key, string defaultValue) => Get(key, defaultValue);
    public Guid GetGuid(string key) => Get<Guid>(key);
    public Guid GetGuid(string key, Guid defaultValue) => Get(key, defaultValue);
    public ArchivableDictionary GetDictionary(string key, ArchivableDictionary defaultValue) => Get(key, defaultValue);

    public ArchivableDictionary Clone()
    {
      var d = new ArchivableDictionary(Version, Name);
      foreach (var kv in _items) d._items[kv.Key] = Copy(kv.Value);
      return d;
    }

    /// <summary>Copies every entry of <paramref name="source"/> into this dictionary (existing keys are replaced).</summary>
    public bool AddContentsFrom(ArchivableDictionary source)
    {
      if (source == null) return false;
      foreach (var kv in source._items) _items[kv.Key] = Copy(kv.Value);
      return true;
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    // raw access for the file format
    internal IEnumerable<KeyValuePair<string, object>> Items => _items;
    internal void SetRaw(string key, object value) => _items[key] = value;
  }

  public class RhinoList<T> : List<T>
  {
    public RhinoList(IEnumerable<T> collection) : base(collection) { }
  }

  public class Point3dList : RhinoList<Point3d>
  {
    public Point3dList(IEnumerable<Point3d> collection) : base(collection) { }
    public BoundingBox BoundingBox => new BoundingBox(this);
  }
}

namespace Rhino.Geometry.Collections
{
  /// <summary>Control points of a NURBS curve (homogeneous weights kept separately).</summary>
  public class NurbsCurvePointList : IEnumerable<Point3d>
  {
    internal readonly List<Point3d> Points = new();
    internal readonly List<double> Weights = new();
    public int Count => Points.Count;
    /// <summary>
    /// Plain Point3d values come back here, while RhinoCommon's list gives ControlPoint values that
    /// carry the weight with the location.
    /// </summary>
    public Point3d this[int index] { get => Points[index]; set => Points[index] = value; }
    public double GetWeight(int index) => Weights[index];
    public IEnumerator<Point3d> GetEnumerator() => Points.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
