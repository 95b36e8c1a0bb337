using System.Globalization;

namespace TELSAZO.Pack.Language
{
    /// <summary>
    /// The languages the plug-in offers, and the choice of the one its texts are shown in.
    /// </summary>
    internal static class LanguageManager
    {
        /// <summary>
        /// Code (stored as the language override), display name and culture; "Automatic" has no culture and follows Rhino's language.
        /// </summary>
        internal static IEnumerable<(string code, string display, CultureInfo culture)> SupportedLanguages =>
        [
            (Strings.LanguageAutomatic, Strings.LanguageAutomatic, null),
            ("en", Strings.LanguageEnglish, CultureInfo.GetCultureInfo("en")),
            ("fr", Strings.LanguageFrench, CultureInfo.GetCultureInfo("fr")),
            ("de", Strings.LanguageGerman, CultureInfo.GetCultureInfo("de")),
            ("es", Strings.LanguageSpanish, CultureInfo.GetCultureInfo("es")),
        ];

        /// <summary>
        /// Shows the plug-in's texts in the language with the given code; "Automatic", empty or unknown codes follow Rhino's language.
        /// </summary>
        internal static void Apply(string languageOverride)
        {
            Strings.Culture = SupportedLanguages.FirstOrDefault(language => language.code == languageOverride).culture;
        }
    }
}
