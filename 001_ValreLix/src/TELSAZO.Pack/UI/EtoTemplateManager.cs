/*
 * Builds and runs a modal editor for a Rhino document's drawing template. It has tabs for document
 * notes, default blocks and layers, editable code lists, custom field labels and, in advanced
 * mode, per-block settings. At construction the controls are laid out, pickers are filled from the
 * view model, and current values are read from the plugin's document settings; event handlers are
 * attached only at the very end. Choosing a block in the list copies its stored values into the
 * editor, and the chosen category decides which setting groups are shown. The Apply button writes
 * the selected block's values and all document-level settings inside one undo record, then reloads
 * the pickers and runs a template audit.
 */
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Common.RhinoTables;
using TELSAZO.Common.UI.Dialogs;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;
using Eto.Drawing;
using Eto.Forms;
using TableRow = Eto.Forms.TableRow;
using TableCell = Eto.Forms.TableCell;
using Rhino;
using Rhino.DocObjects;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace TELSAZO.Pack.UI
{
    /// <summary>
    /// Template-manager dialog for block metadata, document-level template settings,
    /// controlled vocabularies and custom field labels.
    /// </summary>
    public class EtoTemplateManager : Dialog
    {
        /// <summary>
        /// The document being edited. It opens and closes the undo record in the Apply handler and
        /// supplies the notes and page unit system shown in the dialog.
        /// </summary>
        internal RhinoDoc _doc;
        /// <summary>
        /// Mirrors the constructor argument; the constructor itself uses the argument to decide
        /// whether the Block Settings tab is visible.
        /// </summary>
        bool _advanced;
        /// <summary>
        /// Set at the start of OnClosing. RefreshInstanceDefinitionList, UpdateDataStores and
        /// UpdateUI all return at once when it is true, so events raised during teardown do not
        /// touch controls or query the document.
        /// </summary>
        bool _isClosing;

        /// <summary>
        /// Every document query and write goes through this view model: triage lists, picker
        /// contents, block values, group visibility, sanitizing and saving. The dialog only moves
        /// values between the controls and these calls.
        /// </summary>
        private readonly Pack.ViewModels.EtoTemplateManagerViewModel _viewModel;

        //// GROUP IDENTITY
        readonly EnumDropDown<TemplateObjectCategory> eddTemplateObjectCategoryFilter = new EnumDropDown<TemplateObjectCategory> { SortAlphabetically = true, SelectedValue = TemplateObjectCategory.All };
        /// <summary>
        /// When checked, the category filter dropdown is disabled and RefreshInstanceDefinitionList
        /// passes a null filter to the view model instead of the selected category.
        /// </summary>
        readonly CheckBox cbxShowAllCategories = new CheckBox { Text = "Show All", ToolTip = "Show instance definitions from every category, with unassigned blocks listed first." };
        /// <summary>
        /// Shows the view model's unassigned-block count after each list refresh, and is set to an
        /// empty string when the count is zero.
        /// </summary>
        readonly Label lblUnassignedBadge = new Label { TextColor = Colors.DarkOrange };
        /// <summary>
        /// Items are keyed by the definition's Id as a string. The display text binding is added in
        /// the constructor because it needs the view model, which a field initializer cannot
        /// reference.
        /// </summary>
        readonly ListBox lbInstanceDefinitions = new ListBox { ItemKeyBinding = Binding.Property<InstanceDefinition, string>(r => string.Format("{0}", r.Id)), SelectedIndex = 0, Height = 200 };
        /// <summary>
        /// Hidden by UpdateUI on every pass. It becomes visible only when the view model returns a
        /// non-empty mismatch message for the selected block and category.
        /// </summary>
        readonly Label lblBlockValidation = new Label { TextColor = Colors.Firebrick, Wrap = WrapMode.Word, Visible = false };
        /// <summary>
        /// The bounds come from SettingDefaults. The value is loaded from document settings and is
        /// cast to int when saved.
        /// </summary>
        readonly NumericStepper nudRevisionRowCount = new NumericStepper { Increment = 1, DecimalPlaces = 0, MinValue = SettingDefaults.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_MIN, MaxValue = SettingDefaults.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_MAX, ToolTip = Strings.RevisionRowCountTip };
        /// <summary>
        /// MaxLength is also passed to SanitizeRevisionCode, both while typing and again on Apply,
        /// so the sanitizer and the text box share the same three-character limit.
        /// </summary>
        readonly TextBox tbxDefaultRevisionCode = new TextBox { ToolTip = Strings.DefaultRevisionCodeTip, MaxLength = 3 };
        readonly Label lblDefaultRevisionCode = new Label { Text = Strings.DefaultRevisionCode };
        /// <summary>
        /// The category being edited for the selected block, which is separate from the list filter
        /// above. Changing it calls UpdateUI, which sets which groups are visible, and on Apply it
        /// also becomes the new filter value.
        /// </summary>
        readonly EnumDropDown<TemplateObjectCategory> eddTemplateObjectCategory = new EnumDropDown<TemplateObjectCategory> { SortAlphabetically = true, SelectedValue = TemplateObjectCategory.All };
        readonly Label lblDefaultTitleBlock = new Label { Text = Strings.DefaultTitleBlockinstanceDefinition };
        /// <summary>
        /// Like the other Id-keyed pickers, its key is the Guid formatted as a string. This lets
        /// the constructor select an item by assigning a stored Id's ToString() to SelectedKey.
        /// </summary>
        readonly DropDown cbxDefaultTitleBlock = new DropDown { ItemKeyBinding = Binding.Property<InstanceDefinition, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<InstanceDefinition, string>(r => r.Name) };
        readonly Label lblTOCAnnotationStyle = new Label { Text = Strings.TOCAnnotationStyle };
        readonly DropDown cbxTOCAnnotationStyle = new DropDown { ItemKeyBinding = Binding.Property<DimensionStyle, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<DimensionStyle, string>(r => r.Name) };
        readonly Label lblDefaultStamp = new Label { Text = Strings.DefaultStamp };
        readonly DropDown cbxDefaultStamp = new DropDown { ItemKeyBinding = Binding.Property<InstanceDefinition, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<InstanceDefinition, string>(r => r.Name) };
        readonly Label lblDefaultLabel = new Label { Text = Strings.DefaultLabelInstanceDefinition };
        readonly DropDown cbxDefaultLabel = new DropDown { ItemKeyBinding = Binding.Property<InstanceDefinition, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<InstanceDefinition, string>(r => r.Name) };
        readonly Label lblTitleblockLayer = new Label { Text = Strings.TitleBlockLayer };
        /// <summary>
        /// The layer pickers show each layer's full path but are keyed by the layer Id, so layers
        /// that share a name under different parents can still be told apart.
        /// </summary>
        readonly DropDown cbxTitleblockLayer = new DropDown { ItemKeyBinding = Binding.Property<Layer, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<Layer, string>(r => r.FullPath) };
        readonly Label lblKeyplanOutlineLayer = new Label { Text = Strings.KeyplanOutlineLayerName };
        readonly DropDown cbxKeyplanOutlineLayer = new DropDown { ItemKeyBinding = Binding.Property<Layer, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<Layer, string>(r => r.FullPath) };
        readonly Label lblKeyplanMatchlineLayer = new Label { Text = Strings.KeyplanMatchlineLayerName };
        readonly DropDown cbxKeyplanMatchlineLayer = new DropDown { ItemKeyBinding = Binding.Property<Layer, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<Layer, string>(r => r.FullPath) };
        readonly Label lblKeyplanLabelLayer = new Label { Text = Strings.KeyplanLabelLayerName };
        readonly DropDown cbxKeyplanLabelLayer = new DropDown { ItemKeyBinding = Binding.Property<Layer, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<Layer, string>(r => r.FullPath) };
        readonly Label lblDetailLayer = new Label { Text = Strings.DetailLayerName };
        readonly DropDown cbxDetailLayer = new DropDown { ItemKeyBinding = Binding.Property<Layer, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<Layer, string>(r => r.FullPath) };
        readonly Label lblTOCTextLayer = new Label { Text = Strings.TOCTextLayerName };
        readonly DropDown cbxTOCTextLayer = new DropDown { ItemKeyBinding = Binding.Property<Layer, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<Layer, string>(r => r.FullPath) };
        readonly Label lblTOCBorderLayer = new Label { Text = Strings.TOCBorderLayerName };
        readonly DropDown cbxTOCBorderLayer = new DropDown { ItemKeyBinding = Binding.Property<Layer, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<Layer, string>(r => r.FullPath) };
        readonly Label lblTOCUnderlineLayer = new Label { Text = Strings.TOCUnderlineLayerName };
        readonly DropDown cbxTOCUnderlineLayer = new DropDown { ItemKeyBinding = Binding.Property<Layer, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<Layer, string>(r => r.FullPath) };
        readonly Label lblTemplateObjectName = new Label { Text = Strings.Name };
        readonly TextBox tbxTemplateObjectName = new TextBox { Width = 350 };
        readonly Label lblTemplateObjectDescription = new Label { Text = Strings.Description };
        readonly TextArea taTemplateObjectDescription = new TextArea { Width = 350 };
        readonly Label lblTemplateObjectType = new Label { Text = Strings.ObjectType };
        readonly Label lblWidth = new Label { Text = Strings.Width };
        /// <summary>
        /// Width and height are read back as doubles and passed directly to
        /// ApplyInstanceDefinitionChanges. The 1–10000 range in paper units is enforced only by the
        /// stepper.
        /// </summary>
        readonly NumericStepper nudWidth = new NumericStepper { Increment = 0.1, DecimalPlaces = 2, MinValue = 1, MaxValue = 10000, ToolTip = Strings.LayoutWidthInPaperUnits };
        readonly Label lblHeight = new Label { Text = Strings.Height };
        readonly NumericStepper nudHeight = new NumericStepper { Increment = 0.01, DecimalPlaces = 2, MinValue = 1, MaxValue = 10000, ToolTip = Strings.LayoutHeightInPaperUnits };
        readonly Label lblPaperSizeCode = new Label { Text = Strings.PaperSizeCode };
        readonly TextBox tbxPaperSizeCode = new TextBox();
        readonly Label lblInitialLayoutName = new Label { Text = Strings.InitialLayoutName };
        readonly TextBox tbxInitialLayoutName = new TextBox { ToolTip = Strings.InitialLayoutNameTip, MaxLength = 10 };
        /// <summary>
        /// Holds the right-hand side of a 1:N ratio; the "1:" label is placed in front of it in the
        /// Scale group.
        /// </summary>
        readonly NumericStepper nsScale = new NumericStepper { ToolTip = Strings.ScaleRestrictionMessage };
        readonly NumericStepper nsScalebarIndex = new NumericStepper { ToolTip = Strings.ScalebarPlaceholderIndexPrompt };
        readonly EnumDropDown<ScalebarTargetUnits> eddScalebarTargetUnits = new EnumDropDown<ScalebarTargetUnits> { SortAlphabetically = true, SelectedValue = ScalebarTargetUnits.Meters };
        /// <summary>
        /// MaximumDecimalPlaces of 0 together with the 2–10 bounds keeps this a small whole number,
        /// which the Apply handler then casts to int.
        /// </summary>
        readonly NumericStepper nsScalebarTargetStops = new NumericStepper { ToolTip = Strings.ScalebarTargetStopsPrompt, MaximumDecimalPlaces = 0, MinValue = 2, MaxValue = 10 };
        readonly NumericStepper nsScalebarTargetPaperWidth = new NumericStepper { ToolTip = Strings.ScalebartargetPaperWidthPrompt, MaximumDecimalPlaces = 5, MinValue = 0.01, MaxValue = 10000 };
        readonly EnumDropDown<ScalebarStyle> eddScalebarStyle = new EnumDropDown<ScalebarStyle> { ToolTip = Strings.ScalebarStyleTip, SortAlphabetically = true, SelectedValue = ScalebarStyle.StaggeredBlock };
        readonly NumericStepper nsScalebarTextHeight = new NumericStepper { ToolTip = Strings.ScalebarTextHeightTip, MaximumDecimalPlaces = 5, MinValue = 0.01, MaxValue = 100 };
        readonly NumericStepper nsScalebarBarHeight = new NumericStepper { ToolTip = Strings.ScalebarBarHeightTip, MaximumDecimalPlaces = 5, MinValue = 0.01, MaxValue = 100 };
        readonly NumericStepper nsTOCMinTableWidth = new NumericStepper { ToolTip = Strings.TOCMinTableWidthToolTip, MaximumDecimalPlaces = 3, MinValue = 1, MaxValue = 10000 };
        readonly CheckBox cbxTOCIncludeHeaderRow = new CheckBox { Text = Strings.IncludeTOCHeaderRow };
        readonly CheckBox cbxTOCIncludeTitle = new CheckBox { Text = Strings.IncludeTOCTitle, ToolTip = Strings.IncludeTOCTitleToolTip };
        readonly CheckBox cbxTOCIncludeDescription = new CheckBox { Text = Strings.IncludeTOCDescription, ToolTip = Strings.IncludeTOCDescriptionToolTip };
        readonly EnumDropDown<TableRowUnderline> eddTOCUnderlineStyle = new EnumDropDown<TableRowUnderline> { SortAlphabetically = true, SelectedValue = TableRowUnderline.Single };
        readonly NumericStepper nsTOCBaseFontSize = new NumericStepper { ToolTip = Strings.TOCBaseFontSizeToolTip, MaximumDecimalPlaces = 4, MinValue = 0.1, MaxValue = 100 };
        readonly CheckBox cbxTOCDrawBorder = new CheckBox { Text = Strings.TOCDrawBoarder };
        readonly CheckBox cbxIsTELSAZOTemplate = new CheckBox { Text = Strings.IsTELSAZOTemplate, ToolTip = Strings.IsTELSAZOTemplateTip };
        readonly NumericStepper nsTOCCellPadding = new NumericStepper { ToolTip = Strings.TOCCellPaddingToolTip, MaximumDecimalPlaces = 3, MinValue = 0, MaxValue = 1000 };
        readonly NumericStepper nsTOCChromePadding = new NumericStepper { ToolTip = Strings.TOCChromePaddingToolTip, MaximumDecimalPlaces = 3, MinValue = 0, MaxValue = 1000 };
        readonly CheckBox cbxTOCForceUpperCase = new CheckBox { Text = Strings.ForceUpperCase };
        readonly NumericStepper nsTOCSectionHeightMultiplier = new NumericStepper { ToolTip = Strings.TOCSectionHeightMultiplierToolTip, MaximumDecimalPlaces = 3, MinValue = 0.1, MaxValue = 10 };
        /// <summary>
        /// The five TOC font dropdowns share one list built in UpdateDataStores. Its first entry is
        /// the localized Default, which stands for an empty font name in the stored settings.
        /// </summary>
        readonly DropDown ddTOCSectionFontName = new DropDown { ToolTip = Strings.TOCSectionFontNamToolTip };
        readonly CheckBox cbxTOCSectionBold = new CheckBox { Text = Strings.TOCBold };
        readonly NumericStepper nsTOCDataHeightMultiplier = new NumericStepper { ToolTip = Strings.TOCDataHeightMultiplierToolTip, MaximumDecimalPlaces = 3, MinValue = 0.1, MaxValue = 10 };
        readonly DropDown ddTOCDataFontName = new DropDown { ToolTip = Strings.TOCDataFontNameToolTip };
        readonly CheckBox cbxTOCShowScaleColumn = new CheckBox { Text = Strings.TOCShowScaleColumn };
        readonly CheckBox cbxTOCShowRevisionColumn = new CheckBox { Text = Strings.TOCShowRevisionColumn };
        readonly NumericStepper nsTOCHeaderHeightMultiplier = new NumericStepper { ToolTip = Strings.TOCHeaderHeightMultiplierToolTip, MaximumDecimalPlaces = 3, MinValue = 0.1, MaxValue = 10 };
        readonly DropDown ddTOCHeaderFontName = new DropDown { ToolTip = Strings.TOCHeaderFontNameToolTip };
        readonly CheckBox cbxTOCHeaderBold = new CheckBox { Text = Strings.TOCBold };
        readonly NumericStepper nsTOCTableTitleHeightMultiplier = new NumericStepper { ToolTip = Strings.TOCTableTitleHeightMultiplierToolTip, MaximumDecimalPlaces = 3, MinValue = 0.1, MaxValue = 10 };
        readonly DropDown ddTOCTableTitleFontName = new DropDown { ToolTip = Strings.TOCTableTitleFontNameToolTip };
        readonly CheckBox cbxTOCTableTitleBold = new CheckBox { Text = Strings.TOCBold };
        readonly NumericStepper nsTOCTableDescriptionHeightMultiplier = new NumericStepper { ToolTip = Strings.TOCTableDescriptionHeightMultiplierToolTip, MaximumDecimalPlaces = 3, MinValue = 0.1, MaxValue = 10 };
        readonly DropDown ddTOCTableDescriptionFontName = new DropDown { ToolTip = Strings.TOCTableDescriptionFontNameToolTip };
        readonly CheckBox cbxTOCTableDescriptionBold = new CheckBox { Text = Strings.TOCBold };
        /// <summary>
        /// Items are key/value string pairs. The key is the stored filter value and the value is
        /// the text shown, so the loader and Apply handler work through SelectedKey only.
        /// </summary>
        readonly DropDown ddTOCFilter = new DropDown { ToolTip = Strings.TOCFilterToolTip, ItemKeyBinding = Binding.Property<KeyValuePair<string, string>, string>(kvp => kvp.Key), ItemTextBinding = Binding.Property<KeyValuePair<string, string>, string>(kvp => kvp.Value) };
        readonly CheckBox cbxTOCShowSectionRowWhenFiltered = new CheckBox { Text = Strings.TOCShowSectionRowWhenFiltered };
        readonly Label lblDefaultTitleblockLabelInstanceDefinition = new Label { Text = Strings.DefaultLabel };
        /// <summary>
        /// Chooses the label block tied to the selected block. It lists only Label-category
        /// definitions and is saved as a nullable Id.
        /// </summary>
        readonly DropDown ddDefaultTitleblockLabelInstanceDefinition = new DropDown { ItemKeyBinding = Binding.Property<InstanceDefinition, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<InstanceDefinition, string>(r => r.Name) };
        readonly Label lblNorthArrowInstanceDefinition = new Label { Text = Strings.NorthArrow };
        readonly DropDown ddNorthArrowInstanceDefinition = new DropDown { ItemKeyBinding = Binding.Property<InstanceDefinition, string>(r => string.Format("{0}", r.Id)), ItemTextBinding = Binding.Property<InstanceDefinition, string>(r => r.Name) };

        //// GROUP DATA
        readonly TextArea taDescription = new TextArea { Width = 800, Height = 300 };
        /// <summary>
        /// Three layout and three project custom fields, each with a Show flag and a label of up to
        /// 50 characters. Labels are trimmed before saving, and a null check state is saved as
        /// false.
        /// </summary>
        readonly CheckBox cbxLayoutCustom1Show = new CheckBox { Text = Strings.Show, ToolTip = Strings.LayoutCustom1ShowTip };
        readonly TextBox tbxLayoutCustom1Label = new TextBox { PlaceholderText = $"{Strings.Custom} 1", MaxLength = 50, Width = 200 };
        readonly CheckBox cbxLayoutCustom2Show = new CheckBox { Text = Strings.Show, ToolTip = Strings.LayoutCustom1ShowTip };
        readonly TextBox tbxLayoutCustom2Label = new TextBox { PlaceholderText = $"{Strings.Custom} 2", MaxLength = 50, Width = 200 };
        readonly CheckBox cbxLayoutCustom3Show = new CheckBox { Text = Strings.Show, ToolTip = Strings.LayoutCustom1ShowTip };
        readonly TextBox tbxLayoutCustom3Label = new TextBox { PlaceholderText = $"{Strings.Custom} 3", MaxLength = 50, Width = 200 };

        readonly CheckBox cbxProjectCustom1Show = new CheckBox { Text = Strings.Show, ToolTip = Strings.LayoutCustom1ShowTip };
        readonly TextBox tbxProjectCustom1Label = new TextBox { PlaceholderText = $"{Strings.Custom} 1", MaxLength = 50, Width = 200 };
        readonly CheckBox cbxProjectCustom2Show = new CheckBox { Text = Strings.Show, ToolTip = Strings.LayoutCustom1ShowTip };
        readonly TextBox tbxProjectCustom2Label = new TextBox { PlaceholderText = $"{Strings.Custom} 2", MaxLength = 50, Width = 200 };
        readonly CheckBox cbxProjectCustom3Show = new CheckBox { Text = Strings.Show, ToolTip = Strings.LayoutCustom1ShowTip };
        readonly TextBox tbxProjectCustom3Label = new TextBox { PlaceholderText = $"{Strings.Custom} 3", MaxLength = 50, Width = 200 };

        /// <summary>
        /// The only commit point for the dialog. All tab edits except the template checkbox stay in
        /// the controls or in the in-memory grid collections until this is clicked.
        /// </summary>
        readonly Button btnUpdateApplyUserData = new Button { Text = Strings.Apply };

        //// GROUP BOXES
        readonly DynamicGroup grpIdentity;
        /// <summary>
        /// These groups are captured from BeginGroup while the Block Settings layout is built.
        /// UpdateUI toggles their GroupBox visibility; the GroupBox may still be null until the
        /// layout has been created.
        /// </summary>
        readonly DynamicGroup grpPaperSize;
        readonly DynamicGroup grpTitleblockDefaults;
        readonly DynamicGroup grpScale;
        readonly DynamicGroup grpScalebarPlaceholder;
        readonly DynamicGroup grpTOCPlaceholder;

        //// ControlledVocabularies-tab controls
        GridView<KVP> grdDocumentationPhases;
        /// <summary>
        /// Assigned in the constructor. Their DataStore is set to the observable collections from
        /// document settings, and Apply casts it back to those same collection types.
        /// </summary>
        GridView<KVP> grdDrawingCategories;
        GridView<StringWrapper> grdDrawingRegisterComment;
        GridView<StringWrapper> grdDetailType;
        /// <summary>
        /// Each Add button appends a row to its grid's collection and opens that row for editing.
        /// </summary>
        Button btnAddDocumentationPhases = new Button { Text = Strings.Add };
        Button btnAddDrawingCategory = new Button { Text = Strings.Add };
        Button btnDrawingRegisterComment = new Button { Text = Strings.Add };
        Button btnDetailType = new Button { Text = Strings.Add };
        /// <summary>
        /// Holds the six tab pages. The Block Settings page is created hidden unless the dialog was
        /// opened in advanced mode.
        /// </summary>
        TabControl tabs = new TabControl { TabPosition = DockPosition.Top };

        /// <summary>
        /// Setup order matters. The layout is built, then the picker data stores are filled, then
        /// the current settings are selected, and handlers are attached last. Because of this, none
        /// of the load-time assignments run the sanitizers or selection handlers.
        /// </summary>
        public EtoTemplateManager(RhinoDoc doc, bool advanced)
        {
            _doc = doc;
            _advanced = advanced;
            // Created before any binding that refers to it, and before the list and pickers are
            // filled.
            _viewModel = new Pack.ViewModels.EtoTemplateManagerViewModel(doc);

            // Each item's text comes from the view model's triage label rather than the raw
            // definition name.
            lbInstanceDefinitions.ItemTextBinding = Binding.Property<InstanceDefinition, string>(r => _viewModel.GetTriageDisplayLabel(r));

            // This toggle writes straight to document settings when it changes, not through Apply
            // and so outside its undo record. It is wired before the load-time assignment further
            // down, so that assignment can also reach it.
            cbxIsTELSAZOTemplate.CheckedChanged += (s, e) =>
            {
                ValreLixPlugIn.Instance.DocumentSettings.SetIsTELSAZOTemplate(cbxIsTELSAZOTemplate.Checked);
            };

            Icon = Resources.ResourceManager.appicon_eto;
            ClientSize = new Size(1000, 600);

            // The window title combines the application's informal name from project settings with
            // the localized Template Manager text.
            Title = $"{Pack.Properties.Settings.Default.InformalApplicationName} {Strings.TemplateManager}";

            DynamicLayout layout = new DynamicLayout() { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };

            // One padded DynamicLayout per tab. Block Settings is split into a list column, fixed
            // at 440 wide, and a data column.
            DynamicLayout dlBlockSettings = new DynamicLayout() { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };
            DynamicLayout dlLayout = new DynamicLayout() { DefaultSpacing = new Size(5, 5), Padding = new Padding(10), Width = 440 };
            DynamicLayout dlBlockData = new DynamicLayout() { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };
            DynamicLayout dlMetadata = new DynamicLayout() { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };
            DynamicLayout dlLayers = new DynamicLayout() { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };
            DynamicLayout dlControlledVocabularies = new DynamicLayout() { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };
            DynamicLayout dlCustom = new DynamicLayout() { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };
            DynamicLayout dlGeneral = new DynamicLayout() { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };

            // Places the block list and the block editor side by side in one row.
            dlBlockSettings.AddRow(new Control[] { dlLayout, dlBlockData });

            // Each tab's content is wrapped in a bottom spacer before it goes into its Scrollable,
            // so that short tabs stay aligned to the top.
            Scrollable scrBlockSettings = new Scrollable { Content = WrapWithBottomSpacer(dlBlockSettings), ExpandContentWidth = true, ExpandContentHeight = true };
            Scrollable scrCustom = new Scrollable { Content = WrapWithBottomSpacer(dlCustom), ExpandContentWidth = true, ExpandContentHeight = true };
            Scrollable scrGeneral = new Scrollable { Content = WrapWithBottomSpacer(dlGeneral), ExpandContentWidth = true, ExpandContentHeight = true };
            Scrollable scrControlledVocabularies = new Scrollable { Content = WrapWithBottomSpacer(dlControlledVocabularies), ExpandContentWidth = true, ExpandContentHeight = true };
            Scrollable scrLayers = new Scrollable { Content = WrapWithBottomSpacer(dlLayers), ExpandContentWidth = true, ExpandContentHeight = true };
            Scrollable scrMetadata = new Scrollable { Content = WrapWithBottomSpacer(dlMetadata), ExpandContentWidth = true, ExpandContentHeight = true };

            #region ControlledVocabularies grids

            // The two KVP grids have an editable code column and an editable name column. The two
            // StringWrapper grids have a single editable text column. Edits change the bound
            // collection items in place.
            grdDocumentationPhases = new GridView<KVP> { Columns = { new GridColumn { HeaderText = Strings.Code, Editable = true, DataCell = new TextBoxCell { Binding = Binding.Property<KVP, string>(r => r.Key) }, Width = 50 }, new GridColumn { HeaderText = Strings.Name, Editable = true, AutoSize = true, DataCell = new TextBoxCell { Binding = Binding.Property<KVP, string>(r => r.Value) }, Width = 150 } }, ToolTip = Strings.DocumentationPhasesTip, Height = 200 };
            grdDrawingCategories = new GridView<KVP> { Columns = { new GridColumn { HeaderText = Strings.Code, Editable = true, DataCell = new TextBoxCell { Binding = Binding.Property<KVP, string>(r => r.Key) }, Width = 50 }, new GridColumn { HeaderText = Strings.Name, Editable = true, AutoSize = true, DataCell = new TextBoxCell { Binding = Binding.Property<KVP, string>(r => r.Value) }, Width = 150 } }, ToolTip = Strings.DrawingCategoriesTip, Height = 200 };
            grdDrawingRegisterComment = new GridView<StringWrapper> { Columns = { new GridColumn { HeaderText = Strings.DrawingRegisterComment, Editable = true, DataCell = new TextBoxCell { Binding = Binding.Property<StringWrapper, string>(r => r.Key) }, Width = 200 }, }, ShowHeader = true, AllowColumnReordering = false, AllowMultipleSelection = false, ToolTip = Strings.DrawingRegisterCommentTip, Height = 200 };
            grdDetailType = new GridView<StringWrapper> { Columns = { new GridColumn { HeaderText = Strings.DetailType, Editable = true, DataCell = new TextBoxCell { Binding = Binding.Property<StringWrapper, string>(r => r.Key) }, Width = 200 }, }, ShowHeader = true, AllowColumnReordering = false, AllowMultipleSelection = false, ToolTip = Strings.DetailTypeTip, Height = 200 };

            #endregion ControlledVocabularies grids

            #region Block settings tab

            // The left column holds, from top to bottom, the category filter with its Show All
            // box, the unassigned badge and the block list.
            dlLayout.BeginVertical();
            dlLayout.AddSeparateRow(new EtoLabelSeparator { Text = Strings.TemplateObjectFilter });
            dlLayout.AddSeparateRow(eddTemplateObjectCategoryFilter, cbxShowAllCategories, null);
            dlLayout.AddSeparateRow(lblUnassignedBadge);
            dlLayout.AddSeparateRow(lbInstanceDefinitions);
            dlLayout.EndBeginVertical();

            dlBlockData.BeginVertical();
            dlBlockData.AddRow(new EtoLabelSeparator { Text = Strings.TemplateObjectMetadata });
            dlBlockData.EndBeginVertical();

            // The category dropdown and validation label sit above the setting groups, so a
            // category mismatch message appears next to the control that causes it.
            dlBlockData.BeginVertical();
            dlBlockData.AddRow(new EtoLabelSeparator { Text = Strings.Reclassify });
            dlBlockData.AddRow(new Label { Text = Strings.TemplateObjectCategory, Font = bold_font }, null);
            dlBlockData.AddRow(eddTemplateObjectCategory, null);
            dlBlockData.AddRow(lblBlockValidation, null);
            dlBlockData.EndBeginVertical();

            // The group returned by BeginGroup is kept so that UpdateUI can show or hide the
            // group's box later.
            grpIdentity = dlBlockData.BeginGroup(Strings.Identity);
            dlBlockData.BeginVertical();
            dlBlockData.AddRow(lblTemplateObjectType, null);
            dlBlockData.AddRow(lblTemplateObjectName, null);
            dlBlockData.AddRow(tbxTemplateObjectName, null);
            dlBlockData.AddRow(lblTemplateObjectDescription, null);
            dlBlockData.AddRow(taTemplateObjectDescription, null);
            dlBlockData.EndBeginVertical();
            dlBlockData.EndGroup();

            grpPaperSize = dlBlockData.BeginGroup(Strings.PaperSize);
            dlBlockData.AddRow(lblWidth, lblHeight, lblPaperSizeCode, null);
            dlBlockData.AddRow(nudWidth, nudHeight, tbxPaperSizeCode, null);
            dlBlockData.EndGroup();

            grpTitleblockDefaults = dlBlockData.BeginGroup(Strings.TitleblockSettings);
            dlBlockData.AddRow(lblDefaultTitleblockLabelInstanceDefinition, null);
            dlBlockData.AddRow(ddDefaultTitleblockLabelInstanceDefinition, null);
            dlBlockData.AddRow(lblNorthArrowInstanceDefinition, null);
            dlBlockData.AddRow(ddNorthArrowInstanceDefinition, null);
            dlBlockData.EndGroup();

            grpScale = dlBlockData.BeginGroup(Strings.Scale);
            dlBlockData.AddSeparateRow(new Label { Text = "1:" }, nsScale, null);
            dlBlockData.EndGroup();

            // The title includes the document's page unit system as it was at construction, to
            // show that the scalebar sizes are in paper-space units.
            grpScalebarPlaceholder = dlBlockData.BeginGroup($"{Strings.Scalebar} - PS ({doc.PageUnitSystem})");
            dlBlockData.AddRow(new Label { Text = Strings.ScalebarIndex }, new Label { Text = Strings.ScalebarStyleTip }, null);
            dlBlockData.AddRow(nsScalebarIndex, eddScalebarStyle, null);
            dlBlockData.AddRow(new Label { Text = Strings.ScaleBarTargetPaperWidth }, new Label { Text = Strings.ScaleBarTargetStops }, new Label { Text = Strings.ScalebarTextHeightTip });
            dlBlockData.AddRow(nsScalebarTargetPaperWidth, nsScalebarTargetStops, nsScalebarTextHeight);
            dlBlockData.AddRow(new Label { Text = Strings.ScalebarUnits }, new Label { Text = Strings.ScalebarBarHeightTip }, null);
            dlBlockData.AddRow(eddScalebarTargetUnits, nsScalebarBarHeight, null);
            dlBlockData.EndGroup();

            // The TOC group is built from several vertical sections: filter, formatting, column
            // visibility, base font size, then a role table of text styles.
            grpTOCPlaceholder = dlBlockData.BeginGroup($"{Strings.TableOfContents} - PS ({doc.PageUnitSystem})");
            dlBlockData.BeginVertical();
            dlBlockData.AddSeparateRow(new Label { Text = Strings.Filter, Font = bold_font });
            dlBlockData.AddRow(ddTOCFilter, cbxTOCShowSectionRowWhenFiltered, null, null);
            dlBlockData.EndVertical();

            dlBlockData.BeginVertical();
            dlBlockData.AddSeparateRow(new Label { Text = Strings.Formatting, Font = bold_font });
            dlBlockData.AddRow(new Label { Text = Strings.MinTableWidth }, new Label { Text = Strings.CellPadding }, new Label { Text = Strings.ChromePadding }, null);
            dlBlockData.AddRow(nsTOCMinTableWidth, nsTOCCellPadding, nsTOCChromePadding, null);
            dlBlockData.AddRow(new Label { Text = Strings.UnderlineStyle }, null, null, null);
            dlBlockData.EndVertical();
            dlBlockData.BeginVertical();
            dlBlockData.AddRow(eddTOCUnderlineStyle, null);
            dlBlockData.AddRow(cbxTOCIncludeHeaderRow, null);
            dlBlockData.AddRow(cbxTOCIncludeTitle, null);
            dlBlockData.AddRow(cbxTOCIncludeDescription, null);
            dlBlockData.AddRow(cbxTOCDrawBorder, null);
            dlBlockData.AddRow(cbxTOCForceUpperCase, null);
            dlBlockData.EndVertical();
            dlBlockData.BeginVertical();
            dlBlockData.AddSeparateRow(new Label { Text = Strings.TableColumnVisibility, Font = bold_font });
            dlBlockData.AddRow(cbxTOCShowScaleColumn, null);
            dlBlockData.AddRow(cbxTOCShowRevisionColumn, null);
            dlBlockData.EndVertical();

            dlBlockData.AddSeparateRow(new Label { Text = Strings.TextStyles, Font = bold_font });

            dlBlockData.BeginVertical();
            dlBlockData.AddRow(new Label { Text = Strings.TOCBaseFontSize }, null);
            dlBlockData.AddRow(nsTOCBaseFontSize, null);
            dlBlockData.EndVertical();

            // A TableLayout in which each text role has a row with a height multiplier, a font and
            // a bold flag. Only the Font column scales horizontally. The Data row has a dash in
            // place of a bold box.
            var textStyleTable = new TableLayout { Spacing = new Size(8, 4) };

            // Column headings
            textStyleTable.Rows.Add(new TableRow(
                new TableCell(new Label { Text = Strings.Role, Font = bold_font }, false),
                new TableCell(new Label { Text = Strings.HeightMultiplier, Font = bold_font }, false),
                new TableCell(new Label { Text = Strings.Font, Font = bold_font }, true),
                new TableCell(new Label { Text = Strings.Bold, Font = bold_font }, false)));
            // Title row
            textStyleTable.Rows.Add(new TableRow(
                new Label { Text = Strings.Title },
                nsTOCTableTitleHeightMultiplier,
                ddTOCTableTitleFontName,
                cbxTOCTableTitleBold));
            // Description row
            textStyleTable.Rows.Add(new TableRow(
                new Label { Text = Strings.Description },
                nsTOCTableDescriptionHeightMultiplier,
                ddTOCTableDescriptionFontName,
                cbxTOCTableDescriptionBold));
            // Header row
            textStyleTable.Rows.Add(new TableRow(
                new Label { Text = Strings.Header },
                nsTOCHeaderHeightMultiplier,
                ddTOCHeaderFontName,
                cbxTOCHeaderBold));
            // Section row
            textStyleTable.Rows.Add(new TableRow(
                new Label { Text = Strings.Section },
                nsTOCSectionHeightMultiplier,
                ddTOCSectionFontName,
                cbxTOCSectionBold));
            // Data row
            textStyleTable.Rows.Add(new TableRow(
                new Label { Text = Strings.Data },
                nsTOCDataHeightMultiplier,
                ddTOCDataFontName,
                new Label { Text = "—" }));

            // The role table is added as its own row before the TOC group is closed.
            dlBlockData.AddSeparateRow(textStyleTable);
            dlBlockData.EndGroup();

            #endregion Block settings tab

            #region Metadata tab

            dlMetadata.BeginVertical();
            // The plugin version recorded in the template is read once and built into the label
            // text; it does not refresh while the dialog is open.
            dlMetadata.AddRow(new Label { Text = $"{Strings.TargetValreLixVersion} :{ValreLixPlugIn.Instance.DocumentSettings.GetTemplateCreatedByPluginVersion()}" }, null);
            dlMetadata.AddRow(new Label { Text = Strings.Description }, null);
            dlMetadata.AddRow(taDescription, null);
            dlMetadata.EndBeginVertical();

            dlMetadata.BeginVertical();

            // The template checkbox sits on the Metadata tab, but its handler saves to settings as
            // soon as it is toggled.
            dlMetadata.AddRow(cbxIsTELSAZOTemplate, null);

            dlMetadata.EndBeginVertical();

            #endregion Metadata tab

            #region General tab

            // The General tab holds the default title block, stamp and label pickers, the revision
            // row count, the initial layout name, the default revision code and the TOC annotation
            // style.
            dlGeneral.BeginVertical();
            dlGeneral.AddRow(lblDefaultTitleBlock, lblDefaultStamp, lblDefaultLabel, new Label { Text = Strings.RevisionRowCount }, null);
            dlGeneral.AddRow(cbxDefaultTitleBlock, cbxDefaultStamp, cbxDefaultLabel, nudRevisionRowCount, null);
            dlGeneral.EndBeginVertical();

            dlGeneral.BeginVertical();
            dlGeneral.AddRow(lblInitialLayoutName, lblDefaultRevisionCode, lblTOCAnnotationStyle, null);
            dlGeneral.AddRow(tbxInitialLayoutName, tbxDefaultRevisionCode, cbxTOCAnnotationStyle, null);
            dlGeneral.EndBeginVertical();

            #endregion General tab

            #region Layers tab

            // Eight layer pickers, each with its label above it, in the same order in which Apply
            // reads them.
            dlLayers.BeginVertical();
            dlLayers.AddRow(lblTitleblockLayer, null);
            dlLayers.AddRow(cbxTitleblockLayer, null);
            dlLayers.AddRow(lblDetailLayer, null);
            dlLayers.AddRow(cbxDetailLayer, null);
            dlLayers.AddRow(lblKeyplanOutlineLayer, null);
            dlLayers.AddRow(cbxKeyplanOutlineLayer, null);
            dlLayers.AddRow(lblKeyplanMatchlineLayer, null);
            dlLayers.AddRow(cbxKeyplanMatchlineLayer, null);
            dlLayers.AddRow(lblKeyplanLabelLayer, null);
            dlLayers.AddRow(cbxKeyplanLabelLayer, null);
            dlLayers.AddRow(lblTOCTextLayer, null);
            dlLayers.AddRow(cbxTOCTextLayer, null);
            dlLayers.AddRow(lblTOCBorderLayer, null);
            dlLayers.AddRow(cbxTOCBorderLayer, null);
            dlLayers.AddRow(lblTOCUnderlineLayer, null);
            dlLayers.AddRow(cbxTOCUnderlineLayer, null);
            dlLayers.EndBeginVertical();

            #endregion Layers tab

            #region ControlledVocabularies tab

            // Four grids side by side, each with its Add button below it. Rows are deleted with
            // the Delete key through the KeyUp handlers.
            dlControlledVocabularies.BeginVertical();
            dlControlledVocabularies.AddRow(new Label { Text = Strings.DocumentationPhases }, new Label { Text = Strings.DrawingCategories }, new Label { Text = Strings.DrawingRegisterComment }, new Label { Text = Strings.DetailType }, null);
            dlControlledVocabularies.AddRow(grdDocumentationPhases, grdDrawingCategories, grdDrawingRegisterComment, grdDetailType, null);
            dlControlledVocabularies.AddRow(btnAddDocumentationPhases, btnAddDrawingCategory, btnDrawingRegisterComment, btnDetailType, null);
            dlControlledVocabularies.EndBeginVertical();

            #endregion ControlledVocabularies tab

            #region Custom tab

            // Two matching blocks, for layout and project fields. Each has a header row followed
            // by three rows of name, show box and label.
            dlCustom.BeginVertical();
            dlCustom.AddRow(new EtoLabelSeparator { Text = Strings.CustomLayoutFields });

            dlCustom.AddRow(new Label { Text = Strings.Field, Width = 80, Font = bold_font }, new Label { Text = Strings.Visible, Font = bold_font }, new Label { Text = Strings.Label, Font = bold_font }, null);

            dlCustom.AddRow(new Label { Text = $"{Strings.Custom} 1" }, cbxLayoutCustom1Show, tbxLayoutCustom1Label, null);
            dlCustom.AddRow(new Label { Text = $"{Strings.Custom} 2" }, cbxLayoutCustom2Show, tbxLayoutCustom2Label, null);
            dlCustom.AddRow(new Label { Text = $"{Strings.Custom} 3" }, cbxLayoutCustom3Show, tbxLayoutCustom3Label, null);
            dlCustom.EndBeginVertical();

            dlCustom.BeginVertical();
            dlCustom.AddRow(new EtoLabelSeparator { Text = Strings.CustomProjectFields });

            dlCustom.AddRow(new Label { Text = Strings.Field, Width = 80, Font = bold_font }, new Label { Text = Strings.Visible, Font = bold_font }, new Label { Text = Strings.Label, Font = bold_font }, null);

            dlCustom.AddRow(new Label { Text = $"{Strings.Custom} 1" }, cbxProjectCustom1Show, tbxProjectCustom1Label, null);
            dlCustom.AddRow(new Label { Text = $"{Strings.Custom} 2" }, cbxProjectCustom2Show, tbxProjectCustom2Label, null);
            dlCustom.AddRow(new Label { Text = $"{Strings.Custom} 3" }, cbxProjectCustom3Show, tbxProjectCustom3Label, null);
            dlCustom.EndBeginVertical();

            #endregion Custom tab

            // Pages are added in display order, with Block Settings last.
            tabs.Pages.Add(new TabPage { Text = Strings.TemplateManagerMetadataTab, Content = scrMetadata });
            tabs.Pages.Add(new TabPage { Text = Strings.TemplateManagerGeneralTab, Content = scrGeneral });
            tabs.Pages.Add(new TabPage { Text = Strings.TemplateManagerLayerTab, Content = scrLayers });
            tabs.Pages.Add(new TabPage { Text = Strings.TemplateManagerControlledVocabulariesTab, Content = scrControlledVocabularies });
            tabs.Pages.Add(new TabPage { Text = Strings.CustomFields, Content = scrCustom });
            // Only the visibility of this page depends on advanced mode. Its controls and handlers
            // are still created and attached.
            tabs.Pages.Add(new TabPage { Text = Strings.BlockSettings, Content = scrBlockSettings, Visible = advanced });

            StackLayoutItem slItem = new StackLayoutItem(tabs, true);
            // The tab control is the only item and is marked to expand, so it fills the stack
            // area.
            StackLayout stacklayout = new StackLayout { Spacing = 5, HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch, Width = 900, Height = 450, Items = { slItem } };

            // The null item is a flexible space that pushes the Apply button to the right edge.
            StackLayout stackLayoutButtons = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    null, // Flexible space
					btnUpdateApplyUserData,
				}
            };

            // The tabs fill the remaining space and the button row keeps its natural height.
            layout.Add(stacklayout, true, true);
            layout.Add(stackLayoutButtons);
            Content = layout;

            // Fills the pickers before any SelectedKey is assigned. A key can only select an item
            // that is already in the picker's data store.
            UpdateDataStores();
            // Fills the block list and selects its first item, which loads that block's values
            // into the editor through a direct handler call.
            RefreshInstanceDefinitionList();
            var settings = ValreLixPlugIn.Instance.DocumentSettings;
            // Each stored Id is turned into a string to match the pickers' Id-string keys.
            cbxTOCAnnotationStyle.SelectedKey = settings.GetReportAnnotationStyleId().ToString();
            cbxDefaultTitleBlock.SelectedKey = settings.GetDefaultTitleBlockInstanceDefinitionId().ToString();
            cbxDefaultStamp.SelectedKey = settings.GetDefaultStampInstanceDefinitionId().ToString();
            cbxDefaultLabel.SelectedKey = settings.GetDefaultLabelInstanceDefinitionId().ToString();
            cbxTitleblockLayer.SelectedKey = settings.GetTitleblockLayerId().ToString();
            cbxKeyplanOutlineLayer.SelectedKey = settings.GetKeyplanOutlineLayerId().ToString();
            cbxKeyplanMatchlineLayer.SelectedKey = settings.GetKeyplanMatchlineLayerId().ToString();
            cbxKeyplanLabelLayer.SelectedKey = settings.GetKeyplanLabelLayerId().ToString();
            cbxDetailLayer.SelectedKey = settings.GetDetailLayerId().ToString();
            cbxTOCTextLayer.SelectedKey = settings.GetTOCTextLayerId().ToString();
            cbxTOCBorderLayer.SelectedKey = settings.GetTOCBorderLayerId().ToString();
            cbxTOCUnderlineLayer.SelectedKey = settings.GetTOCUnderlineLayerId().ToString();

            tbxInitialLayoutName.Text = settings.GetInitialLayoutName();
            tbxDefaultRevisionCode.Text = settings.GetDefaultRevisionCode();

            //// ControlledVocabularies tab
            grdDocumentationPhases.DataStore = settings.GetObservableDocumentationPhases();
            // The grids are bound to these collections directly. Add and Delete change them in
            // memory, and Apply passes the same instances to SaveTemplateSettings.
            grdDrawingCategories.DataStore = settings.GetObservableDrawingCategories();
            grdDrawingRegisterComment.DataStore = settings.GetObservableDrawingRegisterComments();
            grdDetailType.DataStore = settings.GetObservableDetailTypes();

            //// Data tab
            taDescription.Text = doc.Notes;
            // The stepper's own Min and Max limit whatever value is read from settings.
            nudRevisionRowCount.Value = settings.GetTemplateNumberOfRevisionRowsToTranspose();

            //// TelsazoTemplate
            cbxIsTELSAZOTemplate.Checked = settings.GetIsTELSAZOTemplate() ?? false;

            //// Custom tab
            cbxLayoutCustom1Show.Checked = settings.GetTemplateLayoutCustom1Show();
            // The show flags and labels are loaded in pairs, one pair per custom field, in the
            // same order as the Custom tab rows.
            tbxLayoutCustom1Label.Text = settings.GetTemplateLayoutCustom1Label();

            cbxLayoutCustom2Show.Checked = settings.GetTemplateLayoutCustom2Show();
            tbxLayoutCustom2Label.Text = settings.GetTemplateLayoutCustom2Label();

            cbxLayoutCustom3Show.Checked = settings.GetTemplateLayoutCustom3Show();
            tbxLayoutCustom3Label.Text = settings.GetTemplateLayoutCustom3Label();

            cbxProjectCustom1Show.Checked = settings.GetTemplateProjectCustom1Show();
            tbxProjectCustom1Label.Text = settings.GetTemplateProjectCustom1Label();

            cbxProjectCustom2Show.Checked = settings.GetTemplateProjectCustom2Show();
            tbxProjectCustom2Label.Text = settings.GetTemplateProjectCustom2Label();

            cbxProjectCustom3Show.Checked = settings.GetTemplateProjectCustom3Show();
            tbxProjectCustom3Label.Text = settings.GetTemplateProjectCustom3Label();

            // Called after every load-time assignment, so none of those assignments run the text
            // sanitizers or the list-selection handler.
            AttachEvents();
        }

        /// <summary>
        /// Applies the group visibility once the dialog is loaded.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // UpdateUI runs here as well as from the handlers, because the group boxes do not
            // exist yet during construction and UpdateUI returns early while grpIdentity.GroupBox
            // is null.
            base.OnLoad(e);
            UpdateUI();
        }

        /// <summary>
        /// Wraps a scrollable tab's content with a flexible empty row at the bottom so short tabs hold
        /// their content at the top instead of spreading rows apart via vertical centering.
        /// </summary>
        private static Control WrapWithBottomSpacer(Control content)
        {
            // The content goes in the first row, and the second row is empty with vertical scaling
            // on, so it takes up all the remaining height.
            var layout = new DynamicLayout();
            layout.Add(content);
            layout.Add(null, null, true);
            return layout;
        }

        /// <summary>
        /// Commits everything in a set order: the selected block, if there is one, then document
        /// settings, closing the undo record, reloading the pickers, a success message, and finally
        /// an audit warning if the audit fails.
        /// </summary>
        private void BtnUpdateApplyUserData_Click(object sender, EventArgs e)
        {
            // Both writes fall between BeginUndoRecord and EndUndoRecord, so one undo step reverts
            // the block changes and the document settings together.
            uint idx = _doc.BeginUndoRecord(Strings.ApplyingData);

            // Apply control-panel fields to the currently selected instance-definition record.
            var selectedInstanceDefinition = (InstanceDefinition)lbInstanceDefinitions.SelectedValue;
            // With no block selected, only the document-level settings are saved.
            if (selectedInstanceDefinition != null)
            {
                // An empty picker selection becomes a null Id, so the view model gets null rather
                // than a default Guid.
                Guid? defaultTitleblockLabelId = ddDefaultTitleblockLabelInstanceDefinition.SelectedValue != null
                    ? ((InstanceDefinition)ddDefaultTitleblockLabelInstanceDefinition.SelectedValue).Id
                    : (Guid?)null;
                Guid? northArrowId = ddNorthArrowInstanceDefinition.SelectedValue != null
                    ? ((InstanceDefinition)ddNorthArrowInstanceDefinition.SelectedValue).Id
                    : (Guid?)null;

                // Checkbox states that are null count as false. Font names equal to the localized
                // Default are sent as empty strings. An empty filter key falls back to the
                // all-items filter value.
                _viewModel.ApplyInstanceDefinitionChanges(
                    selectedInstanceDefinition,
                    category: eddTemplateObjectCategory.SelectedValue,
                    width: nudWidth.Value,
                    height: nudHeight.Value,
                    scale: nsScale.Value,
                    paperSizeCode: tbxPaperSizeCode.Text,
                    scalebarIndex: (uint)nsScalebarIndex.Value,
                    scalebarTargetUnits: eddScalebarTargetUnits.SelectedValue,
                    scalebarTargetPaperWidth: nsScalebarTargetPaperWidth.Value,
                    scalebarTargetStops: (int)nsScalebarTargetStops.Value,
                    scalebarTextHeight: nsScalebarTextHeight.Value,
                    scalebarBarHeight: nsScalebarBarHeight.Value,
                    scalebarStyle: eddScalebarStyle.SelectedValue,
                    tocMinTableWidth: nsTOCMinTableWidth.Value,
                    tocIncludeHeaderRow: cbxTOCIncludeHeaderRow.Checked ?? false,
                    tocIncludeTitle: cbxTOCIncludeTitle.Checked ?? false,
                    tocIncludeDescription: cbxTOCIncludeDescription.Checked ?? false,
                    tocUnderlineStyle: eddTOCUnderlineStyle.SelectedValue,
                    tocBaseFontSize: nsTOCBaseFontSize.Value,
                    tocDrawBorder: cbxTOCDrawBorder.Checked ?? false,
                    tocCellPadding: nsTOCCellPadding.Value,
                    tocChromePadding: nsTOCChromePadding.Value,
                    tocForceUpperCase: cbxTOCForceUpperCase.Checked ?? false,
                    tocSectionHeightMultiplier: nsTOCSectionHeightMultiplier.Value,
                    tocSectionFontName: ddTOCSectionFontName.SelectedValue as string == Strings.Default ? string.Empty : ddTOCSectionFontName.SelectedValue as string,
                    tocSectionBold: cbxTOCSectionBold.Checked ?? false,
                    tocDataHeightMultiplier: nsTOCDataHeightMultiplier.Value,
                    tocDataFontName: ddTOCDataFontName.SelectedValue as string == Strings.Default ? string.Empty : ddTOCDataFontName.SelectedValue as string,
                    tocShowScaleColumn: cbxTOCShowScaleColumn.Checked ?? false,
                    tocShowRevisionColumn: cbxTOCShowRevisionColumn.Checked ?? false,
                    tocHeaderHeightMultiplier: nsTOCHeaderHeightMultiplier.Value,
                    tocHeaderFontName: ddTOCHeaderFontName.SelectedValue as string == Strings.Default ? string.Empty : ddTOCHeaderFontName.SelectedValue as string,
                    tocHeaderBold: cbxTOCHeaderBold.Checked ?? false,
                    tocTableTitleHeightMultiplier: nsTOCTableTitleHeightMultiplier.Value,
                    tocTableTitleFontName: ddTOCTableTitleFontName.SelectedValue as string == Strings.Default ? string.Empty : ddTOCTableTitleFontName.SelectedValue as string,
                    tocTableTitleBold: cbxTOCTableTitleBold.Checked ?? false,
                    tocTableDescriptionHeightMultiplier: nsTOCTableDescriptionHeightMultiplier.Value,
                    tocTableDescriptionFontName: ddTOCTableDescriptionFontName.SelectedValue as string == Strings.Default ? string.Empty : ddTOCTableDescriptionFontName.SelectedValue as string,
                    tocTableDescriptionBold: cbxTOCTableDescriptionBold.Checked ?? false,
                    tocFilter: ddTOCFilter.SelectedKey ?? SettingDefaults.TOC_FILTER_ALL,
                    tocShowSectionRowWhenFiltered: cbxTOCShowSectionRowWhenFiltered.Checked ?? false,
                    defaultLabelInstanceDefinitionId: defaultTitleblockLabelId,
                    northArrowInstanceDefinitionId: northArrowId,
                    name: tbxTemplateObjectName.Text,
                    description: taTemplateObjectDescription.Text
                );

                // Keep the data filter in sync with the just-edited block's category and keep the
                // edited block selected, so the triage/warning state updates to its new category.
                var editedId = selectedInstanceDefinition.Id;
                // If this changes the filter, its SelectedIndexChanged handler refreshes the list
                // without a preferred Id. The next call then reselects the block that was just
                // edited.
                eddTemplateObjectCategoryFilter.SelectedValue = eddTemplateObjectCategory.SelectedValue;
                // The edited Id is passed in, so the block stays selected under its new category
                // when it is in the list; otherwise the first item is selected.
                RefreshInstanceDefinitionList(editedId);
            }

            // Apply document-level settings (template-level concerns)
            var selectedDimStyle = (DimensionStyle)cbxTOCAnnotationStyle.SelectedValue;
            // Each picker's SelectedValue is cast to the type expected for its data store. A null
            // selection gives a null Id through the null-conditional below.
            var selectedDefaultStamp = (Rhino.Geometry.InstanceDefinitionGeometry)cbxDefaultStamp.SelectedValue;
            var selectedTitleblockLayer = (Layer)cbxTitleblockLayer.SelectedValue;
            var selectedKeyplanOutlineLayer = (Layer)cbxKeyplanOutlineLayer.SelectedValue;
            var selectedKeyplanMatchlineLayer = (Layer)cbxKeyplanMatchlineLayer.SelectedValue;
            var selectedKeyplanLabelLayer = (Layer)cbxKeyplanLabelLayer.SelectedValue;
            var selectedDetailLayer = (Layer)cbxDetailLayer.SelectedValue;
            var selectedTOCTextLayer = (Layer)cbxTOCTextLayer.SelectedValue;
            var selectedTOCBorderLayer = (Layer)cbxTOCBorderLayer.SelectedValue;
            var selectedTOCUnderlineLayer = (Layer)cbxTOCUnderlineLayer.SelectedValue;
            var selectedDefaultTitleBlockInstanceDefinition = (InstanceDefinition)cbxDefaultTitleBlock.SelectedValue;
            var selectedDefaultLabelInstanceDefinition = (InstanceDefinition)cbxDefaultLabel.SelectedValue;

            // Custom labels and the layout name are trimmed. The revision code is sanitized again
            // using the text box MaxLength. The four grid collections are passed as they are,
            // including any rows added or deleted.
            _viewModel.SaveTemplateSettings(
                notes: taDescription.Text,
                revisionRowCount: (int)nudRevisionRowCount.Value,
                layoutCustom1Show: cbxLayoutCustom1Show.Checked ?? false,
                layoutCustom1Label: tbxLayoutCustom1Label.Text.Trim(),
                layoutCustom2Show: cbxLayoutCustom2Show.Checked ?? false,
                layoutCustom2Label: tbxLayoutCustom2Label.Text.Trim(),
                layoutCustom3Show: cbxLayoutCustom3Show.Checked ?? false,
                layoutCustom3Label: tbxLayoutCustom3Label.Text.Trim(),
                projectCustom1Show: cbxProjectCustom1Show.Checked ?? false,
                projectCustom1Label: tbxProjectCustom1Label.Text.Trim(),
                projectCustom2Show: cbxProjectCustom2Show.Checked ?? false,
                projectCustom2Label: tbxProjectCustom2Label.Text.Trim(),
                projectCustom3Show: cbxProjectCustom3Show.Checked ?? false,
                projectCustom3Label: tbxProjectCustom3Label.Text.Trim(),
                tocDimensionStyleId: selectedDimStyle?.Id,
                defaultStampInstanceDefinitionId: selectedDefaultStamp?.Id,
                defaultRevisionCode: _viewModel.SanitizeRevisionCode(tbxDefaultRevisionCode.Text, tbxDefaultRevisionCode.MaxLength),
                initialLayoutName: tbxInitialLayoutName.Text.Trim(),
                titleBlockLayerId: selectedTitleblockLayer?.Id,
                keyplanOutlineLayerId: selectedKeyplanOutlineLayer?.Id,
                keyplanMatchlineLayerId: selectedKeyplanMatchlineLayer?.Id,
                keyplanLabelLayerId: selectedKeyplanLabelLayer?.Id,
                detailLayerId: selectedDetailLayer?.Id,
                tocTextLayerId: selectedTOCTextLayer?.Id,
                tocBorderLayerId: selectedTOCBorderLayer?.Id,
                tocUnderlineLayerId: selectedTOCUnderlineLayer?.Id,
                defaultTitleBlockInstanceDefinitionId: selectedDefaultTitleBlockInstanceDefinition?.Id,
                defaultLabelInstanceDefinitionId: selectedDefaultLabelInstanceDefinition?.Id,
                documentationPhases: (ObservableCollection<KVP>)grdDocumentationPhases.DataStore,
                drawingCategories: (ObservableCollection<KVP>)grdDrawingCategories.DataStore,
                drawingRegisterComments: (ObservableCollection<StringWrapper>)grdDrawingRegisterComment.DataStore,
                detailTypes: (ObservableCollection<StringWrapper>)grdDetailType.DataStore
            );

            // The undo record is closed before the pickers are reloaded and before any message box
            // is shown.
            _doc.EndUndoRecord(idx);

            // Reloads the pickers so new entries appear, for example a new drawing category in the
            // TOC filter list.
            UpdateDataStores();

            // Notify user.
            TelsazoMessageBox.Show(
                parent: this,
                options: new TelsazoMessageBoxOptions
                {
                    BrandImage = Resources.ResourceManager.appicon_eto,
                    Yes = Strings.Yes,
                    No = Strings.No,
                    Cancel = Strings.Cancel
                },
                text: Strings.SuccessfulTemplateSave,
                title: Strings.Information);
            // The audit runs after saving and is shown as a second message only when the template
            // fails.
            if (!_viewModel.IsValidValreLixTemplate(out string auditDetails))
            {
                TelsazoMessageBox.Show(
                parent: this,
                options: new TelsazoMessageBoxOptions
                {
                    BrandIcon = Resources.ResourceManager.appicon_eto,
                    Yes = Strings.Yes,
                    No = Strings.No,
                    Cancel = Strings.Cancel
                },
                text: Strings.TemplateAuditError,
                title: Strings.Information);
            }
        }

        /// <summary>
        /// Unsubscribes every handler that AttachEvents adds. The explicit EventHandler wrappers
        /// compare equal by target and method, so they remove the matching subscription.
        /// </summary>
        private void DetachEvents()
        {
            eddTemplateObjectCategory.SelectedValueChanged -= EddTemplateObjectCategory_SelectedValueChanged;
            btnUpdateApplyUserData.Click -= BtnUpdateApplyUserData_Click;
            eddTemplateObjectCategoryFilter.SelectedIndexChanged -= EddTemplateObjectCategoryFilter_SelectedIndexChanged;
            cbxShowAllCategories.CheckedChanged -= CbxShowAllCategories_CheckedChanged;
            lbInstanceDefinitions.SelectedValueChanged -= LbInstanceDefinitions_SelectedValueChanged;
            tbxDefaultRevisionCode.TextChanged -= TbxDefaultRevisionCode_TextChanged;
            tbxInitialLayoutName.TextChanged -= TbxInitialLayoutName_TextChanged;
            btnAddDocumentationPhases.Click -= new System.EventHandler<System.EventArgs>(BtnAddDocumentationPhases_Click);
            btnAddDrawingCategory.Click -= new System.EventHandler<System.EventArgs>(BtnAddDrawingCategory_Click);
            btnDrawingRegisterComment.Click -= new System.EventHandler<System.EventArgs>(BtnDrawingRegisterComment_Click);
            btnDetailType.Click -= new System.EventHandler<System.EventArgs>(BtnDetailType_Click);
            grdDetailType.KeyUp -= GrdStringWrapper_KeyUp;
            grdDrawingRegisterComment.KeyUp -= GrdStringWrapper_KeyUp;
            grdDrawingCategories.KeyUp -= GrdKVP_KeyUp;
            grdDocumentationPhases.KeyUp -= GrdKVP_KeyUp;
        }

        private void AttachEvents()
        {
            // Detaching first keeps each handler to a single subscription, even if AttachEvents
            // runs more than once.
            DetachEvents();
            eddTemplateObjectCategory.SelectedValueChanged += EddTemplateObjectCategory_SelectedValueChanged;
            btnUpdateApplyUserData.Click += BtnUpdateApplyUserData_Click;
            eddTemplateObjectCategoryFilter.SelectedIndexChanged += EddTemplateObjectCategoryFilter_SelectedIndexChanged;
            cbxShowAllCategories.CheckedChanged += CbxShowAllCategories_CheckedChanged;
            lbInstanceDefinitions.SelectedValueChanged += LbInstanceDefinitions_SelectedValueChanged;
            tbxDefaultRevisionCode.TextChanged += TbxDefaultRevisionCode_TextChanged;
            tbxInitialLayoutName.TextChanged += TbxInitialLayoutName_TextChanged;
            btnAddDocumentationPhases.Click += new System.EventHandler<System.EventArgs>(BtnAddDocumentationPhases_Click);
            btnAddDrawingCategory.Click += new System.EventHandler<System.EventArgs>(BtnAddDrawingCategory_Click);
            btnDrawingRegisterComment.Click += new System.EventHandler<System.EventArgs>(BtnDrawingRegisterComment_Click);
            btnDetailType.Click += new System.EventHandler<System.EventArgs>(BtnDetailType_Click);
            grdDetailType.KeyUp += GrdStringWrapper_KeyUp;
            grdDrawingRegisterComment.KeyUp += GrdStringWrapper_KeyUp;
            grdDrawingCategories.KeyUp += GrdKVP_KeyUp;
            grdDocumentationPhases.KeyUp += GrdKVP_KeyUp;
        }

        /// <summary>
        /// Sanitizes the layout name as it is typed. Reassigning Text raises TextChanged again, but
        /// on that pass the text already equals the sanitized value, so it is not assigned a second
        /// time.
        /// </summary>
        private void TbxInitialLayoutName_TextChanged(object sender, EventArgs e)
        {
            // The caret is saved before the text is replaced, because replacing the text can move
            // it.
            int caret = tbxInitialLayoutName.CaretIndex;
            string sanitized = _viewModel.SanitizeLayoutName(tbxInitialLayoutName.Text, tbxInitialLayoutName.MaxLength);
            if (tbxInitialLayoutName.Text != sanitized)
            {
                tbxInitialLayoutName.Text = sanitized;
            }

            // Clamps the caret when sanitizing makes the text shorter. For example, a caret at 7
            // with a 5-character result goes to 5, while a caret at 3 stays at 3.
            caret = (caret > sanitized.Length) ? sanitized.Length : caret;
            tbxInitialLayoutName.CaretIndex = caret;
        }

        /// <summary>
        /// Pressing Delete removes the selected row from the grid's KVP collection. The grid
        /// follows the ObservableCollection, and the removal is saved only on Apply.
        /// </summary>
        private void GrdKVP_KeyUp(object sender, KeyEventArgs e)
        {
            GridView grd = (GridView)sender;
            if (e.Key == Keys.Delete)
            {
                // Nothing happens when no row is selected.
                if (grd.SelectedItem != null)
                {
                    ((ObservableCollection<KVP>)grd.DataStore).Remove((KVP)grd.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Works like the KVP handler, but for the StringWrapper grids.
        /// </summary>
        private void GrdStringWrapper_KeyUp(object sender, KeyEventArgs e)
        {
            GridView grd = (GridView)sender;
            if (e.Key == Keys.Delete)
            {
                if (grd.SelectedItem != null)
                {
                    ((ObservableCollection<StringWrapper>)grd.DataStore).Remove((StringWrapper)grd.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Works like the layout name sanitizer, using SanitizeRevisionCode with the 3-character
        /// MaxLength. The caret is clamped to the new length in the same way.
        /// </summary>
        private void TbxDefaultRevisionCode_TextChanged(object sender, EventArgs e)
        {
            int caret = tbxDefaultRevisionCode.CaretIndex;
            string sanitized = _viewModel.SanitizeRevisionCode(tbxDefaultRevisionCode.Text, tbxDefaultRevisionCode.MaxLength);
            if (tbxDefaultRevisionCode.Text != sanitized)
            {
                tbxDefaultRevisionCode.Text = sanitized;
            }

            caret = (caret > sanitized.Length) ? sanitized.Length : caret;
            tbxDefaultRevisionCode.CaretIndex = caret;
        }

        /// <summary>
        /// Changing the edited category only changes which groups are visible and the validation
        /// message. The block is not changed until Apply.
        /// </summary>
        private void EddTemplateObjectCategory_SelectedValueChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Loads every stored value of the selected block into the Block Settings controls, then
        /// runs UpdateUI for the block's category.
        /// </summary>
        private void LbInstanceDefinitions_SelectedValueChanged(object sender, EventArgs e)
        {
            var selectedInstanceDefinition = (InstanceDefinition)lbInstanceDefinitions.SelectedValue;
            // The list's selection is cleared during refresh, and this handler can run then; a
            // null selection leaves the editor as it is.
            if (selectedInstanceDefinition == null)
            {
                return;
            }

            var values = _viewModel.ReadInstanceDefinitionValues(selectedInstanceDefinition);

            // The category is set first. Since handlers may be attached, this assignment can run
            // UpdateUI before the other fields are filled, so UpdateUI is called again at the end.
            eddTemplateObjectCategory.SelectedValue = values.TemplateObjectCategory;
            ddNorthArrowInstanceDefinition.SelectedKey = values.NorthArrowInstanceDefinitionId.ToString();
            ddDefaultTitleblockLabelInstanceDefinition.SelectedKey = values.DefaultLabelInstanceDefinitionId.ToString();
            eddScalebarTargetUnits.SelectedValue = values.ScalebarTargetUnits;

            tbxTemplateObjectName.Text = values.Name;
            taTemplateObjectDescription.Text = values.Description;
            nudWidth.Value = values.Width;
            nudHeight.Value = values.Height;
            nsScale.Value = values.Scale;
            tbxPaperSizeCode.Text = values.PaperSizeCode;
            nsScalebarIndex.Value = values.ScalebarIndex;
            nsScalebarTargetPaperWidth.Value = values.ScalebarTargetPaperWidth;
            nsScalebarTargetStops.Value = values.ScalebarTargetStops;
            nsScalebarTextHeight.Value = values.ScalebarTextHeight;
            nsScalebarBarHeight.Value = values.ScalebarBarHeight;
            eddScalebarStyle.SelectedValue = values.ScalebarStyle;
            nsTOCMinTableWidth.Value = values.TOCMinTableWidth;
            cbxTOCIncludeHeaderRow.Checked = values.TOCIncludeHeaderRow;
            cbxTOCIncludeTitle.Checked = values.TOCIncludeTitle;
            cbxTOCIncludeDescription.Checked = values.TOCIncludeDescription;
            eddTOCUnderlineStyle.SelectedValue = values.TOCUnderlineStyle;
            nsTOCBaseFontSize.Value = values.TOCBaseFontSize;
            cbxTOCDrawBorder.Checked = values.TOCDrawBorder;
            nsTOCCellPadding.Value = values.TOCCellPadding;
            nsTOCChromePadding.Value = values.TOCChromePadding;
            cbxTOCForceUpperCase.Checked = values.TOCForceUpperCase;
            nsTOCSectionHeightMultiplier.Value = values.TOCSectionHeightMultiplier;
            // An empty stored font name is shown as the Default entry, which is the reverse of the
            // mapping in Apply. An empty string in storage shows as Default, and Default is saved
            // back as an empty string.
            ddTOCSectionFontName.SelectedValue = string.IsNullOrEmpty(values.TOCSectionFontName) ? Strings.Default : values.TOCSectionFontName;
            cbxTOCSectionBold.Checked = values.TOCSectionBold;
            nsTOCDataHeightMultiplier.Value = values.TOCDataHeightMultiplier;
            ddTOCDataFontName.SelectedValue = string.IsNullOrEmpty(values.TOCDataFontName) ? Strings.Default : values.TOCDataFontName;
            cbxTOCShowScaleColumn.Checked = values.TOCShowScaleColumn;
            cbxTOCShowRevisionColumn.Checked = values.TOCShowRevisionColumn;
            nsTOCHeaderHeightMultiplier.Value = values.TOCHeaderHeightMultiplier;
            ddTOCHeaderFontName.SelectedValue = string.IsNullOrEmpty(values.TOCHeaderFontName) ? Strings.Default : values.TOCHeaderFontName;
            cbxTOCHeaderBold.Checked = values.TOCHeaderBold;
            nsTOCTableTitleHeightMultiplier.Value = values.TOCTableTitleHeightMultiplier;
            ddTOCTableTitleFontName.SelectedValue = string.IsNullOrEmpty(values.TOCTableTitleFontName) ? Strings.Default : values.TOCTableTitleFontName;
            cbxTOCTableTitleBold.Checked = values.TOCTableTitleBold;
            nsTOCTableDescriptionHeightMultiplier.Value = values.TOCTableDescriptionHeightMultiplier;
            ddTOCTableDescriptionFontName.SelectedValue = string.IsNullOrEmpty(values.TOCTableDescriptionFontName) ? Strings.Default : values.TOCTableDescriptionFontName;
            cbxTOCTableDescriptionBold.Checked = values.TOCTableDescriptionBold;
            // An empty stored filter selects the all-items entry, matching the fallback Apply
            // uses.
            ddTOCFilter.SelectedKey = string.IsNullOrEmpty(values.TOCFilter) ? SettingDefaults.TOC_FILTER_ALL : values.TOCFilter;
            cbxTOCShowSectionRowWhenFiltered.Checked = values.TOCShowSectionRowWhenFiltered;

            // Group visibility and the validation message are recalculated now that the block's
            // own category is in the dropdown.
            UpdateUI();
        }

        /// <summary>
        /// Changing the filter reloads the list and selects its first item. UpdateUI then hides or
        /// shows the groups for the new selection.
        /// </summary>
        private void EddTemplateObjectCategoryFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshInstanceDefinitionList();
            UpdateUI();
        }

        private void CbxShowAllCategories_CheckedChanged(object sender, EventArgs e)
        {
            // A null check state counts as unchecked, which leaves the category filter enabled.
            eddTemplateObjectCategoryFilter.Enabled = !(cbxShowAllCategories.Checked ?? false);
            RefreshInstanceDefinitionList();
            UpdateUI();
        }

        /// <summary>
        /// Repopulates the instance-definition triage ListBox: single-category scope by default, or
        /// every block (unassigned first) when <c>Show All</c> is checked.
        /// </summary>
        private void RefreshInstanceDefinitionList(Guid? preferredSelectionId = null)
        {
            // Does nothing after OnClosing starts, so handlers raised during teardown cannot
            // reload the list.
            if (_isClosing) return;

            // Passing null asks the view model for every block instead of a single category.
            TemplateObjectCategory? filter = (cbxShowAllCategories.Checked ?? false)
                ? (TemplateObjectCategory?)null
                : eddTemplateObjectCategoryFilter.SelectedValue;

            // Clear the selection first, then repopulate and default-select the first block.
            InstanceDefinition[] items = _viewModel.GetTriagedInstanceDefinitions(filter);
            // The selection is cleared before the data store is swapped, so no selection index
            // refers to the old items.
            lbInstanceDefinitions.SelectedIndex = -1;
            lbInstanceDefinitions.DataStore = items;

            // The badge is recalculated on every refresh, regardless of the filter, and is blank
            // when the count is zero.
            int unassigned = _viewModel.GetUnassignedCount();
            lblUnassignedBadge.Text = unassigned > 0 ? $"Unassigned: {unassigned}" : string.Empty;

            // With an empty list, nothing is selected and the editor keeps its last values.
            // UpdateUI later hides all groups because the selection is null.
            if (items.Length > 0)
            {
                // Prefer a block with the given ID when present; otherwise default to the first.
                int index = 0;
                if (preferredSelectionId.HasValue)
                {
                    // FindIndex returns -1 when the preferred Id is not in the filtered list. In
                    // that case the index stays at 0 and the first block is selected.
                    int found = Array.FindIndex(items, i => i.Id == preferredSelectionId.Value);
                    if (found >= 0) index = found;
                }
                lbInstanceDefinitions.SelectedIndex = index;
                LbInstanceDefinitions_SelectedValueChanged(lbInstanceDefinitions, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Rebuilds every picker's data store from the view model. The constructor calls it before
        /// values are selected, and Apply calls it after saving.
        /// </summary>
        private void UpdateDataStores()
        {
            if (_isClosing) return;

            // Populate instance definition pickers via VM
            cbxTOCAnnotationStyle.DataStore = _viewModel.GetDimStyles();
            // Each category picker lists only the definitions the view model returns for that
            // category. The default label and the per-block label use the same Label category.
            cbxDefaultTitleBlock.DataStore = _viewModel.GetInstanceDefinitionsByCategory(TemplateObjectCategory.TitleBlock);
            cbxDefaultLabel.DataStore = _viewModel.GetInstanceDefinitionsByCategory(TemplateObjectCategory.Label);
            ddDefaultTitleblockLabelInstanceDefinition.DataStore = _viewModel.GetInstanceDefinitionsByCategory(TemplateObjectCategory.Label);
            // Each layer picker gets the result of its own GetLayers call.
            cbxTitleblockLayer.DataStore = _viewModel.GetLayers();
            cbxKeyplanOutlineLayer.DataStore = _viewModel.GetLayers();
            cbxKeyplanMatchlineLayer.DataStore = _viewModel.GetLayers();
            cbxKeyplanLabelLayer.DataStore = _viewModel.GetLayers();
            cbxDetailLayer.DataStore = _viewModel.GetLayers();
            cbxTOCTextLayer.DataStore = _viewModel.GetLayers();
            cbxTOCBorderLayer.DataStore = _viewModel.GetLayers();
            cbxTOCUnderlineLayer.DataStore = _viewModel.GetLayers();
            ddNorthArrowInstanceDefinition.DataStore = _viewModel.GetInstanceDefinitionsByCategory(TemplateObjectCategory.NorthArrow);
            // The stamp picker takes its list from a view model call that includes a none option.
            cbxDefaultStamp.DataStore = _viewModel.GetStampOptionsWithNone();

            // Font family combo data stores: "Default" + installed fonts sorted by name.
            var fontNames = new List<string> { Strings.Default };
            // Fonts are sorted by name without regard to case and placed after the Default entry.
            // All five font dropdowns share this one list.
            fontNames.AddRange(Fonts.AvailableFontFamilies.Select(f => f.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
            ddTOCSectionFontName.DataStore = fontNames;
            ddTOCDataFontName.DataStore = fontNames;
            ddTOCHeaderFontName.DataStore = fontNames;
            ddTOCTableTitleFontName.DataStore = fontNames;
            ddTOCTableDescriptionFontName.DataStore = fontNames;

            // Filter combo data store: the two special entries, then each drawing category code (key)
            // paired with "{code} — {name}" as the display text
            var filterEntries = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(SettingDefaults.TOC_FILTER_ALL, Strings.TOCFilterAll),
                new KeyValuePair<string, string>(SettingDefaults.TOC_FILTER_AUTO_SECTION, Strings.TOCFilterAutoSection)
            };
            // Categories with an empty code are left out. Each other category becomes a key/value
            // pair with display text in the form "code — name"; for example, code "A" with name
            // "Arch" is shown as "A — Arch".
            filterEntries.AddRange(
                _viewModel.DocumentSettings.GetDrawingCategories()
                    .Where(kvp => !string.IsNullOrEmpty(kvp.Key))
                    .Select(kvp => new KeyValuePair<string, string>(kvp.Key, kvp.Key + " — " + kvp.Value)));
            // The pairs are cast to object for the dropdown's data store. The key and text
            // bindings on ddTOCFilter read them back as pairs.
            ddTOCFilter.DataStore = filterEntries.Cast<object>();
        }

        /// <summary>
        /// Sets the closing flag, removes handlers, saves the window position and only then lets
        /// the base class close.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Set before DetachEvents, so any event raised during teardown meets the closing
            // guards.
            _isClosing = true;
            DetachEvents();
            // Stores the window position through Rhino's Eto extensions. OnLoadComplete restores
            // it when the dialog is next opened.
            Rhino.UI.EtoExtensions.SavePosition(this, null);
            base.OnClosing(e);
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            // The position is restored after the base load completes, when the window has its
            // final size.
            Rhino.UI.EtoExtensions.RestorePosition(this, null);
        }

        private void BtnDetailType_Click(object sender, EventArgs e)
        {
            // New rows get their current index as text, so with 3 rows the new one is "3". That
            // row is then selected and opened for editing in column 0.
            ObservableCollection<StringWrapper> dataStore = (ObservableCollection<StringWrapper>)grdDetailType.DataStore;
            dataStore.Add(new StringWrapper($"{dataStore.Count()}"));
            grdDetailType.SelectRow(dataStore.Count - 1);
            grdDetailType.BeginEdit(dataStore.Count - 1, 0);
        }

        private void BtnDrawingRegisterComment_Click(object sender, EventArgs e)
        {
            ObservableCollection<StringWrapper> dataStore = (ObservableCollection<StringWrapper>)grdDrawingRegisterComment.DataStore;
            dataStore.Add(new StringWrapper($"{dataStore.Count}"));
            grdDrawingRegisterComment.SelectRow(dataStore.Count - 1);
            grdDrawingRegisterComment.BeginEdit(dataStore.Count - 1, 0);
        }

        private void BtnAddDrawingCategory_Click(object sender, EventArgs e)
        {
            ObservableCollection<KVP> dataStore = (ObservableCollection<KVP>)grdDrawingCategories.DataStore;
            // New categories get their index as the code and an empty name. After adding to a list
            // of 3, Count-1 is 3, which is the new row that is selected and edited.
            dataStore.Add(new KVP($"{dataStore.Count}", ""));
            grdDrawingCategories.SelectRow(dataStore.Count - 1);
            grdDrawingCategories.BeginEdit(dataStore.Count - 1, 0);
        }

        private void BtnAddDocumentationPhases_Click(object sender, EventArgs e)
        {
            ObservableCollection<KVP> dataStore = (ObservableCollection<KVP>)grdDocumentationPhases.DataStore;
            // Works the same way as adding a drawing category: the index becomes the code, the
            // name is empty, and the new row opens for editing.
            dataStore.Add(new KVP($"{dataStore.Count}", ""));
            grdDocumentationPhases.SelectRow(dataStore.Count - 1);
            grdDocumentationPhases.BeginEdit(dataStore.Count - 1, 0);
        }

        /// <summary>
        /// Reevaluates visibility of each UI region based on the currently selected TemplateObjectCategory.
        /// </summary>
        private void UpdateUI()
        {
            // Returns when the dialog is closing, and before the layout has created its group
            // boxes.
            if (_isClosing) return;
            if (grpIdentity?.GroupBox == null) return; // Not yet initialized

            // Reset to all invisible
            grpIdentity.GroupBox.Visible = false;
            grpPaperSize.GroupBox.Visible = false;
            grpScale.GroupBox.Visible = false;
            grpTitleblockDefaults.GroupBox.Visible = false;
            grpScalebarPlaceholder.GroupBox.Visible = false;
            grpTOCPlaceholder.GroupBox.Visible = false;
            // Every group and the validation label are hidden first. With no block selected the
            // editor stays empty; otherwise only the groups the view model allows are shown again.
            lblBlockValidation.Visible = false;

            // No block selected → stay in the fully-reset state (nothing to edit)
            if (lbInstanceDefinitions.SelectedValue == null) return;

            // Group visibility comes entirely from the ViewModel.
            var visibility = _viewModel.GetVisibleGroups(eddTemplateObjectCategory.SelectedValue);

            // The category used here comes from the edit dropdown, not the list filter, so
            // changing the category before Apply shows the groups for the new category.
            grpIdentity.GroupBox.Visible = visibility.Identity;
            grpPaperSize.GroupBox.Visible = visibility.PaperSize;
            grpScale.GroupBox.Visible = visibility.Scale;
            grpTitleblockDefaults.GroupBox.Visible = visibility.TitleblockDefaults;
            grpScalebarPlaceholder.GroupBox.Visible = visibility.ScalebarPlaceholder;
            grpTOCPlaceholder.GroupBox.Visible = visibility.TOCPlaceholder;

            // Surface a mismatch between the block's content and its category.
            var selectedInstanceDefinition = (InstanceDefinition)lbInstanceDefinitions.SelectedValue;
            // A null result means there is no mismatch; it is shown as empty text and the label
            // stays hidden.
            string mismatch = _viewModel.GetBlockValidationMessage(selectedInstanceDefinition, eddTemplateObjectCategory.SelectedValue);
            lblBlockValidation.Text = mismatch ?? string.Empty;
            lblBlockValidation.Visible = !string.IsNullOrEmpty(mismatch);
        }

        /// <summary>
        /// A static field, so it is initialized before the first instance is built; the constructor
        /// uses it for section headings.
        /// </summary>
        static private Eto.Drawing.Font bold_font = new Eto.Drawing.Font(SystemFont.Bold);
    }
}
