/*
 * Shows a Rhino dialog that lists a document's page layouts, lets the user set file-name options,
 * and writes the chosen layouts to PDF. The constructor builds the controls, binds them two-way to
 * a PackExportViewModel that holds the options and the print-queue rows, and pre-selects the rows
 * for the layouts passed in. ExportPdfs is called by either export button. It picks rows by their
 * print flag or by grid selection, captures each layout once, and writes it as its own PDF, as a
 * page of one combined PDF, or both. An existing file prompts a replace-or-skip choice that can
 * apply to all later files, and a Transmit export also writes a transmittal file. All work runs on
 * the UI thread, and RhinoApp.Wait calls let progress redraw and Cancel clicks arrive between
 * steps.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using System.Text.RegularExpressions;

using TELSAZO.Pack.ViewModels;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Utilities;
using Eto;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;
using Rhino;
using Rhino.Display;
using Rhino.FileIO;
using Serilog;
using Rhino.Collections;
using LicenseSpring;

namespace TELSAZO.Pack.UI
{
    /// <summary>
    /// Eto.Forms Dialog for ValreLix Options
    /// </summary>
    internal class EtoPackExport : Eto.Forms.Dialog
    {
        /// <summary>
        /// Document being exported; its stored export folder is read and written through the
        /// GetPackExportFolder and SetPackExportFolder extensions.
        /// </summary>
        internal RhinoDoc _doc;
        internal PackExportViewModel _model;
        /// <summary>
        /// Plugin settings for the document: the source of the initial project tag, and passed to
        /// the transmittal writer.
        /// </summary>
        internal ArchivableDictionary _document_settings;

        /// <summary>
        /// Shared sizes in pixels for the layout; the form itself is 950 wide and the folder picker
        /// is three large widths (510).
        /// </summary>
        private static int CTL_WIDTH_MEDIUM = 100;
        private static int CTL_WIDTH_LARGE = 170;
        private static int CTL_PAD = 5;
        private static int CTL_WIDTH_FORM = 950;

        #region Controls

        // Projects Tab
        
        private EnumDropDown<PdfIssuePurpose> eddPdfIssuePurpose = new EnumDropDown<PdfIssuePurpose>
        {
            ToolTip = Strings.PdfIssuePurposeTip,
            GetText = Enum_ExtensionMethods.CultureAwareEnumText,
            Width = CTL_WIDTH_LARGE,
            Enabled = true
        };

        /// <summary>
        /// Selected value is bound to the model's ExportFileNameComposure; a change reloads the
        /// grid so the generated names redraw.
        /// </summary>
        private EnumDropDown<ExportFileNameComposure> eddExportFileNameComposure = new EnumDropDown<ExportFileNameComposure>
        {
            ToolTip = Strings.FileNameCompositionTip,
            GetText = Enum_ExtensionMethods.CultureAwareEnumText,
            Width = CTL_WIDTH_LARGE,
            Enabled = true
        };

        /// <summary>
        /// Bound to PdfGenerationOptions, which is tested as flags: Individual writes one file per
        /// layout, Combined writes one multi-page file.
        /// </summary>
        private EnumDropDown<PdfGenerationOptions> eddExportOptions = new EnumDropDown<PdfGenerationOptions>
        {
            ToolTip = Strings.FileOptionsTip,
            GetText = Enum_ExtensionMethods.CultureAwareEnumText
        };

        /// <summary>
        /// Its path is the output folder for every file the export writes, and is saved to the
        /// document when it names an existing folder.
        /// </summary>
        FilePicker fpExportFolder = new FilePicker
        {
            FileAction = FileAction.SelectFolder,
            Width = CTL_WIDTH_LARGE*3
        };

        private EnumDropDown<TextCaseOverride> eddFileNameTextCaseOverride = new EnumDropDown<TextCaseOverride>
        {
            ToolTip = Strings.FileNameTextCaseTip,
            GetText = Enum_ExtensionMethods.CultureAwareEnumText,
            Width = CTL_WIDTH_LARGE
        };

        // Progress Bar
        ProgressBar pbExportProgress = new ProgressBar { MinValue = 0, ToolTip = Strings.ExportProgressBar };

        // File Name Composition
        DateTimePicker dtpTimestamp = new DateTimePicker
        {
            Width = CTL_WIDTH_MEDIUM,
            Value = DateTime.Now,
            Mode = DateTimePickerMode.Date,
            ToolTip = Strings.FileNameDateOverrideTip,
        };

        Label lblFileCreationDate = new Label
        {
            Text = Strings.PdfIssueDate,
            Width = CTL_WIDTH_MEDIUM,
            ToolTip = Strings.PdfExportFolderTip,
        };

        /// <summary>
        /// MaxLength 10 and the character check in TbxTag_TextChanging together limit what reaches
        /// the model's Tag.
        /// </summary>
        TextBox tbxTag = new TextBox { ToolTip = String.Empty, MaxLength = 10, Width = CTL_WIDTH_LARGE };

        CheckBox cbIncludeTimestamp = new CheckBox
        {
            ToolTip = Strings.IncludeDateInPdfFileName,
            Text = Strings.Include
        };

        /// <summary>
        /// Stays disabled until the grid has a selected row; GvPrintQueue_SelectionChanged keeps it
        /// in step.
        /// </summary>
        Button btnExportSelected = new Button { Text = Strings.ExportSelected, Enabled = false };
        Button btnExportPack = new Button { Text = Strings.ExportPack };
        /// <summary>
        /// Hidden and disabled except while ExportPdfs is running.
        /// </summary>
        Button btnCancel = new Button { Text = Strings.Cancel, Enabled = false, Visible = false };

        ImageButton btnFolderOpen = new ImageButton { Image = Resources.ResourceManager.icons_24x24_folderOpen, ToolTip = Strings.ViewFolder, Width = 28, Height = 28 };

        /// <summary>
        /// Created in the constructor because its DataStore needs _model.
        /// </summary>
        GridView gvPrintQueue;

        /// <summary>
        /// Replaced with a new source at the start of each export, so a cancel from an earlier run
        /// does not stop the next one; BtnCancel_Click cancels the current source.
        /// </summary>
        CancellationTokenSource _cts = new();

        #endregion

        #region Constructors

        public EtoPackExport(RhinoDoc doc, RhinoPageView[] selected_layouts)
        {
            Title = Strings.ValreLixExporter;
            
            // Read first because the project tag below comes from these settings.
            _document_settings = ValreLixPlugIn.Instance.DocumentSettings;

            _doc = doc;
            _model = new PackExportViewModel(doc);
            // Tag is set before the bindings are made, so the text box opens showing the stored
            // project tag.
            _model.Tag = ArchivableDictionary_Extensions.GetProjectTag(_document_settings);

            // The BindDataContext calls below resolve their property names, such as "Tag" and
            // "Timestamp", against this model.
            this.DataContext = _model;

            // Use the stored export folder if it exists, otherwise the Desktop.
            var folder = _doc.GetPackExportFolder();
            // A saved folder that no longer exists falls back to the Desktop.
            fpExportFolder.FilePath = folder.Exists ? folder.ToString() : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // Create bindings so that values change in the UI update the underlying View Model
            tbxTag.BindDataContext<string>("Text", "Tag", DualBindingMode.TwoWay, string.Empty, string.Empty);
            dtpTimestamp.BindDataContext<DateTime>("Value", "Timestamp");
            // Bound straight to the model's IncludeTimestamp, the same property the checkbox
            // edits, so the date can be changed only while "Include" is ticked.
            dtpTimestamp.Bind<bool>("Enabled", _model, "IncludeTimestamp");
            cbIncludeTimestamp.BindDataContext<bool?>("Checked", "IncludeTimestamp");
            eddFileNameTextCaseOverride.BindDataContext<TextCaseOverride>("SelectedValue", "TextCaseOverride");
            eddExportOptions.BindDataContext<PdfGenerationOptions>("SelectedValue", "PdfGenerationOptions");
            eddPdfIssuePurpose.BindDataContext<PdfIssuePurpose>("SelectedValue", "PdfIssuePurpose");
            eddExportFileNameComposure.BindDataContext<ExportFileNameComposure>("SelectedValue", "ExportFileNameComposure");

            // One layout holds the option rows, the grid, the folder row and the button row, in
            // that order.
            var drawing_list = new DynamicLayout
            {
                Padding = CTL_PAD*2,
                Width = CTL_WIDTH_FORM,
                Spacing = new Size(CTL_PAD, CTL_PAD),
                DefaultSpacing = new Size(CTL_PAD, CTL_PAD),              
            };

            // Drawing List Layout //
            
            gvPrintQueue = new GridView()
            {
                Height = 280,
                AllowMultipleSelection = true,
                Enabled = true,
                AllowDrop = false,
                GridLines = GridLines.Horizontal,
                AllowColumnReordering = false,
                AllowEmptySelection = true,
                DataStore = _model.PrintQueueRows
            };

            // Drawing identifier column, read from the row's layout.
            gvPrintQueue.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property<PrintQueueRow, string>(r => r.Layout.GetDrawingIdentifier()) },
                HeaderText = Language.Strings.DrawingNumberAbbreviation,                
                AutoSize = true,
                Editable = false,
            });

            // Shows each layout's print flag read-only; that flag decides which rows Export Pack
            // writes.
            gvPrintQueue.Columns.Add(new GridColumn
            {
                DataCell = new CheckBoxCell { Binding = Binding.Property<PrintQueueRow, bool?>(r => r.Layout.GetPrint()) },
                HeaderText = Strings.Pack,
                Editable = false,
                HeaderTextAlignment = Eto.Forms.TextAlignment.Center,
            });

            // Name the row will be written under; ReloadData re-reads it after option changes and
            // after UpdateUniqueFileNameList.
            gvPrintQueue.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property<PrintQueueRow, string>(r => r.UniqueFileNameWithExtension) },
                HeaderText = Strings.GeneratedFileName,                
                Editable = false,
            });

            // Export progress per row: 0 before the run, 0.5 once the page is captured, 1 once its
            // file is written or its page is combined.
            gvPrintQueue.Columns.Add(new GridColumn
            {
                DataCell = new ProgressCell { Binding = Binding.Property<PrintQueueRow, float?>(r => r.Progress) },
                HeaderText = Strings.Progress,                
                Editable = false,
                Expand = true
            });

            // Layout Stand Alone
            drawing_list.BeginVertical();
            // Label row; each null is an empty cell that keeps the labels above their controls in
            // the next row.
            drawing_list.AddRow(
                new Label { Text = Strings.ProjectTag, ToolTip = Strings.TagTip }, 
                new Label { Text = Strings.FileNameComposition, ToolTip = Strings.FileNameCompositionTip }, 
                lblFileCreationDate,
                null,
                new Label { Text = Strings.TextCaseOverride,  ToolTip = Strings.TextCaseOverrideTip },
                null,
                new Label { Text = Strings.PdfIssuePurpose }
            );
            drawing_list.AddRow(tbxTag, eddExportFileNameComposure, dtpTimestamp, cbIncludeTimestamp, eddFileNameTextCaseOverride, null, eddPdfIssuePurpose);
            drawing_list.EndVertical();

            drawing_list.AddSeparateRow(gvPrintQueue);

            drawing_list.BeginVertical();
            drawing_list.AddRow(
                new Label { Text = Strings.PdfExportFolder, ToolTip = Strings.PdfExportFolderTip },
                null,
                null,
                new Label { Text = Strings.Export_Options, Width = CTL_WIDTH_MEDIUM });
            drawing_list.AddRow(fpExportFolder, TableLayout.AutoSized(btnFolderOpen), null, eddExportOptions);

            drawing_list.EndBeginVertical();
            // The leading null takes up the free space, which pushes the three buttons to the
            // right.
            drawing_list.AddSeparateRow(null, btnCancel, btnExportSelected, btnExportPack);

            Content = drawing_list;

            // Pre-selects every grid row whose layout is among selected_layouts, so Export
            // Selected can run on them at once.
            for (int i = 0; i < _model.PrintQueueRows.Count(); i++)
            {
                //IF this viewport is one of the selected_layouts then also select the row in the gridview UI.
                if (selected_layouts.Contains(_model.PrintQueueRows[i].Layout))
                {
                    gvPrintQueue.SelectRow(i);
                }
            }

            #region Event Handlers

            btnExportSelected.Click += BtnExportSelected_Click;
            btnExportPack.Click += BtnExportPack_Click;
            btnCancel.Click += BtnCancel_Click;

            btnFolderOpen.Click += BtnFolderOpen_Click;
            fpExportFolder.FilePathChanged += FpExportFolder_FilePathChanged;

            // Runs before the change is applied, so text with a disallowed character never reaches
            // the box.
            tbxTag.TextChanging += TbxTag_TextChanging;

            // Each of these handlers only reloads the grid so the generated file names and other
            // bound cells redraw.
            tbxTag.TextChanged += UpdateUI;                               // Force Table Layout Update
            dtpTimestamp.ValueChanged += UpdateUI;                        // Force Table Layout Update
            cbIncludeTimestamp.CheckedChanged += UpdateUI;                // Force Table Layout Update
            eddFileNameTextCaseOverride.SelectedValueChanged += UpdateUI; // Force Table Layout Update
            eddExportFileNameComposure.SelectedIndexChanged +=  UpdateUI;

            // Disable Selected Button if no rows are selected in the Drawing List Table. 
            gvPrintQueue.SelectionChanged += GvPrintQueue_SelectionChanged;
            // Initial state after the pre-selection above: enabled only when at least one layout
            // was pre-selected.
            btnExportSelected.Enabled = gvPrintQueue.SelectedRows.Count() > 0;
            Icon = Resources.ResourceManager.appicon_eto;

            #endregion
        }

        #endregion

        /// <summary>
        /// Enables Export Selected only while at least one grid row is selected.
        /// </summary>
        private void GvPrintQueue_SelectionChanged(object? sender, EventArgs e)
        {
            btnExportSelected.Enabled = gvPrintQueue.SelectedRows.Count() > 0;
        }

        /// <summary>
        /// Rejects text for the Tag field that does not match the allowed tag characters
        /// </summary>
        private void TbxTag_TextChanging(object? sender, TextChangingEventArgs e)
        {
            // Cancels the edit when the whole new text fails
            // SettingDefaults.REGEX_TAG_CHARACTER_PATTERN; the old text stays in place.
            e.Cancel = !Regex.IsMatch(e.NewText, SettingDefaults.REGEX_TAG_CHARACTER_PATTERN);
        }

        private void UpdateUI(object? sender, EventArgs e)
        {
            // Reloads every row index, 0 to Count-1, so each cell re-reads its bound row value.
            gvPrintQueue.ReloadData(Enumerable.Range(0, _model.PrintQueueRows.Count));
        }

        private void BtnCancel_Click(object? sender, EventArgs e)
        {
            // Only requests cancellation; ExportPdfs sees it at the top of its next loop pass, so
            // the layout in progress is finished first.
            _cts.Cancel();
            btnCancel.Enabled = false;
            btnCancel.Visible = false;
        }

        private void BtnFolderOpen_Click(object? sender, EventArgs e)
        {
            // Opens the folder through LinkUtilities.OpenUrl, and does nothing when the picker's
            // path is not an existing folder.
            if (Directory.Exists(fpExportFolder.FilePath))
            {
                LinkUtilities.OpenUrl(fpExportFolder.FilePath);
            }
        }

        private void FpExportFolder_FilePathChanged(object? sender, EventArgs e)
        {
            // Clears any earlier warning colour, then saves a valid folder to the document or
            // marks an invalid one.
            fpExportFolder.BackgroundColor = SystemColors.ControlBackground;            
            if (Directory.Exists(fpExportFolder.FilePath))
            {
                _doc.SetPackExportFolder(new DirectoryInfo(fpExportFolder.FilePath));
            }
            else
            {
                // The path is not saved; ExportPdfs will ask for a folder if it still does not
                // exist at export time.
                fpExportFolder.BackgroundColor = SettingDefaults.COLOUR_WARNING;
            }
        }

        private void BtnExportPack_Click(object? sender, EventArgs e)
        {
            // Pack mode exports every row whose layout print flag is set.
            ExportPdfs(PdfExportMode.Pack);
        }

        private void BtnExportSelected_Click(object? sender, EventArgs e)
        {
            // Selected mode exports only the rows selected in the grid.
            ExportPdfs(PdfExportMode.Selected);
        }

        private void ExportPdfs(PdfExportMode pdf_export_mode)
        {
            #region Initialisation

            // Clears progress from any earlier run; the combined step later treats a row above
            // zero as handled in this run.
            foreach (var item in _model.PrintQueueRows)
            {
                item.Progress = 0.0f;
            }

            // Recomputes each row's unique file name before any output path is built from it.
            _model.UpdateUniqueFileNameList();
            gvPrintQueue.ReloadData(Enumerable.Range(0, _model.PrintQueueRows.Count));     // Update drawing list table to reflect the options

            if (_model.PrintQueueRows.Count < 1)                                                   // Only continue if drawing list is not empty
            {
                return;
            }

            int selected_count = 0;
            int unselected_count = 0;
            switch (pdf_export_mode)
            {
                case PdfExportMode.Selected:
                    {
                        foreach (var drawing_item in _model.PrintQueueRows)
                        {
                            if (gvPrintQueue.SelectedItems.Contains(drawing_item))
                            {
                                selected_count++;
                            }
                            else
                            {
                                unselected_count++;
                            }
                        }

                        break;
                    }

                case PdfExportMode.Pack:
                    {
                        foreach (var drawing_item in _model.PrintQueueRows)
                        {
                            if (drawing_item.Layout.GetPrint())
                            {
                                selected_count++;
                            }
                            else
                            {
                                unselected_count++;
                            }
                        }

                        break;
                    }
            }

            // One step per row, plus one for the combined file. For example, 4 rows with Combined
            // set give a maximum of 5.
            pbExportProgress.MaxValue = _model.PrintQueueRows.Count + ((_model.PdfGenerationOptions & PdfGenerationOptions.Combined) == PdfGenerationOptions.Combined ? 1 : 0);
            pbExportProgress.Value = 0;
            // Lets Rhino process pending window messages so the reset progress shows before the
            // long loop.
            RhinoApp.Wait();

            // If no location then open location AND if location cancelled select then return.
            if (!Directory.Exists(fpExportFolder.FilePath))
            {
                // Asks for a folder only when the picker's path does not exist. Cancel, Abort or
                // no folder returns before any file is written or any button changes.
                var select_folder_dialog = new SelectFolderDialog
                {
                    Title = Language.Strings.SelectOutputFolder,
                };
                var result = select_folder_dialog.ShowDialog(null);
                if (result == DialogResult.Cancel || result == DialogResult.Abort)
                {
                    return;
                }

                if (select_folder_dialog.Directory == null)
                {
                    return;
                }

                // The chosen folder goes into the picker, which also raises FilePathChanged and
                // saves it to the document.
                fpExportFolder.FilePath = select_folder_dialog.Directory;
            }

            // Every page is captured at 150 dpi.
            int dpi = 150;
            // Created whether or not Combined is chosen; each exported layout adds a page, and it
            // is written only when Combined is set.
            FilePdf? combined_pdf = FilePdf.Create();
            string pdf_combined_output_file_name = Path.Combine(fpExportFolder.FilePath, _model.GetPdfCombinedFileName());
            // An underscore and the date in SettingDefaults.FILE_DATE_FORMAT, or empty when the
            // date is not included. Timestamp is expected to have a value whenever
            // IncludeTimestamp is true.
            string timestamp = _model.IncludeTimestamp ? "_" + _model.Timestamp!.Value.ToString(SettingDefaults.FILE_DATE_FORMAT) : string.Empty;

            // Without a date the name is Strings.Transmittal followed by ".csv".
            string transmittal_file_name = Language.Strings.Transmittal + timestamp + ".csv";
            // Upper or Lower changes the whole name, extension included (".CSV" under Upper); any
            // other value leaves it as is.
            switch (_model.TextCaseOverride)
            {
                case TextCaseOverride.Upper:
                    transmittal_file_name = transmittal_file_name.ToUpper();
                    break;
                case TextCaseOverride.Lower:
                    transmittal_file_name = transmittal_file_name.ToLower();
                    break;
            }
                
            string transmittal_output_file_name = System.IO.Path.Combine(fpExportFolder.FilePath, transmittal_file_name);

            // PDF names recorded for the optional transmittal metadata file.
            List<ExportedRow> transmittal_rows = new();

            // States of File Overwrite/Replacement
            bool apply_file_conflict_to_all = false;
            // Tally of files written and files not written; only exported_good reaches the final
            // message.
            int exported_good = 0, exported_bad = 0;
            // Only used once apply_file_conflict_to_all is true; it is set from the user's choice
            // in the conflict dialog.
            FileConflictAction file_conflict_action = FileConflictAction.Skip;

            // FileProgress
            _cts = new();
            // The Cancel button is shown and the export buttons are disabled, so the RhinoApp.Wait
            // calls in the loop cannot start a second export.
            btnCancel.Enabled = true;
            btnCancel.Visible = true;
            btnExportSelected.Enabled = false;
            btnExportPack.Enabled = false;
            #endregion
            
            // Rows are visited in grid order, and cancellation is checked before each one.
            foreach (var item in _model.PrintQueueRows)
            {
                // Check for Cancel
                if(_cts.IsCancellationRequested)
                {
                    break;
                }

                //PDF Export
                var layout = item.Layout;

                // Rows outside the mode (an unprinted layout in Pack, an unselected row in
                // Selected) are skipped without touching progress or counts.
                if (pdf_export_mode == PdfExportMode.Pack 
                    && layout.GetPrint() == false)
                {
                    continue;
                }
                else if (pdf_export_mode== PdfExportMode.Selected 
                    && gvPrintQueue.SelectedItems.Contains(item) == false)
                {
                    continue;
                }

                // The transmittal row is recorded before any write, so it lists each chosen layout
                // even if its file is later skipped or fails.
                transmittal_rows.Add(TransmittalMetadataWriter.BuildRow(layout, item.UniqueFileNameWithExtension));
                // Generate Individual PDF
                var individual_pdf_output_file_name = Path.Combine(fpExportFolder.FilePath, item.UniqueFileNameWithExtension);
                
                // One capture feeds both the single-page PDF and the combined PDF.
                var individual_pdf = FilePdf.Create();
                var individual_capture = new ViewCaptureSettings(layout, dpi)
                {
                    DrawBackgroundBitmap = true,
                    DrawLockedObjects = true,
                };
                individual_pdf.AddPage(individual_capture);

                // Half progress marks a captured page; the redraw and Wait make it visible before
                // the file is written.
                item.Progress = 0.5f;                    
                gvPrintQueue.ReloadData(Enumerable.Range(0, _model.PrintQueueRows.Count));        // Update drawing list table to reflect the options
                RhinoApp.Wait();

                // Add Page to Combined PDF
                if ((_model.PdfGenerationOptions & PdfGenerationOptions.Combined) == PdfGenerationOptions.Combined
                    )
                {
                    try
                    { 
                        // A failure here is only written to the command line; the individual file
                        // for this row is still handled.
                        combined_pdf.AddPage(individual_capture);
                    }
                    catch (Exception ex)
                    {
                        RhinoApp.WriteLine(ex.Message);
                    }                    
                }                                       

                // Write Individual PDF
                if ((_model.PdfGenerationOptions & PdfGenerationOptions.Individual) == PdfGenerationOptions.Individual)
                {
                    try
                    {
                        // An existing file is either handled by the earlier "apply to all" choice
                        // or by asking the user.
                        if (File.Exists(individual_pdf_output_file_name))
                        {
                            if (apply_file_conflict_to_all == true)
                            {
                                switch (file_conflict_action)
                                {
                                    // A skipped file is counted as not written, and the row's
                                    // progress stays at 0.5.
                                    case FileConflictAction.Skip:
                                        {
                                            exported_bad++;
                                            break;
                                        }
                                    case FileConflictAction.Replace:
                                        {
                                            individual_pdf.Write(individual_pdf_output_file_name);
                                            exported_good++;
                                            item.Progress = 1.0f;                    
                                            gvPrintQueue.ReloadData(Enumerable.Range(0, _model.PrintQueueRows.Count));        // Update drawing list table to reflect the options
                                            RhinoApp.Wait();
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                // Shown path in the dialog, shortened only when the folder part is
                                // over 25 characters.
                                FileInfo file_info = new FileInfo(individual_pdf_output_file_name);
                                string display_file_name = file_info.FullName;
                                int truncator_character_position = 10;

                                // A long file path doesn't fit on the dialog message. Shorten it to its first and last characters.
                                if (file_info.DirectoryName!.Length > 25)
                                {
                                    // The first 10 characters, " ... ", the 10 characters just
                                    // before the file name, then the name. For a 60-character path
                                    // whose name is 12 characters, that is characters 0–9, then
                                    // 38–47, then the name.
                                    display_file_name = 
                                        file_info.FullName.Substring(0, truncator_character_position) + 
                                        " ... " +
                                        file_info.FullName.Substring(file_info.FullName.Length - file_info.Name.Length - truncator_character_position, truncator_character_position) + 
                                        file_info.Name;
                                }

                                var dialog = new EtoExistingFileDialog { Message = display_file_name };
                                var result = dialog.ShowModal(this);

                                // The tick is remembered even if this answer is Cancel, but
                                // file_conflict_action changes only on Ok or Ignore.
                                apply_file_conflict_to_all = dialog.ApplyToAll;
                                
                                switch (result)
                                {
                                    // Ok overwrites the file; with "apply to all" ticked, later
                                    // conflicts are replaced without asking.
                                    case DialogResult r when r == DialogResult.Ok:
                                        if (dialog.ApplyToAll)
                                        {
                                            file_conflict_action = FileConflictAction.Replace;
                                        }
                                        individual_pdf.Write(individual_pdf_output_file_name);
                                        exported_good++;
                                        item.Progress = 1.0f;                    
                                        gvPrintQueue.ReloadData(Enumerable.Range(0, _model.PrintQueueRows.Count));        // Update drawing list table to reflect the options
                                        RhinoApp.Wait();

                                        break;
                                    // Ignore leaves the file in place and counts it neither way;
                                    // with "apply to all" ticked, later conflicts are skipped and
                                    // counted as not written.
                                    case DialogResult r when r == DialogResult.Ignore:
                                        if (dialog.ApplyToAll)
                                        {
                                            file_conflict_action = FileConflictAction.Skip;
                                        }

                                        break;
                                    // Cancel stops the loop at its next pass, and the combined and
                                    // transmittal steps are also skipped.
                                    case DialogResult r when r == DialogResult.Cancel:
                                        _cts.Cancel();
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // No file at this path, so it is written directly and the row reaches
                            // full progress.
                            individual_pdf.Write(individual_pdf_output_file_name);
                            exported_good++;
                            item.Progress = 1.0f;                    
                            gvPrintQueue.ReloadData(Enumerable.Range(0, _model.PrintQueueRows.Count));        // Update drawing list table to reflect the options
                            RhinoApp.Wait();
                        }
                    }
                    catch (Exception ioex) when (ioex is IOException || ioex is UnauthorizedAccessException)
                    {
                        // A locked or read-only file shows an error and counts as not written; the
                        // loop goes on to the next layout.
                        MessageBox.Show(this, $"{Language.Strings.Error}:{ioex.Message} \n\n{Language.Strings.TryClosePdfFile}", Strings.PdfExportError, MessageBoxType.Error);
                        exported_bad++;
                    }

                    // Advances once for each row that reached this block, whatever the outcome;
                    // when Individual is not set the bar does not move in the loop.
                    pbExportProgress.Value++;
                    RhinoApp.Wait();                                          // Allow time for progress bar to update
                }                
            }// End of Each Layout

            //ADD LAst page and export combined
            if (!_cts.IsCancellationRequested && (_model.PdfGenerationOptions & PdfGenerationOptions.Combined) == PdfGenerationOptions.Combined)
            {
                // Only runs when the export was not cancelled and Combined is set.
                try
                {
                    // An existing combined file follows the same "apply to all" choice made for
                    // individual files.
                    if (File.Exists(pdf_combined_output_file_name))
                    {
                        if (apply_file_conflict_to_all == true)
                        {
                            switch (file_conflict_action)
                            {
                                case FileConflictAction.Skip:
                                    {
                                        exported_bad++;
                                        break;
                                    }
                                case FileConflictAction.Replace:
                                    {
                                        combined_pdf.Write(pdf_combined_output_file_name);
                                        exported_good++;
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            // Shows the full path without shortening; the dialog's ApplyToAll tick
                            // is not read here.
                            var result = new EtoExistingFileDialog { Message = pdf_combined_output_file_name }.ShowModal(this);

                            switch (result)
                            {
                                // Ok overwrites the combined file.
                                case DialogResult r when r == DialogResult.Ok:
                                {
                                    combined_pdf.Write(pdf_combined_output_file_name);
                                    exported_good++;
                                    break;
                                }                            
                                // Ignore keeps the existing combined file and counts it as not
                                // written.
                                case DialogResult r when r == DialogResult.Ignore:
                                {
                                    exported_bad++;
                                    break;
                                }

                                // Cancel or any other answer also leaves the file unwritten.
                                default:
                                {
                                    exported_bad++;
                                    break;
                                }
                            }                                    
                        }
                    }
                    else
                    {
                        combined_pdf.Write(pdf_combined_output_file_name);
                        exported_good++;
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // Write errors for the combined file go to the log only, not to a message box,
                    // and are counted as not written.
                    Log.Information(ex, "Error deserializing EULAAcceptanceMetadata");
                    exported_bad++;
                }

                //Update the progress of items as they are Combined
                foreach (var item in _model.PrintQueueRows)
                {
                    // A row above zero was handled in this run and its page went into the combined
                    // PDF, so it is shown as done whatever the write outcome.
                    if(item.Progress > 0.0f)
                    {
                        item.Progress = 1.0f;
                    }
                }
                // Redraws the grid so the completed rows show at once.
                gvPrintQueue.ReloadData(Enumerable.Range(0, _model.PrintQueueRows.Count));        // Update drawing list table to reflect the options
            }

            // Optional transmittal metadata file, written alongside the export.
            // Only for a Transmit export.
            if (!_cts.IsCancellationRequested
                && _model.PdfIssuePurpose == PdfIssuePurpose.Transmit
                && transmittal_rows.Count > 0)
            {
                // Written only for a Transmit export that was not cancelled and chose at least one
                // layout.
                try
                {
                    // Uses the picked date when it is included in file names, otherwise the
                    // current time.
                    var transmittal_date = (_model.IncludeTimestamp && _model.Timestamp.HasValue)
                        ? _model.Timestamp.Value
                        : DateTime.Now;

                    // Receives the collected rows and the document settings; any failure is
                    // reported on the command line and does not affect the PDF results.
                    TransmittalMetadataWriter.Write(
                        transmittal_output_file_name,
                        transmittal_rows,
                        transmittal_date,
                        _document_settings);
                }
                catch (Exception metadata_error)
                {
                    // Never fail the export over the metadata file.
                    RhinoApp.WriteLine("Warning: Could not write transmittal metadata file. " + metadata_error.Message);
                }
            }

            // Reset UI for Export
            pbExportProgress.Value = 0;
            // Restores the idle state: Cancel is hidden and Export Selected again follows the grid
            // selection.
            btnCancel.Enabled = false;
            btnCancel.Visible = false;
            btnExportSelected.Enabled = gvPrintQueue.SelectedRows.Count() > 0;
            btnExportPack.Enabled = true;

            // The count covers individual and combined files. For example, 3 individual files plus
            // the combined file report 4; a cancelled run adds the Cancel label.
            string msg = _cts.IsCancellationRequested
                ? $"{exported_good} {Language.Strings.SuccessfulPdfExport} ({Language.Strings.Cancel})"
                : $"{exported_good} {Language.Strings.SuccessfulPdfExport}";
            MessageBox.Show(this, msg, Strings.Information, MessageBoxType.Information);
        }
    }
}
