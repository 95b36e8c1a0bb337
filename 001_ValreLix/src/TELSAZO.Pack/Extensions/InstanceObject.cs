/*
 * Extension helpers for block instances that read values stored on the instance's definition. They
 * return the linked detail view id or object, test the template category, and check whether a
 * detail-label parent view still exists. Object lookups use the instance's own document.
 */
using System;
using Rhino.DocObjects;
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Pack.Data;

namespace TELSAZO.Pack.Extensions
{
  public static class InstanceObject_Extensions
  {
    public static Guid GetAssociatedDetailViewObjectId(this InstanceObject iobj)
    {
      return iobj.InstanceDefinition.UserDictionary.GetAssociatedDetailViewObjectId();
    }

    /// <summary>
    /// Returns null when no object has the id or the object is not a detail. The type check runs
    /// before the cast, so the cast cannot throw.
    /// </summary>
    public static DetailViewObject GetAssociatedDetailViewObject(this InstanceObject iobj)
    {
      RhinoObject obj = iobj.Document.Objects.FindId(iobj.GetAssociatedDetailViewObjectId());

      if (obj == null)
        return null;

      if (obj.ObjectType != ObjectType.Detail) return null;
      return (DetailViewObject)obj;
    }

    public static bool IsValreLixLabel(this InstanceObject iobj)
    {
      var category = iobj.InstanceDefinition.GetTemplateObjectCategory();
      return (category == TemplateObjectCategory.ReportLabel);
    }

    public static bool IsValreLixTitleBlock(this InstanceObject iobj)
    {
      var category = iobj.InstanceDefinition.GetTemplateObjectCategory();
      return (category == TemplateObjectCategory.TitleBlock);
    }

    /// <summary>
    /// True only when the definition stores a GUID under DETAIL_LABEL_PARENT_VIEW_ID_KEY and that
    /// id resolves to a detail object in the same document.
    /// </summary>
    public static bool GetIsAssociatedWithDetailView(this InstanceObject iobj)
    {
      if (iobj.InstanceDefinition.UserDictionary.TryGetGuid(SettingKeys.DETAIL_LABEL_PARENT_VIEW_ID_KEY, out Guid viewId))
      {
        RhinoObject obj = iobj.Document.Objects.FindId(viewId);
        if (obj == null)
          return false;

        if (obj.ObjectType != ObjectType.Detail) return false;
        return true;

      }
      return false;
    }
  }
}
