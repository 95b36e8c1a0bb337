/*
 * Builds a docked Rhino panel, using Eto controls, that lists one document's layout (page) views
 * in a grid. Buttons add, duplicate, sort, key-plan, refresh and export layouts, and a link
 * attaches, edits, reloads or clears the project template. The constructor resolves the document
 * from its runtime serial number, wraps it in a MainPanelViewModel, lays out the controls, fills
 * the grid and then subscribes handlers through AttachEvents. Handlers that change pages or
 * templates call UpdateFilteredDataSource to rebuild the view model and record the page order,
 * then UpdateUIState to work out the button states from licence and document state. A thread-pool
 * timer checks the attached template file's last-write time every 60 seconds and posts a reload
 * prompt to the UI thread when the file has changed.
 */
using System.Runtime.InteropServices;

using TELSAZO.Common.UI.Controls;
using TELSAZO.Common.UI.Dialogs;
using TELSAZO.Licensing;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Licensing;
using TELSAZO.Pack.Resources;
using TELSAZO.Pack.Utilities;
using TELSAZO.Pack.ViewModels;

using Eto.Drawing;
using Eto.Forms;
using Binding = Eto.Forms.Binding;

namespace TELSAZO.Pack.UI;

/// <summary>
/// PanelId reads this GUID back through typeof(EtoMainPanel).GUID, so this attribute alone sets the
/// panel's identity; changing it gives the panel a new identity.
/// </summary>
[Guid("436D4FB1-B989-44AB-BAC1-F2A0190D9AA3")]
public class EtoMainPanel : Panel, IPanel
{
    #region Guid members

    /// <summary>
    /// Read through reflection from the Guid attribute on the class rather than stored separately,
    /// so the two values cannot drift apart.
    /// </summary>
    public static Guid PanelId => typeof(EtoMainPanel).GUID;

    #endregion Guid members

    #region UI animations

    /// <summary>
    /// Width and height in pixels of all six toolbar image buttons; the 24x24 icon resources they
    /// show match it.
    /// </summary>
    internal readonly int CTL_IMAGE_BUTTON_SIDE = 24;


    #endregion UI animations

    #region Member references

    /// <summary>
    /// Runtime serial number the panel was created for; handlers use it first when they re-resolve
    /// a null doc, before falling back to the active document.
    /// </summary>
    private readonly uint m_document_sn;
    /// <summary>
    /// Document the panel currently shows. It starts as the document for m_document_sn or the
    /// active document, is replaced by RebindDocument and PanelShown, and may be null, so handlers
    /// re-resolve it before use.
    /// </summary>
    private RhinoDoc doc;
    /// <summary>
    /// View model whose RhinoPageViews collection is the grid's DataStore; Initialise(doc)
    /// repopulates it from the document's page views.
    /// </summary>
    MainPanelViewModel context;
    /// <summary>
    /// True only while BtnAdd_Click runs, so any RhinoView_Modified raised during the add neither
    /// queues a pack update nor refreshes the grid part-way through.
    /// </summary>
    private bool _isAddingLayout;
    /// <summary>
    /// Thread-pool timer that drives TemplateWatchTick. StartTemplateWatch disposes any earlier one
    /// before creating it, so at most one exists per panel.
    /// </summary>
    private System.Threading.Timer _templateWatchTimer;
    /// <summary>
    /// Set to 1 atomically at the start of a tick and reset to 0 in its finally block, so an
    /// overlapping callback returns at once instead of running concurrently.
    /// </summary>
    private int _templateWatchCheckInFlight; // 0/1 — Interlocked guard
    /// <summary>
    /// Used as both the first delay and the period of the watch timer, so an outside save is
    /// noticed within about one interval.
    /// </summary>
    private static readonly TimeSpan TemplateWatchInterval = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Main viewport ids of the page views in page-number order, as last recorded;
    /// RhinoView_Modified compares against it to tell a reorder, addition or removal apart from an
    /// unrelated view change.
    /// </summary>
    private List<Guid> _lastPageOrder = new List<Guid>();

    #endregion Member references

    #region Control references

    /// <summary>
    /// Root layout holding, top to bottom, the banner, the button row, the grid, the template link
    /// and trailing space.
    /// </summary>
    Eto.Forms.DynamicLayout layout_active;
    /// <summary>
    /// Grid of page view models; multi-selection is on, and several handlers act on every entry in
    /// SelectedItems.
    /// </summary>
    Eto.Forms.GridView grdLayout;
    /// <summary>
    /// Shows the template file name, or the template edit mode, and opens the template dialog when
    /// clicked.
    /// </summary>
    Eto.Forms.LinkButton lbTemplateFile;
    Eto.Forms.ImageButton btnExport;
    Eto.Forms.ImageButton btnAdd;
    Eto.Forms.ImageButton btnDuplicate;
    Eto.Forms.ImageButton btnSort;
    Eto.Forms.ImageButton btnKeyplan;
    Eto.Forms.ImageButton btnRefresh;

    /// <summary>
    /// Banner with logo and help link; AttachEvents wires its license link and text-change events,
    /// and UpdateUIState sets its link text and colour from licence state.
    /// </summary>
    readonly BannerWithOverlay banner = new BannerWithOverlay(new BannerOptions
    {
        BannerImage = ResourceManager.panel_banner,
        HelpUrl = TELSAZO.Pack.Properties.Settings.Default.HelpURL,
        LogoImage = ResourceManager.icons_54x54_panel_logo,
        LogoSize = 54,
        LogoMargin = 20
    }
    );

    #endregion Control references

    #region Constructors

    /// <summary>
    /// Takes the serial number of the document the panel belongs to; if no document has that number
    /// the active document is used, which may itself be null.
    /// </summary>
    public EtoMainPanel(uint documentSerialNumber)
    {
        this.m_document_sn = documentSerialNumber;
        this.doc = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber) ?? RhinoDoc.ActiveDoc;
        context = new MainPanelViewModel(this.doc);
        banner.AddMessage(Language.Strings.ProductionReleaseImanentMessage);

        #region Construct controls

        // Its Click is wired in AttachEvents to LbTemplateFile_Click.
        this.lbTemplateFile = new Eto.Forms.LinkButton
        {
            ToolTip = Language.Strings.Template,
        };
        // Underlined 9 pt system font with a fixed 25-pixel height so the link reads as a
        // hyperlink; a width of -1 leaves the width to the layout.
        this.lbTemplateFile.Font = new Eto.Drawing.Font(SystemFont.Default, 9.0f, Eto.Drawing.FontDecoration.Underline);
        this.lbTemplateFile.Size = new Eto.Drawing.Size(-1, 25);

        // Add starts enabled while the other five buttons start disabled; UpdateUIState, called
        // near the end of the constructor, then sets their real states.
        this.btnAdd = new Eto.Forms.ImageButton
        {
            Width = CTL_IMAGE_BUTTON_SIDE,
            Height = CTL_IMAGE_BUTTON_SIDE,
            Image = ResourceManager.icons_24x24_pdfAdd,
            DisabledImage = ResourceManager.icons_24x24_pdfAdd_disabled,
            ToolTip = Language.Strings.AddLayoutTip,
            Enabled = true
        };

