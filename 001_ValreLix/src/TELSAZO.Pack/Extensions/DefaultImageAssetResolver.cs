/*
 * Resolves every image reference to null, so no image payload is supplied.
 */
using TELSAZO.Common.RhinoTables;

namespace TELSAZO.Pack.Extensions
{
    public class DefaultImageAssetResolver : IImageAssetResolver
    {
        public ImageAssetPayload GetImage(ImageRef imgRef) => null;
    }
}
