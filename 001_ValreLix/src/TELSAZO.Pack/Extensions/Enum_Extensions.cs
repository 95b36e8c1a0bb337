using TELSAZO.Core.Domain.Enums;
using System;
using System.Threading;
using TELSAZO.Pack.Language;

namespace TELSAZO.Pack.Extensions
{
    /// <summary>
    /// Suggested extension methods to allow for the retrieval of Enum value Localized Descriptions
    /// </summary>
    public static class Enum_ExtensionMethods
    {
        /// <returns>returns a localized description for the enum value</returns>
        internal static string CultureAwareEnumText(TextCaseOverride value) => value.GetCultureAwareDescription();
        internal static string CultureAwareEnumText(PdfGenerationOptions value) => value.GetCultureAwareDescription();
        internal static string CultureAwareEnumText(PdfIssuePurpose value) => value.GetCultureAwareDescription();
        internal static string CultureAwareEnumText(ExportFileNameComposure value) => value.GetCultureAwareDescription();

        ///<summary>Looks up a localized text in the resource file (based on the enums class name and V(alue) string)</summary>
        ///<returns>the localized text, or just the item if the resource is missing</returns>
        internal static string GetCultureAwareDescription(this Enum value)
        {
            // The key is the enum's full type name, an underscore, then the value name.
            string resourceKey = $"{value.GetType().FullName}_{value}";

            try
            {
                // A missing resource, or any exception during lookup, falls back to the plain
                // value name. Strings.Culture overrides the thread's UI culture.
                return Strings.ResourceManager.GetString(resourceKey, Strings.Culture ?? Thread.CurrentThread.CurrentUICulture) ?? $"{value}";
            }
            catch
            {
                return $"{value}";
            }
        }
    }
}
