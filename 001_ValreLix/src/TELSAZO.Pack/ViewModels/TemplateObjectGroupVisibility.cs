namespace TELSAZO.Pack.ViewModels
{
    /// <summary>
    /// Which group boxes of the template manager are visible for a template object category.
    /// </summary>
    public class TemplateObjectGroupVisibility
    {
        /// <summary>
        /// Each flag shows one group box. All default to false, so every group starts hidden.
        /// </summary>
        public bool Identity { get; set; }
        public bool PaperSize { get; set; }
        public bool Scale { get; set; }
        public bool TitleblockDefaults { get; set; }
        public bool ScalebarPlaceholder { get; set; }
        public bool TOCPlaceholder { get; set; }
    }
}