        this.btnDuplicate = new Eto.Forms.ImageButton
        {
            Width = CTL_IMAGE_BUTTON_SIDE,
            Height = CTL_IMAGE_BUTTON_SIDE,
            Image = ResourceManager.icons_24x24_pdfDuplicate,
            DisabledImage = ResourceManager.icons_24x24_pdfDuplicate_disabled,
            ToolTip = Language.Strings.DuplicateLayoutTip,
            Enabled = false
        };

        this.btnExport = new Eto.Forms.ImageButton
        {
            Width = CTL_IMAGE_BUTTON_SIDE,
            Height = CTL_IMAGE_BUTTON_SIDE,
            Image = ResourceManager.icons_24x24_pdfExport,
            DisabledImage = ResourceManager.icons_24x24_pdfExport_disabled,
            ToolTip = Language.Strings.ExportPdfPackTip,
            Enabled = false
        };
        this.btnSort = new Eto.Forms.ImageButton
        {
            Width = CTL_IMAGE_BUTTON_SIDE,
            Height = CTL_IMAGE_BUTTON_SIDE,
            Image = ResourceManager.icons_24x24_pdfSort,
            DisabledImage = ResourceManager.icons_24x24_pdfSort_disabled,
            ToolTip = Language.Strings.SortTip,
            Enabled = false
        };
        this.btnKeyplan = new Eto.Forms.ImageButton
        {
            Width = CTL_IMAGE_BUTTON_SIDE,
            Height = CTL_IMAGE_BUTTON_SIDE,
            Image = ResourceManager.icons_24x24_pdfKeyplan,
            DisabledImage = ResourceManager.icons_24x24_pdfKeyplan_disabled,
            ToolTip = Language.Strings.KeyplanTip,
            Enabled = false
        };

        this.btnRefresh = new Eto.Forms.ImageButton
        {
            Width = CTL_IMAGE_BUTTON_SIDE,
            Height = CTL_IMAGE_BUTTON_SIDE,
            Image = ResourceManager.icons_24x24_refresh,
            DisabledImage = ResourceManager.icons_24x24_refresh_disabled,
            ToolTip = Language.Strings.RefreshTip,
            Enabled = false
        };

