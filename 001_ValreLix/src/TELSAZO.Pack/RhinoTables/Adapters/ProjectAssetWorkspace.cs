/*
 * Resolves workspace paths against one root folder and creates folders on demand, so callers can
 * write table PDFs without preparing directories first.
 */
using TELSAZO.Common.RhinoTables;
using Eto.Forms;
using System;
using System.IO;

namespace TELSAZO.Pack.RhinoTables.Adapters
{
    /// <summary>
    /// ValreLix-specific asset workspace for Rhino table PDFs. Paths are resolved
    /// relative to the given project root folder.
    /// </summary>
    public sealed class ProjectAssetWorkspace : IRhinoTableAssetWorkspace
    {
        public string RootFolder { get; }

        /// <summary>
        /// A null or blank root returns early and leaves RootFolder null. Otherwise the root folder
        /// is created at once.
        /// </summary>
        public ProjectAssetWorkspace(string rootFolder)
        {
            if (rootFolder == null)
                return;

            if (rootFolder.Trim().Length == 0) 
                return;

            RootFolder = rootFolder;
            Directory.CreateDirectory(RootFolder);
        }

        /// <summary>
        /// Path.Combine throws when RootFolder is null, so both methods need a workspace built with
        /// a non-blank root.
        /// </summary>
        public string GetOrCreateFolder(string relativeFolder)
        {
            string folder = Path.Combine(RootFolder, relativeFolder);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public string GetPath(string relativePath)
        {
            string fullPath = Path.Combine(RootFolder, relativePath);

            string directory = Path.GetDirectoryName(fullPath);
            // Only the parent folder is created, never the file itself.
            if (!string.IsNullOrWhiteSpace(directory))
                Directory.CreateDirectory(directory);

            return fullPath;
        }
    }
}
