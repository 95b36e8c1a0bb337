/*
 * Extension methods on Rhino objects that read and write a dynamic geometry type in the object's
 * attribute user dictionary, and copy entries of an ArchivableDictionary into the object's
 * attribute user strings. The geometry type accessors only forward to dictionary extensions
 * defined elsewhere. The copy method builds each target key with ApplyAlphaPrefix, then either
 * adds the string or, when asked, overwrites one already present.
 */
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry.Collections;
using Rhino.Runtime;

namespace TELSAZO.Pack.Extensions
{
    public static class RhinoObject_Extensions
    {
        public static DynamicGeometryType GetDynamicGeometryType(this RhinoObject obj)
        {
            return obj.Attributes.UserDictionary.GetDynamicGeometryType();
        }
        public static void SetDynamicGeometryType(this RhinoObject obj, DynamicGeometryType type)
        {
            obj.Attributes.UserDictionary.SetDynamicGeometryType(type);
        }



        /// <summary>
        /// Each value is written as its ToString text. When is_null_or_empty_to_space is true, an
        /// empty text becomes a single space, so an entry holding "" is stored as " ".
        /// </summary>
        public static void TransposeDictionaryToStrings(this RhinoObject robj, ArchivableDictionary dict, string prefix, char separator, bool replace, bool is_null_or_empty_to_space)
        {
            foreach (string key in dict.Keys)
            {
                bool found = false;

                // This prefixed key, not the raw dictionary key, is what gets compared against the
                // existing user string keys and written.
                string seekey = key.ApplyAlphaPrefix(prefix, separator);

                // Find the key in user strings
                foreach (string ukey in robj.Attributes.GetUserStrings())
                {
                    if (seekey == ukey)
                    {
                        found = true;

                        // A matching key is overwritten only when replace is true; with replace
                        // false its current value is kept unchanged.
                        if (replace == true && dict.TryGetValue(key, out object dict_value))
                        {

                            string value = dict_value.ToString();
                            if (is_null_or_empty_to_space == true && string.IsNullOrEmpty(value))
                                value = " ";

                            robj.Attributes.SetUserString(seekey, value);
                        }
                    }
                }
                // A key with no matching user string is always added, whatever replace is set to.
                if (found == false)
                {
                    if (dict.TryGetValue(key, out object dict_value))
                    {
                        string value = dict_value.ToString();
                        if (is_null_or_empty_to_space == true && string.IsNullOrEmpty(value))
                            value = " ";

                        robj.Attributes.SetUserString(seekey, value);
                    }
                }
            }
        }
    }
}
