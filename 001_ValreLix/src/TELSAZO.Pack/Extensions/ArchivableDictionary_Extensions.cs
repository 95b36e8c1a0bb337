/*
 * Gives typed read and write access to settings, identifiers and template metadata held in a Rhino
 * ArchivableDictionary, each value stored under a key constant from Data.SettingKeys. Getters
 * return a fallback when a key is missing. The fallback is usually Guid.Empty, string.Empty,
 * false, a Data.SettingDefaults constant or a value from the plug-in's global settings. Setters
 * write under the same key that the matching getter reads. List-valued settings are stored as JSON
 * text through Newtonsoft.Json, with overloads that convert to and from observable wrapper
 * collections for binding. Some members also resolve stored block ids against the plug-in's
 * template file cache, move a millimetre text height to points, and audit a template document's
 * layers and blocks against the stored ids.
 */
using Newtonsoft.Json;
using Rhino;
using Rhino.Collections;
using Rhino.FileIO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace TELSAZO.Pack.Extensions
{
    /// <summary>
    /// Most getters leave the dictionary untouched, but three write while reading:
    /// GetInstanceDefinitionNamePrefix seeds the prefix from plug-in settings,
    /// GetLastUsedPlugInVersion stamps the running version, and
    /// GetTemplateScalebarPlaceholderTextHeightPt stores its converted value unless told not to.
    /// Code that reads a dictionary it must not change has to allow for these three.
    /// </summary>
    public static class ArchivableDictionary_Extensions
    {
        /// <summary>
        /// Millimetres per inch.
        /// </summary>
        private const double MM_PER_INCH = 25.4;

        /// <summary>
        /// Points per inch.
        /// </summary>
        private const double PT_PER_INCH = 72.0;

        /// <summary>
        /// Converts millimetres to points.
        /// </summary>
        private static double MmToPt(double mm)
            => (mm * PT_PER_INCH) / MM_PER_INCH;

        /// <summary>
        /// Converts points to millimetres.
        /// </summary>
        private static double PtToMm(double pt)
            => (pt * MM_PER_INCH) / PT_PER_INCH;

        /// <summary>
        /// Reads the stored type through TryGetEnumValue and returns Undefined when the key is
        /// absent or cannot be read as a DynamicGeometryType, so callers never test for presence
        /// themselves.
        /// </summary>
        public static DynamicGeometryType GetDynamicGeometryType(this ArchivableDictionary dict)
        {
            if (dict.TryGetEnumValue<DynamicGeometryType>(Data.SettingKeys.DYNAMIC_GEOMETRY_TYPE, out var attr))
            {
                return attr;
            }
            return DynamicGeometryType.Undefined;
        }
        /// <summary>
        /// Undefined is never stored: setting it removes the key, and the getter turns the missing
        /// key back into Undefined. A removed key and a key that was never written therefore read
        /// the same.
        /// </summary>
        public static void SetDynamicGeometryType(this ArchivableDictionary dict, DynamicGeometryType type)
        {
            if (type == DynamicGeometryType.Undefined)
            {
                dict.Remove(Data.SettingKeys.DYNAMIC_GEOMETRY_TYPE);
            }
            else
            {
                dict.SetEnumValue(Data.SettingKeys.DYNAMIC_GEOMETRY_TYPE, type);
            }
        }

        /// <summary>
        /// Only a non-empty dynamic identifier makes a dictionary dynamic; the stored geometry type
        /// is not consulted. Setting the identifier to Guid.Empty, or never setting it, makes this
        /// false even when a type is stored.
        /// </summary>
        public static bool GetIsDynamic(this ArchivableDictionary dict)
        {
            return dict.GetDynamicIdentifier() != Guid.Empty;
        }

        /// <summary>
        /// Returns string.Empty rather than null when no source template path is recorded, so
        /// callers can concatenate or compare without a null check.
        /// </summary>
        public static string GetSourceTemplateFilePath(this ArchivableDictionary dict)
        {
            if (dict.TryGetString(Data.SettingKeys.SOURCE_TEMPLATE_FILE_PATH_KEY, out string value))
            {
                return value;
            }
            return string.Empty;
        }
        public static void SetSourceTemplateFilePath(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.SOURCE_TEMPLATE_FILE_PATH_KEY, value);
        }
        /// <summary>
        /// The timestamp is kept as plain text and is neither formatted nor parsed here. Whatever
        /// string the writer chose comes back verbatim, or string.Empty when the key is absent.
        /// </summary>
        public static string GetGeneratedTimestamp(this ArchivableDictionary dict)
        {
            if (dict.TryGetString(Data.SettingKeys.GENERATED_TIME_STAMP_KEY, out string value))
            {
                return value;
            }
            return string.Empty;
        }

        /// <summary>
        /// No format is imposed on the stored text; readers of GetGeneratedTimestamp get back
        /// exactly this string.
        /// </summary>
        public static void SetGeneratedTimestamp(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.GENERATED_TIME_STAMP_KEY, value);
        }

        /// <summary>
        /// Falls back to Guid.Empty when the key is missing or TryGetGuid cannot read its value as
        /// a Guid.
        /// </summary>
        public static Guid GetGeneratedTOCSourcePlaceholderId(this ArchivableDictionary dict)
        {
            if (dict.TryGetGuid(Data.SettingKeys.GENERATED_TOC_SOURCE_PLACEHOLDER_ID_KEY, out Guid value))
            {
                return value;
            }
            return Guid.Empty;
        }

        public static void SetGeneratedTOCSourcePlaceholderId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.GENERATED_TOC_SOURCE_PLACEHOLDER_ID_KEY, value);
        }

        /// <summary>
        /// Uses the same TryGetGuid pattern; GetIsDynamic relies on the Guid.Empty fallback here to
        /// mean "not dynamic".
        /// </summary>
        public static Guid GetDynamicIdentifier(this ArchivableDictionary dict)
        {
            if (dict.TryGetGuid(Data.SettingKeys.DYNAMIC_IDENTIFIER_KEY, out Guid value))
            {
                return value;
            }
            return Guid.Empty;
        }

        public static void SetDynamicIdentifier(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.DYNAMIC_IDENTIFIER_KEY, value);
        }

        /// <summary>
        /// From here most Guid getters call GetGuid with Guid.Empty as the explicit default rather
        /// than the TryGetGuid pattern above. Both forms give Guid.Empty when the key is missing.
        /// </summary>
        public static Guid GetAssociatedInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.ASSOCIATED_INSTANCE_DEFINITION_ID_KEY, Guid.Empty);
        }
        public static void SetAssociatedInstanceDefinitionId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.ASSOCIATED_INSTANCE_DEFINITION_ID_KEY, value);
        }
        /// <summary>
        /// GetLabelArchiveInstanceDefinition reads this id to look up label geometry in the
        /// template file cache.
        /// </summary>
        public static Guid GetLabelArchiveInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.LABEL_ARCHIVE_INSTANCE_DEFINITION_ID_KEY, Guid.Empty);
        }
        public static void SetLabelArchiveInstanceDefinitionId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.LABEL_ARCHIVE_INSTANCE_DEFINITION_ID_KEY, value);
        }
        /// <summary>
        /// Guid.Empty means no page view is associated.
        /// </summary>
        public static Guid GetAssociatedRhinoPageViewId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.ASSOCIATED_RHINO_PAGE_VIEW_ID_KEY, Guid.Empty);
        }
        public static void SetAssociatedRhinoPageViewId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.ASSOCIATED_RHINO_PAGE_VIEW_ID_KEY, value);
        }
        /// <summary>
        /// Guid.Empty means no detail view object is associated.
        /// </summary>
        public static Guid GetAssociatedDetailViewObjectId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.ASSOCIATED_DETAIL_VIEW_OBJECT_ID_KEY, Guid.Empty);
        }
        public static void SetAssociatedDetailViewObjectId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.ASSOCIATED_DETAIL_VIEW_OBJECT_ID_KEY, value);
        }
        /// <summary>
        /// Unlike the id getters, falls back to the revision code in Data.SettingDefaults rather
        /// than to an empty value, so a fresh dictionary still yields a usable code.
        /// </summary>
        public static string GetDefaultRevisionCode(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.DEFAULT_REVISION_CODE_KEY, Data.SettingDefaults.DEFAULT_REVISION_CODE);
        }
        public static void SetDefaultRevisionCode(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.DEFAULT_REVISION_CODE_KEY, value);
        }
        /// <summary>
        /// A missing or unreadable entry yields the unit scheme from Data.SettingDefaults.
        /// </summary>
        public static UnitScheme GetUnitScheme(this ArchivableDictionary dict)
        {
            if (dict.TryGetEnumValue<UnitScheme>(Data.SettingKeys.UNIT_SCHEME_KEY, out UnitScheme scheme))
            {
                return scheme;
            }
            return Data.SettingDefaults.UNIT_SCHEME;
        }
        /// <summary>
        /// Writes through SetEnumValue, which pairs with the TryGetEnumValue read in the getter.
        /// </summary>
        public static void SetUnitScheme(this ArchivableDictionary dict, UnitScheme value)
        {
            dict.SetEnumValue(Data.SettingKeys.UNIT_SCHEME_KEY, value);
        }
        /// <summary>
        /// Falls back to the default label block id from Data.SettingDefaults.
        /// GetLabelInstanceDefinitionId reads this same key further down but falls back to
        /// Guid.Empty instead.
        /// </summary>
        public static Guid GetDefaultLabelInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.DEFAULT_LABEL_INSTANCE_DEFINITION_ID_KEY, Data.SettingDefaults.DEFAULT_LABEL_INSTANCE_DEFINITION_ID);
        }
        public static void SetDefaultLabelInstanceDefinitionId(this ArchivableDictionary dict, Guid id)
        {
            dict.Set(Data.SettingKeys.DEFAULT_LABEL_INSTANCE_DEFINITION_ID_KEY, id);
        }
        /// <summary>
        /// Falls back to a default north arrow block id. GetNorthArrowArchiveInstanceDefinition
        /// resolves this id to geometry.
        /// </summary>
        public static Guid GetNorthArrowInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.NORTH_ARROW_INSTANCE_DEFINITION_ID_KEY, Data.SettingDefaults.DEFAULT_NORTH_ARROW_INSTANCE_DEFINITION_ID);
        }
        public static void SetNorthArrowInstanceDefinitionId(this ArchivableDictionary dict, Guid id)
        {
            dict.Set(Data.SettingKeys.NORTH_ARROW_INSTANCE_DEFINITION_ID_KEY, id);
        }
        /// <summary>
        /// When the key is present, the stored prefix is returned; the Data.SettingDefaults
        /// constant serves only as GetString's fallback. When the key is absent, the prefix is
        /// first seeded from plug-in settings.
        /// </summary>
        public static string GetInstanceDefinitionNamePrefix(this ArchivableDictionary dict)
        {
            if (dict.ContainsKey(Data.SettingKeys.INSTANCE_DEFINITION_NAME_PREFIX_KEY))
            {
                return dict.GetString(Data.SettingKeys.INSTANCE_DEFINITION_NAME_PREFIX_KEY, Data.SettingDefaults.INSTANCE_DEFINTITION_NAME_PREFIX);
                
            }
            // The plug-in-wide prefix is copied into this dictionary, so later reads keep that
            // value even if plug-in settings change afterwards. Once the key is written, the
            // recursive call takes the first branch and returns the stored text.
            dict.SetInstanceDefinitionNamePrefix(ValreLixPlugIn.Instance.Settings.GetInstanceDefinitionNamePrefix());
            return dict.GetInstanceDefinitionNamePrefix();
        }
        public static void SetInstanceDefinitionNamePrefix(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.INSTANCE_DEFINITION_NAME_PREFIX_KEY, value);
        }
        /// <summary>
        /// Parses the stored JSON text as a string array. When nothing is stored, the plug-in's
        /// global list is returned and is not copied into the dictionary, so the value follows
        /// plug-in settings until SetDetailTypes is called.
        /// </summary>
        public static string[] GetDetailTypes(this ArchivableDictionary dict)
        {
            if (dict.TryGetString(Data.SettingKeys.DETAIL_TYPES_KEY, out string value))
            {
                return JsonConvert.DeserializeObject<string[]>(value);
            }
            return ValreLixPlugIn.Instance.Settings.GetDetailTypes();
        }
        /// <summary>
        /// Builds a new collection on every call, wrapping each string in a StringWrapper in stored
        /// order. Edits to the collection do not reach the dictionary until it is passed back to
        /// the SetDetailTypes overload that takes wrappers.
        /// </summary>
        public static ObservableCollection<Data.StringWrapper> GetObservableDetailTypes(this ArchivableDictionary dict)
        {
            var result = new ObservableCollection<Data.StringWrapper>();

            var types = dict.GetDetailTypes();

            foreach(var type in types)
            {
                result.Add(new Data.StringWrapper(type));
            }

            return result;
        }

        /// <summary>
        /// Replaces the whole list with its JSON text; for example the array Plan, Section is
        /// stored as ["Plan","Section"].
        /// </summary>
        public static void SetDetailTypes(this ArchivableDictionary dict, string[] value)
        {
            dict.Set(Data.SettingKeys.DETAIL_TYPES_KEY, JsonConvert.SerializeObject(value));
        }
        /// <summary>
        /// Collects each wrapper's Key in enumeration order and delegates to the array overload, so
        /// both overloads store the same JSON shape.
        /// </summary>
        public static void SetDetailTypes(this ArchivableDictionary dict, IEnumerable<Data.StringWrapper> value)
        {
            var list = new List<string>();
            foreach(var item in value)
            {
                list.Add(item.Key);
            }

            dict.SetDetailTypes( list.ToArray() );
        }

        /// <summary>
        /// Same storage pattern as detail types: stored JSON array, or the plug-in's global
        /// comments when nothing is stored, with no write-back.
        /// </summary>
        public static string[] GetDrawingRegisterComments(this ArchivableDictionary dict)
        {
            if (dict.TryGetString(Data.SettingKeys.DRAWING_REGISTER_COMMENTS_KEY, out string value))
            {
                return JsonConvert.DeserializeObject<string[]>(value);
            }
            return ValreLixPlugIn.Instance.Settings.GetDrawingRegisterComments();
        }
        /// <summary>
        /// Returns a new collection on every call; changes reach the dictionary only through the
        /// SetDrawingRegisterComments overload that takes wrappers.
        /// </summary>
        public static ObservableCollection<Data.StringWrapper> GetObservableDrawingRegisterComments(this ArchivableDictionary dict)
        {
            var result = new ObservableCollection<Data.StringWrapper>();

            var comments = dict.GetDrawingRegisterComments();

            foreach (var comment in comments)
            {
                result.Add(new Data.StringWrapper(comment));
            }

            return result;
        }

        /// <summary>
        /// The previous comment list is replaced in full by the JSON text of the new array.
        /// </summary>
        public static void SetDrawingRegisterComments(this ArchivableDictionary dict, string[] value)
        {
            dict.Set(Data.SettingKeys.DRAWING_REGISTER_COMMENTS_KEY, JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Reads each wrapper's Key in order, so the stored array keeps the collection's order.
        /// </summary>
        public static void SetDrawingRegisterComments(this ArchivableDictionary dict, IEnumerable<Data.StringWrapper> value)
        {
            var list = new List<string>();
            foreach (var item in value)
            {
                list.Add(item.Key);
            }

            dict.SetDrawingRegisterComments(list.ToArray());
        }

        /// <summary>
        /// Stored as a JSON array of key/value pairs, which Newtonsoft.Json writes as objects with
        /// Key and Value properties. When nothing is stored, the plug-in's global categories are
        /// returned.
        /// </summary>
        public static KeyValuePair<string, string>[] GetDrawingCategories(this ArchivableDictionary dict)
        {
            if (dict.TryGetString(Data.SettingKeys.DRAWING_CATEGORIES_KEY, out string value))
            {
                return JsonConvert.DeserializeObject<KeyValuePair<string, string>[]>(value);
            }
            return ValreLixPlugIn.Instance.Settings.GetDrawingCategories();
        }
        /// <summary>
        /// Scans the categories in stored order and returns the Value of the first entry whose Key
        /// starts the given text, so array order decides overlapping prefixes. For example, with
        /// ("A1","Plans") before ("A","Architecture"), "A101" maps to "Plans"; with the order
        /// swapped it maps to "Architecture". A null dictionary, which an extension call allows, or
        /// a null value returns nomatch without reading anything.
        /// </summary>
        public static string FindDrawingCategory(this ArchivableDictionary dict, string value, string nomatch)
        {
            if (dict == null || value == null)
            {
                return nomatch;
            }

            var lookup = dict.GetDrawingCategories();

            foreach (var item in lookup)
            {
                // string.StartsWith(string) compares by the current culture's rules. An entry with
                // an empty Key matches every value and so stops the scan at that point.
                if (value.StartsWith(item.Key))
                {
                    return item.Value;
                }
            }

            return nomatch;
        }
        /// <summary>
        /// Replaces all stored categories with the JSON of the given array.
        /// </summary>
        public static void SetDrawingCategories(this ArchivableDictionary dict, KeyValuePair<string, string>[] value)
        {
            dict.Set(Data.SettingKeys.DRAWING_CATEGORIES_KEY, JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Converts each KVP to a KeyValuePair from its Key and Value in enumeration order, then
        /// stores through the array overload.
        /// </summary>
        public static void SetDrawingCategories(this ArchivableDictionary dict, IEnumerable<Data.KVP> value)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (var item in value)
            {
                list.Add(new KeyValuePair<string, string>(item.Key, item.Value));
            }

            dict.SetDrawingCategories(list.ToArray());
        }
        /// <summary>
        /// Wraps each stored or fallback pair in a new Data.KVP, giving a fresh collection on every
        /// call that is detached from the dictionary.
        /// </summary>
        public static ObservableCollection<Data.KVP> GetObservableDrawingCategories(this ArchivableDictionary dict)
        {
            var result = new ObservableCollection<Data.KVP>();

            var values = dict.GetDrawingCategories();

            foreach (var value in values)
            {
                result.Add(new Data.KVP(value.Key, value.Value));
            }

            return result;
        }

        /// <summary>
        /// Same shape and fallback as drawing categories: stored JSON pairs, or the plug-in's
        /// global phases.
        /// </summary>
        public static KeyValuePair<string, string>[] GetDocumentationPhases(this ArchivableDictionary dict)
        {
            if (dict.TryGetString(Data.SettingKeys.DOCUMENTATION_PHASES_KEY, out string value))
            {
                return JsonConvert.DeserializeObject<KeyValuePair<string, string>[]>(value);
            }

            return ValreLixPlugIn.Instance.Settings.GetDocumentationPhases();
        }
        /// <summary>
        /// The phase list is replaced in full by the JSON text of the array.
        /// </summary>
        public static void SetDocumentationPhases(this ArchivableDictionary dict, KeyValuePair<string, string>[] value)
        {
            dict.Set(Data.SettingKeys.DOCUMENTATION_PHASES_KEY, JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Converts the KVP wrappers to plain pairs in order before storing them.
        /// </summary>
        public static void SetDocumentationPhases(this ArchivableDictionary dict, IEnumerable<Data.KVP> value)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (var item in value)
            {
                list.Add(new KeyValuePair<string, string>(item.Key, item.Value));
            }

            dict.SetDocumentationPhases(list.ToArray());
        }

        /// <summary>
        /// Produces a detached collection; edits are saved only through SetDocumentationPhases.
        /// </summary>
        public static ObservableCollection<Data.KVP> GetObservableDocumentationPhases(this ArchivableDictionary dict)
        {
            var result = new ObservableCollection<Data.KVP>();

            var values = dict.GetDocumentationPhases();

            foreach (var value in values)
            {
                result.Add(new Data.KVP(value.Key, value.Value));
            }

            return result;
        }

        /// <summary>
        /// The template layer ids below default to Guid.Empty. IsValidValreLixTemplate checks that
        /// five of these keys exist and that their ids resolve to layers in the document.
        /// </summary>
        internal static Guid GetTitleblockLayerId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.TEMPLATE_TITLE_BLOCK_LAYER_ID_KEY, Guid.Empty);
        }
        internal static void SetTitleblockLayerId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TITLE_BLOCK_LAYER_ID_KEY, value);
        }
        /// <summary>
        /// One of the five layer keys that IsValidValreLixTemplate requires.
        /// </summary>
        public static Guid GetKeyplanOutlineLayerId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.TEMPLATE_KEYPLAN_OUTLINE_LAYER_ID_KEY, Guid.Empty);
        }
        public static void SetKeyplanOutlineLayerId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_KEYPLAN_OUTLINE_LAYER_ID_KEY, value);
        }
        /// <summary>
        /// Also required by IsValidValreLixTemplate; a missing key fails the audit at its first
        /// stage.
        /// </summary>
        public static Guid GetKeyplanMatchlineLayerId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.TEMPLATE_KEYPLAN_MATCHLINE_LAYER_ID_KEY, Guid.Empty);
        }
        public static void SetKeyplanMatchlineLayerId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_KEYPLAN_MATCHLINE_LAYER_ID_KEY, value);
        }
        /// <summary>
        /// Also required by IsValidValreLixTemplate.
        /// </summary>
        public static Guid GetKeyplanLabelLayerId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.TEMPLATE_KEYPLAN_LABEL_LAYER_ID_KEY, Guid.Empty);
        }
        public static void SetKeyplanLabelLayerId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_KEYPLAN_LABEL_LAYER_ID_KEY, value);
        }
        /// <summary>
        /// The detail layer key is the fifth key checked in IsValidValreLixTemplate.
        /// </summary>
        public static Guid GetDetailLayerId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.TEMPLATE_DETAIL_LAYER_ID_KEY, Guid.Empty);
        }
        public static void SetDetailLayerId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_DETAIL_LAYER_ID_KEY, value);
        }
        /// <summary>
        /// The three TOC layer ids are not among the layer keys audited by IsValidValreLixTemplate;
        /// an unset id here simply reads as Guid.Empty.
        /// </summary>
        public static Guid GetTOCTextLayerId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.TEMPLATE_TOC_TEXT_LAYER_ID_KEY, Guid.Empty);
        }
        public static void SetTOCTextLayerId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_TEXT_LAYER_ID_KEY, value);
        }
        public static Guid GetTOCBorderLayerId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.TEMPLATE_TOC_BORDER_LAYER_ID_KEY, Guid.Empty);
        }
        public static void SetTOCBorderLayerId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_BORDER_LAYER_ID_KEY, value);
        }
        public static Guid GetTOCUnderlineLayerId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.TEMPLATE_TOC_UNDERLINE_LAYER_ID_KEY, Guid.Empty);
        }
        public static void SetTOCUnderlineLayerId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_UNDERLINE_LAYER_ID_KEY, value);
        }
        /// <summary>
        /// Returns the stored folder only when the text is non-empty and the folder exists on disk
        /// at call time; in every other case it returns a DirectoryInfo for the default folder. The
        /// default folder itself is not checked for existence. For example, a stored folder that
        /// has since been deleted silently gives the default.
        /// </summary>
        public static DirectoryInfo GetPackExportFolder(this ArchivableDictionary dict)
        {
            if (dict.TryGetString(Data.SettingKeys.PACK_EXPORT_FOLDER_KEY, out string value))
            {
                if (string.IsNullOrEmpty(value))
                {
                    return new DirectoryInfo(Data.SettingDefaults.DEFAULT_PACK_EXPORT_FOLDER);
                }
                var folder = new DirectoryInfo(value);
                if (folder.Exists)
                {
                    return folder;
                }
            }
            return new DirectoryInfo(Data.SettingDefaults.DEFAULT_PACK_EXPORT_FOLDER);
        }
        /// <summary>
        /// Stores the text without validation; the existence check happens only on read.
        /// </summary>
        public static void SetPackExportFolder(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PACK_EXPORT_FOLDER_KEY, value);
        }
        /// <summary>
        /// Returns null, not an empty string, when no path is stored. GetTemplateFilePathInferred
        /// depends on this null to decide when to fall back to plug-in settings.
        /// </summary>
        public static string? GetTemplateFilePath(this ArchivableDictionary dict)
        {
            if (dict.ContainsKey(Data.SettingKeys.TEMPLATE_FILE_PATH_KEY))
            {
                return dict.GetString(Data.SettingKeys.TEMPLATE_FILE_PATH_KEY, null);
            }
            return null;
        }

        /// <summary>
        /// Parses the stored decimal tick count into a DateTime marked UTC. Returns null when the
        /// key is absent or the text is not a valid long. A parsed value outside DateTime's tick
        /// range makes the constructor throw rather than return null.
        /// </summary>
        public static DateTime? GetTemplateLastSeenWriteTimeUtc(this ArchivableDictionary dict)
        {
            if (dict.TryGetString(Data.SettingKeys.TEMPLATE_LAST_SEEN_WRITE_TIME_UTC_KEY, out string? value)
                && long.TryParse(value, out long ticks))
            {
                return new DateTime(ticks, DateTimeKind.Utc);
            }

            return null;
        }

        /// <summary>
        /// Converts to UTC before taking Ticks so the Utc kind applied on read is accurate.
        /// ToUniversalTime treats an Unspecified kind as local time and leaves a Utc value
        /// unchanged. The ticks are stored as decimal text.
        /// </summary>
        public static void SetTemplateLastSeenWriteTimeUtc(this ArchivableDictionary dict, DateTime valueUtc)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_LAST_SEEN_WRITE_TIME_UTC_KEY, valueUtc.ToUniversalTime().Ticks.ToString());
        }

        /// <summary>
        /// An explicitly stored path wins, even an empty one. Only when no path is stored does the
        /// choice fall to the plug-in's metric or imperial template path. Any other measurement
        /// system leaves the result null.
        /// </summary>
        public static string? GetTemplateFilePathInferred(this ArchivableDictionary dict, MeasurementSystem measurement_system)
        {
            string? path = dict.GetTemplateFilePath();
            if (path == null )
            {
                switch (measurement_system)
                {
                    case MeasurementSystem.Metric:
                        {
                            path = ValreLixPlugIn.Instance.Settings.GetMetricTemplateFilePath();
                            break;
                        }
                    case MeasurementSystem.Imperial:
                        {
                            path = ValreLixPlugIn.Instance.Settings.GetImperialTemplateFilePath();
                            break;
                        }
                }
            }
            return path;
        }

        /// <summary>
        /// A null value removes the key, so GetTemplateFilePath returns null and the inferred
        /// lookup falls back to plug-in settings again. Any other text, including an empty string,
        /// is stored as given.
        /// </summary>
        public static void SetTemplateFilePath(this ArchivableDictionary dict, string value)
        {
            if (value == null) { dict.Remove(Data.SettingKeys.TEMPLATE_FILE_PATH_KEY); return; }
            dict.Set(Data.SettingKeys.TEMPLATE_FILE_PATH_KEY, value);
        }
        /// <summary>
        /// Uses only the explicitly stored path, not the inferred one. Any exception from
        /// File3dm.Read, including one for a null or missing path, becomes a null result, so
        /// callers cannot tell the causes apart. The returned File3dm is disposable and belongs to
        /// the caller.
        /// </summary>
        public static File3dm? GetTemplateFile(this ArchivableDictionary dict)
        {
            string? path = dict.GetTemplateFilePath();
            try
            {
                return File3dm.Read(path);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Getter and setter share one key constant, so the id round-trips; Guid.Empty means none
        /// is stored.
        /// </summary>
        public static Guid GetLayoutIndexTableLocalId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.LAYOUT_INDEX_INSTANCE_DEFINITION_KEY, Guid.Empty);
        }
        public static void SetLayoutIndexTableLocalId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.LAYOUT_INDEX_INSTANCE_DEFINITION_KEY, value);
        }
        /// <summary>
        /// An empty string means no initial layout name is recorded.
        /// </summary>
        public static string GetInitialLayoutName(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.INITIAL_LAYOUT_NAME_KEY, string.Empty);
        }
        public static void SetInitialLayoutName(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.INITIAL_LAYOUT_NAME_KEY, value);
        }
        /// <summary>
        /// When the key is absent, the running plug-in version is written before reading. A missing
        /// entry therefore reads as the current version, and the document keeps that value from
        /// then on, even after the plug-in is updated, until a setter overwrites it.
        /// </summary>
        public static string GetLastUsedPlugInVersion(this ArchivableDictionary dict)
        {
            //backwards compatibility
            if (!dict.ContainsKey(Data.SettingKeys.LAST_USED_PLUGIN_VERSION_KEY))
            {
                dict.Set(Data.SettingKeys.LAST_USED_PLUGIN_VERSION_KEY, ValreLixPlugIn.Instance.Version.ToString());
            }

            // The single-argument GetString is used because the block above guarantees the key is
            // present.
            return dict.GetString(Data.SettingKeys.LAST_USED_PLUGIN_VERSION_KEY);
        }
        public static void SetLastUsedPlugInVersion(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.LAST_USED_PLUGIN_VERSION_KEY, value);
        }
        /// <summary>
        /// Stamps the running plug-in version, using the same Version.ToString() text as the
        /// getter's seeding step.
        /// </summary>
        public static void SetLastUsedPlugInVersion(this ArchivableDictionary dict)
        {
            dict.SetLastUsedPlugInVersion(ValreLixPlugIn.Instance.Version.ToString());
        }
        /// <summary>
        /// string.Empty means no content type is recorded.
        /// </summary>
        public static string GetPackContentType(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PACK_CONTENT_TYPE_KEY, string.Empty);
        }
        public static void SetPackContentType(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PACK_CONTENT_TYPE_KEY, value);
        }
        /// <summary>
        /// The project and client text fields below all store plain strings and read back
        /// string.Empty when unset.
        /// </summary>
        public static string GetProjectName(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_NAME_KEY, string.Empty);
        }
        public static void SetProjectName(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_NAME_KEY, value);
        }
        public static string GetProjectAddress1(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_ADDRESS_1_KEY, string.Empty);
        }
        public static void SetProjectAddress1(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_ADDRESS_1_KEY, value);
        }
        public static string GetProjectAddress2(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_ADDRESS_2_KEY, string.Empty);
        }
        public static void SetProjectAddress2(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_ADDRESS_2_KEY, value);
        }
        public static string GetProjectAddress3(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_ADDRESS_3_KEY, string.Empty);
        }
        public static void SetProjectAddress3(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_ADDRESS_3_KEY, value);
        }
        public static string GetClientAddress1(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.CLIENT_ADDRESS_1_KEY, string.Empty);
        }
        public static void SetClientAddress1(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.CLIENT_ADDRESS_1_KEY, value);
        }
        public static string GetClientAddress2(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.CLIENT_ADDRESS_2_KEY, string.Empty);
        }
        public static void SetClientAddress2(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.CLIENT_ADDRESS_2_KEY, value);
        }
        public static string GetClientAddress3(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.CLIENT_ADDRESS_3_KEY, string.Empty);
        }
        public static void SetClientAddress3(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.CLIENT_ADDRESS_3_KEY, value);
        }
        public static string GetCustom1(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_CUSTOM_1_KEY, string.Empty);
        }
        public static void SetCustom1(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_CUSTOM_1_KEY, value);
        }
        public static string GetCustom2(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_CUSTOM_2_KEY, string.Empty);
        }
        public static void SetCustom2(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_CUSTOM_2_KEY, value);
        }
        public static string GetCustom3(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_CUSTOM_3_KEY, string.Empty);
        }
        public static void SetCustom3(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_CUSTOM_3_KEY, value);
        }

        /// <summary>
        /// Layout custom fields use their own keys, separate from the project custom fields above,
        /// so the two sets never overwrite each other.
        /// </summary>
        public static string GetLayoutCustom1(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.LAYOUT_CUSTOM_1_KEY, string.Empty);
        }
        public static void SetLayoutCustom1(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.LAYOUT_CUSTOM_1_KEY, value);
        }
        public static string GetLayoutCustom2(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.LAYOUT_CUSTOM_2_KEY, string.Empty);
        }
        public static void SetLayoutCustom2(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.LAYOUT_CUSTOM_2_KEY, value);
        }
        public static string GetLayoutCustom3(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.LAYOUT_CUSTOM_3_KEY, string.Empty);
        }
        public static void SetLayoutCustom3(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.LAYOUT_CUSTOM_3_KEY, value);
        }

        /// <summary>
        /// The show flags default to false, so a custom field stays hidden unless the template
        /// switches it on.
        /// </summary>
        public static bool GetTemplateLayoutCustom1Show(this ArchivableDictionary dict)
        {
            return dict.GetBool(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_1_SHOW_KEY, false);
        }
        public static void SetTemplateLayoutCustom1Show(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_1_SHOW_KEY, value);
        }
        public static bool GetTemplateLayoutCustom2Show(this ArchivableDictionary dict)
        {
            return dict.GetBool(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_2_SHOW_KEY, false);
        }
        public static void SetTemplateLayoutCustom2Show(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_2_SHOW_KEY, value);
        }
        public static bool GetTemplateLayoutCustom3Show(this ArchivableDictionary dict)
        {
            return dict.GetBool(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_3_SHOW_KEY, false);
        }
        public static void SetTemplateLayoutCustom3Show(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_3_SHOW_KEY, value);
        }
        /// <summary>
        /// Unset labels fall back to the literal texts "Custom 1" to "Custom 3" written here, not
        /// to a Language.Strings entry.
        /// </summary>
        public static string GetTemplateLayoutCustom1Label(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_1_LABEL_KEY, "Custom 1");
        }
        public static void SetTemplateLayoutCustom1Label(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_1_LABEL_KEY, value);
        }
        public static string GetTemplateLayoutCustom2Label(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_2_LABEL_KEY, "Custom 2");
        }
        public static void SetTemplateLayoutCustom2Label(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_2_LABEL_KEY, value);
        }
        public static string GetTemplateLayoutCustom3Label(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_3_LABEL_KEY, "Custom 3");
        }
        public static void SetTemplateLayoutCustom3Label(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_LAYOUT_CUSTOM_3_LABEL_KEY, value);
        }

        /// <summary>
        /// Project-level show flags follow the layout ones: false when unset.
        /// </summary>
        public static bool GetTemplateProjectCustom1Show(this ArchivableDictionary dict)
        {
            return dict.GetBool(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_1_SHOW_KEY, false);
        }
        public static void SetTemplateProjectCustom1Show(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_1_SHOW_KEY, value);
        }
        public static bool GetTemplateProjectCustom2Show(this ArchivableDictionary dict)
        {
            return dict.GetBool(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_2_SHOW_KEY, false);
        }
        public static void SetTemplateProjectCustom2Show(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_2_SHOW_KEY, value);
        }
        public static bool GetTemplateProjectCustom3Show(this ArchivableDictionary dict)
        {
            return dict.GetBool(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_3_SHOW_KEY, false);
        }
        public static void SetTemplateProjectCustom3Show(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_3_SHOW_KEY, value);
        }
        /// <summary>
        /// Project labels use the same literal fallbacks as the layout labels, under separate keys.
        /// </summary>
        public static string GetTemplateProjectCustom1Label(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_1_LABEL_KEY, "Custom 1");
        }
        public static void SetTemplateProjectCustom1Label(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_1_LABEL_KEY, value);
        }
        public static string GetTemplateProjectCustom2Label(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_2_LABEL_KEY, "Custom 2");
        }
        public static void SetTemplateProjectCustom2Label(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_2_LABEL_KEY, value);
        }
        public static string GetTemplateProjectCustom3Label(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_3_LABEL_KEY, "Custom 3");
        }
        public static void SetTemplateProjectCustom3Label(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_PROJECT_CUSTOM_3_LABEL_KEY, value);
        }

        /// <summary>
        /// string.Empty means no client is recorded.
        /// </summary>
        public static string GetProjectClient(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_CLIENT_KEY, string.Empty);
        }
        public static void SetProjectClient(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_CLIENT_KEY, value);
        }
        /// <summary>
        /// string.Empty means no project identifier is recorded.
        /// </summary>
        public static string GetProjectIdentifier(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_IDENTIFIER_KEY, string.Empty);
        }
        public static void SetProjectIdentifier(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_IDENTIFIER_KEY, value);
        }
        /// <summary>
        /// The phase is split across two keys: the pair's Key becomes the phase code and its Value
        /// the description. The halves have private setters, so outside code can only write both
        /// together through this method.
        /// </summary>
        public static void SetProjectPhase(this ArchivableDictionary dict, KeyValuePair<string,string> value)
        {
            dict.SetProjectPhaseCode(value.Key);
            dict.SetProjectPhaseDescription(value.Value);
        }
        /// <summary>
        /// Reassembles the pair from the two keys; each missing half reads as string.Empty, so an
        /// unset phase returns ("", "").
        /// </summary>
        public static KeyValuePair<string,string> GetProjectPhase(this ArchivableDictionary dict)
        {
            return new KeyValuePair<string, string>(dict.GetProjectPhaseCode(), dict.GetProjectPhaseDescription());
        }
        public static string GetProjectPhaseDescription(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_PHASE_DESCRIPTION_KEY, string.Empty);
        }
        /// <summary>
        /// Kept private so the description is never written without its code; SetProjectPhase
        /// writes both.
        /// </summary>
        private static void SetProjectPhaseDescription(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_PHASE_DESCRIPTION_KEY, value);
        }
        public static string GetProjectPhaseCode(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_PHASE_CODE_KEY, string.Empty);
        }
        private static void SetProjectPhaseCode(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_PHASE_CODE_KEY, value);
        }

        /// <summary>
        /// Guid.Empty means no default detail block is set.
        /// </summary>
        public static Guid GetDefaultDetailInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.PROJECT_DEFAULT_DETAIL_INSTANCE_DEFINITION_ID_KEY, Guid.Empty);
        }
        public static void SetDefaultDetailInstanceDefinitionId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.PROJECT_DEFAULT_DETAIL_INSTANCE_DEFINITION_ID_KEY, value);
        }
        /// <summary>
        /// Guid.Empty means no TOC block is set.
        /// </summary>
        public static Guid GetTOCInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.TOC_INSTANCE_DEFINITION_ID_KEY, Guid.Empty);
        }
        public static void SetTOCInstanceDefinitionId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.TOC_INSTANCE_DEFINITION_ID_KEY, value);
        }
        /// <summary>
        /// The project tag lives under its own key, distinct from the one GetTag reads.
        /// </summary>
        public static string GetProjectTag(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.PROJECT_TAG_KEY, string.Empty);
        }
        public static void SetProjectTag(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.PROJECT_TAG_KEY, value);
        }

        /// <summary>
        /// Returns the stored mode when TryGetEnumValue can read it; otherwise returns the mode
        /// from Data.SettingDefaults.
        /// </summary>
        public static DrawingIdentificationMode GetDrawingIdentificationMode(this ArchivableDictionary dict)
        {
            if (dict.TryGetEnumValue<DrawingIdentificationMode>(Data.SettingKeys.DRAWING_IDENTIFICATION_MODE, out DrawingIdentificationMode drawing_identification_mode))
            {
                return drawing_identification_mode;
            }
            return Data.SettingDefaults.DRAWING_IDENTIFICATION_MODE;
        }
        /// <summary>
        /// Takes text and stores it as given with Set rather than through SetEnumValue. The getter
        /// returns a stored mode only when TryGetEnumValue can read this entry, and falls back to
        /// the default otherwise.
        /// </summary>
        public static void SetDrawingIdentificationMode(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.DRAWING_IDENTIFICATION_MODE, value);
        }
        /// <summary>
        /// The current and previous detail ids both read back Guid.Empty when unset.
        /// </summary>
        public static Guid GetDetailCurrentId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.DETAIL_CURRENT_ID_KEY, Guid.Empty);
        }
        public static void SetDetailCurrentId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.DETAIL_CURRENT_ID_KEY, value);
        }
        public static Guid GetDetailPreviousId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.DETAIL_PREVIOUS_ID_KEY, Guid.Empty);
        }
        public static void SetDetailPreviousId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.DETAIL_PREVIOUS_ID_KEY, value);
        }
        /// <summary>
        /// Reads and writes the same key as GetDefaultLabelInstanceDefinitionId and
        /// SetDefaultLabelInstanceDefinitionId, so either setter changes the value both getters
        /// see. Only the fallback differs: Guid.Empty here, the Data.SettingDefaults id there.
        /// </summary>
        public static Guid GetLabelInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.DEFAULT_LABEL_INSTANCE_DEFINITION_ID_KEY, Guid.Empty);
        }
        public static void SetLabelInstanceDefinitionId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.DEFAULT_LABEL_INSTANCE_DEFINITION_ID_KEY, value);
        }
        /// <summary>
        /// Guid.Empty means the detail has no parent.
        /// </summary>
        public static Guid GetParentDetailId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.DETAIL_PARENT_ID_KEY, Guid.Empty);
        }
        public static void SetParentDetailId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.DETAIL_PARENT_ID_KEY, value);
        }
        /// <summary>
        /// string.Empty means no detail identifier is recorded.
        /// </summary>
        public static string GetDetailIdentifier(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.DETAIL_IDENTIFIER_KEY, string.Empty);
        }
        public static void SetDetailIdentifier(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.DETAIL_IDENTIFIER_KEY, value);
        }
        /// <summary>
        /// Reads the detail name key; string.Empty when unset.
        /// </summary>
        public static string GetName(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.DETAIL_NAME_KEY, string.Empty);
        }
        public static void SetName(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.DETAIL_NAME_KEY, value);
        }
        /// <summary>
        /// Returns 0.0 when unset, so callers cannot tell an explicit zero scale from a missing
        /// one.
        /// </summary>
        public static double GetScale(this ArchivableDictionary dict)
        {
            return dict.GetDouble(Data.SettingKeys.TEMPLATE_SCALE_KEY, 0.0);
        }
        public static void SetScale(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_SCALE_KEY, value);
        }
        /// <summary>
        /// Falls back to the default detail type from Data.SettingDefaults.
        /// </summary>
        public static string GetDetailType(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.DETAIL_TYPE_KEY, Data.SettingDefaults.DEFAULT_DETAIL_TYPE);
        }
        public static void SetDetailType(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.DETAIL_TYPE_KEY, value);
        }
        /// <summary>
        /// Show defaults to false, while Print and ShowNorth below default to true.
        /// </summary>
        public static bool GetShow(this ArchivableDictionary dict)
        {
            return dict.GetBool(Data.SettingKeys.DETAIL_SHOW_KEY, false);
        }
        public static void SetShow(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.DETAIL_SHOW_KEY, value);
        }
        /// <summary>
        /// Falls back to the ignore-scale default from Data.SettingDefaults.
        /// </summary>
        public static bool GetIgnoreScale(this ArchivableDictionary dict)
        {
            return dict.GetBool(Data.SettingKeys.IGNORE_SCALE_KEY, Data.SettingDefaults.DEFAULT_IGNORE_SCALE);
        }
        public static void SetIgnoreScale(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.IGNORE_SCALE_KEY, value);
        }

        /// <summary>
        /// Returns the nested dictionary stored under the page view key, or the dictionary from
        /// Data.SettingDefaults when none is stored.
        /// </summary>
        internal static ArchivableDictionary GetPageViewUserData(this ArchivableDictionary dict)
        {
            return dict.GetDictionary(Data.SettingKeys.RHINO_PAGE_VIEW_USER_DATA_KEY, Data.SettingDefaults.RHINO_PAGE_VIEW_USER_DATA);
        }
        /// <summary>
        /// Stores the nested dictionary under the page view key that GetPageViewUserData reads.
        /// </summary>
        internal static void SetPageViewUserData(this ArchivableDictionary dict, ArchivableDictionary value)
        {
            dict.Set(Data.SettingKeys.RHINO_PAGE_VIEW_USER_DATA_KEY, value);
        }
        /// <summary>
        /// Printing is on unless the key is explicitly set to false.
        /// </summary>
        internal static bool GetPrint(this ArchivableDictionary dict)
        {
            return dict.GetBool(Data.SettingKeys.PRINT_KEY, true);
        }
        internal static void SetPrint(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.PRINT_KEY, value);
        }
        /// <summary>
        /// The tag uses its own key, separate from the project tag.
        /// </summary>
        internal static string GetTag(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.TAG_KEY, string.Empty);
        }
        internal static void SetTag(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TAG_KEY, value);
        }
        /// <summary>
        /// Guid.Empty here makes GetStampArchiveInstanceDefinition return its placeholder.
        /// </summary>
        public static Guid GetStampArchiveInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.STAMP_ARCHIVE_INSTANCE_DEFINITION_ID_KEY, Guid.Empty);
        }
        public static void SetStampArchiveInstanceDefinitionId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.STAMP_ARCHIVE_INSTANCE_DEFINITION_ID_KEY, value);
        }
        /// <summary>
        /// Falls back to the default stamp block id from Data.SettingDefaults.
        /// </summary>
        public static Guid GetDefaultStampInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.DEFAULT_STAMP_INSTANCE_DEFINITION_ID_KEY, Data.SettingDefaults.DEFAULT_STAMP_INSTANCE_DEFINITION_ID);
        }
        public static void SetDefaultStampInstanceDefinitionId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.DEFAULT_STAMP_INSTANCE_DEFINITION_ID_KEY, value);
        }
        /// <summary>
        /// The fallback comes from the plug-in's DocumentSettings default title block id. Because
        /// it is an argument, it is evaluated on every call, even when the key is present. While
        /// the key is absent, the result follows the plug-in's current document settings.
        /// </summary>
        public static Guid GetTitleblockArchiveInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.TITLEBLOCK_ARCHIVE_INSTANCE_DEFINITION_ID_KEY, ValreLixPlugIn.Instance.DocumentSettings.GetDefaultTitleBlockInstanceDefinitionId());
        }
        public static void SetTitleblockArchiveInstanceDefinitionId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.TITLEBLOCK_ARCHIVE_INSTANCE_DEFINITION_ID_KEY, value);
        }

        /// <summary>
        /// Resolves the title block archive id to geometry in the plug-in's template file cache. It
        /// returns null when the id is Guid.Empty, while the three sibling methods below return
        /// their placeholder in that case. It returns a fresh placeholder named
        /// Language.Strings.NoStamp when the plug-in is not initialised or the cache has no block
        /// with that id.
        /// </summary>
        public static Rhino.Geometry.InstanceDefinitionGeometry GetTitleblockArchiveInstanceDefinition(this ArchivableDictionary dict)
        {
            Guid instance_definition_id = dict.GetTitleblockArchiveInstanceDefinitionId();
            var result = new Rhino.Geometry.InstanceDefinitionGeometry() { Name = Language.Strings.NoStamp };
            if (instance_definition_id == Guid.Empty)
            {
                return null;
            }
            // The cache is not consulted before the plug-in is initialised, so callers get the
            // named placeholder instead.
            if (!ValreLixPlugIn.Instance.InitialisedForValreLix)
            {
                return result;
            }
            // Looks up the id among all instance definitions held by the template file cache; a
            // found definition is returned in place of the placeholder.
            Rhino.Geometry.InstanceDefinitionGeometry geometry = ValreLixPlugIn.Instance.TemplateFileCache.AllInstanceDefinitions.FindId(instance_definition_id);
            if (geometry != null)
            {
                return geometry;
            }
            return result;
        }

        /// <summary>
        /// Returns a new placeholder named Language.Strings.NoStamp when no stamp id is set, when
        /// the plug-in is not initialised, or when the cache has no matching block. Callers
        /// therefore always get a non-null object whose name can be shown.
        /// </summary>
        public static Rhino.Geometry.InstanceDefinitionGeometry GetStampArchiveInstanceDefinition(this ArchivableDictionary dict)
        {
            Guid instance_definition_id = dict.GetStampArchiveInstanceDefinitionId();
            var result = new Rhino.Geometry.InstanceDefinitionGeometry() { Name = Language.Strings.NoStamp };
            if (instance_definition_id == Guid.Empty)
            {
                return result;
            }
            if (!ValreLixPlugIn.Instance.InitialisedForValreLix)
            {
                return result;
            }
            Rhino.Geometry.InstanceDefinitionGeometry geometry = ValreLixPlugIn.Instance.TemplateFileCache.AllInstanceDefinitions.FindId(instance_definition_id);
            if (geometry != null)
            {
                return geometry;
            }
            return result;
        }
        /// <summary>
        /// The id comes from GetNorthArrowInstanceDefinitionId, which falls back to a default id.
        /// The Empty branch is therefore reached only when Guid.Empty is stored or is itself the
        /// default. The placeholder here is named Language.Strings.Undefined.
        /// </summary>
        public static Rhino.Geometry.InstanceDefinitionGeometry GetNorthArrowArchiveInstanceDefinition(this ArchivableDictionary dict)
        {
            Guid instance_definition_id = dict.GetNorthArrowInstanceDefinitionId();
            var result = new Rhino.Geometry.InstanceDefinitionGeometry() { Name = Language.Strings.Undefined };
            if (instance_definition_id == Guid.Empty)
            {
                return result;
            }
            if (!ValreLixPlugIn.Instance.InitialisedForValreLix)
            {
                return result;
            }
            Rhino.Geometry.InstanceDefinitionGeometry geometry = ValreLixPlugIn.Instance.TemplateFileCache.AllInstanceDefinitions.FindId(instance_definition_id);
            if (geometry != null)
            {
                return geometry;
            }
            return result;
        }
        /// <summary>
        /// Follows the same path as the north arrow lookup, using the label archive id. That id
        /// falls back to Guid.Empty, so an unset label always yields the Undefined placeholder.
        /// </summary>
        public static Rhino.Geometry.InstanceDefinitionGeometry GetLabelArchiveInstanceDefinition(this ArchivableDictionary dict)
        {
            Guid instance_definition_id = dict.GetLabelArchiveInstanceDefinitionId();
            var result = new Rhino.Geometry.InstanceDefinitionGeometry() { Name = Language.Strings.Undefined };
            if (instance_definition_id == Guid.Empty)
            {
                return result;
            }
            if (!ValreLixPlugIn.Instance.InitialisedForValreLix)
            {
                return result;
            }
            Rhino.Geometry.InstanceDefinitionGeometry geometry = ValreLixPlugIn.Instance.TemplateFileCache.AllInstanceDefinitions.FindId(instance_definition_id);
            if (geometry != null)
            {
                return geometry;
            }
            return result;
        }

        /// <summary>
        /// 0.0 when unset; the angle unit is not fixed here.
        /// </summary>
        public static double GetNorthAngle(this ArchivableDictionary dict)
        {
            return dict.GetDouble(Data.SettingKeys.NORTH_ANGLE_KEY, 0.0);
        }
        public static void SetNorthAngle(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.NORTH_ANGLE_KEY, value);
        }
        /// <summary>
        /// The north indicator is shown unless the key is explicitly set to false.
        /// </summary>
        public static bool GetShowNorth(this ArchivableDictionary dict)
        {
            return dict.GetBool(Data.SettingKeys.SHOW_NORTH_KEY, true);
        }
        public static void SetShowNorth(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.SHOW_NORTH_KEY, value);
        }
        /// <summary>
        /// string.Empty means no revision override is set.
        /// </summary>
        public static string GetRevisionOverride(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.REVISION_OVERRIDE_KEY, string.Empty);
        }
        public static void SetRevisionOverride(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.REVISION_OVERRIDE_KEY, value);
        }
        /// <summary>
        /// string.Empty means no address override is set.
        /// </summary>
        public static string GetAddressOverride(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.ADDRESS_OVERRIDE_KEY, string.Empty);
        }
        public static void SetAddressOverride(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.ADDRESS_OVERRIDE_KEY, value);
        }
        /// <summary>
        /// Parses the stored JSON array of revision rows. When the key is absent, it returns a new
        /// empty array, so callers can iterate without a null check in that case.
        /// </summary>
        public static Data.DrawingRevisionRow[] GetDrawingRevisionRegistry(this ArchivableDictionary dict)
        {
            if (dict.TryGetString(Data.SettingKeys.DRAWING_REVISION_REGISTRY_KEY, out string value))
            {
                return JsonConvert.DeserializeObject<Data.DrawingRevisionRow[]>(value);
            }
            return new Data.DrawingRevisionRow[0];
        }
        /// <summary>
        /// Replaces the whole registry with the JSON text of the array; rows are not merged with
        /// what was stored.
        /// </summary>
        public static void SetDrawingRevisionRegistry(this ArchivableDictionary dict, Data.DrawingRevisionRow[] value)
        {
            string serialised = JsonConvert.SerializeObject(value);
            dict.Set(Data.SettingKeys.DRAWING_REVISION_REGISTRY_KEY, serialised);
        }

        /// <summary>
        /// Joins seven AEC parts with hyphens in the fixed order site, location, type, discipline,
        /// series, level, zone, which differs from the order of the accessors below. For example,
        /// S1, L2, DR, A, 100, 01 and Z1 give "S1-L2-DR-A-100-01-Z1". Unset parts read as empty but
        /// keep their hyphens, so with nothing set the result is six hyphens.
        /// </summary>
        internal static string GetAECIdentity(this ArchivableDictionary dict)
        {
            return $"{dict.GetAECSite()}-{dict.GetAECLocation()}-{dict.GetAECType()}-{dict.GetAECDiscipline()}-{dict.GetAECSeries()}-{dict.GetAECLevel()}-{dict.GetAECZone()}";
        }
        /// <summary>
        /// Each AEC part reads back string.Empty when unset.
        /// </summary>
        internal static string GetAECSite(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.AEC_SITE, string.Empty);
        }
        internal static void SetAECSite(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.AEC_SITE, value);
        }
        internal static string GetAECLocation(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.AEC_LOCATION, string.Empty);
        }
        internal static void SetAECLocation(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.AEC_LOCATION, value);
        }
        internal static string GetAECSeries(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.AEC_SERIES, string.Empty);
        }
        internal static void SetAECSeries(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.AEC_SERIES, value);
        }
        internal static string GetAECDiscipline(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.AEC_DISCIPLINE, string.Empty);
        }
        internal static void SetAECDiscipline(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.AEC_DISCIPLINE, value);
        }
        internal static string GetAECType(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.AEC_TYPE, string.Empty);
        }
        internal static void SetAECType(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.AEC_TYPE, value);
        }
        internal static string GetAECLevel(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.AEC_LEVEL, string.Empty);
        }
        internal static void SetAECLevel(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.AEC_LEVEL, value);
        }
        internal static string GetAECZone(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.AEC_ZONE, string.Empty);
        }
        internal static void SetAECZone(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.AEC_ZONE, value);
        }
        /// <summary>
        /// Tri-state result: null when the key is absent or TryGetBool cannot read it, otherwise
        /// the stored flag. This lets callers tell "unknown" apart from false.
        /// </summary>
        public static bool? GetIsTELSAZOTemplate(this ArchivableDictionary dict)
        {
            if (dict.TryGetBool(Data.SettingKeys.IS_DOCOTEMPLATE_KEY, out var value))
            {
                return value;
            }
            return null;
        }
        /// <summary>
        /// A null value clears the flag so the getter returns null again. The ContainsKey check
        /// means Remove is only called when the key exists.
        /// </summary>
        public static void SetIsTELSAZOTemplate(this ArchivableDictionary dict, bool? value)
        {
            if (value != null)
            {
                dict.Set(Data.SettingKeys.IS_DOCOTEMPLATE_KEY, (bool)value);
            }
            else if (dict.ContainsKey(Data.SettingKeys.IS_DOCOTEMPLATE_KEY))
            {
                dict.Remove(Data.SettingKeys.IS_DOCOTEMPLATE_KEY);
            }
        }
        /// <summary>
        /// Uses null rather than an empty string as the fallback, so an unset version can be told
        /// apart from any stored text.
        /// </summary>
        public static string GetTemplateCreatedByPluginVersion(this ArchivableDictionary dict)
        {
            return dict.GetString(Data.SettingKeys.TEMPLATE_CREATED_BY_PLUGIN_VERSION_KEY, null);
        }
        public static void SetTemplateCreatedByPluginVersion(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_CREATED_BY_PLUGIN_VERSION_KEY, value);
        }

        /// <summary>
        /// The default constant is cast to int to match how the setter stores the index.
        /// </summary>
        public static int GetScalebarPlaceholderIndex(this ArchivableDictionary dict)
        {
            return dict.GetInteger(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_INDEX_KEY, (int)Data.SettingDefaults.DEFAULT_SCALEBAR_PLACEHOLDER_INDEX);
        }
        /// <summary>
        /// Takes a uint but stores an int by casting. In C#'s default unchecked context, values
        /// above int.MaxValue wrap to negative numbers, which the getter returns as they are.
        /// </summary>
        public static void SetScalebarPlaceholderIndex(this ArchivableDictionary dict, uint value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_INDEX_KEY, (int)value);
        }

        /// <summary>
        /// Falls back to the target units from Data.SettingDefaults when the entry is missing or
        /// unreadable.
        /// </summary>
        public static ScalebarTargetUnits GetScalebarPlaceholderTargetUnits(this ArchivableDictionary dict)
        {
            if (dict.TryGetEnumValue<ScalebarTargetUnits>(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TARGET_UNITS_KEY, out ScalebarTargetUnits unit))
            {
                return unit;
            }
            return Data.SettingDefaults.DEFAULT_SCALEBAR_TARGET_UNITS;
        }
        public static void SetScalebarPlaceholderTargetUnits(this ArchivableDictionary dict, ScalebarTargetUnits value)
        {
            dict.SetEnumValue(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TARGET_UNITS_KEY, value);
        }

        /// <summary>
        /// Falls back to the default target paper width from Data.SettingDefaults.
        /// </summary>
        public static double GetScalebarPlaceholderTargetPaperWidth(this ArchivableDictionary dict)
        {
            return dict.GetDouble(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TARGET_PAPER_WIDTH_KEY, Data.SettingDefaults.DEFAULT_SCALEBAR_PLACEHOLDER_TARGET_PAPER_WIDTH);
        }
        public static void SetScalebarPlaceholderTargetPaperWidth(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TARGET_PAPER_WIDTH_KEY, value);
        }

        /// <summary>
        /// Reads through Getint with the Data.SettingDefaults stop count as its fallback.
        /// </summary>
        public static int GetScalebarPlaceholderTargetStops(this ArchivableDictionary dict)
        {
            return dict.Getint(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TARGET_STOPS_KEY, Data.SettingDefaults.DEFAULT_SCALEBAR_PLACEHOLDER_TARGET_STOPS);
        }
        public static void SetScalebarPlaceholderTargetStops(this ArchivableDictionary dict, int value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TARGET_STOPS_KEY, value);
        }

        /// <summary>
        /// Reads the older entry without any conversion. GetTemplateScalebarPlaceholderTextHeightPt
        /// treats this entry as millimetres.
        /// </summary>
        [Obsolete("Legacy: use GetTemplateScalebarPlaceholderTextHeightPt instead.")]
        public static double GetTemplateScalebarPlaceholderTextHeight(this ArchivableDictionary dict)
        {
            return dict.GetDouble(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_KEY, Data.SettingDefaults.DEFAULT_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT);
        }
        /// <summary>
        /// Writes only the older entry. If a positive points value is already stored, that value
        /// takes precedence on read, so this change is not seen by
        /// GetTemplateScalebarPlaceholderTextHeightPt.
        /// </summary>
        [Obsolete("Legacy: use SetTemplateScalebarPlaceholderTextHeightPt instead.")]
        public static void SetTemplateScalebarPlaceholderTextHeight(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_KEY, value);
        }
        /// <summary>
        /// Reads the text height in points. If no positive points value is stored, it takes the
        /// millimetre entry or its default and converts it, optionally storing the result so later
        /// reads take the first branch. Passing persistMigration false keeps the read side-effect
        /// free.
        /// </summary>
        public static double GetTemplateScalebarPlaceholderTextHeightPt(this ArchivableDictionary dict, bool persistMigration = true)
        {
            // Preferred storage: points
            if (dict.TryGetDouble(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_PT_KEY, out double pt)
                && pt > 0.0)
            {
                // Only a positive stored value counts; zero or a negative value falls through to
                // the millimetre path.
                return pt;
            }

            // Legacy storage: millimetres → convert to points
            double mm = dict.GetDouble(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_KEY,
                                           Data.SettingDefaults.DEFAULT_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT);

            // MmToPt multiplies by 72 and divides by 25.4; for example 2.5 mm gives 2.5 × 72 /
            // 25.4 ≈ 7.087 pt.
            double derivedPt = MmToPt(mm);

            // Optionally migrate so future reads are pt-based
            if (persistMigration)
            {
                // The result is stored even when the millimetre value came from the default rather
                // than a stored entry, so after the first read that default is fixed in the
                // dictionary.
                dict.Set(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_PT_KEY, derivedPt);
            }
            return derivedPt;
        }
        /// <summary>
        /// Any non-positive value is replaced by the default points height before storing. This
        /// matches the getter, which ignores non-positive stored values. The millimetre entry is
        /// updated only on request.
        /// </summary>
        public static void SetTemplateScalebarPlaceholderTextHeightPt(this ArchivableDictionary dict, double valuePt, bool writeLegacyMm = false)
        {
            // Guard
            if (valuePt <= 0.0) valuePt = Data.SettingDefaults.DEFAULT_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_PT;

            // Always write the canonical pt value
            dict.Set(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_PT_KEY, valuePt);

            // Optionally keep writing legacy mm alongside (old clients/readers).
            if (writeLegacyMm)
            {
                // PtToMm multiplies by 25.4 and divides by 72; for example 9 pt becomes 9 × 25.4 /
                // 72 = 3.175 mm.
                double mm = PtToMm(valuePt);
                dict.Set(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_KEY, mm);
            }
        }

        /// <summary>
        /// Falls back to the default bar height from Data.SettingDefaults.
        /// </summary>
        public static double GetTemplateScalebarPlaceholderBarHeight(this ArchivableDictionary dict)
        {
            return dict.GetDouble(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_BAR_HEIGHT_KEY, Data.SettingDefaults.DEFAULT_SCALEBAR_PLACEHOLDER_BAR_HEIGHT);
        }
        public static void SetTemplateScalebarPlaceholderBarHeight(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_BAR_HEIGHT_KEY, value);
        }

        /// <summary>
        /// Uses the out-variable form: a failed read assigns the Data.SettingDefaults style before
        /// returning.
        /// </summary>
        public static ScalebarStyle GetTemplateScalebarPlaceholderStyle(this ArchivableDictionary dict)
        {
            if (!dict.TryGetEnumValue(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_STYLE_KEY, out ScalebarStyle scalebar_style))
            {
                scalebar_style = Data.SettingDefaults.DEFAULT_SCALEBAR_PLACEHOLDER_STYLE;
            }
            return scalebar_style;
        }
        public static void SetTemplateScalebarPlaceholderStyle(this ArchivableDictionary dict, ScalebarStyle value)
        {
            dict.SetEnumValue(Data.SettingKeys.TEMPLATE_SCALEBAR_PLACEHOLDER_STYLE_KEY, value);
        }

        /// <summary>
        /// Falls back to the default title block id from Data.SettingDefaults.
        /// </summary>
        public static Guid GetDefaultTitleBlockInstanceDefinitionId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.DEFAULT_TITLE_BLOCK_INSTANCE_DEFINITION_ID_KEY, Data.SettingDefaults.DEFAULT_TITLE_BLOCK_INSTANCE_DEFINITION_ID);
        }
        public static void SetDefaultTitleBlockInstanceDefinitionId(this ArchivableDictionary dict, Guid id)
        {
            dict.Set(Data.SettingKeys.DEFAULT_TITLE_BLOCK_INSTANCE_DEFINITION_ID_KEY, id);
        }

        /// <summary>
        /// Guid.Empty when the key is missing or TryGetGuid cannot read it as a Guid.
        /// </summary>
        public static Guid GetSourceTemplateInstanceDefinitionId(this ArchivableDictionary dict)
        {
            if (dict.TryGetGuid(Data.SettingKeys.SOURCE_TEMPLATE_INSTANCE_DEFINITION_ID_KEY, out Guid value))
            {
                return value;
            }
            return Guid.Empty;
        }

        public static void SetSourceTemplateInstanceDefinitionId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.SOURCE_TEMPLATE_INSTANCE_DEFINITION_ID_KEY, value);
        }
    
        /// <summary>
        /// Returns Undefined when the entry is missing or unreadable.
        /// </summary>
        internal static Core.Domain.Enums.TemplateObjectCategory GetTemplateObjectCategory(this ArchivableDictionary dict)
        {
            if (dict.TryGetEnumValue<Core.Domain.Enums.TemplateObjectCategory>(Data.SettingKeys.TEMPLATE_OBJECT_CATEGORY_KEY, out Core.Domain.Enums.TemplateObjectCategory result))
            {
                return result;
            }
            return Core.Domain.Enums.TemplateObjectCategory.Undefined;
        }

        /// <summary>
        /// Unlike SetDynamicGeometryType, Undefined is stored like any other value rather than
        /// removing the key.
        /// </summary>
        internal static void SetTemplateObjectCategory(this ArchivableDictionary dict, Core.Domain.Enums.TemplateObjectCategory value)
        {
            dict.SetEnumValue(Data.SettingKeys.TEMPLATE_OBJECT_CATEGORY_KEY, value);
        }

        /// <summary>
        /// Unlike the other enum getters in this class, no fallback value is supplied here; the
        /// result on a missing key is whatever GetEnumValue gives.
        /// </summary>
        internal static UnitSystem GetTemplateUnitSystem(this ArchivableDictionary dict)
        {
            return dict.GetEnumValue<UnitSystem>(Data.SettingKeys.TEMPLATE_UNIT_SYSTEM_KEY);
        }

        internal static void SetTemplateUnitSystem(this ArchivableDictionary dict, UnitSystem value)
        {
            dict.SetEnumValue(Data.SettingKeys.TEMPLATE_UNIT_SYSTEM_KEY, value);
        }

        /// <summary>
        /// Each dimension is first read as a double. If that fails, Getint is tried with 0 as its
        /// fallback, so entries stored as integers are still read. The pair is returned in stored
        /// units.
        /// </summary>
        internal static (double width, double height) GetPaperSize(this ArchivableDictionary dict)
        {
            if (!dict.TryGetDouble(Data.SettingKeys.TEMPLATE_PAPER_SIZE_WIDTH_KEY, out double width))
            {
                width = dict.Getint(Data.SettingKeys.TEMPLATE_PAPER_SIZE_WIDTH_KEY, 0);
            }
            if (!dict.TryGetDouble(Data.SettingKeys.TEMPLATE_PAPER_SIZE_HEIGHT_KEY, out double height))
            {
                height = dict.Getint(Data.SettingKeys.TEMPLATE_PAPER_SIZE_HEIGHT_KEY, 0);
            }
            return (width, height);
        }

        /// <summary>
        /// Always writes doubles, so later reads succeed at the first TryGetDouble.
        /// </summary>
        internal static void SetPaperSize(this ArchivableDictionary dict, double width, double height)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_PAPER_SIZE_WIDTH_KEY, width);
            dict.Set(Data.SettingKeys.TEMPLATE_PAPER_SIZE_HEIGHT_KEY, height);
        }

        /// <summary>
        /// string.Empty means no paper size code is set.
        /// </summary>
        internal static string GetPaperSizeCode(this ArchivableDictionary dict)
        {
           return dict.GetString(Data.SettingKeys.TEMPLATE_PAPER_SIZE_CODE_KEY, string.Empty);
        }

        internal static void SetPaperSizeCode(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_PAPER_SIZE_CODE_KEY, value);
        }

        /// <summary>
        /// Guid.Empty means no report annotation style is chosen.
        /// </summary>
        internal static Guid GetReportAnnotationStyleId(this ArchivableDictionary dict)
        {
            return dict.GetGuid(Data.SettingKeys.REPORT_ANNOTATION_STYLE_ID_KEY, Guid.Empty);
        }
        internal static void SetReportAnnotationStyleId(this ArchivableDictionary dict, Guid value)
        {
            dict.Set(Data.SettingKeys.REPORT_ANNOTATION_STYLE_ID_KEY, value);
        }
        /// <summary>
        /// Returns the stored count unchanged; only the setter clamps to the allowed range.
        /// </summary>
        internal static int GetTemplateNumberOfRevisionRowsToTranspose(this ArchivableDictionary dict)
        {
            return dict.GetInteger(Data.SettingKeys.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_KEY, Data.SettingDefaults.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE);
        }
        /// <summary>
        /// Clamps into the range from Data.SettingDefaults: a value below the minimum is stored as
        /// the minimum, a value above the maximum as the maximum, and anything in between
        /// unchanged. The minimum is applied first, so if the minimum exceeded the maximum the
        /// maximum would win.
        /// </summary>
        internal static void SetTemplateNumberOfRevisionRowsToTranspose(this ArchivableDictionary dict, int value)
        {
            if (value < Data.SettingDefaults.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_MIN)
            {
                value = Data.SettingDefaults.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_MIN;
            }
            if (value > Data.SettingDefaults.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_MAX)
            {
                value = Data.SettingDefaults.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_MAX;
            }
            dict.Set(Data.SettingKeys.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_KEY, value);
        }

        /// <summary>
        /// The TOC placeholder settings below are plain reads and writes with defaults from
        /// Data.SettingDefaults; setters that change their input are noted individually.
        /// </summary>
        public static double GetTOCPlaceholderMinTableWidth(this ArchivableDictionary dict)
        {
            return dict.GetDouble(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_MIN_TABLE_WIDTH_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_MIN_TABLE_WIDTH);
        }

        public static void SetTOCPlaceholderMinTableWidth(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_MIN_TABLE_WIDTH_KEY, value);
        }

        public static bool GetTOCPlaceholderIncludeHeaderRow(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_INCLUDE_HEADER_ROW_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_INCLUDE_HEADER_ROW);
        }

        public static void SetTOCPlaceholderIncludeHeaderRow(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_INCLUDE_HEADER_ROW_KEY, value);
        }

        public static bool GetTOCPlaceholderIncludeTitle(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_INCLUDE_TITLE_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_INCLUDE_TITLE);
        }

        public static void SetTOCPlaceholderIncludeTitle(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_INCLUDE_TITLE_KEY, value);
        }

        public static bool GetTOCPlaceholderIncludeDescription(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_INCLUDE_DESCRIPTION_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_INCLUDE_DESCRIPTION);
        }

        public static void SetTOCPlaceholderIncludeDescription(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_INCLUDE_DESCRIPTION_KEY, value);
        }

        /// <summary>
        /// Falls back to the default underline style when the entry is missing or unreadable.
        /// </summary>
        public static TELSAZO.Common.RhinoTables.TableRowUnderline GetTOCPlaceholderUnderlineStyle(this ArchivableDictionary dict)
        {
            if (dict.TryGetEnumValue<TELSAZO.Common.RhinoTables.TableRowUnderline>(
                    Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_UNDERLINE_STYLE_KEY,
                    out var value))
            {
                return value;
            }

            return Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_UNDERLINE_STYLE;
        }

        public static void SetTOCPlaceholderUnderlineStyle(this ArchivableDictionary dict, TELSAZO.Common.RhinoTables.TableRowUnderline value)
        {
            dict.SetEnumValue(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_UNDERLINE_STYLE_KEY, value);
        }

        /// <summary>
        /// Font size in paper units; falls back to the Data.SettingDefaults size.
        /// </summary>
        public static double GetTOCPlaceholderBaseFontSizePaperUnits(this ArchivableDictionary dict)
        {
            return dict.GetDouble(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_BASE_FONT_SIZE_PAPER_UNITS_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_BASE_FONT_SIZE_PAPER_UNITS);
        }
        
        public static void SetTOCPlaceholderBaseFontSizePaperUnits(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_BASE_FONT_SIZE_PAPER_UNITS_KEY, value);
        }

        public static bool GetTOCPlaceholderDrawBorder(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_DRAW_BORDER_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_DRAW_BORDER);
        }

        public static void SetTOCPlaceholderDrawBorder(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_DRAW_BORDER_KEY, value);
        }
        public static double GetTOCPlaceholderCellPadding(this ArchivableDictionary dict)
        {
            return dict.GetDouble(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_CELL_PADDING_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_CELL_PADDING);
        }
        /// <summary>
        /// Negative padding is stored as 0, so -2 becomes 0 while 1.5 stays 1.5. Math.Max passes
        /// NaN through, so NaN is stored as given.
        /// </summary>
        public static void SetTOCPlaceholderCellPadding(this ArchivableDictionary dict, double value)
        {
            dict.Set(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_CELL_PADDING_KEY,
                System.Math.Max(0.0, value));
        }
        public static double GetTOCPlaceholderChromePadding(this ArchivableDictionary dict)
        {
            return dict.GetDouble(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_CHROME_PADDING_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_CHROME_PADDING);
        }
        /// <summary>
        /// Clamped the same way as cell padding: negatives become 0.
        /// </summary>
        public static void SetTOCPlaceholderChromePadding(this ArchivableDictionary dict, double value)
        {
            dict.Set(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_CHROME_PADDING_KEY,
                System.Math.Max(0.0, value));
        }

        public static bool GetTOCPlaceholderForceUpperCase(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_FORCE_UPPER_CASE_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_FORCE_UPPER_CASE);
        }

        public static void SetTOCPlaceholderForceUpperCase(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_FORCE_UPPER_CASE_KEY, value);
        }

        /// <summary>
        /// The height multipliers are stored without range checks.
        /// </summary>
        public static double GetTOCPlaceholderSectionHeightMultiplier(this ArchivableDictionary dict)
        {
            return dict.GetDouble(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SECTION_HEIGHT_MULTIPLIER_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_SECTION_HEIGHT_MULTIPLIER);
        }

        public static void SetTOCPlaceholderSectionHeightMultiplier(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SECTION_HEIGHT_MULTIPLIER_KEY, value);
        }

        public static string GetTOCPlaceholderSectionFontName(this ArchivableDictionary dict)
        {
            return dict.GetString(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SECTION_FONT_NAME_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_SECTION_FONT_NAME);
        }

        /// <summary>
        /// Null is stored as an empty string. Because the key then exists, the getter returns that
        /// empty string rather than the default section font name.
        /// </summary>
        public static void SetTOCPlaceholderSectionFontName(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SECTION_FONT_NAME_KEY, value ?? string.Empty);
        }

        public static bool GetTOCPlaceholderSectionBold(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SECTION_BOLD_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_SECTION_BOLD);
        }

        public static void SetTOCPlaceholderSectionBold(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SECTION_BOLD_KEY, value);
        }

        public static double GetTOCPlaceholderDataHeightMultiplier(this ArchivableDictionary dict)
        {
            return dict.GetDouble(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_DATA_HEIGHT_MULTIPLIER_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_DATA_HEIGHT_MULTIPLIER);
        }

        public static void SetTOCPlaceholderDataHeightMultiplier(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_DATA_HEIGHT_MULTIPLIER_KEY, value);
        }

        public static string GetTOCPlaceholderDataFontName(this ArchivableDictionary dict)
        {
            return dict.GetString(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_DATA_FONT_NAME_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_DATA_FONT_NAME);
        }

        /// <summary>
        /// Same null handling as the section font: null becomes an empty string that overrides the
        /// default.
        /// </summary>
        public static void SetTOCPlaceholderDataFontName(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_DATA_FONT_NAME_KEY, value ?? string.Empty);
        }

        public static bool GetTOCPlaceholderShowScaleColumn(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SHOW_SCALE_COLUMN_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_SHOW_SCALE_COLUMN);
        }

        public static void SetTOCPlaceholderShowScaleColumn(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SHOW_SCALE_COLUMN_KEY, value);
        }

        public static bool GetTOCPlaceholderShowRevisionColumn(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SHOW_REVISION_COLUMN_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_SHOW_REVISION_COLUMN);
        }

        public static void SetTOCPlaceholderShowRevisionColumn(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SHOW_REVISION_COLUMN_KEY, value);
        }

        public static double GetTOCPlaceholderHeaderHeightMultiplier(this ArchivableDictionary dict)
        {
            return dict.GetDouble(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_HEADER_HEIGHT_MULTIPLIER_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_HEADER_HEIGHT_MULTIPLIER);
        }

        public static void SetTOCPlaceholderHeaderHeightMultiplier(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_HEADER_HEIGHT_MULTIPLIER_KEY, value);
        }

        public static string GetTOCPlaceholderHeaderFontName(this ArchivableDictionary dict)
        {
            return dict.GetString(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_HEADER_FONT_NAME_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_HEADER_FONT_NAME);
        }

        /// <summary>
        /// Null becomes an empty string, which then takes precedence over the default header font.
        /// </summary>
        public static void SetTOCPlaceholderHeaderFontName(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_HEADER_FONT_NAME_KEY, value ?? string.Empty);
        }

        public static bool GetTOCPlaceholderHeaderBold(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_HEADER_BOLD_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_HEADER_BOLD);
        }

        public static void SetTOCPlaceholderHeaderBold(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_HEADER_BOLD_KEY, value);
        }

        public static double GetTOCPlaceholderTableTitleHeightMultiplier(this ArchivableDictionary dict)
        {
            return dict.GetDouble(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_TITLE_HEIGHT_MULTIPLIER_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_TABLE_TITLE_HEIGHT_MULTIPLIER);
        }

        public static void SetTOCPlaceholderTableTitleHeightMultiplier(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_TITLE_HEIGHT_MULTIPLIER_KEY, value);
        }

        public static string GetTOCPlaceholderTableTitleFontName(this ArchivableDictionary dict)
        {
            return dict.GetString(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_TITLE_FONT_NAME_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_TABLE_TITLE_FONT_NAME);
        }

        /// <summary>
        /// Null becomes an empty string, which then takes precedence over the default title font.
        /// </summary>
        public static void SetTOCPlaceholderTableTitleFontName(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_TITLE_FONT_NAME_KEY, value ?? string.Empty);
        }

        public static bool GetTOCPlaceholderTableTitleBold(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_TITLE_BOLD_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_TABLE_TITLE_BOLD);
        }

        public static void SetTOCPlaceholderTableTitleBold(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_TITLE_BOLD_KEY, value);
        }

        public static double GetTOCPlaceholderTableDescriptionHeightMultiplier(this ArchivableDictionary dict)
        {
            return dict.GetDouble(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_DESCRIPTION_HEIGHT_MULTIPLIER_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_TABLE_DESCRIPTION_HEIGHT_MULTIPLIER);
        }

        public static void SetTOCPlaceholderTableDescriptionHeightMultiplier(this ArchivableDictionary dict, double value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_DESCRIPTION_HEIGHT_MULTIPLIER_KEY, value);
        }

        public static string GetTOCPlaceholderTableDescriptionFontName(this ArchivableDictionary dict)
        {
            return dict.GetString(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_DESCRIPTION_FONT_NAME_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_TABLE_DESCRIPTION_FONT_NAME);
        }

        /// <summary>
        /// Null becomes an empty string, which then takes precedence over the default description
        /// font.
        /// </summary>
        public static void SetTOCPlaceholderTableDescriptionFontName(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_DESCRIPTION_FONT_NAME_KEY, value ?? string.Empty);
        }

        public static bool GetTOCPlaceholderTableDescriptionBold(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_DESCRIPTION_BOLD_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_TABLE_DESCRIPTION_BOLD);
        }

        public static void SetTOCPlaceholderTableDescriptionBold(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_TABLE_DESCRIPTION_BOLD_KEY, value);
        }

        /// <summary>
        /// Falls back to the default filter from Data.SettingDefaults.
        /// </summary>
        public static string GetTOCPlaceholderFilter(this ArchivableDictionary dict)
        {
            return dict.GetString(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_FILTER_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_FILTER);
        }

        /// <summary>
        /// Unlike the font name setters, null is replaced with the default filter rather than an
        /// empty string.
        /// </summary>
        public static void SetTOCPlaceholderFilter(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_FILTER_KEY, value ?? Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_FILTER);
        }

        /// <summary>
        /// Falls back to the default from Data.SettingDefaults for whether section rows stay
        /// visible under a filter.
        /// </summary>
        public static bool GetTOCPlaceholderShowSectionRowWhenFiltered(this ArchivableDictionary dict)
        {
            return dict.GetBool(
                Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SHOW_SECTION_ROW_WHEN_FILTERED_KEY,
                Data.SettingDefaults.DEFAULT_TOC_PLACEHOLDER_SHOW_SECTION_ROW_WHEN_FILTERED);
        }

        public static void SetTOCPlaceholderShowSectionRowWhenFiltered(this ArchivableDictionary dict, bool value)
        {
            dict.Set(Data.SettingKeys.TEMPLATE_TOC_PLACEHOLDER_SHOW_SECTION_ROW_WHEN_FILTERED_KEY, value);
        }

        /// <summary>
        /// Falls back to the resolved-filter default from Data.SettingDefaults.
        /// </summary>
        public static string GetGeneratedTOCResolvedFilter(this ArchivableDictionary dict)
        {
            return dict.GetString(
                Data.SettingKeys.GENERATED_TOC_RESOLVED_FILTER_KEY,
                Data.SettingDefaults.DEFAULT_GENERATED_TOC_RESOLVED_FILTER);
        }

        /// <summary>
        /// Null is stored as an empty string, not as the default the getter would otherwise supply.
        /// </summary>
        public static void SetGeneratedTOCResolvedFilter(this ArchivableDictionary dict, string value)
        {
            dict.Set(Data.SettingKeys.GENERATED_TOC_RESOLVED_FILTER_KEY, value ?? string.Empty);
        }

        /// <summary>
        /// Audits a template in three stages and stops at the first stage that finds problems. The
        /// stages check required layer keys in the dictionary, then whether those layer ids exist
        /// in the document, then whether the block ids resolve to block definitions. Each failure
        /// message lists every problem found in that stage. The message out-parameter is always
        /// assigned.
        /// </summary>
        public static bool IsValidValreLixTemplate(this ArchivableDictionary dict, RhinoDoc doc, out string message)
        {
            var missing_layer_properties = new List<string>();
            // Stage one reports the missing key names themselves, so a template missing several
            // keys sees them all at once.
            if (!dict.ContainsKey(Data.SettingKeys.TEMPLATE_TITLE_BLOCK_LAYER_ID_KEY)) { missing_layer_properties.Add(Data.SettingKeys.TEMPLATE_TITLE_BLOCK_LAYER_ID_KEY); }
            if (!dict.ContainsKey(Data.SettingKeys.TEMPLATE_KEYPLAN_OUTLINE_LAYER_ID_KEY)) { missing_layer_properties.Add(Data.SettingKeys.TEMPLATE_KEYPLAN_OUTLINE_LAYER_ID_KEY); }
            if (!dict.ContainsKey(Data.SettingKeys.TEMPLATE_KEYPLAN_MATCHLINE_LAYER_ID_KEY)) { missing_layer_properties.Add(Data.SettingKeys.TEMPLATE_KEYPLAN_MATCHLINE_LAYER_ID_KEY); }
            if (!dict.ContainsKey(Data.SettingKeys.TEMPLATE_KEYPLAN_LABEL_LAYER_ID_KEY)) { missing_layer_properties.Add(Data.SettingKeys.TEMPLATE_KEYPLAN_LABEL_LAYER_ID_KEY); }
            if (!dict.ContainsKey(Data.SettingKeys.TEMPLATE_DETAIL_LAYER_ID_KEY)) { missing_layer_properties.Add(Data.SettingKeys.TEMPLATE_DETAIL_LAYER_ID_KEY); }

            // The message is the audit error heading, a newline, the stage heading with a colon,
            // then each item on its own line prefixed by "> "; for example two missing keys K1 and
            // K2 end in ":\n> K1\n> K2".
            if (missing_layer_properties.Count > 0)
            {
                message = $"{Language.Strings.TemplateAuditError}\n{Language.Strings.RequiredPropertiesAreNotSet}:\n> {string.Join("\n> ", missing_layer_properties)}";
                return false;
            }

            // Runs only when all five keys exist. The stored ids are looked up in doc.Layers, and
            // failures are reported by the default layer names from Data.SettingDefaults rather
            // than by key.
            var invalid_layer_properties = new List<string>();
            if (doc.Layers.FindId(dict.GetKeyplanLabelLayerId()) == null) { invalid_layer_properties.Add(Data.SettingDefaults.KEYPLAN_LABEL_LAYER_NAME); }
            if (doc.Layers.FindId(dict.GetKeyplanOutlineLayerId()) == null) { invalid_layer_properties.Add(Data.SettingDefaults.KEYPLAN_OUTLINE_LAYER_NAME); }
            if (doc.Layers.FindId(dict.GetKeyplanMatchlineLayerId()) == null) { invalid_layer_properties.Add(Data.SettingDefaults.KEYPLAN_MATCHLINE_LAYER_NAME); }
            if (doc.Layers.FindId(dict.GetDetailLayerId()) == null) { invalid_layer_properties.Add(Data.SettingDefaults.DETAIL_LAYER_NAME); }
            if (doc.Layers.FindId(dict.GetTitleblockLayerId()) == null) { invalid_layer_properties.Add(Data.SettingDefaults.TITLE_BLOCK_LAYER_NAME); }

            if (invalid_layer_properties.Count > 0)
            {
                message = $"{Language.Strings.TemplateAuditError}\n{Language.Strings.InvalidTemplateLayers}:\n> {string.Join("\n> ", invalid_layer_properties)}";
                return false;
            }

            // Stage three looks up block ids in doc.InstanceDefinitions. Several of these getters
            // fall back to defaults, so an unset key is judged by its default id rather than
            // reported as missing.
            var invalid_block_properties = new List<string>();
            // The archive title block id falls back to the plug-in's DocumentSettings value when
            // its key is absent, so this check can depend on current plug-in state. This check and
            // the one for GetDefaultTitleBlockInstanceDefinitionId use the same label, so "Default
            // Title Block" can appear twice.
            if (doc.InstanceDefinitions.FindId(dict.GetTitleblockArchiveInstanceDefinitionId()) == null) { invalid_block_properties.Add("Default Title Block"); }
            if (doc.InstanceDefinitions.FindId(dict.GetDefaultLabelInstanceDefinitionId()) == null) { invalid_block_properties.Add("Default Label Block"); }
            if (doc.InstanceDefinitions.FindId(dict.GetDefaultStampInstanceDefinitionId()) == null) { invalid_block_properties.Add("Default Stamp Block"); }
            if (doc.InstanceDefinitions.FindId(dict.GetDefaultTitleBlockInstanceDefinitionId()) == null) { invalid_block_properties.Add("Default Title Block"); }

            if (invalid_block_properties.Count > 0)
            {
                message = $"{Language.Strings.TemplateAuditError}\n{Language.Strings.InvalidTemplateBlocks}:\n> {string.Join("\n> ", invalid_block_properties)}";
                return false;
            }

            // Reached only when all three stages pass; the message then holds just the localised
            // success text.
            message = $"{Language.Strings.TemplateIsValid}";
            return true;
        }
    }
}
