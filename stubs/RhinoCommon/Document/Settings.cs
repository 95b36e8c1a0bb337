// Stand-in for RhinoCommon (Rhino is the host; not served here): plug-in settings kept in memory, with defaults, lists, string dictionaries and hidden keys.
namespace Rhino
{
  /// <summary>
  /// Typed settings. A Get with a default returns the stored value, else the registered default, else the given default;
  /// Keys and TryGet see only values that were set.
  /// </summary>
  public class PersistentSettings
  {
    /// <summary>
    /// Values live only in these in-memory dictionaries and are lost when the process ends, unlike
    /// RhinoCommon, which saves plug-in settings between sessions.
    /// </summary>
    readonly Dictionary<string, object> _values = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, object> _defaults = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Hidden keys are only recorded here and nothing reads them, whereas in Rhino the call keeps
    /// the key out of the settings shown to users.
    /// </summary>
    readonly HashSet<string> _hidden = new(StringComparer.OrdinalIgnoreCase);

    public PersistentSettings() { }
    public ICollection<string> Keys => _values.Keys.ToList();
    public void DeleteItem(string key) { if (key != null) _values.Remove(key); }
    public void HideSettingFromUserInterface(string key) { if (key != null) _hidden.Add(key); }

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
    public string GetString(string key) => Get<string>(key);
    public string GetString(string key, string defaultValue) => Get(key, defaultValue);
    public void SetString(string key, string value) => Set(key, value);
    public bool TryGetString(string key, out string value) => TryGet(key, out value);
    public string[] GetStringList(string key) => Get<string[]>(key);
    public string[] GetStringList(string key, string[] defaultValue) => Get(key, defaultValue);
    public void SetStringList(string key, string[] value) => Set(key, value ?? Array.Empty<string>());
    public bool TryGetStringList(string key, out string[] value) => TryGet(key, out value);
    public KeyValuePair<string, string>[] GetStringDictionary(string key, KeyValuePair<string, string>[] defaultValue) => Get(key, defaultValue);
    public void SetStringDictionary(string key, KeyValuePair<string, string>[] value) => Set(key, value ?? Array.Empty<KeyValuePair<string, string>>());
    public bool TryGetStringDictionary(string key, out KeyValuePair<string, string>[] value) => TryGet(key, out value);

    public void SetDefault(string key, bool value) => _defaults[key] = value;
    public void SetDefault(string key, string value) => _defaults[key] = value;
    public void SetDefault(string key, string[] value) => _defaults[key] = Copy(value);
    public void SetDefault(string key, KeyValuePair<string, string>[] value) => _defaults[key] = Copy(value);
  }
}
