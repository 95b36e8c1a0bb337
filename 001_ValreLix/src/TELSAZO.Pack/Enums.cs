using System;

namespace TELSAZO.Pack
{
    /// <summary>Case applied to exported file names.</summary>
    public enum TextCaseOverride
    {
        NoOverride,
        Upper,
        Lower
    }

    /// <summary>Which PDF files an export produces.</summary>
    [Flags]
    public enum PdfGenerationOptions
    {
        Combined = 1,
        Individual = 2,
        CombinedAndIndividual = Combined | Individual
    }

    /// <summary>Purpose of a PDF pack export.</summary>
    public enum PdfIssuePurpose
    {
        Draft,
        Review,
        Issue,
        Transmit
    }

    /// <summary>Which layout fields make up an exported file name.</summary>
    public enum ExportFileNameComposure
    {
        Versioned,
        NoVersion,
        Simple,
        SimpleVersioned
    }

    /// <summary>Action chosen in the project template dialog.</summary>
    public enum TemplateFileDialogResult
    {
        Cancel,
        Reload,
        Clear,
        Edit,
        Switch,
        ChooseOpen = Switch,
        Open = Switch,
        LinkExisting,
        LinkNew,
        Associate
    }

    /// <summary>How a layout's drawing number is composed.</summary>
    public enum DrawingIdentificationMode
    {
        Simple,
        AECStandard
    }

    /// <summary>Style of a generated scalebar.</summary>
    public enum ScalebarStyle
    {
        StaggeredBlock
    }

    /// <summary>Units a scalebar placeholder measures in.</summary>
    public enum ScalebarTargetUnits
    {
        Meters
    }

    /// <summary>Unit scheme of a document.</summary>
    public enum UnitScheme
    {
        Metric,
        Imperial
    }

    /// <summary>Measurement system of a document's model units.</summary>
    public enum MeasurementSystem
    {
        Undefined,
        Metric,
        Imperial
    }

    /// <summary>Marks geometry the plug-in generates or stretches.</summary>
    public enum DynamicGeometryType
    {
        Undefined,
        KeyplanGeometry,
        ExtendToBoundingBox
    }

    /// <summary>Which template tables are imported.</summary>
    public enum ImportTemplateMode
    {
        All,
        Layers,
        Hatches,
        AnnotationStyles,
        LineTypes,
        Materials
    }

    /// <summary>Projections of the details on a layout.</summary>
    public enum DetailProjectionComposition
    {
        NoDetailsOnSheet,
        AllParallelProjection,
        AllPerspectiveProjection,
        MixedParallelAndPerspectiveProjection
    }
}
