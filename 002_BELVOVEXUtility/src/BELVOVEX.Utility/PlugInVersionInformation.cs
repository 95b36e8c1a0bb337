/*
 * Describes a four-part plug-in version with an optional URL and note, serializable as a data
 * contract under lowercase keys. CurrentPluginVersion fills the numbers from an assembly's
 * version. The private Compare orders two instances part by part, and CompareTo and the < and >
 * operators all delegate to it.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Reflection;

namespace BELVOVEX.Utility
{
    [DataContract]
    public class PlugInVersionInformation : IComparable
    {
        /// <summary>
        /// The explicit Name gives lowercase keys such as "major", so serialized data must use
        /// those spellings.
        /// </summary>
        [DataMember(Name = "major")]
        public int Major
        {
            get;
            set;
        }

        [DataMember(Name = "minor")]
        public int Minor
        {
            get;
            set;
        }

        [DataMember(Name = "build")]
        public int Build
        {
            get;
            set;
        }

        [DataMember(Name = "revision")]
        public int Revision
        {
            get;
            set;
        }

        [DataMember(Name = "url")]
        public string Url
        {
            get;
            set;
        }

        [DataMember(Name = "note")]
        public string Note
        {
            get;
            set;
        }

        public string Version
        {
            get
            {
                return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision);
            }
        }

        public static PlugInVersionInformation CurrentPluginVersion(Assembly plugin_assembly)
        {
            var attributes = plugin_assembly.GetCustomAttributesData();

            // Only the four version numbers are copied, so Url and Note stay null on the result.
            var version = plugin_assembly.GetName().Version;
            var vi = new PlugInVersionInformation
            {
                Major = version.Major,
                Minor = version.Minor,
                Build = version.Build,
                Revision = version.Revision
            };

            return vi;
        }

        private static int Compare(PlugInVersionInformation x, PlugInVersionInformation y)
        {
            int result = x.Major.CompareTo(y.Major);
            if (result == 0)
                result = x.Minor.CompareTo(y.Minor);
            if (result == 0)
                result = x.Build.CompareTo(y.Build);
            if (result == 0)
                result = x.Revision.CompareTo(y.Revision);
            return result;
        }

        public int CompareTo(object obj)
        {
            // Any instance sorts after null, as IComparable expects.
            if (obj == null)
                return 1;

            PlugInVersionInformation otherVersion = obj as PlugInVersionInformation;
            if (otherVersion != null)
                return Compare(this, otherVersion);
            else
                throw new ArgumentException("Object comparison is not a PluginVersionInformation object.");
        }

        /// <summary>
        /// These operators call Compare directly, so neither operand may be null.
        /// </summary>
        public static bool operator <(PlugInVersionInformation left, PlugInVersionInformation right)
        {
            return Compare(left, right) < 0;
        }

        public static bool operator >(PlugInVersionInformation left, PlugInVersionInformation right)
        {
            return Compare(left, right) > 0;
        }
    }
}
