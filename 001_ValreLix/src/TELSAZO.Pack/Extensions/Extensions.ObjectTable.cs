/*
 * Reports whether the current selection involves detail views. A selected object counts if it is a
 * DetailViewObject, or if it is a block instance whose definition has an associated detail view
 * id. The selection is fetched and scanned twice, first for direct detail views and then for such
 * instances, stopping at the first hit.
 */
using TELSAZO.Pack.Data;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.DocObjects.Tables;
using System;

namespace TELSAZO.Pack.Extensions
{
    internal static class ObjectTable_Extensions
    {
        public static bool SelectionContainsValreLixObjects(this ObjectTable table)
        {
            foreach (Rhino.DocObjects.RhinoObject obj in table.GetSelectedObjects(true, false))
            {
                if (obj is DetailViewObject)
                {
                    return true;
                }
            }

            foreach (Rhino.DocObjects.RhinoObject obj in table.GetSelectedObjects(true, false))
            {
                if (obj is InstanceObject)
                {
                    // An instance counts only when its definition yields a non-empty associated
                    // detail view id.
                    if (((InstanceObject)obj).InstanceDefinition.GetAssociatedDetailViewObjectId() != Guid.Empty)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
