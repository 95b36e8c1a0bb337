// Stand-in for RhinoCommon (Rhino is the host; not served here): plug-in settings kept in memory, with defaults, lists, string dictionaries and hidden keys.
namespace Rhino
{
  /// <summary>
  /// Typed settings. A Get with a default returns the stored value, else the registered default, else the given default;
  /// Keys and TryGet see only values that were set.
  /// </summary>
  public class PersistentSettings
  {
    readonly Dictionary<string, object> _values = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, object> _defaults = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> _hidden = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, PersistentSettings> _children = new(StringComparer.OrdinalIgnoreCase);

    public PersistentSettings() { }
    public ICollection<string> Keys => _values.Keys.ToList();
    public ICollection<string> ChildKeys => _children.Keys.ToList();
    public bool ContainsKey(string key) => key != null && _values.ContainsKey(key);
    public bool ContainsChangedValues => _values.Count > 0;
    public void DeleteItem(string key) { if (key != null) _values.Remove(key); }
    public void ClearChangedFlag() { }
    public void HideSettingFromUserInterface(string key) { if (key != null) _hidden.Add(key); }
    public bool IsHiddenFromUserInterface(string key) => key != null && _hidden.Contains(key);
    public PersistentSettings AddChild(string key) { if (!_children.TryGetValue(key, out var c)) _children[key] = c = new PersistentSettings(); return c; }
    public PersistentSettings GetChild(string key) => _children.TryGetValue(key, out var c) ? c : throw new KeyNotFoundException(key);
    public bool TryGetChild(string key, out PersistentSettings value) => _children.TryGetValue(key, out value);
    public void DeleteChild(string key) => _children.Remove(key);

    static object Copy(object v) => v is Array a ? a.Clone() : v;
    void Set(string key, object value) { if (key == null) throw new ArgumentNullException(nameof(key)); _values[key] = Copy(value); }
    bool TryGet<T>(string key, out T value)
    {
      value = default;
      if (key == null || !_values.TryGetValue(key, out var v) || v is not T t) return false;
      value = (T)Copy(t); return true;
    }
    T Get<T>(string key)
    {
      if (TryGet(key, out T v)) return v;
      if (key != null && _defaults.TryGetValue(key, out var d) && d is T dt) return (T)Copy(dt);
      throw new KeyNotFoundException(key);
    }
    T Get<T>(string key, T defaultValue)
    {
      if (TryGet(key, out T v)) return v;
      if (key != null && _defaults.TryGetValue(key, out var d) && d is T dt) return (T)Copy(dt);
      return defaultValue;
    }

    public bool GetBool(string key) => Get<bool>(key);
    public bool GetBool(string key, bool defaultValue) => Get(key, defaultValue);
    public void SetBool(string key, bool value) => Set(key, value);
    public bool TryGetBool(string key, out bool value) => TryGet(key, out value);
    public int GetInteger(string key) => Get<int>(key);
    public int GetInteger(string key, int defaultValue) => Get(key, defaultValue);
    public void SetInteger(string key, int value) => Set(key, value);
    public bool TryGetInteger(string key, out int value) => TryGet(key, out value);
    public double GetDouble(string key) => Get<double>(key);
    public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
    public void SetDouble(string key, double value) => Set(key, value);
    public bool TryGetDouble(string key, out double value) => TryGet(key, out value);
    public string GetString(string key) => Get<string>(key);
    public string GetString(string key, string defaultValue) => Get(key, defaultValue);
    public void SetString(string key, string value) => Set(key, value);
    public bool TryGetString(string key, out string value) => TryGet(key, out value);
    public Guid GetGuid(string key, Guid defaultValue) => Get(key, defaultValue);
    public void SetGuid(string key, Guid value) => Set(key, value);
    public bool TryGetGuid(string key, out Guid value) => TryGet(key, out value);
    public DateTime GetDate(string key, DateTime defaultValue) => Get(key, defaultValue);
    public void SetDate(string key, DateTime value) => Set(key, value);
    public string[] GetStringList(string key) => Get<string[]>(key);
    public string[] GetStringList(string key, string[] defaultValue) => Get(key, defaultValue);
    public void SetStringList(string key, string[] value) => Set(key, value ?? Array.Empty<string>());
    public bool TryGetStringList(string key, out string[] value) => TryGet(key, out value);
    public KeyValuePair<string, string>[] GetStringDictionary(string key) => Get<KeyValuePair<string, string>[]>(key);
    public KeyValuePair<string, string>[] GetStringDictionary(string key, KeyValuePair<string, string>[] defaultValue) => Get(key, defaultValue);
    public void SetStringDictionary(string key, KeyValuePair<string, string>[] value) => Set(key, value ?? Array.Empty<KeyValuePair<string, string>>());
    public bool TryGetStringDictionary(string key, out KeyValuePair<string, string>[] value) => TryGet(key, out value);
    public T GetEnumValue<T>(string key, T defaultValue) where T : struct, Enum => TryGet(key, out string s) && Enum.TryParse(s, out T e) ? e : Get(key, defaultValue);
    public void SetEnumValue<T>(string key, T value) where T : struct, Enum => Set(key, value.ToString());

    public void SetDefault(string key, bool value) => _defaults[key] = value;
    public void SetDefault(string key, int value) => _defaults[key] = value;
    public void SetDefault(string key, double value) => _defaults[key] = value;
    public void SetDefault(string key, string value) => _defaults[key] = value;
    public void SetDefault(string key, Guid value) => _defaults[key] = value;
    public void SetDefault(string key, string[] value) => _defaults[key] = Copy(value);
    public void SetDefault(string key, KeyValuePair<string, string>[] value) => _defaults[key] = Copy(value);
  }
}
