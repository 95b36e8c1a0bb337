namespace TELSAZO.Core.Domain.Enums
{
    /// <summary>
    /// Classifies template blocks (title blocks, labels, stamps, placeholders, ...).
    /// Stored by name in instance definition user data, so names must stay stable.
    /// </summary>
    public enum TemplateObjectCategory
    {
        None,
        Undefined,
        Unknown,
        Unassigned,
        Default,
        All,
        Label,
        DefaultLabel,
        LabelA1,
        ReportLabel,
        TitleBlock,
        Titleblock,
        TELSAZOTitleBlock,
        Stamp,
        StampPlaceholder,
        Scalebar,
        ScalebarPlaceholder,
        NorthArrow,
        NorthArrowPlaceholder,
        TableOfContents,
        TableOfContentsPlaceholder,
        TOC,
        Callout,
        Detail,
        ViewPlaceholder,
        PictureFrame,
        Barcode,
        VectorSymbol,
        Figure,
        Email,
        Matrix
    }
}
