/*
 * Returns whether the current EULA version is accepted, showing the dialog only when the settings
 * lack a matching record. The record, a version pair and a UTC time pair, is written only after
 * the user agrees.
 */
using Rhino.PlugIns;
using Rhino.UI;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.UI;

namespace TELSAZO.Licensing
{
    /// <summary>
    /// Asks for the licence agreement once per EULA version and keeps the acceptance in the plug-in settings.
    /// </summary>
    internal static class EULAManagement
    {
        const string VERSION = "Version";
        const string ACCEPTED_UTC = "AcceptedUtc";

        internal static bool EnsureUserHasAcceptedEULA(PlugIn plugIn)
        {
            var settings = plugIn.Settings;
            // Only the version pair is checked, so a record for an older version brings the dialog
            // back.
            if (settings.TryGetStringDictionary(SettingKeys.EULA_ACCEPTANCE_KEY, out KeyValuePair<string, string>[] record)
                && record.Any(kv => kv.Key == VERSION && kv.Value == SettingDefaults.CURRENT_EULA_VERSION))
                return true;

            var eula = new EtoEULA(RhinoDoc.ActiveDoc);
            eula.ShowModal(RhinoEtoApp.MainWindow);
            // Declining writes nothing, so the dialog appears again on the next call.
            if (!eula.UserAgreedToTerms)
                return false;

            // Replaces the whole record; the time is stored in the round-trip "o" format.
            settings.SetStringDictionary(SettingKeys.EULA_ACCEPTANCE_KEY, new[]
            {
                new KeyValuePair<string, string>(VERSION, SettingDefaults.CURRENT_EULA_VERSION),
                new KeyValuePair<string, string>(ACCEPTED_UTC, DateTime.UtcNow.ToString("o"))
            });
            return true;
        }
    }
}
