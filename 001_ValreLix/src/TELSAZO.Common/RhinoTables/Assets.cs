// Asset services a table may use for image cells and files kept beside a project.
namespace TELSAZO.Common.RhinoTables
{
    public interface IRhinoTableAssetWorkspace
    {
        string RootFolder { get; }
        string GetOrCreateFolder(string relativeFolder);
        string GetPath(string relativePath);
    }

    public interface IAssetPathResolver
    {
        string ResolveImagesFolder(string? relativeAssetsRoot = null);
        string ResolveProjectAssetsRoot(string? relativeAssetsRoot = null);
        string ResolveProjectRoot();
    }

    public interface IImageAssetResolver
    {
        ImageAssetPayload GetImage(ImageRef imgRef);
    }

    public class ImageRef { }

    public class ImageAssetPayload { }
}
