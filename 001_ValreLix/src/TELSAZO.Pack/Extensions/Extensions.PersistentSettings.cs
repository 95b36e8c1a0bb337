/*
 * Typed get and set accessors over a PersistentSettings store, each pairing a SettingKeys key with
 * a SettingDefaults fallback. The file also converts between stored arrays and
 * ObservableCollections of KVP or StringWrapper, for callers that edit lists. The SetWithDefault
 * overloads write a value and register it as that key's default, either replacing whatever is
 * stored or only filling a missing entry. ApplyDefaultSettings uses them to seed a store in one
 * pass, taking the template path from the plug-in's own settings according to the measurement
 * system.
 */
using TELSAZO.Pack.Data;
using Rhino;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace TELSAZO.Pack.Extensions
{
    public static class PersistentSettings_Extensions
    {
        /// <summary>
        /// Returns SettingDefaults.LOCK_DETAIL_VIEWS_ON_OPEN while the key is unset.
        /// ApplyDefaultSettings does not seed this key, so the fallback here is what callers see
        /// until SetLockDetailViewsOnOpen runs.
        /// </summary>
        public static bool GetLockDetailViewsOnOpen(this PersistentSettings settings)
        {
            return settings.GetBool(SettingKeys.LOCK_DETAIL_VIEWS_ON_OPEN_KEY, SettingDefaults.LOCK_DETAIL_VIEWS_ON_OPEN);
        }

        public static void SetLockDetailViewsOnOpen(this PersistentSettings settings, bool value)
        {
            settings.SetBool(SettingKeys.LOCK_DETAIL_VIEWS_ON_OPEN_KEY, value);
        }

        /// <summary>
        /// Unlike most getters here, this getter and GetTemplateFilePath fall back to null rather
        /// than a SettingDefaults value, so callers must handle a missing entry.
        /// </summary>
        public static string GetLastUsedPluginInformationalVersion(this PersistentSettings settings)
        {
            return settings.GetString(SettingKeys.LAST_USED_PLUGIN_VERSION_KEY, null);
        }

        public static void SetLastUsedPluginInformationalVersion(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.LAST_USED_PLUGIN_VERSION_KEY, value);
        }

        /// <summary>
        /// The language override to use. 
        /// If null or empty then the default settings will be returned.
        /// If not null or empty then these settings will be used.
        /// </summary>
        public static string GetLanguageOverride(this PersistentSettings settings)
        {
            return settings.GetString(SettingKeys.LANGUAGE_OVERRIDE_KEY, SettingDefaults.LANGUAGE_OVERRIDE);
        }

        public static void SetLanguageOverride(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.LANGUAGE_OVERRIDE_KEY, value);
        }

        public static string GetInstanceDefinitionNamePrefix(this PersistentSettings settings)
        {
            return settings.GetString(SettingKeys.INSTANCE_DEFINITION_NAME_PREFIX_KEY, SettingDefaults.INSTANCE_DEFINTITION_NAME_PREFIX);
        }

        public static void SetInstanceDefinitionNamePrefix(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.INSTANCE_DEFINITION_NAME_PREFIX_KEY, value);
        }

        /// <summary>
        /// ApplyDefaultSettings fills this key from the metric or imperial path below. Reading it
        /// before that, or for another measurement system, yields null.
        /// </summary>
        public static string GetTemplateFilePath(this PersistentSettings settings)
        {
            return settings.GetString(SettingKeys.TEMPLATE_FILE_PATH_KEY, null);
        }

        public static void SetTemplateFilePath(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.TEMPLATE_FILE_PATH_KEY, value);
        }

        /// <summary>
        /// ApplyDefaultSettings copies either this path or the imperial one into the template path
        /// key, chosen by measurement system.
        /// </summary>
        public static string GetMetricTemplateFilePath(this PersistentSettings settings)
        {
            return settings.GetString(SettingKeys.METRIC_TEMPLATE_FILE_PATH_KEY, SettingDefaults.METRIC_TEMPLATE_FILE_PATH);
        }

        public static void SetMetricTemplateFilePath(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.METRIC_TEMPLATE_FILE_PATH_KEY, value);
        }

        public static string GetImperialTemplateFilePath(this PersistentSettings settings)
        {
            return settings.GetString(SettingKeys.IMPERIAL_TEMPLATE_FILE_PATH_KEY, SettingDefaults.IMPERIAL_TEMPLATE_FILE_PATH);
        }

        public static void SetImperialTemplateFilePath(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.IMPERIAL_TEMPLATE_FILE_PATH_KEY, value);
        }

        public static string GetTitleBlockLayerName(this PersistentSettings settings)
        {
            return settings.GetString(SettingKeys.TITLE_BLOCK_LAYER_NAME_KEY, SettingDefaults.TITLE_BLOCK_LAYER_NAME);
        }

        public static void SetTitleBlockLayerName(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.TITLE_BLOCK_LAYER_NAME_KEY, value);
        }

        public static bool GetPreventTemplateInstanceDefinitionPurge(this PersistentSettings settings)
        {
            return settings.GetBool(SettingKeys.PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE_KEY, SettingDefaults.PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE);
        }

        public static void SetPreventTemplateInstanceDefinitionPurge(this PersistentSettings settings, bool value)
        {
            settings.SetBool(SettingKeys.PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE_KEY, value);
        }

        /// <summary>
        /// Stored as a string dictionary and returned as an array of pairs.
        /// SettingDefaults.DRAWING_CATEGORIES is returned when nothing is stored under the key.
        /// </summary>
        public static KeyValuePair<string, string>[] GetDrawingCategories(this PersistentSettings settings)
        {
            return settings.GetStringDictionary(SettingKeys.DRAWING_CATEGORIES_KEY, SettingDefaults.DRAWING_CATEGORIES);
        }

        public static void SetDrawingCategories(this PersistentSettings settings, KeyValuePair<string, string>[] value)
        {
            settings.SetStringDictionary(SettingKeys.DRAWING_CATEGORIES_KEY, value);
        }

        /// <summary>
        /// Copies each KVP's Key and Value into a plain pair and saves through the array overload.
        /// Edits made to a collection from GetObservableDrawingCategories persist only once it is
        /// passed back here.
        /// </summary>
        public static void SetDrawingCategories(this PersistentSettings settings, IEnumerable<KVP> value)
        {
            var list = new List<KeyValuePair<string, string>>();

            foreach (var item in value)
            {
                list.Add(new KeyValuePair<string, string>(item.Key, item.Value));
            }

            settings.SetDrawingCategories(list.ToArray());
        }

        /// <summary>
        /// Builds new KVP objects on every call, so changing the returned collection leaves the
        /// stored settings untouched until it is handed to SetDrawingCategories.
        /// </summary>
        public static ObservableCollection<KVP> GetObservableDrawingCategories(this PersistentSettings settings)
        {
            var observablelist = new ObservableCollection<KVP>();

            foreach (var kvp in settings.GetDrawingCategories())
            {
                observablelist.Add(new KVP(kvp.Key, kvp.Value));
            }

            return observablelist;
        }

        /// <summary>
        /// Documentation phases follow the same stored-dictionary, observable-copy and write-back
        /// pattern as drawing categories, under their own key and default.
        /// </summary>
        public static KeyValuePair<string, string>[] GetDocumentationPhases(this PersistentSettings settings)
        {
            return settings.GetStringDictionary(SettingKeys.DOCUMENTATION_PHASES_KEY, SettingDefaults.DOCUMENTATION_PHASES);
        }

        public static void SetDocumentationPhases(this PersistentSettings settings, KeyValuePair<string, string>[] value)
        {
            settings.SetStringDictionary(SettingKeys.DOCUMENTATION_PHASES_KEY, value);
        }

        public static void SetDocumentationPhases(this PersistentSettings settings, IEnumerable<KVP> value)
        {
            var list = new List<KeyValuePair<string, string>>();

            foreach (var item in value)
            {
                list.Add(new KeyValuePair<string, string>(item.Key, item.Value));
            }

            settings.SetDocumentationPhases(list.ToArray());
        }

        public static ObservableCollection<KVP> GetObservableDocumentationPhases(this PersistentSettings settings)
        {
            var observablelist = new ObservableCollection<KVP>();

            foreach (var kvp in settings.GetDocumentationPhases())
            {
                observablelist.Add(new KVP(kvp.Key, kvp.Value));
            }

            return observablelist;
        }

        /// <summary>
        /// Stored as a string list. SettingDefaults.DRAWING_REGISTER_COMMENTS is returned when the
        /// key is absent.
        /// </summary>
        public static string[] GetDrawingRegisterComments(this PersistentSettings settings)
        {
            return settings.GetStringList(SettingKeys.DRAWING_REGISTER_COMMENTS_KEY, SettingDefaults.DRAWING_REGISTER_COMMENTS);
        }

        /// <summary>
        /// Wraps each stored string in a new StringWrapper. The matching setter reads the strings
        /// back through each wrapper's Key.
        /// </summary>
        public static ObservableCollection<StringWrapper> GetObservableDrawingRegisterComments(this PersistentSettings settings)
        {
            var observablelist = new ObservableCollection<StringWrapper>();

            foreach (var comment in settings.GetDrawingRegisterComments())
            {
                observablelist.Add(new StringWrapper(comment));
            }

            return observablelist;
        }

        public static void SetDrawingRegisterComments(this PersistentSettings settings, string[] value)
        {
            settings.SetStringList(SettingKeys.DRAWING_REGISTER_COMMENTS_KEY, value);
        }

        /// <summary>
        /// Only each wrapper's Key is saved, in the order the collection enumerates them, replacing
        /// the whole stored list.
        /// </summary>
        public static void SetDrawingRegisterComments(this PersistentSettings settings, IEnumerable<StringWrapper> value)
        {
            var list = new List<string>();

            foreach (var item in value)
            {
                list.Add(item.Key);
            }

            settings.SetDrawingRegisterComments(list.ToArray());
        }

        /// <summary>
        /// ApplyDefaultSettings does not seed detail types. Without an explicit SetDetailTypes
        /// call, reads fall back to SettingDefaults.DETAIL_TYPES.
        /// </summary>
        public static string[] GetDetailTypes(this PersistentSettings settings)
        {
            return settings.GetStringList(SettingKeys.DETAIL_TYPES_KEY, SettingDefaults.DETAIL_TYPES);
        }

        public static ObservableCollection<StringWrapper> GetObservableDetailTypes(this PersistentSettings settings)
        {
            var observablelist = new ObservableCollection<StringWrapper>();

            foreach (var type in settings.GetDetailTypes())
            {
                observablelist.Add(new StringWrapper(type));
            }

            return observablelist;
        }

        public static void SetDetailTypes(this PersistentSettings settings, string[] value)
        {
            settings.SetStringList(SettingKeys.DETAIL_TYPES_KEY, value);
        }

        public static void SetDetailTypes(this PersistentSettings settings, IEnumerable<StringWrapper> value)
        {
            var list = new List<string>();

            foreach (var item in value)
            {
                list.Add(item.Key);
            }

            settings.SetDetailTypes(list.ToArray());
        }

        /// <summary>
        /// With force, any entry under key is deleted, replaced by value, and value is registered
        /// as the key's default. Without force, value is written and registered only when
        /// TryGetStringDictionary finds nothing readable, so an existing user entry and its default
        /// stay as they are. For example, two unforced calls with A and then B leave A stored. hide
        /// then hides the key from the settings user interface.
        /// </summary>
        public static void SetWithDefault(this PersistentSettings settings, string key, KeyValuePair<string, string>[] value, bool force, bool hide)
        {
            if (force)
            {
                // Delete existing value if present
                if (settings.Keys.Contains(key))
                {
                    settings.DeleteItem(key);
                }

                // Always replace value
                settings.SetStringDictionary(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
            }
            else
            {
                // Only add value if not already present
                if (!settings.TryGetStringDictionary(key, out KeyValuePair<string, string>[] _))
                {
                    settings.SetStringDictionary(key, value);
                    settings.SetDefault(key, value);
                    if (hide)
                    {
                        settings.HideSettingFromUserInterface(key);
                    }
                }
            }
        }

        /// <summary>
        /// String variant with the same force and hide rules. An unforced call onto an existing
        /// string, even an empty one that TryGetString reads, changes nothing.
        /// </summary>
        public static void SetWithDefault(this PersistentSettings settings, string key, string value, bool force, bool hide)
        {
            if (force)
            {
                // Delete existing value if present
                if (settings.Keys.Contains(key))
                {
                    settings.DeleteItem(key);
                }

                // Always replace value
                settings.SetString(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
            }
            else
            {
                // Only add value if not already present
                if (!settings.TryGetString(key, out string _))
                {
                    settings.SetString(key, value);
                    settings.SetDefault(key, value);
                    if (hide)
                    {
                        settings.HideSettingFromUserInterface(key);
                    }
                }
            }
        }

        /// <summary>
        /// Bool variant. With force false, a stored false is kept, because TryGetBool succeeds
        /// whatever value it reads. So an unforced call with true cannot turn a saved false back
        /// on.
        /// </summary>
        public static void SetWithDefault(this PersistentSettings settings, string key, bool value, bool force, bool hide)
        {
            if (force)
            {
                // Delete existing value if present
                if (settings.Keys.Contains(key))
                {
                    settings.DeleteItem(key);
                }

                // Always replace value
                settings.SetBool(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
            }
            else
            {
                // Only add value if not already present
                if (!settings.TryGetBool(key, out bool _))
                {
                    settings.SetBool(key, value);
                    settings.SetDefault(key, value);
                    if (hide)
                    {
                        settings.HideSettingFromUserInterface(key);
                    }
                }
            }
        }

        /// <summary>
        /// String-list variant. The presence check uses TryGetStringList, so without force the
        /// entry must be readable as a list to block the write.
        /// </summary>
        public static void SetWithDefault(this PersistentSettings settings, string key, string[] value, bool force, bool hide)
        {
            if (force)
            {
                // Delete existing value if present
                if (settings.Keys.Contains(key))
                {
                    settings.DeleteItem(key);
                }

                // Always replace value
                settings.SetStringList(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
            }
            else
            {
                // Only add value if not already present
                if (!settings.TryGetStringList(key, out string[] _))
                {
                    settings.SetStringList(key, value);
                    settings.SetDefault(key, value);
                    if (hide)
                    {
                        settings.HideSettingFromUserInterface(key);
                    }
                }
            }
        }

        // Ensure instance definition and layer names have prefix

        public static void ApplyDefaultSettings(this PersistentSettings settings, MeasurementSystem measurement_system, bool force)
        {
            // Every call here passes hide as false, so seeded entries stay visible in the settings
            // user interface. With force false, entries the store already holds are left as they
            // are.
            settings.SetWithDefault(SettingKeys.INSTANCE_DEFINITION_NAME_PREFIX_KEY, SettingDefaults.INSTANCE_DEFINTITION_NAME_PREFIX, force, false);
            settings.SetWithDefault(SettingKeys.TITLE_BLOCK_LAYER_NAME_KEY, SettingDefaults.TITLE_BLOCK_LAYER_NAME, force, false);
            settings.SetWithDefault(SettingKeys.PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE_KEY, SettingDefaults.PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE, force, false);

            settings.SetWithDefault(SettingKeys.DRAWING_CATEGORIES_KEY, SettingDefaults.DRAWING_CATEGORIES, force, false);

            settings.SetWithDefault(SettingKeys.DOCUMENTATION_PHASES_KEY, SettingDefaults.DOCUMENTATION_PHASES, force, false);

            settings.SetWithDefault(SettingKeys.DRAWING_REGISTER_COMMENTS_KEY, SettingDefaults.DRAWING_REGISTER_COMMENTS, force, false);

            // Only Metric and Imperial write TEMPLATE_FILE_PATH_KEY; any other system leaves it
            // unset. The path is read from ValreLixPlugIn.Instance.Settings, not from settings, so
            // seeding a different store copies the plug-in-wide choice. That choice falls back to
            // SettingDefaults.
            switch (measurement_system)
            {
                case MeasurementSystem.Metric:
                    settings.SetWithDefault(SettingKeys.TEMPLATE_FILE_PATH_KEY, ValreLixPlugIn.Instance.Settings.GetMetricTemplateFilePath(), force, false);
                    break;
                case MeasurementSystem.Imperial:
                    settings.SetWithDefault(SettingKeys.TEMPLATE_FILE_PATH_KEY, ValreLixPlugIn.Instance.Settings.GetImperialTemplateFilePath(), force, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads SHEET_CATEGORY_KEY but falls back to the drawing-category defaults when that key
        /// is absent.
        /// </summary>
        internal static KeyValuePair<string, string>[] GetSheetCategories(this PersistentSettings settings)
        {
            return settings.GetStringDictionary(SettingKeys.SHEET_CATEGORY_KEY, SettingDefaults.DRAWING_CATEGORIES);
        }

        internal static ObservableCollection<KVP> GetSheetCategoriesObservable(this PersistentSettings settings)
        {
            var observablelist = new ObservableCollection<KVP>();

            // There is no fallback here, so an absent or unreadable key yields an empty
            // collection, whereas GetSheetCategories returns the drawing-category defaults in that
            // case.
            if (settings.TryGetStringDictionary(SettingKeys.SHEET_CATEGORY_KEY, out var dictionary))
            {
                foreach (var kvp in dictionary)
                {
                    observablelist.Add(new KVP(kvp.Key, kvp.Value));
                }
            }

            return observablelist;
        }
    }
}
