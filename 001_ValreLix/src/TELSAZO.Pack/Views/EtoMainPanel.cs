/*
 * Provides a docked Rhino panel that lists the document's page layouts in a grid and lets the user
 * add, duplicate, sort, refresh, edit and export them, draw keyplan match lines, and attach or
 * detach a template file. The panel keeps one current RhinoDoc in `doc`, resolving it lazily from
 * the serial number it was created with or from the active document, and fills its grid from a
 * MainPanelViewModel whose `Initialise` is called again whenever the pages may have changed.
 * Button handlers check the document, EULA acceptance and plug-in state before they act, and most
 * of them then call `UpdateUIState`, which sets button enablement, icons and the template link
 * from the licence and page count. Changes to pages are handed to the plug-in's queue through
 * `EnqueueUnique` instead of being applied here. A snapshot of page order, refreshed by
 * `UpdateFilteredDataSource`, lets the view-modified handler tell a reorder apart from an add or
 * delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

using Eto.Drawing;
using Eto.Forms;
using TELSAZO.Common;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

using TELSAZO.Pack.Data;
using AssemblyResource = TELSAZO.Pack.Resources.ResourceManager;
using TELSAZO.Pack.ViewModels;
using TELSAZO.Pack.Language;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;
using TELSAZO.Pack.Utilities;
using TELSAZO.Pack.Licensing;
using TELSAZO.Common.UI.Controls;
using TELSAZO.Licensing;
using Font = Eto.Drawing.Font;

namespace TELSAZO.Pack.Views
{
    [System.Runtime.InteropServices.Guid("436D4FB1-B989-44AB-BAC1-F2A0190D9AA3")]
    public class EtoMainPanel : Panel, IPanel
    {
        #region panel registration

        /// <summary>
        /// Comes from the Guid attribute on the class, so the id stays fixed across sessions and
        /// can be used to register and find this panel.
        /// </summary>
        public static Guid PanelId => typeof(EtoMainPanel).GUID;
        /// <summary>
        /// Runtime serial number of the document this panel was created for; handlers use it to
        /// find the document again when `doc` is null.
        /// </summary>
        private readonly uint m_document_sn;

        /// <summary>
        /// Current document; it can be replaced by `RebindDocument` and `PanelShown`, and it may
        /// still be null if no document could be resolved.
        /// </summary>
        private RhinoDoc doc;

        /// <summary>
        /// View model whose `RhinoPageViews` collection is the grid's data store; `Initialise(doc)`
        /// rebuilds it from the document's pages.
        /// </summary>
        private MainPanelViewModel context;

        /// <summary>
        /// True only while `BtnAdd_Click` is creating and numbering a page, so that
        /// `RhinoView_Modified` does not queue a pack update for that change.
        /// </summary>
        private bool _isAddingLayout;

        #endregion

        #region UI style
        /// <summary>
        /// Width and height in pixels of every toolbar image button, matching the 24x24 icon
        /// resources.
        /// </summary>
        internal readonly int CTL_IMAGE_BUTTON_SIDE = 24;

        #endregion

        #region UI controls

        /// <summary>
        /// Root layout that holds the banner, the toolbar row, the grid and the template link;
        /// `UpdateUIState` assigns it to `Content` again.
        /// </summary>
        private DynamicLayout layout_active;
        private GridView grdLayout;
        private LinkButton lbTemplateFile;
        private ImageButton btnExport;
        private ImageButton btnAdd;
        private ImageButton btnDuplicate;
        private ImageButton btnSort;
        private ImageButton btnKeyplan;
        private ImageButton btnRefresh;

        #endregion

        #region UI buttons/events

        /// <summary>
        /// Removes all UI events associated with this panel
        /// </summary>
        public void DetachEvents()
        {
            btnAdd.Click -= BtnAdd_Click;
            btnExport.Click -= BtnExport_Click;
            btnDuplicate.Click -= BtnDuplicate_Click;
            btnSort.Click -= BtnSort_Click;
            btnKeyplan.Click -= BtnKeyplan_Click;
            btnRefresh.Click -= BtnRefresh_Click;

            lbTemplateFile.Click -= LbTemplateFile_Click;

            grdLayout.MouseDoubleClick -= GrdLayout_MouseDoubleClick;
            grdLayout.SelectionChanged -= GrdLayout_SelectionChanged;
            grdLayout.CellClick -= GrdLayout_CellClick;

            banner.LicenseLinkClicked -= LbLicenseStatus_Click;
            banner.LicenseTextChanged -= Banner_LicenseTextChanged;

            LoadComplete -= EtoMainPanel_LoadComplete;
            SizeChanged -= EtoMainPanel_SizeChanged;

            RhinoDoc.EndOpenDocumentInitialViewUpdate -= RhinoDoc_EndOpenDocumentInitialViewUpdate;
            RhinoDoc.NewDocument -= RhinoDoc_NewDocument;
            RhinoDoc.ActiveDocumentChanged -= RhinoDoc_ActiveDocumentChanged;
            Rhino.Display.RhinoView.Modified -= RhinoView_Modified;
        }

        private void Banner_LicenseTextChanged(object? sender, EventArgs e)
        {
            // A one-shot timer moves `AdjustLayout` to a later UI tick, about 0.1 s, so it runs
            // after the banner has handled its own text change instead of inside that event.
            UITimer timer = new UITimer
            {
                Interval = 0.1
            };

            timer.Elapsed += (s, _) =>
            {
                // `UITimer` repeats until it is stopped, so it is stopped and disposed on the
                // first tick to keep the resize a single call.
                timer.Stop(); // run once
                timer.Dispose();

                AdjustLayout();
            };

            timer.Start();
        }

        /// <summary>
        /// Associates all relevant UI events with this panel
        /// </summary>
        public void AttachEvents()
        {
            // Detaching first keeps each handler attached exactly once. It needs every control
            // field to be created already, which is why the constructor calls this method last.
            DetachEvents(); // make sure there are no dangling events in case this is double-called

            btnAdd.Click += BtnAdd_Click;
            btnExport.Click += BtnExport_Click;
            btnDuplicate.Click += BtnDuplicate_Click;
            btnSort.Click += BtnSort_Click;
            btnKeyplan.Click += BtnKeyplan_Click;
            btnRefresh.Click += BtnRefresh_Click;

            lbTemplateFile.Click += LbTemplateFile_Click;

            grdLayout.MouseDoubleClick += GrdLayout_MouseDoubleClick;
            grdLayout.SelectionChanged += GrdLayout_SelectionChanged;
            grdLayout.CellClick += GrdLayout_CellClick;

            banner.LicenseLinkClicked += LbLicenseStatus_Click;
            banner.LicenseTextChanged += Banner_LicenseTextChanged;

            LoadComplete += EtoMainPanel_LoadComplete;
            SizeChanged += EtoMainPanel_SizeChanged;

            RhinoDoc.EndOpenDocumentInitialViewUpdate += RhinoDoc_EndOpenDocumentInitialViewUpdate;
            RhinoDoc.NewDocument += RhinoDoc_NewDocument;
            RhinoDoc.ActiveDocumentChanged += RhinoDoc_ActiveDocumentChanged;
            Rhino.Display.RhinoView.Modified += RhinoView_Modified;
        }

        /// <summary>
        /// Queues an update for the pages selected in the grid or, with no selection, for the
        /// active page. The work runs later through the plug-in queue, not here.
        /// </summary>
        private void BtnRefresh_Click(object? sender, EventArgs e)
        {
            if (doc == null)
            {
                // Same lazy resolution as in the other handlers: the panel's own document by
                // serial number, otherwise the active document. Either can be null, hence the
                // second check.
                doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc!;
            }

            if (doc == null)
            {
                return;
            }

            // `UpdateUIState` enables this button only with a valid licence and at least one page,
            // so a disabled button makes the handler do nothing.
            if (btnRefresh.Enabled)
            {
                // A selection takes priority: every selected page is queued separately, and the
                // method returns without looking at the active view.
                if (grdLayout.SelectedItems.Count() > 0)
                {
                    foreach (RhinoPageViewViewModel item in grdLayout.SelectedItems)
                    {
                        ValreLixPlugIn.Instance.EnqueueUnique(item.RhinoPageView, Data.ObjectQueueAction.QueueAction.Update);
                    }

                    return;
                }

                RhinoView? view = doc.Views.ActiveView;

                if (view == null)
                    return;

                if (view is RhinoPageView pageView)
                {
                    string? pageName = pageView.PageName;

                    // If this is a Layout = an ActiveSpace page)
                    if (pageView.PageIsActive)
                    {
                        ValreLixPlugIn.Instance.EnqueueUnique(pageView, Data.ObjectQueueAction.QueueAction.Update);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the checkbox columns by hand because every column is defined with `Editable =
        /// false`. Indices follow the order the constructor adds columns: 3 is "include in pack"
        /// and 4 is "show north".
        /// </summary>
        private void GrdLayout_CellClick(object? sender, GridCellMouseEventArgs e)
        {
            if (e.GridColumn == null)
                return;

            GridView grid = (GridView)sender!;
            RhinoPageViewViewModel? item = e.Item as RhinoPageViewViewModel;

            switch (e.Column)
            {
                case 3:
                    {
                        // The new value is taken from the clicked row and applied to the whole
                        // selection, so rows with mixed values all end up equal. For example,
                        // clicking an unchecked row while three rows are selected checks all
                        // three.
                        bool newPrint = !item!.Print;
                        item.Print = newPrint;

                        // If the clicked row is not part of the selection, only that row changes
                        // and the selection is left alone.
                        if (grid.SelectedItems.Contains(item))
                        {
                            foreach (RhinoPageViewViewModel selected in grid.SelectedItems)
                            {
                                selected.Print = newPrint;
                            }
                        }

                        // Marking the event handled stops the grid from doing its default
                        // processing of the click.
                        e.Handled = true;
                        break;
                    }

                case 4:
                    {
                        bool nowShowing = !item!.ShowNorth;
                        item.ShowNorth = nowShowing;

                        if (grid.SelectedItems.Contains(item))
                        {
                            foreach (RhinoPageViewViewModel selected in grid.SelectedItems)
                            {
                                selected.ShowNorth = nowShowing;
                            }
                        }

                        e.Handled = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs the template dialog and follows one of three paths: clear, link an existing file,
        /// or link a new copy. All paths that do not cancel meet at a shared step that stores the
        /// path and reloads the template when the path changed. Cancelling or failing at any point
        /// returns before any document setting is written.
        /// </summary>
        private void LbTemplateFile_Click(object? sender, EventArgs e)
        {
            // Settings: resources and templates
            PersistentSettings settings = ValreLixPlugIn.Instance.Settings;
            // Per-document settings; this is where the linked template path is stored, separate
            // from the global `settings`.
            ArchivableDictionary documentSettings = ValreLixPlugIn.Instance.DocumentSettings;

            // Getting computed linked template file path
            string? templateFilePath = settings.GetTemplateFilePath();
            // Stays null on the Clear path, so the shared step below stores a null path and skips
            // the reload.
            string? assignedFilePath = null;

            // EtoProjectTemplateDialog: LinkExisting, Clear, LinkNew
            var result = new EtoProjectTemplateDialog().ShowModal(this);

            // Path 1: Clear Template
            if (result == TemplateFileDialogResult.Clear)
            {
                // Ask for confirmation
                DialogResult clearDialogResult = MessageBox.Show(
                    this,
                    Strings.ClearTemplateMessage,
                    Strings.TemplateManager,
                    MessageBoxButtons.YesNoCancel, // offer Yes (save first) / No (clear) / Cancel (abort)
                    MessageBoxType.Question,
                    MessageBoxDefaultButton.OK
                    );

                // Yes writes the current template cache to a new file before detaching; No
                // detaches without saving; every other answer leaves everything unchanged.
                switch (clearDialogResult)
                {
                    case DialogResult.Yes:
                        // Prompt for save location (separate file)
                        SaveFileDialog sfd = new()
                        {
                            Title = Strings.CreateProjectTemplate,
                        };

                        // Filter: Rhino file type ASCII (.3dm)
                        sfd.Filters.Add(new FileFilter(Strings.ValreLix + " " + Strings.Template, ".3dm"));

                        // Check for cancellation
                        if (sfd.ShowDialog(this) != DialogResult.Ok)
                        {
                            return; // [CANCELLED] abort save, don't clear anything
                        }

                        // Save a copy of the current template
                        try
                        {
                            // Writes the in-memory template, not the file on disk, using the
                            // cache's own archive version. Any exception stops the handler before
                            // `DisassociateTemplate` runs, so the template is never cleared
                            // without its copy being saved.
                            ValreLixPlugIn.Instance.TemplateFileCache!.Write(sfd.FileName, ValreLixPlugIn.Instance.TemplateFileCache.ArchiveVersion);
                        }
                        catch
                        {
                            RhinoApp.WriteLine(Strings.CouldNotWriteTemplateFile);
                            return; // [FAILURE] abort if archive save fails
                        }

                        // Clear the existing attached template
                        ValreLixPlugIn.Instance.DisassociateTemplate();

                        break;
                    case DialogResult.No:
                        // Clear the existing attached template
                        ValreLixPlugIn.Instance.DisassociateTemplate(); // clear file association

                        break;

                    case DialogResult.None:
                    case DialogResult.Ok:
                    case DialogResult.Cancel:
                    default:
                        return; // [CANCELLED] abort completely
                }
            }

            // Path 2: Link existing template
            else if (result == TemplateFileDialogResult.LinkExisting)
            {
                // Prompt for new Rhino3dm file
                OpenFileDialog ofd = new()
                {
                    Title = Strings.ChooseTemplateToBind,
                };

                // Filter: Rhino file type ASCII (.3dm)
                ofd.Filters.Add(new FileFilter(Strings.ValreLix + " " + Strings.Template, ".3dm"));

                // Check for cancellation
                if (ofd.ShowDialog(this) != DialogResult.Ok)
                    return; // [CANCELLED] abort file selection, don't change tracked file path

                // Only the path is recorded here; the file is neither read nor copied.
                assignedFilePath = ofd.FileName;
            }

            // Path 3: Link new template
            else if (result == TemplateFileDialogResult.LinkNew)
            {
                // Prompt for save location
                SaveFileDialog sfd = new()
                {
                    Title = Strings.CreateProjectTemplate,
                };

                // Filter: Rhino file type ASCII (.3dm)
                sfd.Filters.Add(new FileFilter(Strings.ValreLix + " " + Strings.Template, ".3dm"));

                // Check for cancellation
                if (sfd.ShowDialog(this) != DialogResult.Ok)
                    return; // [CANCELLED] abort file selection, don't change tracked file path

                // When a template is attached, the in-memory cache may differ from its source
                // file, so the cache is written to the new location instead of copying the file.
                if (ValreLixPlugIn.Instance.TemplateIsAttached)
                {
                    // Users may or may not have already overwritten existing template file in memory, so we'll need to save it to a new location

                    try
                    {
                        if (ValreLixPlugIn.Instance.TemplateFileCache != null)
                        {
                            ValreLixPlugIn.Instance.TemplateFileCache.Write(sfd.FileName, ValreLixPlugIn.Instance.TemplateFileCache.ArchiveVersion);
                            assignedFilePath = sfd.FileName;
                        }
                    }
                    catch
                    {
                        RhinoApp.WriteLine(Strings.CouldNotWriteTemplateFile);
                        return; // [FAILURE] File could not be written
                    }
                }
                else
                {
                    // If existing template file on disk hasn't been overwritten, we can just copy it
                    try
                    {
                        // The unattached case copies the computed template path on disk,
                        // overwriting any file already at the chosen location.
                        File.Copy(templateFilePath!, sfd.FileName, true);
                        assignedFilePath = sfd.FileName;
                    }
                    catch
                    {
                        RhinoApp.WriteLine(Strings.CouldNotCopyTemplateFile);
                        return; // [FAILURE] File could not be created
                    }
                }
            }
            else
            {
                return;
            }

            // Update file path if different and if "Clear" command was not issued
            bool updateData = documentSettings.GetTemplateFilePath() != assignedFilePath;
            documentSettings.SetTemplateFilePath(assignedFilePath);

            if (updateData && assignedFilePath is not null)
            {

                // Detaching also clears the stored path, so the path is written a second time
                // right after it.
                if (ValreLixPlugIn.Instance.TemplateIsAttached)
                {
                    ValreLixPlugIn.Instance.DisassociateTemplate(); // clear existing attached template file
                    documentSettings.SetTemplateFilePath(assignedFilePath); // detaching clears the path
                }

                // The cache is checked after the path change. Only when it exists is the whole
                // document queued for a pack rebuild; otherwise a failure is reported on the
                // command line.
                if (ValreLixPlugIn.Instance.TemplateFileCache == null)
                {
                    RhinoApp.WriteLine(Strings.CouldNotLoadTemplate);
                }
                else
                {
                    RhinoApp.WriteLine(Strings.SuccessLoadingTemplateCache);

                    ValreLixPlugIn.Instance.EnqueueUnique(ValreLixPlugIn.Instance.Document, Data.ObjectQueueAction.QueueAction.UpdatePack); // rebuild rhino objects
                }
            }

            // Refreshes the link text, tooltip and attached styling even when nothing was
            // reloaded, for example after Clear.
            UpdateUIState(doc);
        }

        private void EtoMainPanel_SizeChanged(object? sender, EventArgs e)
        {
            AdjustLayout();
        }

        private void EtoMainPanel_LoadComplete(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reserves 150 pixels for the banner, toolbar and template link and gives the rest to the
        /// grid. For example, a panel 600 pixels tall gets a 450-pixel grid; at 150 pixels or less
        /// the grid height is not changed.
        /// </summary>
        public void AdjustLayout()
        {
            if (Height > 150)
                grdLayout.Height = Height - 150;
        }

        /// <summary>
        /// Regenerates the detail-view match lines with `overwrite_objects: true`, so existing
        /// match-line objects are replaced rather than added to. The button is enabled only while
        /// the plug-in is initialised for this document.
        /// </summary>
        private void BtnKeyplan_Click(object? sender, EventArgs e)
        {
            if (doc == null)
            {
                doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc!;
            }

            if (doc == null)
            {
                return;
            }

            if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            {
                return;
            }

            doc.GenerateDetailViewMatchLines(overwrite_objects: true);
        }

        private void BtnSort_Click(object? sender, EventArgs e)
        {
            if (doc == null)
            {
                doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc!;
            }

            if (doc == null)
            {
                return;
            }

            if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            {
                return;
            }

            // Reorders the page views by name. The resulting view modifications reach
            // `RhinoView_Modified`, which sees a same-length reorder and queues a pack update.
            doc.Views.SortPageViewsByName();
        }

        private void LbLicenseStatus_Click(object? sender, EventArgs e)
        {
            if (doc == null)
            {
                doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc!;
            }

            if (doc == null)
            {
                return;
            }

            // With a valid licence the link opens the about dialog without blocking; without one
            // it opens the licence manager as a modal dialog.
            if (LicenseSpringLicensing.IsValid)
            {
                // Show the user the info dialog
                new EtoAbout(doc).ShowDialog(this);
            }
            else
            {
                // Show the user the license management dialog
                new EtoLicenseManager(doc).ShowModal(this);
            }
        }

        /// <summary>
        /// Duplicates the single selected page and selects the copy. It refuses to run without a
        /// loaded template, with no selection, or while the plug-in queue still holds work, so the
        /// copy is not made during an update in progress.
        /// </summary>
        private void BtnDuplicate_Click(object? sender, EventArgs e)
        {
            if (doc == null)
            {
                doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc!;
            }

            if (doc == null)
            {
                return;
            }

            if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            {
                return;
            }

            if (ValreLixPlugIn.Instance.TemplateFileCache == null)
            {
                return;
            }

            // Check for user selection
            if (grdLayout.SelectedItem == null)
            {
                return;
            }

            if (ValreLixPlugIn.Instance.QueueLength != 0)
            {
                return;
            }

            // Duplicate the currently selected drawing
            try
            {
                // `SelectedItem` can be set while several rows are selected, so the count is
                // checked again and nothing is duplicated for a multiple selection.
                if (grdLayout.SelectedRows.Count() == 1)
                {
                    // In RhinoCommon, `Duplicate(true)` copies the page's geometry along with the
                    // layout.
                    RhinoPageView duplicate = ((RhinoPageViewViewModel)grdLayout.SelectedItem).RhinoPageView.Duplicate(true);
                    grdLayout.UnselectAll();

                    context.Initialise(doc);
                    // Assumes the duplicate is added at the end of the page list, so after the
                    // grid is rebuilt the last row is the new page.
                    grdLayout.SelectedRow = grdLayout.DataStore.Count() - 1; // Select the last (newly added) row
                    duplicate.Document.Views.ActiveView = duplicate;

                    // Lets Rhino process pending messages so the view switch is carried out before
                    // the handler returns.
                    RhinoApp.Wait();
                }
            }
            catch (Exception ex)
            {
                EtoSupport.Show(doc, ex);
            }
        }

        /// <summary>
        /// Opens the layout editor for every selected page. Unlike the other grid actions it also
        /// needs a valid licence, not only EULA acceptance.
        /// </summary>
        private void GrdLayout_MouseDoubleClick(object? sender, MouseEventArgs e)
        {
            if (doc == null)
            {
                doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc!;
            }

            if (doc == null)
            {
                return;
            }

            if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            {
                return;
            }

            if (!LicenseSpringLicensing.IsValid)
            {
                return;
            }

            if (grdLayout.SelectedItems.Count() == 0)
            {
                return;
            }

            // Convert to List first to avoid a[b[c]] indexers from constantly querying grid UI layer
            var vms = grdLayout.SelectedItems.Cast<RhinoPageViewViewModel>().ToArray();
            // The RhinoPageView references are taken out of the view models up front, so the
            // editor gets a plain array and does not depend on the grid's selection while it is
            // open.
            var selectedItems = new RhinoPageView[vms.Length];
            for (int i = 0; i < vms.Length; i++)
            {
                selectedItems[i] = vms[i].RhinoPageView;
            }

            using EtoLayoutEdit edit = new(doc, selectedItems);

            try
            {
                // Runs modally, so the refresh below happens only after the editor has closed; an
                // exception is shown through the support dialog and the grid is still refreshed.
                edit.ShowModal(this);
            }
            catch (Exception ex)
            {
                EtoSupport.Show(doc, ex);
            }

            // Rebuilds the rows so that edited names, titles or scales appear in the grid.
            UpdateFilteredDataSource();
        }

        /// <summary>
        /// Activates and zooms to the page of `SelectedItem`, which is a single row even when
        /// several are selected. It then refreshes button states, because Duplicate depends on how
        /// many rows are selected.
        /// </summary>
        private void GrdLayout_SelectionChanged(object? sender, EventArgs e)
        {
            if (doc == null)
            {
                doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc!;
            }

            if (doc == null)
            {
                return;
            }

            if (grdLayout.SelectedItem != null)
            {
                // Redraw is turned off while the page is switched and zoomed so that only the
                // final state is drawn, and it is turned back on afterwards.
                doc.Views.RedrawEnabled = false;
                var rhinoPageView = ((RhinoPageViewViewModel)grdLayout.SelectedItem).RhinoPageView;

                // Make active
                rhinoPageView.SetPageAsActive();
                doc.Views.ActiveView = rhinoPageView;

                // A rectangle on world XY from the origin to (PageWidth, PageHeight) covers the
                // whole sheet. For an A3 landscape page in millimetres that is 420 by 297, and
                // that box is what the viewport zooms to.
                var rectangle = new Rectangle3d(Plane.WorldXY, rhinoPageView.PageWidth, rhinoPageView.PageHeight);
                var bbox = rectangle.BoundingBox;

                // Zoom to the page extents
                rhinoPageView.MainViewport.ZoomBoundingBox(bbox);
                doc.Views.RedrawEnabled = true;
            }

            UpdateUIState(doc);
        }

        /// <summary>
        /// Once a document has finished opening, the grid and buttons are refreshed, but only if
        /// the plug-in reports it is initialised for this document.
        /// </summary>
        private void RhinoDoc_EndOpenDocumentInitialViewUpdate(object? sender, DocumentOpenEventArgs e)
        {
            if (!ValreLixPlugIn.Instance.InitialisedForValreLix)
                return;

            UpdateFilteredDataSource();
            UpdateUIState(e.Document);
        }

        private void RhinoDoc_NewDocument(object? sender, DocumentEventArgs e)
        {
            RebindDocument(e.Document);
        }

        private void RhinoDoc_ActiveDocumentChanged(object? sender, DocumentEventArgs e)
        {
            RebindDocument(e.Document);
        }

        /// <summary>
        /// New-document and active-document events both come here. `doc` is switched only when the
        /// serial number differs, and the refresh is posted with `AsyncInvoke` so it runs later on
        /// the UI thread rather than inside Rhino's event.
        /// </summary>
        private void RebindDocument(RhinoDoc? newDoc)
        {
            if (newDoc == null)
                return;

            // Rhino calls ActiveDocumentChanged repeatedly with the same document.
            // We only want to rebind if the document actually changed.
            if (newDoc.RuntimeSerialNumber == doc?.RuntimeSerialNumber)
                return;

            // On macOS this rebinding is skipped and the panel keeps its current document;
            // `PanelShown` can still rebind it.
            if (Rhino.Runtime.HostUtils.RunningOnOSX)
                return;

            doc = newDoc;

            Application.Instance.AsyncInvoke(() =>
            {
                UpdateFilteredDataSource();
                UpdateUIState(doc);
            });
        }

        // Page order snapshot, stored by main viewport id
        private List<Guid> _lastPageOrder = new List<Guid>();

        /// <summary>
        /// Uses the order snapshot to detect reordered pages. For example, a change from [A, B, C]
        /// to [A, C, B] keeps the count at 3, counts as a reorder and queues a pack update. A
        /// change from [A, B, C] to [A, B, C, D] only updates the snapshot, and an unchanged order
        /// returns early.
        /// </summary>
        private void RhinoView_Modified(object? sender, ViewEventArgs e)
        {
            if (e.View is not RhinoPageView)
                return;

            if (!ValreLixPlugIn.Instance.InitialisedForValreLix)
                return;

            // Null when there is no document, and the handler then returns without touching the
            // snapshot.
            var newOrder = doc?.Views
                .GetPageViews()
                .OrderBy(v => v.PageNumber)
                .Select(v => v.MainViewport.Id)
                .ToList();

            if (newOrder == null || newOrder.SequenceEqual(_lastPageOrder))
                return;

            bool isReorder = newOrder.Count == _lastPageOrder.Count;
            // The snapshot is replaced before the queue call, so later modify events for the same
            // order return at the SequenceEqual check.
            _lastPageOrder = newOrder;

            // While a page is being added the snapshot is still updated, but no pack update is
            // queued and the grid is not refreshed here; `BtnAdd_Click` refreshes it itself.
            if (isReorder && !_isAddingLayout)
            {
                ValreLixPlugIn.Instance.EnqueueUnique(doc!, Data.ObjectQueueAction.QueueAction.UpdatePack);

                Application.Instance.AsyncInvoke(() =>
                {
                    UpdateFilteredDataSource();
                    UpdateUIState(doc);
                });
            }
        }

        /// <summary>
        /// Opens the exporter for the selected pages, or for an empty array when nothing is
        /// selected. It needs at least one page in the document.
        /// </summary>
        private void BtnExport_Click(object? sender, EventArgs e)
        {
            if (doc == null)
            {
                doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc!;
            }

            if (doc == null)
            {
                return;
            }

            if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            {
                return;
            }

            if (doc.Views.GetPageViews().Count() == 0)
            {
                return;
            }

            // Identify selected layouts, if any
            var vms = grdLayout.SelectedItems.Cast<RhinoPageViewViewModel>().ToArray();
            var selectedItems = new RhinoPageView[vms.Length];

            for (int i = 0; i < vms.Length; i++)
            {
                selectedItems[i] = vms[i].RhinoPageView;
            }

            using EtoPackExport export = new(doc, selectedItems)
            {
                Title = Strings.ValreLixExporter
            };

            export.ShowModal(this);
        }

        /// <summary>
        /// Adds one page. With no pages yet, its size comes from the default title block definition
        /// in the template and it takes the configured initial name. With one selected row, it goes
        /// right after that row; otherwise it goes after the last page. New names are derived from
        /// the neighbouring page name with `IncrementAlphaNumeric`.
        /// </summary>
        private void BtnAdd_Click(object? sender, EventArgs e)
        {
            if (doc == null)
            {
                doc = RhinoDoc.FromRuntimeSerialNumber(m_document_sn) ?? RhinoDoc.ActiveDoc!;
            }

            if (doc == null)
            {
                return;
            }

            if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            {
                return;
            }

            if (ValreLixPlugIn.Instance.TemplateFileCache == null)
            {
                return;
            }

            // Report if queue is not empty
            if (ValreLixPlugIn.Instance.QueueLength != 0)
            {
                return;
            }

            // Block ViewModel UI update
            _isAddingLayout = true;

            try
            {
                if (doc.Views.GetPageViews().Count() == 0)
                {
                    // Get default titleblock idef
                    Guid defaultTitleblockGuid = ValreLixPlugIn.Instance.DocumentSettings.GetDefaultTitleBlockInstanceDefinitionId();

                    // Get the size defined in the titleblock idef
                    (double width, double height) = ValreLixPlugIn.Instance.TemplateFileCache
                        .AllInstanceDefinitions
                        .FindId(defaultTitleblockGuid)
                        .UserDictionary
                        .GetPaperSize();

                    // Add the drawing
                    string initialName = ValreLixPlugIn.Instance.DocumentSettings.GetInitialLayoutName();
                    // An empty configured name passes null to `AddPageView`, which lets Rhino pick
                    // its own page name.
                    RhinoPageView? drawing = initialName == string.Empty
                        ? doc.Views.AddPageView(null, width, height)
                        : doc.Views.AddPageView(initialName, width, height);

                    // Make active, if command completed successfully
                    if (drawing != null)
                    {
                        doc.Views.ActiveView = drawing;
                    }
                }
                else if (grdLayout.SelectedRows.Count() == 1)
                {
                    var selectedVm = (RhinoPageViewViewModel)grdLayout.SelectedItem!;
                    string newLayoutName = selectedVm.PageName.IncrementAlphaNumeric();

                    // The paper size is read from the selected page's title block, so the new page
                    // matches the page it was inserted after.
                    RhinoPageView drawing = doc.Views.AddPageView(
                        newLayoutName,
                        selectedVm.RhinoPageView.GetTitleblockPaperSize().width,
                        selectedVm.RhinoPageView.GetTitleblockPaperSize().height);

                    // Page numbers are zero-based in order. For example, a selected page numbered
                    // 2 gives the new page 3, and the grid row with that same index is selected
                    // once the data is rebuilt.
                    drawing.PageNumber = selectedVm.RhinoPageView.PageNumber + 1;

                    // The grid is rebuilt before the row is selected, so the index refers to the
                    // updated list that contains the new page.
                    UpdateFilteredDataSource();

                    grdLayout.UnselectAll();
                    grdLayout.SelectRow(drawing.PageNumber);
                    doc.Views.ActiveView = drawing;
                }
                else
                {
                    RhinoPageView lastDrawing = doc.Views.GetPageViews().Last();
                    string newLayoutName = lastDrawing.PageName.IncrementAlphaNumeric();

                    RhinoPageView drawing = doc.Views.AddPageView(
                        newLayoutName,
                        lastDrawing.GetTitleblockPaperSize().width,
                        lastDrawing.GetTitleblockPaperSize().height);

                    UpdateFilteredDataSource();
                    grdLayout.SelectRow(grdLayout.DataStore.Count() - 1); // Select the last row (new layout)

                    // Make active
                    if (drawing != null)
                    {
                        doc.Views.ActiveView = drawing;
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

            // Runs after the `finally` block, so buttons are refreshed whether or not adding
            // succeeded.
            UpdateUIState(doc);
            RhinoApp.Wait();
        }

        #endregion

        #region banner/logo/controls

        /// <summary>
        /// Initialised as a field, so it exists before the constructor adds it to the layout and
        /// before `AttachEvents` subscribes to its events.
        /// </summary>
        BannerWithOverlay banner = new(AssemblyResource.panel_banner, AssemblyResource.panel_logo, "https://docs.example/about/", null);

        #endregion

        #region Main UI

        /// <summary>
        /// Resolves the document, builds the view model and every control, lays them out, fills the
        /// grid and sets the button states. Events are attached only at the end, because
        /// `DetachEvents` dereferences every control.
        /// </summary>
        public EtoMainPanel(uint documentSerialNumber)
        {
            m_document_sn = documentSerialNumber;

            doc = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber) ?? RhinoDoc.ActiveDoc!;
            // The view model is built once per panel, and later document changes reuse it through
            // `Initialise`.
            context = new MainPanelViewModel(doc);

            // Link button
            lbTemplateFile = new LinkButton()
            {
                ToolTip = Strings.Template,
                Font = new Font(SystemFont.Default, 9, FontDecoration.Underline),
                Size = new Size(-1, 25)
            };

            // Buttons
            btnAdd = new ImageButton
            {
                Width = CTL_IMAGE_BUTTON_SIDE,
                Height = CTL_IMAGE_BUTTON_SIDE,
                Image = AssemblyResource.icons_24x24_pdfAdd,
                DisabledImage = AssemblyResource.icons_24x24_pdfAdd_disabled,
                ToolTip = Strings.AddLayoutTip,
                Enabled = true
            };

            // The enablement values set here are only initial; `UpdateUIState`, called later in
            // this constructor, replaces them from the licence and page state.
            btnDuplicate = new ImageButton
            {
                Width = CTL_IMAGE_BUTTON_SIDE,
                Height = CTL_IMAGE_BUTTON_SIDE,
                Image = AssemblyResource.icons_24x24_pdfDuplicate,
                DisabledImage = AssemblyResource.icons_24x24_pdfDuplicate_disabled,
                ToolTip = Strings.DuplicateLayoutTip,
                Enabled = false // Require selection
            };

            btnExport = new ImageButton
            {
                Width = CTL_IMAGE_BUTTON_SIDE,
                Height = CTL_IMAGE_BUTTON_SIDE,
                Image = AssemblyResource.icons_24x24_pdfExport,
                DisabledImage = AssemblyResource.icons_24x24_pdfExport_disabled,
                ToolTip = Strings.ExportPdfPackTip,
                Enabled = false // Deferred to license check
            };

            btnSort = new ImageButton
            {
                Width = CTL_IMAGE_BUTTON_SIDE,
                Height = CTL_IMAGE_BUTTON_SIDE,
                Image = AssemblyResource.icons_24x24_pdfSort,
                DisabledImage = AssemblyResource.icons_24x24_pdfSort_disabled,
                ToolTip = Strings.SortTip,
                Enabled = false // Deferred to license check
            };

            btnKeyplan = new ImageButton
            {
                Width = CTL_IMAGE_BUTTON_SIDE,
                Height = CTL_IMAGE_BUTTON_SIDE,
                Image = AssemblyResource.icons_24x24_pdfKeyplan,
                DisabledImage = AssemblyResource.icons_24x24_pdfKeyplan_disabled,
                ToolTip = Strings.KeyplanTip,
                Enabled = false // Deferred to license check
            };

            btnRefresh = new ImageButton
            {
                Width = CTL_IMAGE_BUTTON_SIDE,
                Height = CTL_IMAGE_BUTTON_SIDE,
                Image = AssemblyResource.icons_24x24_refresh,
                DisabledImage = AssemblyResource.icons_24x24_refresh_disabled,
                ToolTip = Strings.RefreshTip,
                Enabled = false // Deferred to license check
            };

            // Every column has `Editable = false`; the two checkbox columns are toggled through
            // `GrdLayout_CellClick` instead of by in-place editing.
            grdLayout = new GridView
            {
                AllowMultipleSelection = true,
                Enabled = true,
                AllowColumnReordering = true,
                GridLines = GridLines.Horizontal,

                ToolTip = Strings.LayoutGridToolTip,

                DataContext = context,
                DataStore = context.RhinoPageViews,

                // Defined columns
                Columns =
                {
                    new GridColumn
                    {
                        DataCell = new TextBoxCell { Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.PageName) },
                        HeaderText = Strings.DrawingNumberAbbreviation,
                        AutoSize = true, // force render area width update
                        Editable = false, // Table update will handle this
                    },
                    new GridColumn
                    {
                        DataCell = new TextBoxCell { Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.DrawingTitle) },
                        HeaderText = Strings.DrawingTitle,
                        Editable = false, // Table update will handle this
                    },
                    new GridColumn
                    {
                        DataCell = new TextBoxCell { Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.ScaleString) },
                        HeaderText = Strings.Scale,
                        Editable = false, // Table update will handle this
                    },
                    new GridColumn
                    {
                        DataCell = new CheckBoxCell { Binding = Binding.Property<RhinoPageViewViewModel, bool?>(r => r.Print) },
                        HeaderText = Strings.IncludeInPack,
                        Editable = false, // Table update will handle this
                        Resizable = false
                    },
                    new GridColumn
                    {
                        DataCell = new CheckBoxCell { Binding = Binding.Property<RhinoPageViewViewModel, bool?>(r => r.ShowNorth) },
                        HeaderText = Strings.ShowNorth,
                        Editable = false, // Table update will handle this
                        Resizable = false
                    },
                    new GridColumn
                    {
                        DataCell = new TextBoxCell { Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.InferredLayoutRevision) },
                        HeaderText = Strings.Revision,
                        Editable = false, // Table update will handle this
                    },
                    new GridColumn
                    {
                        DataCell = new TextBoxCell { Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.Tag) },
                        HeaderText = Strings.Tag,
                        Editable = false, // Table update will handle this
                    },
                    new GridColumn
                    {
                        DataCell = new TextBoxCell { Binding = Binding.Property<RhinoPageViewViewModel, string>(r => r.StampName) },
                        HeaderText = Strings.Stamp,
                        Editable = false, // Table update will handle this
                        AutoSize = true // force render area width update
                    },
                }
            };

            layout_active = new DynamicLayout
            {
                Padding = 0
            };
            lbTemplateFile.Height = 25;

            layout_active.AddSeparateRow(banner);
            // The trailing null in the toolbar row is a flexible space, so the buttons stay packed
            // to the left.
            layout_active.AddSeparateRow(btnAdd, btnDuplicate, btnSort, btnKeyplan, btnRefresh, btnExport, null);
            layout_active.AddSeparateRow(grdLayout);
            layout_active.AddSeparateRow(lbTemplateFile);

            layout_active.AddSpace();

            // Fills the grid and takes the first page-order snapshot before `Content` is set.
            UpdateFilteredDataSource();
            UpdateUIState(doc);
            Content = layout_active;

            AttachEvents();
        }

        /// <summary>
        /// Refreshes the UI state only after the EULA is accepted and a template cache is present;
        /// otherwise it reports the missing template and returns.
        /// </summary>
        private void BtnInitialisePack_Click(object? sender, EventArgs e)
        {
            if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance))
            {
                return;
            }

            // Check if template was successfully loaded
            if (ValreLixPlugIn.Instance.TemplateFileCache == null)
            {
                RhinoApp.WriteLine(Strings.CouldNotLoadTemplate);
                return;
            }

            UpdateUIState(doc);
        }

        /// <summary>
        /// Can be called after the panel is disposed, for example from posted callbacks, so it
        /// returns straight away in that case. The parameter hides the `doc` field, so the state
        /// shown always reflects the document the caller passes in.
        /// </summary>
        internal void UpdateUIState(RhinoDoc? doc)
        {
            if (IsDisposed)
            {
                return;
            }

            // License link settings
            if (LicenseSpringLicensing.IsValid)
            {
                banner.SetLicenseLinkText(ValreLixPlugIn.Instance.AssemblyInformationalVersion ?? "");
                banner.SetLicenseLinkTextColour(SystemColors.ControlText);

                // Inside a valid licence, export and refresh need at least one page, sort needs at
                // least two, duplicate needs exactly one selected row, and keyplan follows whether
                // the plug-in is initialised for this document.
                if (LicenseSpringLicensing.CurrentLicense.IsValid())
                {
                    btnAdd.Enabled = true;
                    btnKeyplan.Enabled = ValreLixPlugIn.Instance.InitialisedForValreLix;

                    if (grdLayout.DataStore == null
                        || doc == null)
                    {
                        btnExport.Enabled = false;
                        btnDuplicate.Enabled = false;
                        btnSort.Enabled = false;
                        btnRefresh.Enabled = false;
                    }
                    else
                    {
                        btnExport.Enabled = doc.Views.GetPageViews().Count() > 0;
                        btnDuplicate.Enabled = grdLayout.SelectedRows.Count() == 1;
                        btnSort.Enabled = doc.Views.GetPageViews().Count() > 1;
                        btnRefresh.Enabled = doc.Views.GetPageViews().Count() > 0;
                    }
                }
            }
            else
            {
                // Unlicensed: the banner shows the application name, version and an unlicensed
                // note in the warning colour, and every toolbar button is disabled.
                banner.SetLicenseLinkText($"{TELSAZO.Pack.Properties.Settings.Default.InformalApplicationName} v{ValreLixPlugIn.Instance.AssemblyInformationalVersion} ({Strings.Unlicensed})");
                banner.SetLicenseLinkTextColour(SettingDefaults.COLOUR_WARNING);

                btnExport.Enabled = false;
                btnDuplicate.Enabled = false;
                btnAdd.Enabled = false;
                btnSort.Enabled = false;
                btnKeyplan.Enabled = false;
                btnRefresh.Enabled = false;
            }

            // Template file link settings
            bool isAttached = ValreLixPlugIn.Instance.TemplateIsAttached;
            // Uses the document's measurement system to infer the path, Metric when there is no
            // document, and falls back to the default metric template path when nothing is
            // inferred, so the string is never null.
            string templateFilePath = ValreLixPlugIn.Instance.DocumentSettings.GetTemplateFilePathInferred(doc != null ? doc.GetMeasurementSystem() : MeasurementSystem.Metric) ?? SettingDefaults.METRIC_TEMPLATE_FILE_PATH;

            // The link shows only the file name, and the tooltip below holds the full path.
            lbTemplateFile.Text = Strings.Template + ": " + Path.GetFileName(templateFilePath);
            lbTemplateFile.ToolTip = templateFilePath;
            ThemeStyler.ApplyLinkButton(lbTemplateFile, isAttached);

            Content = layout_active;

            // Highlight - colour 24x24 icons if enabled, else disabled version
            btnExport.Image = btnExport.Enabled ? AssemblyResource.icons_24x24_pdfExport : AssemblyResource.icons_24x24_pdfExport_disabled;
            btnDuplicate.Image = btnDuplicate.Enabled ? AssemblyResource.icons_24x24_pdfDuplicate : AssemblyResource.icons_24x24_pdfDuplicate_disabled;
            btnAdd.Image = btnAdd.Enabled ? AssemblyResource.icons_24x24_pdfAdd : AssemblyResource.icons_24x24_pdfAdd_disabled;
            btnSort.Image = btnSort.Enabled ? AssemblyResource.icons_24x24_pdfSort : AssemblyResource.icons_24x24_pdfSort_disabled;
            btnKeyplan.Image = btnKeyplan.Enabled ? AssemblyResource.icons_24x24_pdfKeyplan : AssemblyResource.icons_24x24_pdfKeyplan_disabled;
            btnRefresh.Image = btnRefresh.Enabled ? AssemblyResource.icons_24x24_refresh : AssemblyResource.icons_24x24_refresh_disabled;
        }

        /// <summary>
        /// Rebuilds the grid rows and resets the page-order snapshot together. Pages added or moved
        /// by the panel itself are then already counted, so `RhinoView_Modified` does not read them
        /// as a reorder.
        /// </summary>
        public void UpdateFilteredDataSource()
        {
            if (doc == null)
            {
                return;
            }

            context.Initialise(doc);

            // Update page order snapshot
            _lastPageOrder = doc.Views
                .GetPageViews()
                .OrderBy(v => v.PageNumber)
                .Select(v => v.MainViewport.Id)
                .ToList();
        }

        #endregion

        #region IPanel implementation
        /// <summary>
        /// Rebinds to the shown document's serial number if it differs from `doc`, and keeps the
        /// previous document when none can be found. Then the grid, button states and grid height
        /// are refreshed once for each time the panel is shown.
        /// </summary>
        public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
        {
            // Rebind document in case the panel got created late (or doc switched)
            if (doc == null || doc.RuntimeSerialNumber != documentSerialNumber)
            {
                var newDoc = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber) ?? RhinoDoc.ActiveDoc;
                if (newDoc != null)
                {
                    doc = newDoc;
                }
            }

            // One-time refresh, regardless of reason
            UpdateFilteredDataSource();
            UpdateUIState(doc);
            AdjustLayout();
        }

        public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
        {
            // No auto-refresh here; avoids MacOS refresh spam and redundant work
        }

        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
        }

        #endregion
    }
}
