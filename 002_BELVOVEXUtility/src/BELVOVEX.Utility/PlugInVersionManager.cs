/*
 * Compares the running plugin assembly's version with a published version read as JSON from a file
 * path, keeping a status message and a flag for whether a newer version exists. The constructor
 * stores itself in the static Instance, so the most recently built manager is the one reachable
 * there. CheckUpdates drives the flow: it clears Status, calls RefreshPublishedVersion, then
 * compares the local version information against the published one.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Reflection;

namespace BELVOVEX.Utility
{
    public class PlugInVersionManager
    {
        public Assembly Assembly
        {
            get;
            private set;
        }

        public string Status
        {
            get;
            private set;
        }

        public string UpdatePath
        {
            get;
            set;
        }

        public bool DownloadAvailable
        {
            get;
            private set;
        }

        public DateTime LastCheckedPublishedVersion
        {
            get;
            set;
        }

        public PlugInVersionInformation PublishedVersion
        {
            get;
            private set;
        }

        public static PlugInVersionManager Instance
        {
            get;
            private set;
        }

        public PlugInVersionManager(string update_path, Assembly assembly)
        {
            UpdatePath = update_path;
            Assembly = assembly;
            Instance = this;
        }

        /// <summary>
        /// Returns false without touching Status when no path is set; on any open or deserialise
        /// failure it writes the exception message to Status and keeps the earlier PublishedVersion
        /// and check time.
        /// </summary>
        private bool RefreshPublishedVersion()
        {
            if (UpdatePath == null)
                return false;

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(PlugInVersionInformation));

            try
            {
                using (var stream = File.OpenRead(UpdatePath))
                {
                    PublishedVersion = (PlugInVersionInformation)ser.ReadObject(stream);
                    LastCheckedPublishedVersion = DateTime.Now;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Status = "Version check failes: " + ex.Message;
            }

            return false;
        }

        public bool CheckUpdates()
        {
            Status = null;
            bool refreshed = RefreshPublishedVersion();

            DownloadAvailable = false;
            var local = PlugInVersionInformation.CurrentPluginVersion(Assembly);

            // PublishedVersion can still hold a result from an earlier successful call, so the
            // refresh result is checked as well as null; any failure message already in Status is
            // appended.
            if (!refreshed || PublishedVersion == null)
            {
                Status = "Current version: v" + local.Version + ". Could not load published version at this time." + (Status == null ? "" : " " + Status);
                return false;
            }

            // Only -1, 0 and 1 are handled, and only -1, read as the local version being behind,
            // sets DownloadAvailable and returns true.
            switch (local.CompareTo(PublishedVersion))
            {
                case -1:
                    Status = "Current version: v" + local.Version + ". An newer version: v" + PublishedVersion.Version + " is available!";
                    DownloadAvailable = true;
                    return true;
                case 0:
                    Status = "Current version: v" + local.Version + ". Plugin is up to date.";
                    break;
                case 1:
                    Status = "Current version: v"+ local.Version + ". Latest official version: v" + PublishedVersion.Version + ". You are currently ahead ofthe official release.";
                    break;
            }

            return false;
        }
    }
}
