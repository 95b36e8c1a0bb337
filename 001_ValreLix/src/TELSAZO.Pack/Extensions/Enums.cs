/*
 * Four enums with no explicit values, so members count from 0 in declaration order and 0 is each
 * enum's default. Adding or moving a member shifts the numbers of the members after it, which
 * changes any value kept as a number.
 */
namespace TELSAZO.Pack.Extensions
{
    /// <summary>Identifies each check of the standards audit.</summary>
    public enum ComplianceViolationCode
    {
        BadObjects,
        LayerPlotTransparency,
        GeometryNotFlat,
        ReferenceNotOnIdentity,
        InvalidLayerObjects,
        InvalidLayerName
    }

    /// <summary>Severity of a standards compliance record.</summary>
    public enum ComplianceMessageType
    {
        /// <summary>
        /// Values rise with severity, Information 0, Warning 1 and Violation 2, so comparing by
        /// number orders by severity.
        /// </summary>
        Information,
        Warning,
        Violation
    }

    /// <summary>Editable detail properties compared across a selection.</summary>
    public enum DetailViewObjectFields
    {
        Name,
        DetailLocked,
        DetailScale,
        IgnoreScale,
        DetailIdentifier,
        DetailType,
        LabelSourceArchiveInstanceDefinition,
        HasLabelInstance
    }

    /// <summary>Editable layout properties compared across a selection.</summary>
    public enum RhinoPageViewObjectFields
    {
        PageName,
        DrawingTitle,
        Print,
        AssociatedInstanceDefinitionId,
        Tag,
        NorthAngle,
        ShowNorth,
        RevisionOverride,
        AddressOverride,
        StampArchiveInstanceDefinitionId,
        TitleblockArchiveInstanceDefinitionId,
        LabelArchiveInstanceDefinitionId,
        DrawingRevisionRegistry,
        AECSite,
        AECLocation,
        AECType,
        AECDiscipline,
        AECSeries,
        AECLevel,
        AECZone,
        /// <summary>
        /// LayoutCustom1 to LayoutCustom3 are 20 to 22, and a member added at the end takes 23.
        /// </summary>
        LayoutCustom1,
        LayoutCustom2,
        LayoutCustom3
    }
}
