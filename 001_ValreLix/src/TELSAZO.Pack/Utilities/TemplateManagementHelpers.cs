/*
 * Copies the built-in metric and imperial template files from embedded resources to their default
 * paths when they are missing, creating the folders first. Files that already exist are left
 * untouched.
 */
using System;
using System.IO;

using TELSAZO.Pack.Resources;
using TELSAZO.Pack.Data;

namespace TELSAZO.Pack.Utilities
{
    internal static class TemplateManagementHelpers
    {
        internal static void EnsureDefaultTemplatesExist()
        {
            // Any I/O failure ends the method silently. If the metric write throws, the imperial
            // file is never attempted.
            try
            {
                var metricFile = new FileInfo(SettingDefaults.METRIC_TEMPLATE_FILE_PATH);

                if (!metricFile.Exists)
                {
                    // Directory.Create does nothing when the folder already exists, so calling it
                    // before each write is harmless.
                    metricFile.Directory.Create();
                    File.WriteAllBytes(SettingDefaults.METRIC_TEMPLATE_FILE_PATH, ResourceManager.default_template_metric);
                }

                var imperialFile = new FileInfo(SettingDefaults.IMPERIAL_TEMPLATE_FILE_PATH);
                
                if (!imperialFile.Exists)
                {
                    imperialFile.Directory.Create();
                    File.WriteAllBytes(SettingDefaults.IMPERIAL_TEMPLATE_FILE_PATH, ResourceManager.default_template_imperial);
                }
            }
            catch
            {
                // Exception swallowed
            }
        }
    }
}
