namespace TELSAZO.Pack.UI
{
    /// <summary>Which layouts a PDF export covers.</summary>
    public enum PdfExportMode
    {
        Pack,
        Selected
    }

    /// <summary>Remembered answer when an export file already exists.</summary>
    public enum FileConflictAction
    {
        Skip,
        Replace
    }
}
