/*
 * Turns an instance definition's object ids into the matching objects found in the given 3dm
 * archive, keeping id order and adding exactly one entry per id, whatever FindId returns for it.
 */
using Rhino.FileIO;
using Rhino.Geometry;
using System.Collections.Generic;

namespace TELSAZO.Pack.Extensions
{
    internal static class InstanceDefinitionGeometry_Extensions
    {
        public static File3dmObject[] GetInstanceDefinitionObjects(this InstanceDefinitionGeometry idg, File3dm archive)
        {
            List<File3dmObject> objects = new List<File3dmObject>();

            foreach (var objectId in idg.GetObjectIds())
            {
                objects.Add(archive.Objects.FindId(objectId));
            }

            return objects.ToArray();
        }
    }
}