        // Every column is bound one way and none is editable. The checkbox columns at positions 3
        // (include in pack) and 4 (show north) are toggled in GrdLayout_CellClick instead of by
        // in-place editing.
        this.grdLayout = new Eto.Forms.GridView
        {
            AllowMultipleSelection = true,
            Enabled = true,
            AllowColumnReordering = true,
            GridLines = Eto.Forms.GridLines.Horizontal,
            ToolTip = Language.Strings.LayoutGridToolTip,
            DataContext = context,
            DataStore = context.RhinoPageViews,
            Columns =
            {
                new Eto.Forms.GridColumn
                    {
                        // Column 0 shows the page name and sizes itself to its content.
                        DataCell = new Eto.Forms.TextBoxCell{ Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.PageName)},
                        HeaderText = Language.Strings.DrawingNumberAbbreviation,
                        AutoSize = true,
                        Editable = false
                    },
                new Eto.Forms.GridColumn
                    {
                        DataCell = new Eto.Forms.TextBoxCell{ Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.DrawingTitle)},
                        HeaderText = Language.Strings.DrawingTitle,
                        Editable = false
                    },
                new Eto.Forms.GridColumn
                    {
                        DataCell = new Eto.Forms.TextBoxCell{ Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.ScaleString)},
                        HeaderText = Language.Strings.Scale,
                        Editable = false
                    },
                new Eto.Forms.GridColumn
                    {
                        DataCell = new Eto.Forms.CheckBoxCell{ Binding = Binding.Property<RhinoPageViewViewModel, bool?>(r => r.Print)},
                        HeaderText = Language.Strings.IncludeInPack,
                        Editable = false,
                        Resizable = false
                    },
                new Eto.Forms.GridColumn
                    {
                        DataCell = new Eto.Forms.CheckBoxCell{ Binding = Binding.Property<RhinoPageViewViewModel, bool?>(r => r.ShowNorth)},
                        HeaderText = Language.Strings.ShowNorth,
                        Editable = false,
                        Resizable = false
                    },
                    new Eto.Forms.GridColumn
                    {
                        DataCell = new Eto.Forms.TextBoxCell{ Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.InferredLayoutRevision)},
                        HeaderText = Language.Strings.Revision,
                        Editable = false
                    },
                new Eto.Forms.GridColumn
                    {
                        DataCell = new Eto.Forms.TextBoxCell{ Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.Tag)},
                        HeaderText = Language.Strings.Tag,
                        Editable = false
                    },
                new Eto.Forms.GridColumn
                    {
                        DataCell = new Eto.Forms.TextBoxCell{ Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.StampName)},
                        HeaderText = Language.Strings.Stamp,
                        Editable = false,
                        AutoSize = true
                    }
            }
        };

        #endregion Construct controls


        #region Layout

        // Zero padding so the rows sit against the panel edges.
        this.layout_active = new Eto.Forms.DynamicLayout { Padding = 0 };

        this.lbTemplateFile.Height = 25;

        this.layout_active.AddSeparateRow(controls: [banner]);
        this.layout_active.AddSeparateRow(controls: [btnAdd, btnDuplicate, btnSort, btnKeyplan, btnRefresh, btnExport,null]); //setting the column to null pulls the remaining controls to the left
        // AdjustLayout later sets this grid's height to the panel height minus 150 pixels.
        this.layout_active.AddSeparateRow(controls: [grdLayout]);
        this.layout_active.AddSeparateRow(controls: [this.lbTemplateFile]);
        this.layout_active.AddSpace();

        // The grid is filled and the buttons set before the layout becomes Content and before
        // events are attached, so the first paint shows real state and none of this panel's
        // handlers fire during setup.
        this.UpdateFilteredDataSource();
        this.UpdateUIState(doc);

        this.Content = this.layout_active;

        // Subscribes every handler and starts the watch timer. The Rhino document and view events
        // are static, so DetachEvents has to run when the panel goes away or they keep calling
        // into it.
        AttachEvents();
        #endregion Layout
    }

    #endregion Constructors

    #region Event management

    /// <summary>
    /// Unsubscribes every handler that AttachEvents adds and disposes the watch timer. In .NET,
    /// removing a handler that is not attached has no effect, so calling this twice or before
    /// AttachEvents changes nothing.
    /// </summary>
    public void DetachEvents()
    {
        this.btnAdd.Click -= BtnAdd_Click;
        this.btnExport.Click -= BtnExport_Click;
        this.btnDuplicate.Click -= BtnDuplicate_Click;
        this.btnSort.Click -= BtnSort_Click;
        this.btnKeyplan.Click -= BtnKeyplan_Click;
        this.btnRefresh.Click -= BtnRefresh_Click;
        this.lbTemplateFile.Click -= LbTemplateFile_Click;
        this.grdLayout.MouseDoubleClick -= GrdLayout_MouseDoubleClick;
        this.grdLayout.SelectionChanged -= GrdLayout_SelectionChanged;
        this.grdLayout.CellClick -= GrdLayout_CellClick;
        banner.LicenseLinkClicked -= LbLicenseStatus_Click;
        banner.LicenseTextChanged -= Banner_LicenseTextChanged;
        this.LoadComplete -= EtoMainPanel_LoadComplete;
        this.SizeChanged -= EtoMainPanel_SizeChanged;
        // These static Rhino events are removed explicitly; a subscription left here would keep
        // this panel reachable and its handlers running.
        RhinoDoc.EndOpenDocumentInitialViewUpdate -= RhinoDoc_EndOpenDocumentInitialViewUpdate;
        RhinoDoc.NewDocument -= RhinoDoc_NewDocument;
        RhinoDoc.ActiveDocumentChanged -= RhinoDoc_ActiveDocumentChanged;
        RhinoView.Modified -= RhinoView_Modified;
        StopTemplateWatch();
    }

    /// <summary>
    /// Runs AdjustLayout once, about 0.1 seconds after the banner's license text changes, instead
    /// of inside the event. The one-shot UITimer stops and disposes itself in its first Elapsed
    /// callback.
    /// </summary>
    private void Banner_LicenseTextChanged(object sender, EventArgs e)
    {
        var timer = new UITimer { Interval = 0.1 };
        timer.Elapsed += (s, _) =>
          {
              // Stopped before disposal so the callback runs only once.
              timer.Stop();
              timer.Dispose();
              this.AdjustLayout();
          };
        timer.Start();
    }

    public void AttachEvents()
    {
        //Detach the events first, because the click event for items inside datagrids are known to
        //attach themselves multiple times after items are sorted/filtered, i.e. repopulated.
        DetachEvents();

        // Each subscription here has a matching removal in DetachEvents; a handler added here
        // without a removal there ends up attached twice after the next AttachEvents.
        this.btnAdd.Click += BtnAdd_Click;
        this.btnExport.Click += BtnExport_Click;
        this.btnDuplicate.Click += BtnDuplicate_Click;
        this.btnSort.Click += BtnSort_Click;
        this.btnKeyplan.Click += BtnKeyplan_Click;
        this.btnRefresh.Click += BtnRefresh_Click;
        this.lbTemplateFile.Click += LbTemplateFile_Click;
        this.grdLayout.MouseDoubleClick += GrdLayout_MouseDoubleClick;
        this.grdLayout.SelectionChanged += GrdLayout_SelectionChanged;
        this.grdLayout.CellClick += GrdLayout_CellClick;
        banner.LicenseLinkClicked += LbLicenseStatus_Click;
        banner.LicenseTextChanged += Banner_LicenseTextChanged;
        this.LoadComplete += EtoMainPanel_LoadComplete;
        this.SizeChanged += EtoMainPanel_SizeChanged;
        RhinoDoc.EndOpenDocumentInitialViewUpdate += RhinoDoc_EndOpenDocumentInitialViewUpdate;
        RhinoDoc.NewDocument += RhinoDoc_NewDocument;
        RhinoDoc.ActiveDocumentChanged += RhinoDoc_ActiveDocumentChanged;
        RhinoView.Modified += RhinoView_Modified;
        // StartTemplateWatch disposes any earlier timer itself, so repeated AttachEvents calls
        // still leave one timer.
        StartTemplateWatch();
    }

    #endregion Event management

    #region Control events

    /// <summary>
    /// Queues an Update for each selected page view. With no selection it queues only the active
    /// view, and only when that view is a page view.
    /// </summary>
    private void BtnRefresh_Click(object sender, EventArgs e)
    {
        // Re-resolves a lost document, first by the panel's serial number and then as the active
        // document; most click handlers open with these same two lines.
        if (doc == null) doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc;
        if (doc == null) return;

        // Clicks while the button is disabled are ignored; UpdateUIState enables it only under a
        // valid licence with at least one page view in the document.
        if (btnRefresh.Enabled)
        { 
            if (grdLayout.SelectedItems.Count() > 0)
            { 
                foreach (RhinoPageViewViewModel item in grdLayout.SelectedItems)
                {
                    ValreLixPlugIn.Instance.EnqueueUnique(item.RhinoPageView, Data.ObjectQueueAction.QueueAction.Update);                    
                }
            }
            else
            {
                var view = doc.Views.ActiveView;
                if(view == null)
                    return;

                // When a detail inside the page is active rather than the page itself,
                // PageIsActive is false and nothing is queued.
                if (view is RhinoPageView rpv)
                {
                    if (rpv.PageIsActive)
                        ValreLixPlugIn.Instance.EnqueueUnique(rpv, Data.ObjectQueueAction.QueueAction.Update);
                }  
            }
        }
    }

    /// <summary>
    /// Turns a click on the include-in-pack (3) or show-north (4) checkbox into a toggle. Clicking
    /// a row inside the current multi-selection gives every selected row the same new value;
    /// clicking an unselected row changes only that row. With A checked and B unchecked both
    /// selected, a click on A sets both to unchecked.
    /// </summary>
    private void GrdLayout_CellClick(object sender, GridCellMouseEventArgs e)
    {
        // Clicks that land outside any column are ignored.
        if (e.GridColumn == null)
            return;

        GridView grd = (GridView)sender;
        RhinoPageViewViewModel selectedPageView = e.Item as RhinoPageViewViewModel;

        // Switches on the column index reported by the event, which matches the constructor's
        // column order: Print at 3 and ShowNorth at 4.
        switch (e.Column)
        {
            case 3:
                // The new value is computed once from the clicked row, so every selected row ends
                // up with that value rather than each row flipping its own.
                bool check = !selectedPageView.Print;
                selectedPageView.Print = check;
                if(grd.SelectedItems.Contains(selectedPageView))
                {
                    foreach (var item in grd.SelectedItems)
                    {
                        ((RhinoPageViewViewModel)item).Print = check;
                    }
                }
                // Marked handled so the grid does not process the click any further.
                e.Handled = true;
                break;
            case 4:
                bool checkNorth = !selectedPageView.ShowNorth;
                selectedPageView.ShowNorth = checkNorth;
                if (grd.SelectedItems.Contains(selectedPageView))
                {
                    foreach (var item in grd.SelectedItems)
                    {
                        ((RhinoPageViewViewModel)item).ShowNorth = checkNorth;
                    }
                }
                e.Handled = true;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows the template dialog and acts on the choice. Clear detaches the template, optionally
    /// writing the cached template to a file first. Open picks a new file, Edit opens the current
    /// template for editing and later offers a reload, and Reload reloads it in place. Only Open
    /// reaches the shared tail that stores the path, reloads if the path changed and re-stamps the
    /// watch baseline; every other branch returns early.
    /// </summary>
    private void LbTemplateFile_Click(object sender, EventArgs e)
    {
        // Returns without showing the dialog when the plug-in's blocking check says so.
        if (ValreLixPlugIn.Instance.BlockTemplateAttachmentIfTELSAZOTemplate())
            return;

        PersistentSettings plugin_settings = ValreLixPlugIn.Instance.Settings;
        var document_settings = ValreLixPlugIn.Instance.DocumentSettings;
        // Path from plug-in-wide settings; Edit uses it only as the copy source when no template
        // is attached.
        var current_template_path =  plugin_settings.GetTemplateFilePath();
        // Stays null unless Open or Edit assigns it; the shared tail skips the reload for null.
        string modified_template_file_path = null;

        var result = new EtoProjectTemplateDialog().ShowModal(this);

        if (result == TemplateFileDialogResult.Clear)
        {
            // With no template attached the association is dropped without asking the user.
            if (!ValreLixPlugIn.Instance.TemplateIsAttached)
            {
                ValreLixPlugIn.Instance.DisassociateTemplate();
                return;
            }

            //Present user with options
            var response = TelsazoMessageBox.Show(
                Rhino.UI.RhinoEtoApp.MainWindow, //parent - let document take care of returning the correct window
                new TelsazoMessageBoxOptions
                {
                    BrandImage = ResourceManager.appicon_eto,
                    Yes = Language.Strings.Yes,
                    No = Language.Strings.No,
                    Cancel = Language.Strings.Cancel
                },
                Language.Strings.ClearTemplateMessage,
                Language.Strings.Question,
                MessageBoxButtons.YesNo,
                type: MessageBoxType.Question,
                defaultButton: MessageBoxDefaultButton.OK
                );

            // Yes saves the cached template to a chosen file and then disassociates; No only
            // disassociates. Cancel, or cancelling the save dialog, leaves everything unchanged.
            switch (response)
            {
                case DialogResult.Yes:
                    SaveFileDialog saveFileDialog = new()
                    {
                        Title = Language.Strings.CreateProjectTemplate
                    };
                    // Only .3dm files are offered.
                    saveFileDialog.Filters.Add(new FileFilter(Language.Strings.ValreLix + " " + Language.Strings.Template, new[] { ".3dm" }));
                    if (saveFileDialog.ShowDialog(this) != DialogResult.Ok)
                        return;

                    try
                    {
                        // Writes the in-memory template at the cache's own ArchiveVersion.
                        ValreLixPlugIn.Instance.TemplateFileCache.Write(saveFileDialog.FileName, ValreLixPlugIn.Instance.TemplateFileCache.ArchiveVersion);
                    }
                    catch
                    {
                        TelsazoMessageBox.Show(this, new TelsazoMessageBoxOptions { BrandIcon = ResourceManager.appicon_eto },
                        Language.Strings.CouldNotWriteTemplateFile, MessageBoxButtons.OK, MessageBoxType.Error, MessageBoxDefaultButton.OK);
                        return;
                    }

                    // Reached only after a successful write; a failed write has already returned
                    // with the template still attached.
                    ValreLixPlugIn.Instance.DisassociateTemplate();

                    break;
                case DialogResult.No:
                    ValreLixPlugIn.Instance.DisassociateTemplate();
                    break;
                case DialogResult.Cancel:
                    return;
            }

            // Clears the stored path and resets the last-seen write time to its default, so the
            // watch timer has no file to compare.
            document_settings.SetTemplateFilePath(null);
            document_settings.SetTemplateLastSeenWriteTimeUtc(default);
            this.UpdateUIState(doc);
            return;
        }

        else if (result == TemplateFileDialogResult.Open)
        {
            // Only picks a file; storing the path and loading happen in the shared tail after this
            // if-else chain.
            OpenFileDialog openFileDialog = new()
            {
                Title = Language.Strings.ChooseTemplateToBind
            };
            openFileDialog.Filters.Add(new FileFilter(Language.Strings.ValreLix + " " + Language.Strings.Template, new[] { ".3dm" }));
            if (openFileDialog.ShowDialog(this) != DialogResult.Ok)
                return;

            modified_template_file_path = openFileDialog.FileName;
        }

        else if (result == TemplateFileDialogResult.Edit)
        {
            string template_path = document_settings.GetTemplateFilePath(); // only if a document currently has a template is there something to edit, and it's not kept in plug-in settings 

            // An unset or missing path leaves nothing to open, so the user is told and asked to
            // save one first. The cached template is written when one is attached; otherwise the
            // plug-in-level template file is copied, overwriting any file at the target.
            if (string.IsNullOrEmpty(template_path) || !System.IO.File.Exists(template_path))
            {
                TelsazoMessageBox.Show(this, new TelsazoMessageBoxOptions
                {
                    BrandIcon = ResourceManager.appicon_eto,
                    Yes = Language.Strings.Yes,
                    No = Language.Strings.No,
                    Cancel = Language.Strings.Cancel
                },
                Language.Strings.TemplateNotYetSavedPrompt, MessageBoxButtons.OK, MessageBoxType.Information, MessageBoxDefaultButton.OK);

                SaveFileDialog saveFileDialog = new()
                {
                    Title = Language.Strings.CreateProjectTemplate
                };
                saveFileDialog.Filters.Add(new FileFilter(Language.Strings.ValreLix + " " + Language.Strings.Template, new[] { ".3dm" }));
                if (saveFileDialog.ShowDialog(this) != DialogResult.Ok)
                    return;

                //Save current template to new location
                try
                {
                    if (ValreLixPlugIn.Instance.TemplateIsAttached)
                    {
                        ValreLixPlugIn.Instance.TemplateFileCache.Write(saveFileDialog.FileName, ValreLixPlugIn.Instance.TemplateFileCache.ArchiveVersion);
                    }
                    else
                    {
                        System.IO.File.Copy(current_template_path, saveFileDialog.FileName, true);
                    }

                    template_path = saveFileDialog.FileName;
                }
                catch
                {
                    TelsazoMessageBox.Show(this, new TelsazoMessageBoxOptions { BrandIcon = ResourceManager.appicon_eto },
                    Language.Strings.CouldNotWriteTemplateFile, MessageBoxButtons.OK, MessageBoxType.Error, MessageBoxDefaultButton.OK);
                    return;
                }
            }

            // The path is stored and the baseline stamped before the editor opens, so the watch
            // timer does not prompt for a write older than the edit; later saves from the editor
            // still move the write time forward and can prompt.
            modified_template_file_path = template_path;
            document_settings.SetTemplateFilePath(modified_template_file_path);
            StampTemplateWatchBaseline(document_settings);

            // On macOS the template opens as a document in this Rhino instance and the reload
            // prompt follows at once. Elsewhere a second copy of the running executable is started
            // with the template path as its argument.
            if (Rhino.Runtime.HostUtils.RunningOnOSX)
            {
                try
                {
                    RhinoDoc.Open(template_path, out _);
                }
                catch
                {
                    TelsazoMessageBox.Show(this, new TelsazoMessageBoxOptions
                    {
                        BrandIcon = ResourceManager.appicon_eto,
                        Yes = Language.Strings.Yes,
                        No = Language.Strings.No,
                        Cancel = Language.Strings.Cancel
                    },
                    Language.Strings.CouldNotOpenTemplateFile, MessageBoxButtons.OK, MessageBoxType.Error, MessageBoxDefaultButton.OK);
                }

                // Show prompt regardless of whether the file opened or not, so that the user is prompted to reload.
                ShowTemplateEditedPrompt(document_settings, modified_template_file_path);
            }
            else
            {
                try
                {
                    // Starts this process's own executable with the quoted path, without the
                    // shell, so the template opens in a separate instance.
                    var edit_process = Process.Start(new ProcessStartInfo
                    {
                        FileName = Process.GetCurrentProcess().MainModule.FileName,
                        Arguments = $"\"{template_path}\"",
                        UseShellExecute = false
                    });

                    if (edit_process != null)
                    {
                        // EnableRaisingEvents is needed for Exited to fire. Exited is raised on a
                        // thread-pool thread, so the prompt is posted to the UI thread with
                        // AsyncInvoke.
                        edit_process.EnableRaisingEvents = true;
                        edit_process.Exited += (proc_sender, proc_args) =>
                        {
                            edit_process.Dispose();
                            Eto.Forms.Application.Instance.AsyncInvoke(() =>
                              ShowTemplateEditedPrompt(document_settings, modified_template_file_path));
                        };
                        // Returns without prompting now; the prompt comes when the editing
                        // instance exits.
                        return;
                    }
                    else
                    {
                        // Process.Start returned no process, so instructions are shown instead.
                        TelsazoMessageBox.Show(this, new TelsazoMessageBoxOptions
                        {
                            BrandImage = ResourceManager.appicon_eto,
                            Yes = Language.Strings.Yes,
                            No = Language.Strings.No,
                            Cancel = Language.Strings.Cancel
                        },
                        Language.Strings.EditTemplateInstructionalPrompt, Language.Strings.Information, MessageBoxButtons.OK, MessageBoxType.Information, MessageBoxDefaultButton.OK);
                    }
                }
                catch
                {
                    TelsazoMessageBox.Show(this, new TelsazoMessageBoxOptions
                    {
                        BrandIcon = ResourceManager.appicon_eto,
                        Yes = Language.Strings.Yes,
                        No = Language.Strings.No,
                        Cancel = Language.Strings.Cancel
                    },
                    Language.Strings.CouldNotOpenTemplateFile, MessageBoxButtons.OK, MessageBoxType.Error, MessageBoxDefaultButton.OK);
                }

                // Reached only when no editing process could be tracked (null or an exception), so
                // the reload offer is made at once.
                ShowTemplateEditedPrompt(document_settings, modified_template_file_path);
            }

            return;
        }
        else if (result == TemplateFileDialogResult.Reload)
        {
            // Reloads and re-stamps the baseline, so the watch timer does not then treat the same
            // file as edited.
            ValreLixPlugIn.Instance.ReloadTemplate(ValreLixPlugIn.Instance.Document);
            StampTemplateWatchBaseline(document_settings);
            return;
        }
        else
        {
            return;
        }


        //This is for when a new template is chosen using the open dialog.
        bool shouldLoadTemplate = document_settings.GetTemplateFilePath() != modified_template_file_path; //if false the path is unchanged, which doesn't change the actual template
        document_settings.SetTemplateFilePath(modified_template_file_path);
        // Picking the file that is already attached makes shouldLoadTemplate false and skips the
        // reload; picking a different file reloads the template for the plug-in's document.
        if (shouldLoadTemplate && modified_template_file_path != null)
        {
            ValreLixPlugIn.Instance.ReloadTemplate(ValreLixPlugIn.Instance.Document);
        }

        // Baseline the watch so a user-initiated change doesn't pop a "template edited" prompt.
        StampTemplateWatchBaseline(document_settings);
        this.UpdateUIState(doc);
    }

    /// <summary>
    /// Disposes any existing timer, then schedules TemplateWatchTick on the thread pool to run
    /// after one interval and every interval after that.
    /// </summary>
    private void StartTemplateWatch()
    {
        StopTemplateWatch();
        _templateWatchTimer = new System.Threading.Timer(TemplateWatchTick, null, TemplateWatchInterval, TemplateWatchInterval);
    }

    /// <summary>
    /// Dispose stops further callbacks, but a tick that is already running can still finish after
    /// this returns.
    /// </summary>
    private void StopTemplateWatch()
    {
        _templateWatchTimer?.Dispose();
        _templateWatchTimer = null;
    }

    /// <summary>
    /// Runs on a thread-pool thread. It compares the template file's last-write time with the
    /// last-seen time in the document settings; when the file is newer it records the new time and
    /// posts a reload prompt to the UI thread. It returns quietly when no template is attached, the
    /// current document is the template, the licence is invalid, the settings are null or the file
    /// is absent.
    /// </summary>
    private void TemplateWatchTick(object state)
    {
        // Exchange returns the old value. A 1 means another tick holds the guard, so this one
        // leaves without touching the flag, and the holder's finally still resets it.
        if (System.Threading.Interlocked.Exchange(ref _templateWatchCheckInFlight, 1) == 1)
            return; // previous check still running — skip

        try
        {
            if(!ValreLixPlugIn.Instance.TemplateIsAttached)
                return; // nothing to watch

            if (ValreLixPlugIn.Instance.CurrentDocumentIsTELSAZOTemplate)
                return; // editing the template itself — no outside editor needed

            if (!LicenseSpringLicensing.IsValid)
                return;

            var document_settings = ValreLixPlugIn.Instance.DocumentSettings;
            if (document_settings == null)
                return;

            string template_path = document_settings.GetTemplateFilePath();
            // A path that is unset or not on disk ends the tick without changing the baseline.
            if (string.IsNullOrEmpty(template_path) || !System.IO.File.Exists(template_path))
                return;

            DateTime lastWrite = System.IO.File.GetLastWriteTimeUtc(template_path);
            var lastSeen = document_settings.GetTemplateLastSeenWriteTimeUtc();

            // With no stored last-seen time the tick only records the current one, so a first
            // observation never prompts.
            if (lastSeen == null)
            {
                document_settings.SetTemplateLastSeenWriteTimeUtc(lastWrite);
                return;
            }

            // With last seen t and a write at t+30 s, the tick stores t+30 s and prompts once; the
            // next tick finds equal times and stays quiet.
            if (lastWrite > lastSeen.Value)
            {
                // Claim the change up front so a quick second save doesn't fire a second prompt.
                document_settings.SetTemplateLastSeenWriteTimeUtc(lastWrite);

                // Hop to the UI thread for the modal prompt — keep this monitor responsive,
                // and never invoke Eto modals from a background thread.
                Eto.Forms.Application.Instance.AsyncInvoke(() =>
                {
                    // The user may have switched documents between tick and prompt.
                    if (!string.Equals(document_settings.GetTemplateFilePath(), template_path, StringComparison.OrdinalIgnoreCase))
                        return;

                    // Reached only if the settings still name the same file, compared without
                    // regard to letter case.
                    ShowTemplateEditedPrompt(document_settings, template_path);
                });
            }
        }
        catch
        {
            // Swallow — monitor is best-effort background polling.
        }
        finally
        {
            // Clears the guard after every path out of the tick, including early returns and
            // swallowed exceptions, so the next tick can run.
            System.Threading.Interlocked.Exchange(ref _templateWatchCheckInFlight, 0);
        }
    }

    /// <summary>
    /// Records the template file's current last-write time as already seen, so the watch timer
    /// reacts only to later writes. Null settings, an unset path or a missing file change nothing,
    /// and any exception is ignored.
    /// </summary>
    private static void StampTemplateWatchBaseline(Rhino.Collections.ArchivableDictionary document_settings)
    {
        try
        {
            string path = document_settings?.GetTemplateFilePath();
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
                return;

            document_settings.SetTemplateLastSeenWriteTimeUtc(System.IO.File.GetLastWriteTimeUtc(path));
        }
        catch
        {
            // Best-effort.
        }
    }

    /// <summary>
    /// Always called on the UI thread; it asks whether to reload the edited template. Only Yes
    /// reloads the template for the plug-in's document, re-stamps the baseline so the reloaded
    /// write time is not reported again, and refreshes the buttons.
    /// </summary>
    private void ShowTemplateEditedPrompt(Rhino.Collections.ArchivableDictionary document_settings, string modified_template_file_path)
    {
        var response = TelsazoMessageBox.Show(
            Rhino.UI.RhinoEtoApp.MainWindow,
            new TelsazoMessageBoxOptions
            {
                BrandImage = ResourceManager.appicon_eto,
                Yes = Language.Strings.Yes,
                No = Language.Strings.No,
                Cancel = Language.Strings.Cancel
            },
            Language.Strings.TemplateEditedReloadPrompt,
            Language.Strings.Information,
            MessageBoxButtons.YesNo,
            type: MessageBoxType.Question,
            defaultButton: MessageBoxDefaultButton.OK
        );

        if (response != DialogResult.Yes)
            return;

        ValreLixPlugIn.Instance.ReloadTemplate(ValreLixPlugIn.Instance.Document);
        StampTemplateWatchBaseline(document_settings);
        this.UpdateUIState(doc);
    }

    /// <summary>
    /// Resizing re-runs AdjustLayout so the grid grows and shrinks with the panel.
    /// </summary>
    private void EtoMainPanel_SizeChanged(object sender, EventArgs e)
    {
        this.AdjustLayout();
    }

    private void EtoMainPanel_LoadComplete(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Gives the grid the panel height minus 150 pixels for the other rows; a 400-pixel panel gets
    /// a 250-pixel grid. At 150 pixels or less the grid keeps its current height.
    /// </summary>
    public void AdjustLayout()
    {
        if (this.Height > 150)
        {
            this.grdLayout.Height = this.Height - 150;
        }
    }

    /// <summary>
    /// After the document and licence-agreement checks, generates detail-view match lines for the
    /// document with the argument true.
    /// </summary>
    private void BtnKeyplan_Click(object sender, EventArgs e)
    {
        if (doc == null) doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc;
        if (doc == null) return;

        if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            return;

        doc.GenerateDetailViewMatchLines(true);
    }

    /// <summary>
    /// After the document and licence-agreement checks, sorts the document's page views by name.
    /// </summary>
    private void BtnSort_Click(object sender, EventArgs e)
    {
        if (doc == null) doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc;
        if (doc == null) return;

        if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            return;

        doc.Views.SortPageViewsByName();
    }

    /// <summary>
    /// Opens the about dialog when licensing is valid and the license manager otherwise, both owned
    /// by this panel.
    /// </summary>
    private void LbLicenseStatus_Click(object sender, EventArgs e)
    {
        if (doc == null) doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc;
        if (doc == null) return;

        if (LicenseSpringLicensing.IsValid)
        {
            new EtoAbout(doc).ShowDialog(this);
        }
        else
        {
            //need to start registration process
            new EtoLicenseManager(doc).ShowModal(this);
        }
    }

    /// <summary>
    /// Duplicates the single selected layout. It returns silently when no template cache is loaded,
    /// nothing is selected or the plug-in queue is not empty, and does nothing when more than one
    /// row is selected.
    /// </summary>
    private void BtnDuplicate_Click(object sender, EventArgs e)
    {
        if (doc == null) doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc;
        if (doc == null) return;

        if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            return;

        if (ValreLixPlugIn.Instance.TemplateFileCache == null)
        {
            // If the user hasn't properly associated the template we cannot duplicate the layout
            return;
        }

        if (this.grdLayout.SelectedItem == null)
            return;

        // Any queued work blocks the action; the click is dropped, not deferred.
        if (ValreLixPlugIn.Instance.QueueLength != 0)
        {
            return;
        }

        try
        {
            if (this.grdLayout.SelectedRows.Count() == 1)
            {
                var newView = ((RhinoPageViewViewModel)this.grdLayout.SelectedItem).RhinoPageView.Duplicate(true);
                this.grdLayout.UnselectAll();
                // Rebuilds the view model so the copy appears, then selects the last row of the
                // rebuilt store.
                context.Initialise(doc);
                this.grdLayout.SelectedRow = this.grdLayout.DataStore.Count() - 1;

                newView.Document.Views.ActiveView = newView;
                // RhinoApp.Wait lets Rhino process pending messages so the new active view is
                // shown before the handler returns.
                Rhino.RhinoApp.Wait();
            }

        }
        catch (Exception ex)
        {
            // Failures go to the support dialog instead of propagating out of the Eto event.
            EtoSupport.Show(doc, ex);
        }
    }

    /// <summary>
    /// After the licence-agreement and licence checks, opens the layout editor modally for every
    /// selected layout, then rebuilds the grid. The using declaration disposes the editor when the
    /// handler returns, even if ShowModal throws.
    /// </summary>
    private void GrdLayout_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (doc == null) doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc;
        if (doc == null) return;

        if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            return;

        if (!LicenseSpringLicensing.IsValid)
            return;

        if (this.grdLayout.SelectedItems.Count() == 0)
            return;

        // The selection is copied into an array of the underlying page views before the dialog
        // opens.
        RhinoPageViewViewModel[] pageViews = this.grdLayout.SelectedItems.Cast<RhinoPageViewViewModel>().ToArray();
        RhinoPageView[] rhinoPageViews = new RhinoPageView[pageViews.Length];
        for(int i = 0; i < pageViews.Length; i++)
        {
            rhinoPageViews[i] = pageViews[i].RhinoPageView;
        }

        using EtoLayoutEdit layoutEdit = new(doc, rhinoPageViews);
        try
        {
            layoutEdit.ShowModal(this);
        }
        catch (Exception ex)
        {
            EtoSupport.Show(doc, ex);
        }

        UpdateFilteredDataSource();
    }

    /// <summary>
    /// Makes the selected layout the active view and zooms its viewport to the whole sheet, then
    /// refreshes the buttons.
    /// </summary>
    private void GrdLayout_SelectionChanged(object sender, EventArgs e)
    {
        if (doc == null) doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc;
        if (doc == null) return;

        if (this.grdLayout.SelectedItem != null)
        {

                // Redraw is off while the page is activated and zoomed, so those steps show as one
                // update.
                doc.Views.RedrawEnabled = false;
                var rpv = ((RhinoPageViewViewModel)this.grdLayout.SelectedItem).RhinoPageView;
                rpv.SetPageAsActive();
                doc.Views.ActiveView = rpv;

                // The rectangle runs from the world origin to (PageWidth, PageHeight) on the XY
                // plane; a 420 by 297 page zooms to exactly that box.
                Plane pg = Rhino.Geometry.Plane.WorldXY;
                Rectangle3d paperSize = new Rectangle3d(pg, rpv.PageWidth, rpv.PageHeight);
                BoundingBox bb = paperSize.BoundingBox;
                rpv.MainViewport.ZoomBoundingBox(bb);

                doc.Views.RedrawEnabled = true;

        }

        // Also runs when the selection is cleared, so duplicate is disabled again.
        UpdateUIState(doc);
    }

    /// <summary>
    /// Refreshes the grid and buttons once a document has finished opening, but only when the
    /// plug-in reports it is initialised or the current document is the template.
    /// </summary>
    private void RhinoDoc_EndOpenDocumentInitialViewUpdate(object sender, DocumentOpenEventArgs e)
    {
        //Only perform this action if this plugin is part of the active document
        if (!ValreLixPlugIn.Instance.InitialisedForValreLix && !ValreLixPlugIn.Instance.CurrentDocumentIsTELSAZOTemplate)
            return;

        UpdateFilteredDataSource();
        // Button state is judged against the opened document, while UpdateFilteredDataSource reads
        // the panel's own doc field.
        UpdateUIState(e.Document);
    }

    private void RhinoDoc_NewDocument(object sender, DocumentEventArgs e)
    {
        RebindDocument(e.Document);
    }

    private void RhinoDoc_ActiveDocumentChanged(object sender, DocumentEventArgs e)
    {
        RebindDocument(e.Document);
    }

    /// <summary>
    /// Switches the panel to a new or newly active document. A null document, the same serial
    /// number and any document on macOS are ignored, so on macOS only PanelShown changes doc.
    /// </summary>
    private void RebindDocument(RhinoDoc newDoc)
    {
        if (newDoc == null)
            return;

        if (newDoc.RuntimeSerialNumber == doc?.RuntimeSerialNumber)
            return;

        if (Rhino.Runtime.HostUtils.RunningOnOSX)
            return;

        doc = newDoc;

        // The grid and button refresh is posted to the UI thread instead of running inside the
        // Rhino event.
        Eto.Forms.Application.Instance.AsyncInvoke(() =>
        {
            UpdateFilteredDataSource();
            UpdateUIState(doc);
        });
    }

    /// <summary>
    /// Acts only on page views while the plug-in is initialised. It rebuilds the ordered list of
    /// main viewport ids and, only when that list differs from the last one, queues a pack update
    /// and refreshes the grid and buttons on the UI thread.
    /// </summary>
    private void RhinoView_Modified(object sender, ViewEventArgs e)
    {
        if (e.View is not RhinoPageView)
            return; //subsequent code is only applicable to page views

        //Only perform this action if this plugin is part of the active document
        if (!ValreLixPlugIn.Instance.InitialisedForValreLix)
            return;

        var newOrder = doc?.Views.GetPageViews()
            .OrderBy(v => v.PageNumber)
            .Select(v => v.MainViewport.Id)
            .ToList();

        // Swapping the page numbers of two sheets turns [A, B] into [B, A], which triggers an
        // update; zooming inside one page leaves the list equal and is skipped.
        if (newOrder == null || newOrder.SequenceEqual(_lastPageOrder))
            return; // no real change

        // Recorded even while a layout is being added, so the next change after the add compares
        // against the post-add order.
        _lastPageOrder = newOrder;

        if (!_isAddingLayout)
        {
            ValreLixPlugIn.Instance.EnqueueUnique(doc, Data.ObjectQueueAction.QueueAction.UpdatePack);

            Eto.Forms.Application.Instance.AsyncInvoke(() =>
            {
                UpdateFilteredDataSource();
                UpdateUIState(doc);
            });
        }
    }

    /// <summary>
    /// After the document and licence-agreement checks, opens the export dialog for the selected
    /// layouts; with no selection it passes an empty array.
    /// </summary>
    private void BtnExport_Click(object sender, EventArgs e)
    {
        if (doc == null) doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc;
        if (doc == null) return;

        if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            return;

        if (doc.Views.GetPageViews().Count() == 0)
        {
            //Should result in buttons being disabled--so this should never happen
            return;
        }

        RhinoPageViewViewModel[] pageViews = this.grdLayout.SelectedItems.Cast<RhinoPageViewViewModel>().ToArray();
        RhinoPageView[] rhinoPageViews = new RhinoPageView[pageViews.Count()];
        for (int i = 0; i < rhinoPageViews.Length; i++)
        {
            rhinoPageViews[i] = pageViews[i].RhinoPageView;
        }


        using var form = new EtoPackExport(doc, rhinoPageViews)
        {
            Title = Language.Strings.ValreLixExporter,
        };
        form.ShowModal(this);
    }

    /// <summary>
    /// With no pages it creates the first one, sized from the default title block and named from
    /// the initial layout setting. With one row selected it inserts a page after that row, named by
    /// incrementing its name. Otherwise it appends after the last page, named from that page's
    /// name. The template cache must be loaded and the queue empty.
    /// </summary>
    private void BtnAdd_Click(object sender, EventArgs e)
    {
        if (doc == null) doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc;
        if (doc == null) return;

        if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            return;

        if (ValreLixPlugIn.Instance.TemplateFileCache == null)
        {
            // If the user hasn't properly associated the template we cannot add pages
            return;
        }


        if (ValreLixPlugIn.Instance.QueueLength != 0)
        {
            return;
        }

        // Holds back the pack update and refresh that RhinoView_Modified would start; the finally
        // block clears it even on error.
        _isAddingLayout = true;
        try
        {
            if (doc.Views.GetPageViews().Length == 0)
            {
                Guid instance_definition_id = ValreLixPlugIn.Instance.DocumentSettings.GetDefaultTitleBlockInstanceDefinitionId(); //Ensure there's a default if the template is not loaded (licensing, plug-in error etc.)
                // The paper size is read from the user dictionary of the default title block
                // instance definition in the template cache.
                var paper_size = ValreLixPlugIn.Instance.TemplateFileCache.AllInstanceDefinitions.FindId(instance_definition_id).UserDictionary.GetPaperSize();

                string initialLayoutName = ValreLixPlugIn.Instance.DocumentSettings.GetInitialLayoutName();

                RhinoPageView? addedPageView;
                // An empty initial name passes null, which leaves the page name to Rhino.
                if (initialLayoutName == string.Empty)
                {
                    addedPageView = doc.Views.AddPageView(null, paper_size.width, paper_size.height);
                }
                else
                {
                    addedPageView = doc.Views.AddPageView(initialLayoutName, paper_size.width, paper_size.height);
                }

                if (addedPageView != null)
                {
                    doc.Views.ActiveView = addedPageView;
                }
            }
            else
            {

                if (this.grdLayout.SelectedRows.Count() == 1)
                {
                    RhinoPageViewViewModel current = (RhinoPageViewViewModel)this.grdLayout.SelectedItem;
                    string pageName = current.PageName.IncrementAlphaNumeric();
                    // The new page takes its paper size from the selected page's title block.
                    var newView = doc.Views.AddPageView(pageName, current.RhinoPageView.GetTitleblockPaperSize().width, current.RhinoPageView.GetTitleblockPaperSize().height);
                    // Placed directly after the selected page by page number; the grid is then
                    // rebuilt and the row at the new page number selected.
                    newView.PageNumber = current.RhinoPageView.PageNumber + 1;
                    UpdateFilteredDataSource();
                    this.grdLayout.UnselectAll();
                    this.grdLayout.SelectRow(newView.PageNumber);
                    doc.Views.ActiveView = newView;
                }
                else
                {
                    // The last entry that GetPageViews returns is the page the new one follows,
                    // and it supplies the name and paper size.
                    RhinoPageView lastView = doc.Views.GetPageViews().Last();
                    string pageName = lastView.PageName.IncrementAlphaNumeric();
                    var newView = doc.Views.AddPageView(pageName, lastView.GetTitleblockPaperSize().width, lastView.GetTitleblockPaperSize().height);
                    UpdateFilteredDataSource();
                    this.grdLayout.SelectRow(this.grdLayout.DataStore.Count() - 1);
                    if (newView != null)
                    {
                        // Rhino 9 will not automatically set the view as active.
                        doc.Views.ActiveView = newView;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            EtoSupport.Show(doc, ex);
        }
        finally
        {
            _isAddingLayout = false;
        }

        // Runs after the flag is cleared, whether or not the add succeeded.
        UpdateUIState(doc);
        Rhino.RhinoApp.Wait();
    }

    #endregion Control events

    #region UI Interaction methods

    /// <summary>
    /// After the licence-agreement check, writes a message to the command line when no template
    /// cache is loaded; otherwise it refreshes the button state.
    /// </summary>
    private void BtnInitialisePack_Click(object sender, EventArgs e)
    {
        if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            return;

        if (ValreLixPlugIn.Instance.TemplateFileCache == null)
        {
            RhinoApp.WriteLine(Language.Strings.CouldNotLoadTemplate);
            return;
        }

        UpdateUIState(doc);
    }


    #endregion UI Interaction methods

    #region UI management methods

    /// <summary>
    /// Works out the banner text and colour, the enabled state and image of each button, and the
    /// template link, from licence state and the given document. The parameter shadows the doc
    /// field, so the caller chooses which document is judged. Returns at once if the panel is
    /// disposed.
    /// </summary>
    internal void UpdateUIState(RhinoDoc doc)
    {
        if (this.IsDisposed)
            return;

        var currentDocIsTemplate = ValreLixPlugIn.Instance.CurrentDocumentIsTELSAZOTemplate;

        // When the licensing check passes but the current licence itself is not valid, the button
        // states are left as they were.
        if (LicenseSpringLicensing.IsValid)
        {
            banner.SetLicenseLinkText(ValreLixPlugIn.Instance.AssemblyInformationalVersion ?? "");
            banner.SetLicenseLinkTextColour(SystemColors.ControlText);

            if (LicenseSpringLicensing.CurrentLicense.IsValid())
            {
                btnAdd.Enabled = !currentDocIsTemplate;
                btnKeyplan.Enabled = !currentDocIsTemplate && ValreLixPlugIn.Instance.InitialisedForValreLix;

                // With no data store or no document, every button except add and key plan is
                // disabled.
                if (grdLayout.DataStore == null || doc == null)
                {
                    btnExport.Enabled = false;
                    btnDuplicate.Enabled = false;
                    btnSort.Enabled = false;
                    btnRefresh.Enabled = false;
                }
                else
                {
                    // Export and refresh need at least one page, sort needs two, and duplicate
                    // needs exactly one selected row. A document with one page and one selected
                    // row enables export, refresh and duplicate but not sort.
                    btnExport.Enabled = doc.Views.GetPageViews().Count() > 0;
                    btnDuplicate.Enabled = this.grdLayout.SelectedRows.Count() == 1;
                    btnSort.Enabled = doc.Views.GetPageViews().Count() > 1;
                    btnRefresh.Enabled = doc.Views.GetPageViews().Count() > 0;
                }
            }
        }
        else
        {
            // Unlicensed: the banner shows the application name, the version and an unlicensed
            // note in the warning colour, and every action button is disabled.
            banner.SetLicenseLinkText($"{TELSAZO.Pack.Properties.Settings.Default.InformalApplicationName} v{ValreLixPlugIn.Instance.AssemblyInformationalVersion} ({Language.Strings.Unlicensed})");
            banner.SetLicenseLinkTextColour(SettingDefaults.COLOUR_WARNING);
            btnExport.Enabled = false;
            btnDuplicate.Enabled = false;
            btnAdd.Enabled = false;
            btnSort.Enabled = false;
            btnKeyplan.Enabled = false;
            btnRefresh.Enabled = false;
        }

        btnAdd.ToolTip = currentDocIsTemplate ? Language.Strings.AddLayoutDisabledTemplateEditModeTip : Language.Strings.AddLayoutTip;

        if(currentDocIsTemplate)
        { 
            this.lbTemplateFile.Text = Language.Strings.TemplateEditMode;
            this.lbTemplateFile.ToolTip = Language.Strings.TemplateEditModeTip;
            this.lbTemplateFile.ApplyLinkButton(currentlyUnassigned: false);
            this.lbTemplateFile.TextColor = SettingDefaults.COLOUR_WARNING;
        }
        else
        { 
            bool showAsUnassigned = ValreLixPlugIn.Instance.TemplateIsAttached;
            // Falls back to the metric measurement system when there is no document, and to the
            // metric default template path when nothing is stored or inferred. The link shows only
            // the file name; the tooltip shows the full path.
            var currentTemplatePathOrInferred = ValreLixPlugIn.Instance.DocumentSettings.GetTemplateFilePathInferred(doc?.GetMeasurementSystem() ?? MeasurementSystem.Metric) ?? SettingDefaults.METRIC_TEMPLATE_FILE_PATH;
            this.lbTemplateFile.Text = $"{Language.Strings.Template}: {System.IO.Path.GetFileName(currentTemplatePathOrInferred)}";
            this.lbTemplateFile.ToolTip = currentTemplatePathOrInferred;

            this.lbTemplateFile.ApplyLinkButton(currentlyUnassigned: showAsUnassigned);
        }


        this.Content = this.layout_active;

        // Each button's image is set from its enabled flag once all the flags are settled.
        this.btnExport.Image = this.btnExport.Enabled ? ResourceManager.icons_24x24_pdfExport : ResourceManager.icons_24x24_pdfExport_disabled;
        this.btnDuplicate.Image = this.btnDuplicate.Enabled ? ResourceManager.icons_24x24_pdfDuplicate : ResourceManager.icons_24x24_pdfDuplicate_disabled;
        this.btnAdd.Image = this.btnAdd.Enabled ? ResourceManager.icons_24x24_pdfAdd : ResourceManager.icons_24x24_pdfAdd_disabled;
        this.btnSort.Image = this.btnSort.Enabled ? ResourceManager.icons_24x24_pdfSort : ResourceManager.icons_24x24_pdfSort_disabled;
        this.btnKeyplan.Image = this.btnKeyplan.Enabled ? ResourceManager.icons_24x24_pdfKeyplan : ResourceManager.icons_24x24_pdfKeyplan_disabled;
        this.btnRefresh.Image = this.btnRefresh.Enabled ? ResourceManager.icons_24x24_refresh : ResourceManager.icons_24x24_refresh_disabled;
    }

    /// <summary>
    /// Rebuilds the view model from doc and records the page order that RhinoView_Modified compares
    /// against, so a refresh made here is not later taken for a reorder. Does nothing while doc is
    /// null.
    /// </summary>
    public void UpdateFilteredDataSource()
    {
        if (doc == null)
            return;
        context.Initialise(doc);

        _lastPageOrder = doc.Views.GetPageViews()
            .OrderBy(v => v.PageNumber)
            .Select(v => v.MainViewport.Id)
            .ToList();

    }

    #endregion UI management methods

    #region IPanel implementations

    /// <summary>
    /// Switches to the shown document when it differs from the current one, keeping the current
    /// document if none is found. It then refreshes the grid, the buttons and the grid height.
    /// Unlike RebindDocument, this also runs on macOS.
    /// </summary>
    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
        if (doc == null || doc.RuntimeSerialNumber != documentSerialNumber)
        {
            var shown = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber) ?? RhinoDoc.ActiveDoc;
            if (shown != null)
                doc = shown;
        }

        UpdateFilteredDataSource();
        UpdateUIState(doc);
        AdjustLayout();
    }

    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason) {}

    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument) {}

    #endregion IPanel implementations
}
