/*
 * Edits title-block and project data for one or more Rhino layout pages in a single dialog. The
 * constructor copies each layout's revision register into a shared cache and records, for each
 * layout field, whether all selected layouts hold the same value. InitialiseUIData then fills each
 * control with either the shared value or a read-only VARIES placeholder. Double-clicking a
 * placeholder sets a matching override flag and unlocks the control. BtnApply_Click writes a field
 * to the layouts only when the values already matched or that flag is set. Revision rows are added
 * to or deleted from every cached register and the grid is rebuilt from them; Apply copies the
 * grid back, saves user data, resizes pages, queues updates and stores the document-wide project
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Collections;
using Eto.Forms;
using Eto.Drawing;
using System.Text.RegularExpressions;

namespace TELSAZO.Pack.UI
{
    /// <summary>
    /// Most handlers read aggregate_properties_are_equal, which the constructor fills before
    /// InitialiseUIData attaches any handler. No handler can therefore run against an unfilled map,
    /// and any new handler must also be attached only in AttachEventDelegates.
    /// </summary>
    class EtoLayoutEdit : Dialog
    {
        #region constructor

        /// <summary>
        /// Placeholder text shown in a read-only field whose value differs across the selected
        /// layouts. The double-click handlers write it back when an override is cancelled, so the
        /// field again stands for "leave each layout as it is".
        /// </summary>
        private string VARIES = SettingDefaults.VARIES;

        /// <summary>
        /// Used only to collect revision comments from every page view in the document, not just
        /// the selected layouts.
        /// </summary>
        RhinoDoc doc;
        /// <summary>
        /// The layouts being edited; BtnApply_Click writes to each of them and queues each one for
        /// update.
        /// </summary>
        RhinoPageView[] layouts;
        /// <summary>
        /// Always layouts[0]; its values populate a control whenever all layouts agree on that
        /// field, and it supplies the preselected key when a dropdown override is switched on.
        /// </summary>
        RhinoPageView primary_layout;
        /// <summary>
        /// These widths are static because C# field initialisers cannot read instance fields, and
        /// the control initialisers below use them.
        /// </summary>
        static int CTL_WIDTH_SMALL = 50;
        static int CTL_WIDTH_MEDIUM = 122;
        static int CTL_WIDTH_STANDARD = 200;
        static int CTL_WIDTH_WIDE = 250;

        /// <summary>
        /// Static, so every dialog instance shares it; the constructor clears it first so registers
        /// from an earlier dialog are never mixed in. Keys are each layout's active viewport ID and
        /// values are the live lists that add and delete work on. The static
        /// DeleteRevisionRow_Click reaches the registers only through this dictionary.
        /// </summary>
        static Dictionary<Guid, List<DrawingRevisionRow>> revision_row_cache = new Dictionary<Guid, List<DrawingRevisionRow>>();

        // Controls...
        Label lblProjectIdentifier = new Label { Text = Strings.ProjectIdentifier };
        /// <summary>
        /// Besides the ten-character limit, TbxProjectIdentifier_TextChanging rejects any proposed
        /// text that fails the tag character pattern.
        /// </summary>
        TextBox tbxProjectIdentifier = new TextBox { MaxLength = 10, Width = CTL_WIDTH_MEDIUM, ToolTip = Strings.ProjectIdentifierTip, PlaceholderText = Strings.ProjectIdentifierPlaceholder };

        Label lblPackContentType = new Label { Text = Strings.PackContentType };
        TextBox tbxPackContentType = new TextBox { MaxLength = 10, Width = CTL_WIDTH_MEDIUM, ToolTip = Strings.PackContentTypeTip };

        Label lblProjectName = new Label { Text = Strings.ProjectName };
        TextBox tbxProjectName = new TextBox { Width = CTL_WIDTH_WIDE, ToolTip = Strings.ProjectNameTip, PlaceholderText = Strings.ProjectNamePlaceholder };
        Label lblProjectClient = new Label { Text = Strings.Client };
        TextBox tbxProjectClient = new TextBox { Width = CTL_WIDTH_WIDE, ToolTip = Strings.ClientTip, PlaceholderText = Strings.ClientPlaceholder };

        Label lblProjectAddress = new Label { Text = Strings.ProjectAddress };
        TextBox tbxProjectAddress1 = new TextBox { Width = CTL_WIDTH_WIDE, ToolTip = Strings.ProjectAddressTip, PlaceholderText = Strings.Address1Placeholder };
        TextBox tbxProjectAddress2 = new TextBox { Width = CTL_WIDTH_WIDE, ToolTip = Strings.ProjectAddressTip, PlaceholderText = Strings.Address2Placeholder };

        Label lblClientAddress = new Label { Text = Strings.ClientAddress };
        TextBox tbxClientAddress1 = new TextBox { Width = CTL_WIDTH_WIDE, ToolTip = Strings.ClientAddressTip, PlaceholderText = Strings.Address1Placeholder };
        TextBox tbxClientAddress2 = new TextBox { Width = CTL_WIDTH_WIDE, ToolTip = Strings.ClientAddressTip, PlaceholderText = Strings.Address2Placeholder };

        Label lblAddressOverride = new Label { Text = Strings.AddressOverride };
        TextBox tbxAddressOverride = new TextBox { Width = CTL_WIDTH_WIDE };

        Label lblProjectTag = new Label { Text = Strings.ProjectTag };
        TextBox tbxProjectTag = new TextBox { Width = CTL_WIDTH_MEDIUM, ToolTip = Strings.PackageTagTip, PlaceholderText = Strings.ProjectTagPlaceholder };

        Label lblProjectCustom1 = new Label { Text = $"{Strings.Custom} 1" };
        /// <summary>
        /// The three project custom boxes live in pnlProjectCustomFields, which
        /// UpdateCustomFieldVisibility rebuilds, so only the template-enabled ones appear.
        /// </summary>
        TextBox tbxProjectCustom1 = new TextBox { Width = 167, MaxLength = 50 };

        Label lblProjectCustom2 = new Label { Text = $"{Strings.Custom} 2" };
        TextBox tbxProjectCustom2 = new TextBox { Width = 167, MaxLength = 50 };

        Label lblProjectCustom3 = new Label { Text = $"{Strings.Custom} 3" };
        TextBox tbxProjectCustom3 = new TextBox { Width = 167, MaxLength = 50 };

        /// <summary>
        /// Placeholder whose Content is replaced by UpdateCustomFieldVisibility; it is placed in
        /// the layout before it has any content.
        /// </summary>
        Panel pnlProjectCustomFields = new Panel();

        /// <summary>
        /// A single-layout or all-equal title is editable here; otherwise
        /// TbxDrawingTitle_MouseDoubleClick toggles it between VARIES and an empty editable box.
        /// </summary>
        TextBox tbxDrawingTitle = new TextBox { Width = CTL_WIDTH_WIDE, MaxLength = 200, PlaceholderText = Strings.DrawingTitlePlaceholder };
        /// <summary>
        /// Editing this text runs TbxPageName_TextChanged, which updates lblLayoutCategory after
        /// each change.
        /// </summary>
        TextBox tbxPageName = new TextBox { Width = CTL_WIDTH_MEDIUM, MaxLength = 20, PlaceholderText = Strings.PageNamePlaceholder };

        /// <summary>
        /// Assigned by BuildIdentityLayout, so the constructor must build the identity section
        /// before InitialiseUIData calls UpdateAECFieldVisibility, which reads it.
        /// </summary>
        DynamicLayout dlAECIdentity;
        /// <summary>
        /// All seven AEC boxes share the same pattern filter and are set to upper case in
        /// InitialiseUIData; MaxLength caps each code segment.
        /// </summary>
        TextBox tbxAECSite = new TextBox { MaxLength = 2, Width = CTL_WIDTH_SMALL, ToolTip = Strings.DrawingSiteCodeTip };
        TextBox tbxAECLocation = new TextBox { MaxLength = 2, Width = CTL_WIDTH_SMALL, ToolTip = Strings.DrawingLocationCodeTip };
        TextBox tbxAECType = new TextBox { MaxLength = 3, Width = CTL_WIDTH_SMALL, ToolTip = Strings.DrawingDocumentTypeTip };
        TextBox tbxAECDiscipline = new TextBox { MaxLength = 2, Width = CTL_WIDTH_SMALL, ToolTip = Strings.DrawingDisciplineTip };
        TextBox tbxAECSeries = new TextBox { MaxLength = 3, Width = CTL_WIDTH_SMALL, ToolTip = Strings.DrawingSeriesTip };
        TextBox tbxAECLevel = new TextBox { MaxLength = 3, Width = CTL_WIDTH_SMALL, ToolTip = Strings.DrawingLevelTip };
        TextBox tbxAECZone = new TextBox { MaxLength = 2, Width = CTL_WIDTH_SMALL, ToolTip = Strings.DrawingZoneTip };

        /// <summary>
        /// Has no fixed text; it shows the category found for the current page name, or VARIES when
        /// page names differ.
        /// </summary>
        Label lblLayoutCategory = new Label { ToolTip = Strings.LayoutCategoryTip };
        Label lblRevisionOverride = new Label { Text = Strings.RevisionOverride, ToolTip = Strings.RevisionOverrideTip };
        /// <summary>
        /// Holds the shared override text, or VARIES when layouts differ and no override is active.
        /// </summary>
        TextBox tbxRevisionOverride = new TextBox { Width = CTL_WIDTH_MEDIUM, MaxLength = 10, PlaceholderText = Strings.RevisionOverridePlaceholder };

        Label lblDrawingDrawn = new Label { Text = Strings.Drawn, ToolTip = Strings.DrawnByTip };
        /// <summary>
        /// These three initials boxes feed only new revision rows added with btnAddRevisionRow;
        /// they are not per-layout fields.
        /// </summary>
        TextBox tbxDrawingDrawn = new TextBox { Width = CTL_WIDTH_SMALL, MaxLength = 5, PlaceholderText = Strings.InitialPlaceholder };

        Label lblDrawingChecked = new Label { Text = Strings.Checked };
        TextBox tbxDrawingChecked = new TextBox { Width = CTL_WIDTH_SMALL, MaxLength = 5, PlaceholderText = Strings.InitialPlaceholder };

        Label lblDrawingApproved = new Label { Text = Strings.Approved };
        TextBox tbxDrawingApproved = new TextBox { Width = CTL_WIDTH_SMALL, MaxLength = 5, PlaceholderText = Strings.InitialPlaceholder };

        /// <summary>
        /// Becomes three-state with an indeterminate value when the layouts disagree on the print
        /// flag.
        /// </summary>
        CheckBox cbxInPack = new CheckBox { Text = Strings.IncludeInPack };
        Label lblNorthAngle = new Label { Text = Strings.NorthAngle };
        /// <summary>
        /// Accepts -360 to 360 degrees with three decimals; it is enabled only while cbxShowNorth
        /// is checked.
        /// </summary>
        NumericStepper nsNorthAngle = new NumericStepper { MaxValue = 360d, MinValue = -360d, ToolTip = Strings.DegreesToNorthTip, DecimalPlaces = 3 };
        CheckBox cbxShowNorth = new CheckBox { Text = Strings.ShowNorth };

        Label lblLayoutCustom1 = new Label { Text = $"{Strings.Custom} 1" };
        TextBox tbxLayoutCustom1 = new TextBox { Width = 167, MaxLength = 50 };

        Label lblLayoutCustom2 = new Label { Text = $"{Strings.Custom} 2" };
        TextBox tbxLayoutCustom2 = new TextBox { Width = 167, MaxLength = 50 };

        Label lblLayoutCustom3 = new Label { Text = $"{Strings.Custom} 3" };
        TextBox tbxLayoutCustom3 = new TextBox { Width = 167, MaxLength = 50 };

        Panel pnlLayoutCustomFields = new Panel();

        /// <summary>
        /// Fixed at 100 pixels high, with single selection. The grid shows rows produced by
        /// DrawingRevisionRow.CalculateEqualitySet from all cached registers. Each column's colour
        /// binding turns on that row's equality flag for the column, so values shared by all
        /// layouts show COLOUR_ACTIVE and the rest COLOUR_DISABLED.
        /// </summary>
        GridView grdDrawingRegister = new GridView
        {
            Size = new Size(-1, 100),
            AllowMultipleSelection = false,
            GridLines = GridLines.None,
            Enabled = true,
            Columns =
            {
                new GridColumn
                {
                    // The delete cell is bound to RowsAreEqual and runs the static
                    // DeleteRevisionRow_Click, which finds its row through the command's
                    // CellEventArgs parameter.
                    DataCell = new CustomDeleteCell(
                        Binding.Property<DrawingRevisionRow, bool>(m => m.RowsAreEqual),
                        Binding.Property<DrawingRevisionRow, Color>(m => m.RowsAreEqual ? SettingDefaults.COLOUR_ACTIVE : SettingDefaults.COLOUR_DISABLED),
                        CTL_WIDTH_MEDIUM,
                        new Command(DeleteRevisionRow_Click)),
                    Editable = false
                },
                new GridColumn
                {
                    DataCell = new CustomRevisionCell(
                        Binding.Property<DrawingRevisionRow, string>(m => m.InferredRevision),
                        Binding.Property<DrawingRevisionRow, bool>(m => m.RevisionAreEqual),
                        Binding.Property<DrawingRevisionRow, Color>(m => m.RevisionAreEqual ? SettingDefaults.COLOUR_ACTIVE : SettingDefaults.COLOUR_DISABLED),
                        5u, CTL_WIDTH_SMALL),
                    HeaderText = Strings.Revision,
                    Editable = true
                },
                new GridColumn
                {
                    DataCell = new GridDateTimeCell(
                        Binding.Property<DrawingRevisionRow, DateTime?>(m => m.InferredDate),
                        Binding.Property<DrawingRevisionRow, bool>(m => m.DateAreEqual),
                        Binding.Property<DrawingRevisionRow, Color>(m => m.DateAreEqual ? SettingDefaults.COLOUR_ACTIVE : SettingDefaults.COLOUR_DISABLED)),
                    HeaderText = Strings.Date,
                    Editable = true
                },
                new GridColumn
                {
                    DataCell = new CustomRevisionCell(
                        Binding.Property<DrawingRevisionRow, string>(m => m.InferredDrawn),
                        Binding.Property<DrawingRevisionRow, bool>(m => m.DrawnAreEqual),
                        Binding.Property<DrawingRevisionRow, Color>(m => m.DrawnAreEqual ? SettingDefaults.COLOUR_ACTIVE : SettingDefaults.COLOUR_DISABLED),
                        5u, CTL_WIDTH_SMALL),
                    HeaderText = Strings.Drawn,
                    Editable = true
                },
                new GridColumn
                {
                    DataCell = new CustomRevisionCell(
                        Binding.Property<DrawingRevisionRow, string>(m => m.InferredChecked),
                        Binding.Property<DrawingRevisionRow, bool>(m => m.CheckedAreEqual),
                        Binding.Property<DrawingRevisionRow, Color>(m => m.CheckedAreEqual ? SettingDefaults.COLOUR_ACTIVE : SettingDefaults.COLOUR_DISABLED),
                        5u, CTL_WIDTH_SMALL),
                    HeaderText = Strings.Checked,
                    Editable = true
                },
                new GridColumn
                {
                    DataCell = new CustomRevisionCell(
                        Binding.Property<DrawingRevisionRow, string>(m => m.InferredApproved),
                        Binding.Property<DrawingRevisionRow, bool>(m => m.ApprovedAreEqual),
                        Binding.Property<DrawingRevisionRow, Color>(m => m.ApprovedAreEqual ? SettingDefaults.COLOUR_ACTIVE : SettingDefaults.COLOUR_DISABLED),
                        5u, CTL_WIDTH_SMALL),
                    HeaderText = Strings.Approved,
                    Editable = true
                },
                new GridColumn
                {
                    DataCell = new CustomRevisionCell(
                        Binding.Property<DrawingRevisionRow, string>(m => m.InferredComment),
                        Binding.Property<DrawingRevisionRow, bool>(m => m.CommentAreEqual),
                        Binding.Property<DrawingRevisionRow, Color>(m => m.CommentAreEqual ? SettingDefaults.COLOUR_ACTIVE : SettingDefaults.COLOUR_DISABLED),
                        50u, CTL_WIDTH_STANDARD),
                    HeaderText = Strings.Comment,
                    Editable = true
                }
            }
        };

        Label lblStamp = new Label { Text = Strings.Stamp };
        DropDown ddStamp = new DropDown { Width = CTL_WIDTH_WIDE, ToolTip = Strings.StampTip };

        Label lblTitleBlockTemplate = new Label { Text = Strings.TitleblockTemplate };
        DropDown ddTitleBlockTemplate = new DropDown { Width = CTL_WIDTH_WIDE, ToolTip = Strings.TitleblockTemplateTip };

        Label lblProjectPhase = new Label { Text = Strings.ProjectPhase };
        /// <summary>
        /// Items are phase code/description pairs keyed by code; for example the pair ("A",
        /// "Concept") is listed as "A - Concept".
        /// </summary>
        DropDown ddProjectPhase = new DropDown { Width = CTL_WIDTH_WIDE, ItemKeyBinding = Binding.Property<KeyValuePair<string, string>, string>(r => r.Key), ItemTextBinding = Binding.Delegate<KeyValuePair<string, string>, string>(r => { return string.Format("{0} - {1}", r.Key, r.Value); }) };

        TextBox tbxLayoutTag = new TextBox { Width = CTL_WIDTH_MEDIUM, MaxLength = 10 };

        Button btnApply = new Button { Text = Strings.Apply };
        Button btnClose = new Button { Text = Strings.Close };

        /// <summary>
        /// Starts as AUTO_TAG, meaning "pick the next revision per layout"; the focus handlers
        /// clear it on entry and restore it when left blank.
        /// </summary>
        TextBox tbxRevisionCode = new TextBox { Text = SettingDefaults.AUTO_TAG, Width = CTL_WIDTH_MEDIUM };

        Label lblDrawingRegisterComment = new Label { Text = Strings.Comment, Width = CTL_WIDTH_WIDE };
        /// <summary>
        /// Its list is filled in InitialiseUIData, but free text can also be typed;
        /// ValidateRevision requires it to be non-blank.
        /// </summary>
        ComboBox cbxDrawingRegisterComment = new ComboBox();

        Label lblDrawingRegisterDate = new Label { Text = Strings.Date };
        /// <summary>
        /// Starts at the current time; BtnAddRevisionRow_Click keeps only the date part and resets
        /// the picker after each add.
        /// </summary>
        DateTimePicker dtpDrawingRegisterDate = new DateTimePicker { Value = DateTime.Now };

        Button btnAddRevisionRow = new Button { Text = Strings.AddRevisionRow };

        /// <summary>
        /// Fills the revision cache and the per-field equality map before building any layout,
        /// because InitialiseUIData and the handlers read both.
        /// </summary>
        public EtoLayoutEdit(RhinoDoc doc, RhinoPageView[] layouts)
        {
            // The cache is static, so it is emptied before this dialog's layouts are added.
            revision_row_cache.Clear();

            if(layouts == null ) Close();
            if(layouts.Length == 0 ) Close();

            this.doc = doc;
            // Values shown for all-equal fields come from this first layout.
            this.primary_layout = layouts[0];
            this.layouts = layouts;

            foreach (RhinoPageView layout in layouts)
            {
                // One cache entry per viewport ID; if two layouts reported the same ID, the later
                // one's register would replace the earlier one, and both layouts would then share
                // it on Apply.
                revision_row_cache[layout.ActiveViewportID] = layout.GetDrawingRevisionRegistry();
            }

            // Maps each layout field to whether all given layouts share its value; BtnApply_Click
            // and the double-click handlers read it for each field.
            aggregate_properties_are_equal = primary_layout.CompareTitleblockProperties(layouts);

            // The title tells the user whether one layout or several are being edited.
            Title = layouts.Length == 1 ? Strings.EditSingleLayout : Strings.EditMultipleLayouts;
            Padding = 5;
            Resizable = false;
            Icon = Resources.ResourceManager.appicon_eto;

            // Fixed 900-pixel width with automatic height; the dialog is not resizable, so the
            // Scrollable handles overflow.
            DynamicLayout layout_dl = new DynamicLayout { DefaultSpacing = new Size(5, 5), Padding = 5, Size = new Size(900, -1) };

            Scrollable scr = new Scrollable { Content = layout_dl };
            Content = scr;

            // Identity stuff
            {
                // Sections are stacked in a fixed order: identity, drawing control, revision
                // tracking, then project details that apply to all layouts.
                layout_dl.AddSeparateRow(new EtoLabelSeparator { Text = Strings.Identity });
                layout_dl.Add(this.BuildIdentityLayout());
            }
            {
                layout_dl.AddSeparateRow(new EtoLabelSeparator { Text = Strings.DrawingControl });
                layout_dl.Add(this.BuildDrawingControlLayout());
            }
            {
                layout_dl.AddSeparateRow(new EtoLabelSeparator { Text = Strings.Revision_Tracking });
                layout_dl.Add(this.BuildRevisionTrackingLayout());
            }
            {
                layout_dl.AddSeparateRow(new EtoLabelSeparator { Text = Strings.ProjectDetailsAllLayouts });
                layout_dl.Add(this.BuildProjectScopeLayout());
                layout_dl.Add(this.BuildProjectDetailsLayout());
            }
            {
                // The unnamed separator and the null cell between the buttons put Close on the
                // left and Apply on the right.
                layout_dl.AddSeparateRow(new EtoLabelSeparator { Text = "" });
                layout_dl.BeginVertical();
                layout_dl.AddSeparateRow(
                    btnClose,
                    null,
                    btnApply
                );
                layout_dl.EndBeginVertical();
            }

            // Keys are ID strings so that the SelectedKey assignments, which use Id.ToString(),
            // pick the matching definition.
            ddTitleBlockTemplate.ItemTextBinding = Binding.Property<InstanceDefinitionGeometry, string>(r => r.Name);
            ddTitleBlockTemplate.ItemKeyBinding = Binding.Property<InstanceDefinitionGeometry, string>(k => k.Id.ToString());

            ddStamp.ItemTextBinding = Binding.Property<InstanceDefinitionGeometry, string>(r => r.Name);
            ddStamp.ItemKeyBinding = Binding.Property<InstanceDefinitionGeometry, string>(k => k.Id.ToString());

            // Runs last because it fills controls created above and then attaches the event
            // handlers.
            InitialiseUIData();

        }

        #endregion

        /// <summary>
        /// Builds a two-column table. On the left is a stack of page number and category, the AEC
        /// code row, and title and tag. On the right is the layout custom-field panel. The trailing
        /// scaling null cells and empty ScaleHeight rows push the content to the top left.
        /// </summary>
        private TableLayout BuildIdentityLayout()
        {
            // Stores the AEC row in the field so its visibility can be switched later without
            // rebuilding the layout.
            dlAECIdentity = BuildAECIdentityLayout();

            DynamicLayout dlLayoutNumberColumn = new DynamicLayout { DefaultSpacing = new Size(5, 5) };
            dlLayoutNumberColumn.AddRow(new Label { Text = Strings.LayoutNumber }, new Label { Text = Strings.LayoutCategory }, null);
            dlLayoutNumberColumn.AddRow(tbxPageName, lblLayoutCategory, null);

            TableLayout tlTitleColumn = new TableLayout { Spacing = new Size(5, 5) };
            tlTitleColumn.Rows.Add(new TableRow(new TableCell(new Label { Text = Strings.LayoutTitle }, false), new TableCell(new Label { Text = Strings.LayoutTag }, false), new TableCell(null, true)));
            tlTitleColumn.Rows.Add(new TableRow(new TableCell(tbxDrawingTitle, false), new TableCell(tbxLayoutTag, false), new TableCell(null, true)));

            TableLayout identityStack = new TableLayout { Spacing = new Size(0, 5) };
            identityStack.Rows.Add(new TableRow(new TableCell(dlLayoutNumberColumn, false)));
            identityStack.Rows.Add(new TableRow(new TableCell(dlAECIdentity, false)));
            identityStack.Rows.Add(new TableRow(new TableCell(tlTitleColumn, false)));
            // An empty row with ScaleHeight takes up any spare height, so the three rows above
            // keep their natural size.
            identityStack.Rows.Add(new TableRow { ScaleHeight = true });

            TableLayout identityLayout = new TableLayout();
            identityLayout.Spacing = new Size(5, 5);
            identityLayout.Rows.Add(new TableRow(
                new TableCell(identityStack, true),
                new TableCell(new TableLayout
                {
                    Rows =
                    {
                        new TableRow(pnlLayoutCustomFields),
                        new TableRow{ ScaleHeight = true }
                    }
                }, false))
            );
            return identityLayout;
        }

        /// <summary>
        /// Two rows of seven cells, labels over their boxes in matching order; the trailing null
        /// cell absorbs extra width.
        /// </summary>
        private DynamicLayout BuildAECIdentityLayout()
        {
            DynamicLayout dlAECIdentity = new DynamicLayout { DefaultSpacing = new Size(5, 5) };

            dlAECIdentity.AddRow(
                new Label { Text = Strings.AECSiteLabel },
                new Label { Text = Strings.AECLocationLabel },
                new Label { Text = Strings.AECTypeLabel },
                new Label { Text = Strings.AECDisciplineLabel },
                new Label { Text = Strings.AECSeriesLabel },
                new Label { Text = Strings.AECLevelLabel },
                new Label { Text = Strings.AECZoneLabel },
                null
            );
            dlAECIdentity.AddRow(
                tbxAECSite,
                tbxAECLocation,
                tbxAECType,
                tbxAECDiscipline,
                tbxAECSeries,
                tbxAECLevel,
                tbxAECZone,
                null);
            return dlAECIdentity;
        }

        /// <summary>
        /// The label row has nulls in the third and fourth cells, so lblNorthAngle lines up with
        /// nsNorthAngle and the unlabelled cbxInPack.
        /// </summary>
        private DynamicLayout BuildDrawingControlLayout()
        {
            DynamicLayout dl = new DynamicLayout { DefaultSpacing = new Size(5, 5) };

            dl.AddRow(lblTitleBlockTemplate, lblStamp, null, null, lblNorthAngle, null);

            dl.AddRow(
                ddTitleBlockTemplate,
                ddStamp,
                cbxInPack,
                null,
                nsNorthAngle,
                cbxShowNorth
            );
            // The address override sits on its own row with a trailing null so the box keeps its
            // set width.
            dl.AddRow(lblAddressOverride, null);
            dl.AddRow(tbxAddressOverride, null);
            return dl;
        }

        /// <summary>
        /// Stacks the revision override box, the new-row entry controls and the register grid. The
        /// entry label row has eight cells to match the eight cells of the control row, so each
        /// label sits above its control and the Add button ends the row.
        /// </summary>
        private TableLayout BuildRevisionTrackingLayout()
        {
            DynamicLayout dlRevisions = new DynamicLayout { DefaultSpacing = new Size(5, 5) };

            dlRevisions.AddRow(lblRevisionOverride, null);
            dlRevisions.AddRow(tbxRevisionOverride, null);

            dlRevisions.AddRow(new Label { Text = Strings.Revision }, lblDrawingRegisterDate, lblDrawingDrawn, lblDrawingChecked, lblDrawingApproved, lblDrawingRegisterComment, null, null);
            dlRevisions.AddRow(
                   tbxRevisionCode,
                   dtpDrawingRegisterDate,
                   tbxDrawingDrawn,
                   tbxDrawingChecked,
                   tbxDrawingApproved,
                   cbxDrawingRegisterComment,
                   null,
                   btnAddRevisionRow
               );

            TableLayout dlMain = new TableLayout();
            dlMain.Spacing = new Size(5, 5);
            dlMain.Rows.Add(new TableRow(new TableCell(dlRevisions, true)));
            dlMain.Rows.Add(new TableRow(new TableCell(grdDrawingRegister, true)));
            return dlMain;
        }

        /// <summary>
        /// The third label is created inline rather than using lblProjectPhase, so that field label
        /// is not placed here.
        /// </summary>
        private DynamicLayout BuildProjectScopeLayout()
        {
            DynamicLayout projectScopeLayout = new DynamicLayout { DefaultSpacing = new Size(5, 5) };
            projectScopeLayout.AddRow(lblProjectIdentifier, lblProjectTag, new Label { Text = Strings.ProjectPhase }, lblPackContentType, null, null);
            projectScopeLayout.AddRow(
                tbxProjectIdentifier,
                tbxProjectTag,
                ddProjectPhase,
                tbxPackContentType,
                null,
                null);
            return projectScopeLayout;
        }

        /// <summary>
        /// Lays project and client name and address boxes in two columns, with the project
        /// custom-field panel on the right.
        /// </summary>
        private TableLayout BuildProjectDetailsLayout()
        {
            TableLayout dlProjectAddress = new TableLayout { Spacing = new Size(5, 5) };
            dlProjectAddress.Rows.Add(new TableRow(new TableCell(lblProjectName, false), new TableCell(lblProjectClient, false), new TableCell(null, true)));
            dlProjectAddress.Rows.Add(new TableRow(new TableCell(tbxProjectName, false), new TableCell(tbxProjectClient, false), new TableCell(null, true)));

            dlProjectAddress.Rows.Add(new TableRow(new TableCell(lblProjectAddress, false), new TableCell(lblClientAddress, false), new TableCell(null, true)));
            dlProjectAddress.Rows.Add(new TableRow(new TableCell(tbxProjectAddress1, false), new TableCell(tbxClientAddress1, false), new TableCell(null, true)));
            dlProjectAddress.Rows.Add(new TableRow(new TableCell(tbxProjectAddress2, false), new TableCell(tbxClientAddress2, false), new TableCell(null, true)));
            // Spare height goes to this empty row, keeping the address rows together at the top.
            dlProjectAddress.Rows.Add(new TableRow { ScaleHeight = true });

            TableLayout stack = new TableLayout();
            stack.Spacing = new Size(5, 5);
            stack.Rows.Add(new TableRow(
                new TableCell(dlProjectAddress, true),
                new TableCell(new TableLayout
                {
                    Rows =
                    {
                        new TableRow(pnlProjectCustomFields),
                        new TableRow{ ScaleHeight = true }
                    }
                }, false))
            );
            return stack;
        }

        /// <summary>
        /// Removing a handler that is not subscribed does nothing in C#, so this can run before any
        /// handler has been attached.
        /// </summary>
        private void DetachEventDelegates()
        {
            // Covers every subscription made in AttachEventDelegates; a handler added there
            // without a matching removal here would be subscribed twice after a second attach.
            cbxShowNorth.CheckedChanged -= CbxShowNorth_CheckedChanged;
            nsNorthAngle.MouseDoubleClick -= NsNorthAngle_MouseDoubleClick;
            tbxPageName.MouseDoubleClick -= TbxPageName_MouseDoubleClick;
            tbxPageName.TextChanged -= TbxPageName_TextChanged;
            tbxDrawingTitle.MouseDoubleClick -= TbxDrawingTitle_MouseDoubleClick;
            ddStamp.MouseDoubleClick -= DdStamp_MouseDoubleClick;
            ddTitleBlockTemplate.SelectedIndexChanged -= DdTitleBlockTemplate_SelectedIndexChanged;
            ddTitleBlockTemplate.MouseDoubleClick -= DdTitleBlock_MouseDoubleClick;
            tbxRevisionOverride.MouseDoubleClick -= TbxRevisionOverride_MouseDoubleClick;
            btnApply.Click -= BtnApply_Click;
            btnClose.Click -= BtnClose_Click;
            tbxRevisionCode.GotFocus -= TbxRevisionCode_GotFocus;
            tbxRevisionCode.LostFocus -= TbxRevisionCode_LostFocus;
            btnAddRevisionRow.Click -= BtnAddRevisionRow_Click;
            tbxAddressOverride.MouseDoubleClick -= TbxAddressOverride_MouseDoubleClick;
            tbxProjectTag.TextChanging -= TbxProjectTag_TextChanging;
            tbxLayoutTag.MouseDoubleClick -= tbxLayoutTag_MouseDoubleClick;
        tbxPackContentType.TextChanging -= TbxPackContentType_TextChanging;
            tbxProjectIdentifier.TextChanging -= TbxProjectIdentifier_TextChanging;
            tbxAECSite.TextChanging -= LimitToAlphaNumeric_TextChanging;
            tbxAECSite.MouseDoubleClick -= TbxAECSite_MouseDoubleClick;
            tbxAECLocation.TextChanging -= LimitToAlphaNumeric_TextChanging;
            tbxAECLocation.MouseDoubleClick -= TbxAECLocation_MouseDoubleClick;
            tbxAECType.TextChanging -= LimitToAlphaNumeric_TextChanging;
            tbxAECType.MouseDoubleClick -= TbxAECType_MouseDoubleClick;
            tbxAECDiscipline.TextChanging -= LimitToAlphaNumeric_TextChanging;
            tbxAECDiscipline.MouseDoubleClick -= TbxAECDiscipline_MouseDoubleClick;
            tbxAECZone.TextChanging -= LimitToAlphaNumeric_TextChanging;
            tbxAECZone.MouseDoubleClick -= TbxAECZone_MouseDoubleClick;
            tbxAECSeries.TextChanging -= LimitToAlphaNumeric_TextChanging;
            tbxAECSeries.MouseDoubleClick -= TbxAECSeries_MouseDoubleClick;
            tbxAECLevel.TextChanging -= LimitToAlphaNumeric_TextChanging;
            tbxAECLevel.MouseDoubleClick -= TbxAECLevel_MouseDoubleClick;
            tbxLayoutCustom1.MouseDoubleClick -= TbxLayoutCustom1_MouseDoubleClick;
            tbxLayoutCustom2.MouseDoubleClick -= TbxLayoutCustom2_MouseDoubleClick;
            tbxLayoutCustom3.MouseDoubleClick -= TbxLayoutCustom3_MouseDoubleClick;

        }

        /// <summary>
        /// Detaching first means each handler is subscribed exactly once, even if this method runs
        /// more than once.
        /// </summary>
        private void AttachEventDelegates()
        {

            DetachEventDelegates();

            cbxShowNorth.CheckedChanged += CbxShowNorth_CheckedChanged;
            nsNorthAngle.MouseDoubleClick += NsNorthAngle_MouseDoubleClick;
            tbxPageName.MouseDoubleClick += TbxPageName_MouseDoubleClick;
            tbxPageName.TextChanged += TbxPageName_TextChanged;
            tbxDrawingTitle.MouseDoubleClick += TbxDrawingTitle_MouseDoubleClick;
            ddStamp.MouseDoubleClick += DdStamp_MouseDoubleClick;
            ddTitleBlockTemplate.SelectedIndexChanged += DdTitleBlockTemplate_SelectedIndexChanged;
            ddTitleBlockTemplate.MouseDoubleClick += DdTitleBlock_MouseDoubleClick;
            tbxRevisionOverride.MouseDoubleClick += TbxRevisionOverride_MouseDoubleClick;
            btnApply.Click += BtnApply_Click;
            btnClose.Click += BtnClose_Click;
            tbxRevisionCode.GotFocus += TbxRevisionCode_GotFocus;
            tbxRevisionCode.LostFocus += TbxRevisionCode_LostFocus;
            btnAddRevisionRow.Click += BtnAddRevisionRow_Click;
            tbxAddressOverride.MouseDoubleClick += TbxAddressOverride_MouseDoubleClick;
            tbxProjectTag.TextChanging += TbxProjectTag_TextChanging;
            tbxLayoutTag.MouseDoubleClick += tbxLayoutTag_MouseDoubleClick;
            tbxPackContentType.TextChanging += TbxPackContentType_TextChanging;
            tbxProjectIdentifier.TextChanging += TbxProjectIdentifier_TextChanging;
            tbxAECSite.TextChanging += LimitToAlphaNumeric_TextChanging;
            tbxAECSite.MouseDoubleClick += TbxAECSite_MouseDoubleClick;
            tbxAECLocation.TextChanging += LimitToAlphaNumeric_TextChanging;
            tbxAECLocation.MouseDoubleClick += TbxAECLocation_MouseDoubleClick;
            tbxAECType.TextChanging += LimitToAlphaNumeric_TextChanging;
            tbxAECType.MouseDoubleClick += TbxAECType_MouseDoubleClick;
            tbxAECDiscipline.TextChanging += LimitToAlphaNumeric_TextChanging;
            tbxAECDiscipline.MouseDoubleClick += TbxAECDiscipline_MouseDoubleClick;
            tbxAECZone.TextChanging += LimitToAlphaNumeric_TextChanging;
            tbxAECZone.MouseDoubleClick += TbxAECZone_MouseDoubleClick;
            tbxAECSeries.TextChanging += LimitToAlphaNumeric_TextChanging;
            tbxAECSeries.MouseDoubleClick += TbxAECSeries_MouseDoubleClick;
            tbxAECLevel.TextChanging += LimitToAlphaNumeric_TextChanging;
            tbxAECLevel.MouseDoubleClick += TbxAECLevel_MouseDoubleClick;
            tbxLayoutCustom1.MouseDoubleClick += TbxLayoutCustom1_MouseDoubleClick;
            tbxLayoutCustom2.MouseDoubleClick += TbxLayoutCustom2_MouseDoubleClick;
            tbxLayoutCustom3.MouseDoubleClick += TbxLayoutCustom3_MouseDoubleClick;
        }

        /// <summary>
        /// The AEC code row is shown only when the document's drawing identification mode is the
        /// AEC standard; the boxes keep their values while hidden.
        /// </summary>
        private void UpdateAECFieldVisibility()
        {
            dlAECIdentity.Visible = ValreLixPlugIn.Instance.DocumentSettings.GetDrawingIdentificationMode() == DrawingIdentificationMode.AECStandard;
        }

        /// <summary>
        /// Labels are set before the stacks are built so the rebuilt panels show the template's
        /// current captions.
        /// </summary>
        private void UpdateCustomFieldVisibility()
        {
            ArchivableDictionary settings = ValreLixPlugIn.Instance.DocumentSettings;

            // Layout-scope fields — labels and visibility from template
            lblLayoutCustom1.Text = settings.GetTemplateLayoutCustom1Label();
            lblLayoutCustom2.Text = settings.GetTemplateLayoutCustom2Label();
            lblLayoutCustom3.Text = settings.GetTemplateLayoutCustom3Label();

            pnlLayoutCustomFields.Content = BuildCustomFieldStack(
                settings.GetTemplateLayoutCustom1Show(), lblLayoutCustom1, tbxLayoutCustom1,
                settings.GetTemplateLayoutCustom2Show(), lblLayoutCustom2, tbxLayoutCustom2,
                settings.GetTemplateLayoutCustom3Show(), lblLayoutCustom3, tbxLayoutCustom3);

            // Project-scope fields — labels and visibility from template
            lblProjectCustom1.Text = settings.GetTemplateProjectCustom1Label();
            lblProjectCustom2.Text = settings.GetTemplateProjectCustom2Label();
            lblProjectCustom3.Text = settings.GetTemplateProjectCustom3Label();

            pnlProjectCustomFields.Content = BuildCustomFieldStack(
                settings.GetTemplateProjectCustom1Show(), lblProjectCustom1, tbxProjectCustom1,
                settings.GetTemplateProjectCustom2Show(), lblProjectCustom2, tbxProjectCustom2,
                settings.GetTemplateProjectCustom3Show(), lblProjectCustom3, tbxProjectCustom3);
        }

        /// <summary>
        /// Adds a label row and a box row for each shown field. For example, show1 false, show2
        /// true and show3 true give lbl2, tbx2, lbl3 and tbx3.
        /// </summary>
        private static Control BuildCustomFieldStack(
            bool show1, Label lbl1, TextBox tbx1,
            bool show2, Label lbl2, TextBox tbx2,
            bool show3, Label lbl3, TextBox tbx3)
        {
            DynamicLayout dl = new DynamicLayout { DefaultSpacing = new Size(5, 5) };
            if (show1) { dl.AddRow(lbl1); dl.AddRow(tbx1); }
            if (show2) { dl.AddRow(lbl2); dl.AddRow(tbx2); }
            if (show3) { dl.AddRow(lbl3); dl.AddRow(tbx3); }
            // The trailing empty row keeps the shown fields at the top of the panel.
            dl.AddRow(null);
            return dl;
        }

        #region events

        /// <summary>
        /// Does nothing when all layouts share the level, because the box is already editable.
        /// Otherwise the first double-click unlocks and clears the box and sets override_aec_level,
        /// so Apply writes the typed level to every layout. A second double-click returns it to
        /// VARIES and clears the flag, so each layout keeps its own level.
        /// </summary>
        private void TbxAECLevel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECLevel]) return;

            if (tbxAECLevel.ReadOnly)
            {
                // BtnApply_Click reads this flag to decide whether to write the level when layouts
                // differ.
                override_aec_level = true;

                tbxAECLevel.ReadOnly = false;
                tbxAECLevel.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECLevel.Text = string.Empty;

                return;
            }

            override_aec_level = false;

            tbxAECLevel.ReadOnly = true;
            tbxAECLevel.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            tbxAECLevel.Text = VARIES;
        }

        /// <summary>
        /// Same toggle as the level field, driving override_aec_zone.
        /// </summary>
        private void TbxAECZone_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECZone]) return;
            if (tbxAECZone.ReadOnly)
            {
                override_aec_zone = true;

                tbxAECZone.ReadOnly = false;
                tbxAECZone.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECZone.Text = string.Empty;

                return;
            }

            override_aec_zone = false;

            tbxAECZone.ReadOnly = true;
            tbxAECZone.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            tbxAECZone.Text = VARIES;
        }

        /// <summary>
        /// Same toggle, driving override_aec_discipline.
        /// </summary>
        private void TbxAECDiscipline_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECDiscipline]) return;
            if (tbxAECDiscipline.ReadOnly)
            {
                override_aec_discipline = true;

                tbxAECDiscipline.ReadOnly = false;
                tbxAECDiscipline.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECDiscipline.Text = string.Empty;

                return;
            }

            override_aec_discipline = false;

            tbxAECDiscipline.ReadOnly = true;
            tbxAECDiscipline.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            tbxAECDiscipline.Text = VARIES;
        }

        /// <summary>
        /// Same toggle, driving override_aec_type.
        /// </summary>
        private void TbxAECType_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECType]) return;
            if (tbxAECType.ReadOnly)
            {
                override_aec_type = true;

                tbxAECType.ReadOnly = false;
                tbxAECType.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECType.Text = string.Empty;

                return;
            }

            override_aec_type = false;

            tbxAECType.ReadOnly = true;
            tbxAECType.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            tbxAECType.Text = VARIES;
        }

        /// <summary>
        /// Same toggle, driving override_aec_location.
        /// </summary>
        private void TbxAECLocation_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECLocation]) return;
            if (tbxAECLocation.ReadOnly)
            {
                override_aec_location = true;

                tbxAECLocation.ReadOnly = false;
                tbxAECLocation.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECLocation.Text = string.Empty;

                return;
            }

            override_aec_location = false;

            tbxAECLocation.ReadOnly = true;
            tbxAECLocation.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            tbxAECLocation.Text = VARIES;
        }

        /// <summary>
        /// Same toggle, driving override_aec_series.
        /// </summary>
        private void TbxAECSeries_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECSeries]) return;
            if (tbxAECSeries.ReadOnly)
            {
                override_aec_series = true;

                tbxAECSeries.ReadOnly = false;
                tbxAECSeries.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECSeries.Text = string.Empty;

                return;
            }

            override_aec_series = false;

            tbxAECSeries.ReadOnly = true;
            tbxAECSeries.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            tbxAECSeries.Text = VARIES;

        }

        /// <summary>
        /// Same toggle, driving override_aec_site.
        /// </summary>
        private void TbxAECSite_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECSite]) return;

            if (tbxAECSite.ReadOnly)
            {
                override_aec_site = true;

                tbxAECSite.ReadOnly = false;
                tbxAECSite.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECSite.Text = string.Empty;

                return;
            }

            override_aec_site = false;

            tbxAECSite.ReadOnly = true;
            tbxAECSite.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            tbxAECSite.Text = VARIES;
        }

        /// <summary>
        /// Same toggle written with if/else instead of an early return, driving
        /// override_layout_custom_1.
        /// </summary>
        private void TbxLayoutCustom1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.LayoutCustom1]) return;
            if (tbxLayoutCustom1.ReadOnly)
            {
                override_layout_custom_1 = true;
                tbxLayoutCustom1.ReadOnly = false;
                tbxLayoutCustom1.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxLayoutCustom1.Text = string.Empty;
            }
            else
            {
                override_layout_custom_1 = false;
                tbxLayoutCustom1.ReadOnly = true;
                tbxLayoutCustom1.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxLayoutCustom1.Text = VARIES;
            }
        }

        /// <summary>
        /// Same toggle, driving override_layout_custom_2.
        /// </summary>
        private void TbxLayoutCustom2_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.LayoutCustom2]) return;
            if (tbxLayoutCustom2.ReadOnly)
            {
                override_layout_custom_2 = true;
                tbxLayoutCustom2.ReadOnly = false;
                tbxLayoutCustom2.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxLayoutCustom2.Text = string.Empty;
            }
            else
            {
                override_layout_custom_2 = false;
                tbxLayoutCustom2.ReadOnly = true;
                tbxLayoutCustom2.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxLayoutCustom2.Text = VARIES;
            }
        }

        /// <summary>
        /// Same toggle, driving override_layout_custom_3.
        /// </summary>
        private void TbxLayoutCustom3_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.LayoutCustom3]) return;
            if (tbxLayoutCustom3.ReadOnly)
            {
                override_layout_custom_3 = true;
                tbxLayoutCustom3.ReadOnly = false;
                tbxLayoutCustom3.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxLayoutCustom3.Text = string.Empty;
            }
            else
            {
                override_layout_custom_3 = false;
                tbxLayoutCustom3.ReadOnly = true;
                tbxLayoutCustom3.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxLayoutCustom3.Text = VARIES;
            }
        }


        /// <summary>
        /// Tests the whole proposed text, not just the typed character, so a paste containing any
        /// character outside the pattern is refused and the box keeps its previous text.
        /// </summary>
        private void LimitToAlphaNumeric_TextChanging(object sender, TextChangingEventArgs e)
        {
            e.Cancel = !Regex.IsMatch(e.NewText, SettingDefaults.REGEX_TAG_CHARACTER_PATTERN);
        }
        
        /// <summary>
        /// Uses the same tag pattern as the AEC boxes, applied to the project identifier.
        /// </summary>
        private void TbxProjectIdentifier_TextChanging(object sender, TextChangingEventArgs e)
        {
            e.Cancel = !Regex.IsMatch(e.NewText, SettingDefaults.REGEX_TAG_CHARACTER_PATTERN);
        }

        /// <summary>
        /// Uses the same tag pattern, applied to the project tag.
        /// </summary>
        private void TbxProjectTag_TextChanging(object sender, TextChangingEventArgs e)
        {
            e.Cancel = !Regex.IsMatch(e.NewText, SettingDefaults.REGEX_TAG_CHARACTER_PATTERN);
        }

        /// <summary>
        /// Uses the same tag pattern, applied to the pack content type.
        /// </summary>
        private void TbxPackContentType_TextChanging(object sender, TextChangingEventArgs e)
        {
            e.Cancel = !Regex.IsMatch(e.NewText, SettingDefaults.REGEX_TAG_CHARACTER_PATTERN);
        }

        /// <summary>
        /// Looks the category up again after each page-name edit; when no category matches,
        /// FindDrawingCategory is given Strings.UnknownCategory as the fallback text.
        /// </summary>
        private void TbxPageName_TextChanged(object sender, EventArgs e)
        {
            var tbx = sender as TextBox;

            lblLayoutCategory.Text = ValreLixPlugIn.Instance.DocumentSettings.FindDrawingCategory(tbx.Text, Strings.UnknownCategory);
        }

        /// <summary>
        /// Toggles the title block dropdown between one placeholder item and the full template
        /// list. Does nothing when all layouts already share a template.
        /// </summary>
        private void DdTitleBlock_MouseDoubleClick(object sender, MouseEventArgs e)
        {

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.TitleblockArchiveInstanceDefinitionId]) return;

            var current_selected_titleblock_archive_instance_template = ddTitleBlockTemplate.SelectedValue as InstanceDefinitionGeometry;

            // The placeholder item is named with the lower-cased Strings.Varies, so matching that
            // name means the dropdown is still in placeholder state.
            if (current_selected_titleblock_archive_instance_template.Name == Strings.Varies.ToLower())
            {
                override_sheet_template = true;

                ddTitleBlockTemplate.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;

                // Loads the full template list, preselects the primary layout's template and
                // restores the plain name display replaced by the placeholder binding.
                var all_templates = ValreLixPlugIn.Instance.TemplateFileCache.GetTitleblockInstanceDefinitions(true);
                ddTitleBlockTemplate.DataStore = new List<InstanceDefinitionGeometry>(all_templates);
                ddTitleBlockTemplate.SelectedKey = primary_layout.GetTitleblockArchiveInstanceDefinition().Id.ToString();
                ddTitleBlockTemplate.ItemTextBinding = Binding.Property<InstanceDefinitionGeometry, string>(r => r.Name);
            }
            else
            {
                override_sheet_template = false;

                ddTitleBlockTemplate.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                // Back to a single placeholder item shown in parentheses; for a name x it reads
                // "(x)".
                ddTitleBlockTemplate.DataStore = new List<InstanceDefinitionGeometry> { new InstanceDefinitionGeometry { Name = Strings.Varies.ToLower() } };
                ddTitleBlockTemplate.ItemTextBinding = Binding.Delegate<InstanceDefinitionGeometry, string>(r => string.Format("({0})", r.Name));
                ddTitleBlockTemplate.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Works like the title block toggle, but the full list gets a "no stamp" entry first so a
        /// layout's stamp can be cleared.
        /// </summary>
        private void DdStamp_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.StampArchiveInstanceDefinitionId]) return;

            var current_selected_stamp_archive_instance_template = ddStamp.SelectedValue as InstanceDefinitionGeometry;

            if (current_selected_stamp_archive_instance_template.Name == Strings.Varies.ToLower())
            {
                List<InstanceDefinitionGeometry> stamp_instance_definitions = new List<InstanceDefinitionGeometry>(ValreLixPlugIn.Instance.TemplateFileCache.GetStampInstanceDefinitions(true));
                // The inserted entry has only a name, so choosing it writes that entry's Id as the
                // stamp definition ID.
                stamp_instance_definitions.Insert(0, new InstanceDefinitionGeometry { Name = Strings.NoStamp }); // Allow no stamp to be selected.

                override_stamp_id = true;
                ddStamp.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                ddStamp.DataStore = stamp_instance_definitions;
                ddStamp.SelectedKey = primary_layout.GetStampArchiveInstanceDefinition().Id.ToString();
                ddStamp.ItemTextBinding = Binding.Property<InstanceDefinitionGeometry, string>(r => r.Name);
            }
            else
            {
                override_stamp_id = false;
                ddStamp.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                ddStamp.DataStore = new List<InstanceDefinitionGeometry> { new InstanceDefinitionGeometry { Name = Strings.Varies.ToLower() } };
                ddStamp.ItemTextBinding = Binding.Delegate<InstanceDefinitionGeometry, string>(r => string.Format("({0})", r.Name));
                ddStamp.SelectedIndex = 0;
            }

        }


        /// <summary>
        /// Same toggle as the AEC fields, driving override_sheet_tag for the layout tag box.
        /// </summary>
        private void tbxLayoutTag_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.Tag]) return;
            if (tbxLayoutTag.ReadOnly)
            {
                override_sheet_tag = true;

                tbxLayoutTag.ReadOnly = false;
                tbxLayoutTag.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxLayoutTag.Text = string.Empty;

                return;
            }

            override_sheet_tag = false;

            tbxLayoutTag.ReadOnly = true;
            tbxLayoutTag.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            tbxLayoutTag.Text = VARIES;
        }

        /// <summary>
        /// Same toggle, driving override_address_override.
        /// </summary>
        private void TbxAddressOverride_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AddressOverride]) return;
            if (tbxAddressOverride.ReadOnly)
            {
                override_address_override = true;

                tbxAddressOverride.ReadOnly = false;
                tbxAddressOverride.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAddressOverride.Text = string.Empty;

                return;
            }

            override_address_override = false;

            tbxAddressOverride.ReadOnly = true;
            tbxAddressOverride.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            tbxAddressOverride.Text = VARIES;
        }

        /// <summary>
        /// Closes without writing anything; edits to the cached revision registers stay only in the
        /// static cache until the next dialog clears it.
        /// </summary>
        private void BtnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes to each layout every field whose values were equal or whose override flag is set.
        /// It then merges the grid's revision rows into each layout's cached register, saves user
        /// data, matches page size to the title block and queues the layouts for update. Finally it
        /// stores the project-wide settings and closes.
        /// </summary>
        private void BtnApply_Click(object sender, EventArgs e)
        {
            // Snapshot of the grid rows in display order; the register merge below indexes into it
            // by position.
            var applied_revision_rows = new List<DrawingRevisionRow>();

            foreach (DrawingRevisionRow row in grdDrawingRegister.DataStore)
            {
                applied_revision_rows.Add(row);
            }

            foreach (RhinoPageView p in layouts)
            {
                ArchivableDictionary page_data = p.GetPageViewUserData();

                // Each field follows the same rule: write when all layouts already agreed, because
                // the box was editable, or when the user switched on that field's override.
                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.PageName] || override_sheet_number)
                    p.PageName = tbxPageName.Text;

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.DrawingTitle] || override_sheet_name)
                    page_data.SetName(tbxDrawingTitle.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.Tag] || override_sheet_tag)
                    page_data.SetTag(tbxLayoutTag.Text);

                // When layouts differ the box starts indeterminate, so the print flag is written
                // only after the user clicks it to a definite state.
                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.Print] || cbxInPack.Checked.HasValue)
                    page_data.SetPrint(cbxInPack.Checked.Value);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.NorthAngle] || override_north_angle)
                    page_data.SetNorthAngle(nsNorthAngle.Value);

                // Follows the same indeterminate rule as the print flag.
                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.ShowNorth] || cbxShowNorth.Checked.HasValue)
                    page_data.SetShowNorth(cbxShowNorth.Checked.Value);

                // Writes only when the dropdown has a selected definition; while the placeholder
                // list is showing, neither the equality entry nor the override is true, so this
                // branch is skipped.
                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.StampArchiveInstanceDefinitionId] || override_stamp_id)
                {
                    if (ddStamp.SelectedValue as InstanceDefinitionGeometry != null)
                    {
                        page_data.SetStampArchiveInstanceDefinitionId((ddStamp.SelectedValue as InstanceDefinitionGeometry).Id);
                    }
                }

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.TitleblockArchiveInstanceDefinitionId] || override_sheet_template)
                {
                    if (ddTitleBlockTemplate.SelectedValue as InstanceDefinitionGeometry != null)
                    {
                        page_data.SetTitleblockArchiveInstanceDefinitionId((ddTitleBlockTemplate.SelectedValue as InstanceDefinitionGeometry).Id);
                    }
                }

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.RevisionOverride] || override_revision_override)
                    page_data.SetRevisionOverride(tbxRevisionOverride.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AddressOverride] || override_address_override)
                    page_data.SetAddressOverride(tbxAddressOverride.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECSite] || override_aec_site)
                    page_data.SetAECSite(tbxAECSite.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECLocation] || override_aec_location)
                    page_data.SetAECLocation(tbxAECLocation.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECType] || override_aec_type)
                    page_data.SetAECType(tbxAECType.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECDiscipline] || override_aec_discipline)
                    page_data.SetAECDiscipline(tbxAECDiscipline.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECSeries] || override_aec_series)
                    page_data.SetAECSeries(tbxAECSeries.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECLevel] || override_aec_level)
                    page_data.SetAECLevel(tbxAECLevel.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECZone] || override_aec_zone)
                    page_data.SetAECZone(tbxAECZone.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.LayoutCustom1] || override_layout_custom_1)
                    page_data.SetLayoutCustom1(tbxLayoutCustom1.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.LayoutCustom2] || override_layout_custom_2)
                    page_data.SetLayoutCustom2(tbxLayoutCustom2.Text);

                if (aggregate_properties_are_equal[RhinoPageViewObjectFields.LayoutCustom3] || override_layout_custom_3)
                    page_data.SetLayoutCustom3(tbxLayoutCustom3.Text);

                // Merges by position: grid row i updates register row i. For example, with grid
                // rows G0 to G2 and a register of two rows, rows 0 and 1 take values from G0 and
                // G1. Only columns flagged equal are copied, so a value that differs in one layout
                // survives. The grid must hold at least as many rows as each register.
                var registry = revision_row_cache[p.ActiveViewportID];
                for (int i = 0; i < registry.Count; i++)
                {
                    DrawingRevisionRow ref_row = registry[i];
                    DrawingRevisionRow mod_row = applied_revision_rows[i];

                    if (mod_row.ApprovedAreEqual) ref_row.Approved = mod_row.Approved;
                    if (mod_row.CheckedAreEqual) ref_row.Checked = mod_row.Checked;
                    if (mod_row.CommentAreEqual) ref_row.Comment = mod_row.Comment;
                    if (mod_row.DateAreEqual) ref_row.Date = mod_row.Date;
                    if (mod_row.DrawnAreEqual) ref_row.Drawn = mod_row.Drawn;
                    if (mod_row.RevisionAreEqual) ref_row.Revision = mod_row.Revision;

                    // Clears the row's equality state once its values are merged.
                    ref_row.ResetPropertyEquality();
                }

                // The register goes into page_data before SetPageViewUserData, so it is saved in
                // the same call as the other fields.
                page_data.SetDrawingRevisionRegistry(registry.ToArray());

                // Update the registry and other options.
                p.SetPageViewUserData(page_data);

                // Item1 is the title block paper width and Item2 its height; each is assigned only
                // when it differs from the page's current size.
                var titleblockPaperSize = p.GetTitleblockPaperSize();
                if (titleblockPaperSize.Item1 != p.PageWidth)
                    p.PageWidth = titleblockPaperSize.Item1;
                if (titleblockPaperSize.Item2 != p.PageHeight)
                    p.PageHeight = titleblockPaperSize.Item2;
            }

            // Enqueue the layouts to be updated.
            for (int i = 0; i < layouts.Length; i++)
            {
                // Queued only after every layout's data is saved, so each update sees the final
                // values; EnqueueUnique is used for each layout.
                ValreLixPlugIn.Instance.EnqueueUnique(layouts[i], ObjectQueueAction.QueueAction.Update);
            }

            #region store project properties

            // Project fields are document-wide and written once, whether or not any layout field
            // changed.
            ArchivableDictionary dd = ValreLixPlugIn.Instance.DocumentSettings;

            dd.SetProjectIdentifier(tbxProjectIdentifier.Text);

            dd.SetProjectAddress1(tbxProjectAddress1.Text);
            dd.SetProjectAddress2(tbxProjectAddress2.Text);

            dd.SetProjectClient(tbxProjectClient.Text);
            dd.SetClientAddress1(tbxClientAddress1.Text);
            dd.SetClientAddress2(tbxClientAddress2.Text);

            dd.SetProjectName(tbxProjectName.Text);
            dd.SetProjectTag(tbxProjectTag.Text);
            dd.SetPackContentType(tbxPackContentType.Text);

            dd.SetCustom1(tbxProjectCustom1.Text);
            dd.SetCustom2(tbxProjectCustom2.Text);
            dd.SetCustom3(tbxProjectCustom3.Text);

            // The phase is stored only when an item is selected; the cast matches the KeyValuePair
            // items put in the DataStore.
            if (ddProjectPhase.SelectedValue != null)
                dd.SetProjectPhase((KeyValuePair<string, string>)ddProjectPhase.SelectedValue);

            #endregion

            Close();
        }

        /// <summary>
        /// A blank or whitespace-only entry goes back to AUTO_TAG, so leaving the box empty means
        /// automatic revision codes.
        /// </summary>
        private void TbxRevisionCode_LostFocus(object sender, EventArgs e)
        {
            if (tbxRevisionCode.Text.Trim() == string.Empty)
                tbxRevisionCode.Text = SettingDefaults.AUTO_TAG;
        }

        /// <summary>
        /// Clears the automatic marker on entry so the user types into an empty box; any other text
        /// is left alone.
        /// </summary>
        private void TbxRevisionCode_GotFocus(object sender, EventArgs e)
        {
            if (tbxRevisionCode.Text == SettingDefaults.AUTO_TAG)
                tbxRevisionCode.Text = string.Empty;
        }


        /// <summary>
        /// After validation, adds one new row at the top of every cached register, resets the entry
        /// controls and rebuilds the grid. Nothing changes when validation fails.
        /// </summary>
        private void BtnAddRevisionRow_Click(object sender, EventArgs e)
        {
            if (ValidateRevision())
            {
                // Compares the lower-cased, trimmed text with AUTO_TAG to decide between automatic
                // codes and the typed code.
                bool is_auto_revision = ((tbxRevisionCode.Text.ToLower().Trim() == SettingDefaults.AUTO_TAG));

                foreach (var kv in revision_row_cache)
                {
                    string revision_code = string.Empty;

                    if (is_auto_revision)
                    {
                        DrawingRevisionRow latestRevision = null;
                        // New rows are always inserted at index 0, so the first row is the latest
                        // revision.
                        if (kv.Value.Count > 0) latestRevision = kv.Value.First();
                        // An empty register starts from the document's default revision code;
                        // otherwise the latest code is incremented. For example, layout A with
                        // latest revision C and an empty layout B get different codes from one
                        // click.
                        if (latestRevision == null) revision_code = ValreLixPlugIn.Instance.DocumentSettings.GetDefaultRevisionCode();
                        else revision_code = latestRevision.Revision.IncrementAlphaNumeric();
                    }
                    else
                    {
                        // A typed code is used as-is for every layout after trimming and
                        // upper-casing, so " b " becomes "B".
                        revision_code = tbxRevisionCode.Text.ToUpper().Trim();
                    }

                    // Each layout gets its own row object; only the revision code can differ
                    // between them, and .Date drops the time of day from the picker value.
                    kv.Value.Insert(0, new DrawingRevisionRow
                    {
                        Revision = revision_code,
                        Date = dtpDrawingRegisterDate.Value.Value.Date,
                        Drawn = tbxDrawingDrawn.Text,
                        Checked = tbxDrawingChecked.Text,
                        Approved = tbxDrawingApproved.Text,
                        Comment = cbxDrawingRegisterComment.Text
                    });
                }

                // Resets the entry controls to their starting state, including the warning colours
                // ValidateRevision may have set.
                tbxRevisionCode.Text = SettingDefaults.AUTO_TAG;
                tbxRevisionCode.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;

                dtpDrawingRegisterDate.Value = DateTime.Now;
                dtpDrawingRegisterDate.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;

                cbxDrawingRegisterComment.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;

                cbxDrawingRegisterComment.Text = string.Empty;
                tbxDrawingDrawn.Text = string.Empty;
                tbxDrawingChecked.Text = string.Empty;
                tbxDrawingApproved.Text = string.Empty;
                cbxDrawingRegisterComment.Text = string.Empty;

                // Rebuilds the grid so the new rows appear with freshly calculated equality flags.
                UpdateRevisionRows();
            }
        }

        /// <summary>
        /// Both checks always run, so a click with a blank comment and an unset date marks both
        /// controls at once. A field that passes is set back to the active colour.
        /// </summary>
        bool ValidateRevision()
        {
            bool valid_row = true;

            if (cbxDrawingRegisterComment.Text.Trim().Length == 0)
            {
                cbxDrawingRegisterComment.BackgroundColor = SettingDefaults.COLOUR_WARNING;
                valid_row = false;
            }
            else
            {
                cbxDrawingRegisterComment.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
            }

            // DateTime.MinValue counts as "no date chosen".
            if (dtpDrawingRegisterDate.Value.Value == DateTime.MinValue)
            {
                dtpDrawingRegisterDate.BackgroundColor = SettingDefaults.COLOUR_WARNING;
                valid_row = false;
            }
            else
            {
                dtpDrawingRegisterDate.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
            }

            return valid_row;
        }

        /// <summary>
        /// Builds one array per cache entry in dictionary order and binds a fresh list, so the grid
        /// reflects the current cached registers.
        /// </summary>
        private void UpdateRevisionRows()
        {
            DrawingRevisionRow[][] registries = new DrawingRevisionRow[revision_row_cache.Count][];
            var kv_pair_array = revision_row_cache.ToArray();

            for (int i = 0; i < kv_pair_array.Length; i++)
            {
                registries[i] = kv_pair_array[i].Value.ToArray();
            }

            grdDrawingRegister.DataStore = new List<DrawingRevisionRow>(DrawingRevisionRow.CalculateEqualitySet(registries));
        }

        /// <summary>
        /// Static because the grid column and its command are built in a field initialiser, which
        /// cannot reference instance methods. It therefore works only through the CellEventArgs
        /// parameter and the static cache.
        /// </summary>
        static void DeleteRevisionRow_Click(object sender, EventArgs e)
        {
            CellEventArgs cellArgs = ((Command)sender).CommandParameter as CellEventArgs;
            DrawingRevisionRow revisionRow = (DrawingRevisionRow)(cellArgs).Item;

            // Starts as Abort, so a row whose values differ between layouts, with RowsAreEqual
            // false, returns below without a prompt and nothing is removed. Only a confirmed Yes
            // on an all-equal row continues.
            DialogResult result = DialogResult.Abort;

            if (revisionRow.RowsAreEqual)
            {
                result = MessageBox.Show(
                    parent: cellArgs.Grid.ParentWindow,
                    text: Strings.RevisionRowDeleteWarning,
                    caption: Strings.Warning,
                    buttons: MessageBoxButtons.YesNo,
                    type: MessageBoxType.Question,
                    defaultButton: MessageBoxDefaultButton.No);
            }

            if (result != DialogResult.Yes) return;

            foreach (var kv in revision_row_cache)
            {
                // List.Remove drops the first element equal to the row from each register; a
                // register without such an element is left unchanged.
                kv.Value.Remove(revisionRow);
            }

            DrawingRevisionRow[][] registries = new DrawingRevisionRow[revision_row_cache.Count][];
            var kv_pair_array = revision_row_cache.ToArray();

            for (int i = 0; i < kv_pair_array.Length; i++)
            {
                KeyValuePair<Guid, List<DrawingRevisionRow>> kv = kv_pair_array[i];

                foreach (DrawingRevisionRow row in kv.Value)
                {
                    // Equality flags are reset on every remaining row before the set is
                    // recalculated, so no flag from the earlier grid remains.
                    row.ResetPropertyEquality();
                }

                registries[i] = kv.Value.ToArray();
            }

            (cellArgs.Grid as GridView).DataStore = new List<DrawingRevisionRow>(DrawingRevisionRow.CalculateEqualitySet(registries));
        }

        /// <summary>
        /// Same toggle as the other text fields, but it is decided by the override flag rather than
        /// the ReadOnly state.
        /// </summary>
        private void TbxRevisionOverride_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.RevisionOverride]) return;

            if (override_revision_override)
            {
                // Was true, now it's false.
                override_revision_override = false;

                tbxRevisionOverride.ReadOnly = true;
                tbxRevisionOverride.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxRevisionOverride.Text = VARIES;
            }
            else
            {
                // Was false, now it's true.
                override_revision_override = true;

                tbxRevisionOverride.ReadOnly = false;
                tbxRevisionOverride.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxRevisionOverride.Text = string.Empty;
            }
        }

        /// <summary>
        /// Keeps override_sheet_template in step with the selection: choosing a real template turns
        /// it on and the placeholder turns it off. It is ignored when all layouts share a template.
        /// </summary>
        private void DdTitleBlockTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.TitleblockArchiveInstanceDefinitionId]) return;
            if ((ddTitleBlockTemplate.SelectedValue as InstanceDefinitionGeometry)?.Name == Strings.Varies.ToLower())
            {
                override_sheet_template = false;
                ddTitleBlockTemplate.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            }
            else
            {
                override_sheet_template = true;
                ddTitleBlockTemplate.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
            }
        }

        /// <summary>
        /// Same toggle, driving override_sheet_name for the drawing title.
        /// </summary>
        private void TbxDrawingTitle_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.DrawingTitle]) return;
            if (tbxDrawingTitle.ReadOnly)
            {
                // Was false, now it's true.
                override_sheet_name = true;

                tbxDrawingTitle.ReadOnly = false;
                tbxDrawingTitle.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxDrawingTitle.Text = string.Empty;
            }
            else
            {
                // Was true, now it's false.
                override_sheet_name = false;

                tbxDrawingTitle.ReadOnly = true;
                tbxDrawingTitle.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxDrawingTitle.Text = VARIES;
            }
        }

        /// <summary>
        /// Same toggle, driving override_sheet_number; it also resets the category label, to
        /// unknown when unlocked and VARIES when locked.
        /// </summary>
        private void TbxPageName_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.PageName]) return;
            if (tbxPageName.ReadOnly)
            {
                // Was false, now it's true.
                override_sheet_number = true;

                tbxPageName.ReadOnly = false;
                tbxPageName.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxPageName.Text = string.Empty;

                lblLayoutCategory.Text = Strings.UnknownCategory;
            }
            else
            {
                // Was true, now it's false.
                override_sheet_number = false;

                tbxPageName.ReadOnly = true;
                tbxPageName.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxPageName.Text = VARIES;

                lblLayoutCategory.Text = VARIES;
            }
        }

        /// <summary>
        /// Same toggle, driving override_north_angle; the stepper is reset to 0 both when unlocked
        /// and when locked.
        /// </summary>
        private void NsNorthAngle_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.NorthAngle]) return;
            if (nsNorthAngle.ReadOnly)
            {
                // Was false, now it's true.
                override_north_angle = true;

                nsNorthAngle.ReadOnly = false;
                nsNorthAngle.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                nsNorthAngle.Value = 0d;
            }
            else
            {
                // Was true, now it's false.
                override_north_angle = false;

                nsNorthAngle.ReadOnly = true;
                nsNorthAngle.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                nsNorthAngle.Value = 0d;
            }
        }

        /// <summary>
        /// An indeterminate check state counts as unchecked, so the angle stays disabled until the
        /// box is definitely checked.
        /// </summary>
        private void CbxShowNorth_CheckedChanged(object sender, EventArgs e)
        {
            nsNorthAngle.Enabled = cbxShowNorth.Checked ?? false;
        }

        #endregion

        #region initialise-ui-data

        /// <summary>
        /// Loads project settings, the comment list, the revision grid and each per-layout control,
        /// then sets field visibility and reattaches handlers.
        /// </summary>
        private void InitialiseUIData()
        {
            // Handlers are detached first so the Text assignments below do not run the category
            // lookup or the pattern filters while loading.
            DetachEventDelegates();

            #region load project properties

            ArchivableDictionary dd = ValreLixPlugIn.Instance.DocumentSettings;
            tbxProjectIdentifier.Text = dd.GetProjectIdentifier();

            tbxProjectName.Text = dd.GetProjectName();

            tbxProjectAddress1.Text = dd.GetProjectAddress1();
            tbxProjectAddress2.Text = dd.GetProjectAddress2();

            tbxProjectClient.Text = dd.GetProjectClient();
            tbxClientAddress1.Text = dd.GetClientAddress1();
            tbxClientAddress2.Text = dd.GetClientAddress2();

            tbxProjectTag.Text = dd.GetProjectTag();
            tbxPackContentType.Text = dd.GetPackContentType();

            tbxProjectCustom1.Text = dd.GetCustom1();
            tbxProjectCustom2.Text = dd.GetCustom2();
            tbxProjectCustom3.Text = dd.GetCustom3();

            // Load up the selectable comments in the drop down control.
            var available_comments = new SortedSet<string>(ValreLixPlugIn.Instance.DocumentSettings.GetDrawingRegisterComments());

            // Adds the comments from every page view in the document; the SortedSet drops
            // duplicates and keeps the list in order.
            foreach (RhinoPageView page in doc.Views.GetPageViews())
            {
                foreach (var entry in page.GetDrawingRevisionRegistry())
                {
                    available_comments.Add(entry.Comment);
                }
            }

            cbxDrawingRegisterComment.DataStore = available_comments;

            #endregion

            #region setup-per-layout-UI-data

            // Built from the layouts in array order, directly from each layout rather than from
            // the cache.
            DrawingRevisionRow[][] registries = new DrawingRevisionRow[layouts.Length][];
            for (int i = 0; i < layouts.Length; i++)
            {
                registries[i] = layouts[i].GetDrawingRevisionRegistry().ToArray();
            }

            List<DrawingRevisionRow> display_registry_entries = new List<DrawingRevisionRow>(DrawingRevisionRow.CalculateEqualitySet(registries));
            grdDrawingRegister.DataStore = display_registry_entries;
            grdDrawingRegister.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
            grdDrawingRegister.Enabled = true;

            // The AEC values below are read from this first layout's user data; the other fields
            // use primary_layout getters.
            ArchivableDictionary user_data = layouts[0].GetPageViewUserData();

            #endregion

            #region layout name

            // From here each field is set up the same way. When layouts agree, it is editable,
            // active-coloured and shows the primary layout's value. Otherwise it is read-only,
            // disabled-coloured and shows VARIES.
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.PageName])
            {

                tbxPageName.ReadOnly = false;
                tbxPageName.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxPageName.Text = primary_layout.PageName;
                lblLayoutCategory.Text = primary_layout.GetLayoutCategory();
            }
            else
            {

                tbxPageName.ReadOnly = true;
                tbxPageName.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxPageName.Text = VARIES;
                lblLayoutCategory.Text = VARIES;
            }

            #endregion

            #region stamp drop-down

            // An all-equal stamp gets the full list with the "no stamp" entry first; otherwise a
            // single parenthesised placeholder item is shown.
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.StampArchiveInstanceDefinitionId])
            {
                List<InstanceDefinitionGeometry> stamp_instance_definitions = new List<InstanceDefinitionGeometry>(ValreLixPlugIn.Instance.TemplateFileCache.GetStampInstanceDefinitions(true));
                stamp_instance_definitions.Insert(0, new InstanceDefinitionGeometry { Name = Strings.NoStamp }); // Allow no stamp to be selected.


                ddStamp.DataStore = stamp_instance_definitions;
                ddStamp.ItemTextBinding = Binding.Property<InstanceDefinitionGeometry, string>(r => r.Name);
                ddStamp.SelectedKey = primary_layout.GetStampArchiveInstanceDefinition().Id.ToString();
                ddStamp.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
            }
            else
            {
                ddStamp.DataStore = new List<InstanceDefinitionGeometry> { new InstanceDefinitionGeometry { Name = Strings.Varies.ToLower() } };
                ddStamp.ItemTextBinding = Binding.Delegate<InstanceDefinitionGeometry, string>(r => string.Format("({0})", r.Name));
                ddStamp.SelectedIndex = 0;
                ddStamp.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            }

            #endregion

            #region title block drop-down

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.TitleblockArchiveInstanceDefinitionId])
            {
                primary_layout.GetTitleBlockInstanceDefinition();
                // The full template list is shown and the primary layout's template is preselected
                // by ID key.
                ddTitleBlockTemplate.DataStore = ValreLixPlugIn.Instance.TemplateFileCache.GetTitleblockInstanceDefinitions(true);
                ddTitleBlockTemplate.SelectedKey = primary_layout.GetTitleblockArchiveInstanceDefinition().Id.ToString();

                ddTitleBlockTemplate.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
            }
            else
            {
                // Placeholder state starts with the override off, matching what
                // DdTitleBlockTemplate_SelectedIndexChanged sets for the placeholder item.
                override_sheet_template = false;
                ddTitleBlockTemplate.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                ddTitleBlockTemplate.DataStore = new List<InstanceDefinitionGeometry> { new InstanceDefinitionGeometry { Name = Strings.Varies.ToLower() } };
                ddTitleBlockTemplate.ItemTextBinding = Binding.Delegate<InstanceDefinitionGeometry, string>(r => string.Format("({0})", r.Name));
                ddTitleBlockTemplate.SelectedIndex = 0;
            }

            #endregion

            #region project phasing drop-down

            // The document's current phase is added if it is not one of the listed phases, so it
            // can still be selected. The list is then sorted by code; for example codes B and C
            // plus a current phase A are listed A, B, C.
            var phase_list = ValreLixPlugIn.Instance.DocumentSettings.GetDocumentationPhases().ToList();
            var current_phase = new KeyValuePair<string, string>(ValreLixPlugIn.Instance.DocumentSettings.GetProjectPhaseCode(), ValreLixPlugIn.Instance.DocumentSettings.GetProjectPhaseDescription());
            if (!phase_list.Contains(current_phase)) phase_list.Add(current_phase);
            var kvps = phase_list.OrderBy(x => x.Key).ToList();
            ddProjectPhase.DataStore = kvps.ToGenericListOfObjects();
            ddProjectPhase.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;

            // Selects the stored phase after the DataStore is set; the items are KeyValuePairs, so
            // selection depends on value equality with that stored pair.
            ddProjectPhase.SelectedValue = ValreLixPlugIn.Instance.DocumentSettings.GetProjectPhase();
            #endregion

            #region layout sheet tag

            // The layout tag follows the same equal-or-VARIES rule as the other text fields.
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.Tag])
            {

                tbxLayoutTag.Text = primary_layout.GetTag();
                tbxLayoutTag.ReadOnly = false;
                tbxLayoutTag.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
            }
            else
            {

                tbxLayoutTag.Text = VARIES;
                tbxLayoutTag.ReadOnly = true;
                tbxLayoutTag.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            }

            #endregion

            #region drawing title

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.DrawingTitle])
            {
                tbxDrawingTitle.ReadOnly = false;
                tbxDrawingTitle.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxDrawingTitle.Text = primary_layout.GetDrawingTitle();
            }
            else
            {
                tbxDrawingTitle.ReadOnly = true;
                tbxDrawingTitle.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxDrawingTitle.Text = VARIES;
            }

            #endregion

            #region north angle

            // Differing angles show 0 in a read-only stepper rather than a VARIES text.
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.NorthAngle])
            {

                nsNorthAngle.ReadOnly = false;
                nsNorthAngle.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                nsNorthAngle.Value = primary_layout.GetNorthAngle();
            }
            else
            {

                nsNorthAngle.ReadOnly = true;
                nsNorthAngle.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                nsNorthAngle.Value = 0d;
            }
            #endregion

            #region show north

            // Northpoint visibility
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.ShowNorth])
            {
                // Two-state when all layouts agree, and the angle stepper is enabled only when the
                // shared value is true.
                cbxShowNorth.Checked = null;
                cbxShowNorth.Checked = primary_layout.GetShowNorth();
                cbxShowNorth.ThreeState = false;
                nsNorthAngle.Enabled = cbxShowNorth.Checked ?? false;
            }
            else
            {
                // Three-state with an indeterminate value when layouts differ, and the angle
                // stepper stays disabled.
                cbxShowNorth.ThreeState = true;
                cbxShowNorth.Checked = null;
                nsNorthAngle.Enabled = false;
            }
            #endregion

            #region print

            // Include in pack checkbox
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.Print])
            {
                // Same two-state/three-state rule as the north display, for the include-in-pack
                // flag.
                cbxInPack.Checked = null;
                cbxInPack.Checked = primary_layout.GetPrint();
                cbxInPack.ThreeState = false;

            }
            else
            {
                cbxInPack.ThreeState = true;
                cbxInPack.Checked = null;

            }
            #endregion

            // === Revision & Address Override fields ===

            #region revision override

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.RevisionOverride])
            {
                // The shared revision override becomes editable text; differing values show VARIES
                // until double-clicked.
                tbxRevisionOverride.Text = primary_layout.GetRevisionOverride();
                tbxRevisionOverride.ReadOnly = false;
                tbxRevisionOverride.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
            }
            else
            {
                tbxRevisionOverride.Text = VARIES;
                tbxRevisionOverride.ReadOnly = true;
                tbxRevisionOverride.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
            }

            #endregion

            #region address override

            // Same rule for the address override.
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AddressOverride])
            {

                tbxAddressOverride.ReadOnly = false;
                tbxAddressOverride.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAddressOverride.Text = primary_layout.GetAddressOverride();
            }
            else
            {

                tbxAddressOverride.ReadOnly = true;
                tbxAddressOverride.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxAddressOverride.Text = VARIES;
            }
            #endregion

            #region AEC identity

            // The seven AEC boxes follow the same rule, with values taken from the first layout's
            // user data.
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECSite])
            {
                tbxAECSite.ReadOnly = false;
                tbxAECSite.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECSite.Text = user_data.GetAECSite();
            }
            else
            {
                tbxAECSite.ReadOnly = true;
                tbxAECSite.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxAECSite.Text = VARIES;
            }

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECLocation])
            {
                tbxAECLocation.ReadOnly = false;
                tbxAECLocation.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECLocation.Text = user_data.GetAECLocation();
            }
            else
            {
                tbxAECLocation.ReadOnly = true;
                tbxAECLocation.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxAECLocation.Text = VARIES;
            }

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECDiscipline])
            {
                tbxAECDiscipline.ReadOnly = false;
                tbxAECDiscipline.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECDiscipline.Text = user_data.GetAECDiscipline();
            }
            else
            {
                tbxAECDiscipline.ReadOnly = true;
                tbxAECDiscipline.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxAECDiscipline.Text = VARIES;
            }

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECSeries])
            {
                tbxAECSeries.ReadOnly = false;
                tbxAECSeries.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECSeries.Text = user_data.GetAECSeries();
            }
            else
            {
                tbxAECSeries.ReadOnly = true;
                tbxAECSeries.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxAECSeries.Text = VARIES;
            }

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECLevel])
            {
                tbxAECLevel.ReadOnly = false;
                tbxAECLevel.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECLevel.Text = user_data.GetAECLevel();
            }
            else
            {
                tbxAECLevel.ReadOnly = true;
                tbxAECLevel.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxAECLevel.Text = VARIES;
            }

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECZone])
            {
                tbxAECZone.ReadOnly = false;
                tbxAECZone.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECZone.Text = user_data.GetAECZone();
            }
            else
            {
                tbxAECZone.ReadOnly = true;
                tbxAECZone.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxAECZone.Text = VARIES;
            }

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.AECType])
            {
                tbxAECType.ReadOnly = false;
                tbxAECType.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxAECType.Text = user_data.GetAECType();
            }
            else
            {
                tbxAECType.ReadOnly = true;
                tbxAECType.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxAECType.Text = VARIES;
            }

            #endregion

            #region layout custom fields

            // The three layout custom fields follow the same rule, with values from the primary
            // layout.
            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.LayoutCustom1])
            {
                tbxLayoutCustom1.ReadOnly = false;
                tbxLayoutCustom1.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxLayoutCustom1.Text = primary_layout.GetLayoutCustom1();
            }
            else
            {
                tbxLayoutCustom1.ReadOnly = true;
                tbxLayoutCustom1.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxLayoutCustom1.Text = VARIES;
            }

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.LayoutCustom2])
            {
                tbxLayoutCustom2.ReadOnly = false;
                tbxLayoutCustom2.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxLayoutCustom2.Text = primary_layout.GetLayoutCustom2();
            }
            else
            {
                tbxLayoutCustom2.ReadOnly = true;
                tbxLayoutCustom2.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxLayoutCustom2.Text = VARIES;
            }

            if (aggregate_properties_are_equal[RhinoPageViewObjectFields.LayoutCustom3])
            {
                tbxLayoutCustom3.ReadOnly = false;
                tbxLayoutCustom3.BackgroundColor = SettingDefaults.COLOUR_ACTIVE;
                tbxLayoutCustom3.Text = primary_layout.GetLayoutCustom3();
            }
            else
            {
                tbxLayoutCustom3.ReadOnly = true;
                tbxLayoutCustom3.BackgroundColor = SettingDefaults.COLOUR_DISABLED;
                tbxLayoutCustom3.Text = VARIES;
            }

            #endregion

            // Ensure the needful is forced to uppercase.
            tbxAECLevel.ForceUppercase();
            tbxAECLocation.ForceUppercase();
            tbxAECDiscipline.ForceUppercase();
            tbxAECSeries.ForceUppercase();
            tbxAECType.ForceUppercase();
            tbxAECZone.ForceUppercase();
            tbxAECSite.ForceUppercase();

            // Visibility is set after all values are loaded, so hidden AEC or custom fields still
            // hold their loaded text.
            UpdateAECFieldVisibility();
            UpdateCustomFieldVisibility();

            // Reapply eventing until next edit.
            AttachEventDelegates();
        }

        #endregion

        #region member storage

        /// <summary>
        /// Filled by CompareTitleblockProperties in the constructor; true for a field means every
        /// selected layout holds the same value, so its control is editable and Apply writes it
        /// without an override.
        /// </summary>
        Dictionary<RhinoPageViewObjectFields, bool> aggregate_properties_are_equal;

        /// <summary>
        /// One flag per field that can differ across layouts. Each is set by the field's
        /// double-click or selection handler and read only by BtnApply_Click, where it matters only
        /// when the field's equality entry is false.
        /// </summary>
        bool override_north_angle = false;
        bool override_sheet_name = false;
        bool override_sheet_number = false;
        bool override_stamp_id = false;
        bool override_sheet_template = false;
        bool override_revision_override = false;
        bool override_address_override = false;
        bool override_sheet_tag = false;
        bool override_aec_site = false;
        bool override_aec_location = false;
        bool override_aec_type = false;
        bool override_aec_discipline = false;
        bool override_aec_series = false;
        bool override_aec_level = false;
        bool override_aec_zone = false;

        bool override_layout_custom_1 = false;
        bool override_layout_custom_2 = false;
        bool override_layout_custom_3 = false;

        #endregion

    }


}
