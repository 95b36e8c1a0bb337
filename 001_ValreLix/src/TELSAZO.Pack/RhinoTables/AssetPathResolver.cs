/*
 * Resolves the folders where project assets and images are stored, and creates them on disk if
 * they are missing. The project root comes from three supplied path getters, tried in priority
 * order: the project base path, then the folder of the database file, then the folder of the Rhino
 * document. If all three are blank it falls back to a per-user local application data folder. The
 * assets root is built under that root and the images folder under the assets root, so every
 * Resolve method returns a directory that exists.
 */
using System;
using System.Drawing;
using System.IO;
using TELSAZO.Pack.Data;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using DRectangle = Eto.Drawing.Rectangle;
using SDGraphics = System.Drawing.Graphics;
using TELSAZO.Common.RhinoTables;
using TELSAZO.Common.RhinoTables.Graphics;

namespace TELSAZO.Pack.RhinoTables
{
    internal class AssetPathResolver : IAssetPathResolver
    {
        /// <summary>
        /// The getters are invoked on every resolution rather than cached, so a later change to the
        /// project, database or document path is picked up by the next call.
        /// </summary>
        private readonly Func<string> _getProjectBasePath;
        private readonly Func<string> _getDbFilePath;
        private readonly Func<string> _getRhinoDocPath;

        public AssetPathResolver(
            Func<string> getProjectBasePath,
            Func<string> getDbFilePath,
            Func<string> getRhinoDocPath)
        {
            _getProjectBasePath = getProjectBasePath;
            _getDbFilePath = getDbFilePath;
            _getRhinoDocPath = getRhinoDocPath;
        }

        public string ResolveImagesFolder(string? relativeAssetsRoot = null)
        {
            string assetsRoot = ResolveProjectAssetsRoot(relativeAssetsRoot);
            return EnsureDirectory(Path.Combine(assetsRoot, "images"));
        }

        public string ResolveProjectAssetsRoot(string? relativeAssetsRoot = null)
        {
            string projectRoot = ResolveProjectRoot();
            string assetsPath = string.IsNullOrWhiteSpace(relativeAssetsRoot)
                ? Path.Combine("project_assets", "valrelix")
                : relativeAssetsRoot;

            // A rooted path is rejected because Path.Combine would then discard the project root
            // and return the rooted path unchanged.
            if (Path.IsPathRooted(assetsPath))
                throw new InvalidOperationException("Assets root must be relative to the project folder.");

            return EnsureDirectory(Path.Combine(projectRoot, assetsPath));
        }

        public string ResolveProjectRoot()
        {
            // The base path is normalized before the blank check, so a value made only of
            // separators trims to empty and falls through to the next source.
            string? projectBasePath = Normalize(_getProjectBasePath());
            if (!string.IsNullOrWhiteSpace(projectBasePath))
                return EnsureDirectory(projectBasePath);

            string? dbFilePath = _getDbFilePath();
            if (!string.IsNullOrWhiteSpace(dbFilePath))
            {
                // The database and document getters return file paths, so only their containing
                // directory is used and normalized.
                string? directory = Normalize(Path.GetDirectoryName(dbFilePath));
                if (!string.IsNullOrWhiteSpace(directory))
                    return EnsureDirectory(directory);
            }

            string? rhinoDocPath = _getRhinoDocPath();
            if (!string.IsNullOrWhiteSpace(rhinoDocPath))
            {
                string? rhinoDir = Normalize(Path.GetDirectoryName(rhinoDocPath));
                if (!string.IsNullOrWhiteSpace(rhinoDir))
                    return EnsureDirectory(rhinoDir);
            }

            // Used only when no source gave a usable folder, so unsaved work still gets a real
            // directory.
            string fallback = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TELSAZO",
                "UnsavedProjects");

            return EnsureDirectory(fallback);
        }

        private static string EnsureDirectory(string path)
        {
            // CreateDirectory does nothing when the folder already exists, but it throws on an
            // invalid path or when access is denied.
            Directory.CreateDirectory(path);
            return path;
        }

        private static string? Normalize(string? path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            // Environment variables are expanded first, then trailing separators are trimmed, so
            // "%TEMP%\proj\" becomes the expanded temp path ending in "proj".
            string expanded = Environment.ExpandEnvironmentVariables(path);
            return expanded.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
