/*
 * Adds a ValreLix page to Rhino's options dialog where the user picks default metric and imperial
 * template files. The outer OptionsDialogPage builds its nested panel lazily through PageControl
 * and passes Rhino's activate, apply and cancel calls on to it, answering true while no panel
 * exists yet. The panel keeps the chosen paths as pending fields. OnActivate loads them from the
 * plug-in's persistent settings, the browse handlers replace them only after a chosen .3dm file
 * passes validation, and the reset handler swaps in the SettingDefaults values. OnApply writes the
 * pending paths that are not blank back to the settings.
 */
#pragma warning disable S1066
using System;
using Eto.Drawing;
using Eto.Forms;
using Newtonsoft.Json;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls;
using TELSAZO.Pack.Data;
using AssemblyResource = TELSAZO.Pack.Resources.ResourceManager;
using TELSAZO.Pack.Extensions;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;

namespace TELSAZO.Pack.Views
{
    class EtoPlugInOptions : OptionsDialogPage
    {
        /// <summary>
        /// Null until Rhino first reads PageControl, then kept for the page's lifetime; OnActivate,
        /// OnApply and OnCancel all check it for null because Rhino may call them before the panel
        /// exists.
        /// </summary>
        private EtoOptionsPageControl m_page_control;

        /// <summary>
        /// The string passed to the base constructor is the page title shown in Rhino's options
        /// list.
        /// </summary>
        public EtoPlugInOptions()
                : base("ValreLix")
        { }

        /// <summary>
        /// Before the panel is created there are no fields to load, so true is returned without
        /// further work; otherwise the panel's own answer is passed on.
        /// </summary>
        public override bool OnActivate(bool active)
        {
            return m_page_control == null || m_page_control.OnActivate(active);
        }

        /// <summary>
        /// With no panel there are no pending paths to save, so apply succeeds at once; otherwise
        /// the result of the panel's OnApply is returned.
        /// </summary>
        public override bool OnApply()
        {
            return m_page_control == null || m_page_control.OnApply();
        }

        public override void OnCancel()
        {
            if (m_page_control == null)
                return;

            m_page_control.OnCancel();
        }


        /// <summary>
        /// The first read builds the panel and later reads return the same instance, so pending
        /// selections stay on the one panel for as long as this page exists.
        /// </summary>
        public override object PageControl
        {
            get { return m_page_control ?? (m_page_control = new EtoOptionsPageControl()); }
        }

        /// <summary>
        /// Icon for the page in the options list, taken from the plug-in's embedded resources.
        /// </summary>
        public override System.Drawing.Image PageImage
        {
            get { return AssemblyResource.telsazo_pack_logo_64x64; }
        }

        /// <summary>
        /// Panel holding the controls and the pending metric and imperial paths in
        /// lastMetricTemplatePath and lastImperialTemplatePath, which reach the persistent settings
        /// only through OnApply.
        /// </summary>
        class EtoOptionsPageControl : RhinoScrollableDialogPanel
        {
            Button btnChooseMetricTemplateFile;
            TextBox tbTemplateFilePath;
            Button btnBrowseMetric;
            Label lblMetricTemplateDisplay;
            /// <summary>
            /// One width shared by the browse and reset buttons so their rows line up.
            /// </summary>
            private static readonly int STD_BTN_WIDTH = 300;
            private static readonly int STD_TBX_WIDTH = 300;
            /// <summary>
            /// Width of the heading labels above each button row.
            /// </summary>
            private static readonly int STD_LBL_WIDTH = 200;
            private static readonly Padding SEC_PADDING = new Padding(10, 5, 0, 0);
            private static readonly Padding STD_SPC_PADDING = new Padding(0, 20, 0, 10);


            /// <summary>
            /// Builds the controls, arranges them in one vertical DynamicLayout and subscribes the
            /// click handlers last, once every button field has been assigned; the path labels stay
            /// empty until OnActivate fills them from settings.
            /// </summary>
            public EtoOptionsPageControl()
                : base()
            {
                btnChooseMetricTemplateFile = new Button() 
                {
                    Text = Language.Strings.DefaultMetricTemplateFile,
                    Width = STD_BTN_WIDTH
                };

                btnBrowseMetric = new Button()
                {
                    Text = "Set Default ValreLix Metric Template",
                    Width = STD_BTN_WIDTH
                };
                // Shows the shortened metric path with no wrapping so it stays on the button's
                // row; wherever its text is set, the full path goes into its tooltip.
                lblMetricTemplateDisplay = new Label
                {
                    Wrap = WrapMode.None,
                    TextAlignment = TextAlignment.Left
                };

                btnBrowseImperial = new Button()
                {
                    Text = "Set Default ValreLix Imperial Template",
                    Width = STD_BTN_WIDTH
                };
                lblImperialTemplateDisplay = new Label
                {
                    Wrap = WrapMode.None,
                    TextAlignment = TextAlignment.Left
                };

                btnResetDefaultTemplates = new Button()
                {
                    Text = "Reset Default ValreLix Metric Templates",
                    Width = STD_BTN_WIDTH
                };

                var doc = RhinoDoc.ActiveDoc;
                tbTemplateFilePath = new TextBox
                {
                    ToolTip = Language.Strings.DefaultMetricTemplateFileTip
                };

                DynamicLayout layout = new DynamicLayout()
                {
                    DefaultSpacing = new Size(0, 10)
                };

                // Header line naming the plug-in and its informational version above the general
                // section.
                layout.Add(new EtoLabelSeparator()
                {
                    Text = $"{ValreLixPlugIn.Instance.Name} v{ValreLixPlugIn.Instance.AssemblyInformationalVersion} - {Language.Strings.TemplateManagerGeneralTab}",
                    Padding = new Padding(0, 10, 0, 10)
                });
                layout.BeginVertical();

                // The trailing null in each AddRow is a scaling filler, so the label or button
                // keeps its own width instead of stretching across the page.
                layout.AddRow(new Control[] { new Label { Text = Language.Strings.DefaultMetricTemplateFile, Width = STD_LBL_WIDTH }, null });
                // Browse button and its path label side by side, 6 pixels apart.
                layout.AddRow(new StackLayout { Orientation = Orientation.Horizontal, Spacing = 6, Items = { btnBrowseMetric, lblMetricTemplateDisplay } }, null);
                layout.AddRow(new Control[] { new Label { Text = Language.Strings.DefaultImperialTemplateFile, Width = STD_LBL_WIDTH }, null });
                layout.AddRow(new StackLayout { Orientation = Orientation.Horizontal, Spacing = 6, Items = { btnBrowseImperial, lblImperialTemplateDisplay } }, null);
                layout.AddRow(new Control[] { btnResetDefaultTemplates, null });
                layout.EndVertical();
                // A final null row takes up the leftover height, keeping the rows packed at the
                // top of the scrollable panel.
                layout.Add(null);
                Content = layout;
                AttachEvents();

            }

            /// <summary>
            /// Any exception from reading the file becomes null, so callers handle each read
            /// failure with a single null check.
            /// </summary>
            private static Rhino.FileIO.File3dm TryReadFile3dm(string path)
            {
                try { return Rhino.FileIO.File3dm.Read(path); }
                catch { return null; }
            }

            /// <summary>
            /// Turns a full path into a short label: null or whitespace gives an empty string, a
            /// path with a file name gives ".../" plus that name (C:/Templates/Plan.3dm becomes
            /// .../Plan.3dm), and a path ending in a separator such as C:/Templates/, whose
            /// GetFileName is empty, comes back unchanged.
            /// </summary>
            private static string ShortenForDisplay(string fullPath)
            {
                if (string.IsNullOrWhiteSpace(fullPath))
                    return string.Empty;
                var name = System.IO.Path.GetFileName(fullPath);
                if (string.IsNullOrEmpty(name))
                    return fullPath;
                return ".../" + name;
            }


            Button btnResetDefaultTemplates;
            /// <summary>
            /// Pending selection, set by OnActivate and by the browse, choose and reset handlers,
            /// and written to settings only by OnApply.
            /// </summary>
            private string lastMetricTemplatePath;
            private string lastImperialTemplatePath;
            Button btnBrowseImperial;
            Label lblImperialTemplateDisplay;
            private void DetachEvents()
            {
                btnChooseMetricTemplateFile.Click -= BtnChooseMetricTemplateFile_Click;
                btnBrowseMetric.Click -= BtnBrowseMetric_Click;
                btnBrowseImperial.Click -= BtnBrowseImperial_Click;
            }

            private void AttachEvents()
            {
                // Removing before adding means a repeated AttachEvents call leaves each of these
                // three buttons with a single Click subscription.
                DetachEvents();
                btnChooseMetricTemplateFile.Click += BtnChooseMetricTemplateFile_Click;
                btnBrowseMetric.Click += BtnBrowseMetric_Click;
                btnBrowseImperial.Click += BtnBrowseImperial_Click;

                btnResetDefaultTemplates.Click += BtnResetDefaultTemplates_Click;
                return;
            }

            /// <summary>
            /// Asks for confirmation with No as the default. On Yes only the pending fields and
            /// labels change to the SettingDefaults paths, so no file is touched and nothing
            /// reaches the settings until OnApply runs.
            /// </summary>
            private void BtnResetDefaultTemplates_Click(object? sender, EventArgs e)
            {
                if (MessageBox.Show(RhinoEtoApp.MainWindow, "Are you sure you want to reset default template paths? This will not delete any files, just clear the saved paths in the plugin settings.", MessageBoxButtons.YesNo, MessageBoxType.Warning, MessageBoxDefaultButton.No) != DialogResult.Yes)
                    return;

                lastMetricTemplatePath = Data.SettingDefaults.METRIC_TEMPLATE_FILE_PATH;
                lastImperialTemplatePath = Data.SettingDefaults.IMPERIAL_TEMPLATE_FILE_PATH;
                lblMetricTemplateDisplay.Text = ShortenForDisplay(lastMetricTemplatePath);
                lblMetricTemplateDisplay.ToolTip = lastMetricTemplatePath;
                lblImperialTemplateDisplay.Text = ShortenForDisplay(lastImperialTemplatePath);
                lblImperialTemplateDisplay.ToolTip = lastImperialTemplatePath;
            }

            /// <summary>
            /// Metric browse: the chosen file must exist with a .3dm extension, open as a File3dm,
            /// pass the ValreLix template check, define page units and not use imperial page units.
            /// Each failing step shows a message and returns, leaving the pending path unchanged.
            /// </summary>
            private void BtnBrowseMetric_Click(object sender, EventArgs e)
            {
                var openDialog = new OpenFileDialog
                {
                    Title = Language.Strings.DefaultMetricTemplateFile,
                    MultiSelect = false
                }; ;
                openDialog.Filters.Add(new FileFilter("Rhino Template (*.3dm)", "*.3dm"));
                if (openDialog.ShowDialog(this) == DialogResult.Ok)
                {
                    var selectedPath = openDialog.FileName;
                    // A missing file or one without the .3dm extension is rejected before any
                    // read; the extension is compared case-insensitively, so .3DM passes.
                    if (!System.IO.File.Exists(selectedPath) || !System.IO.Path.GetExtension(selectedPath).Equals(".3dm", StringComparison.OrdinalIgnoreCase))
                    {
                        // The literal after ?? is used only when the localized string is null, so
                        // normally the existence, read, page-unit and metric checks all show the
                        // same InvalidTemplateFileSelected text.
                        Dialogs.ShowMessage(Language.Strings.InvalidTemplateFileSelected ?? "Please select a Rhino template (*.3dm) file.", "Invalid File");
                        return;
                    }

                    // Validate the chosen metric template: must be a valid ValreLix template
                    // and specify a metric page units (avoid selecting another project's template).

                    using var testFile = TryReadFile3dm(selectedPath);
                    // The using declaration disposes the File3dm when the enclosing if block
                    // exits, on every return path below; a null here means the read threw.
                    if (testFile == null)
                    {
                        Dialogs.ShowMessage(Language.Strings.InvalidTemplateFileSelected ?? "Please select a valid Rhino template (*.3dm) file.", "Invalid File");
                        return;
                    }

                    // Extension method on File3dm; its error text is added after a blank line to
                    // the localized InvalidTemplate message.
                    if (!testFile.GetIsValidValreLixTemplate(out string validationError))
                    {
                        MessageBox.Show(Language.Strings.InvalidTemplate + "\n\n" + validationError, Language.Strings.Warning, MessageBoxType.Warning);
                        return;
                    }

                    var pageUnits = testFile.Settings.PageUnitSystem;
                    // UnitSystem.None means the template has no page units, so it cannot be
                    // classed as metric or imperial.
                    if (pageUnits == UnitSystem.None)
                    {
                        Dialogs.ShowMessage(Language.Strings.InvalidTemplateFileSelected ?? "Template must specify page units. Please select a valid Rhino template (*.3dm) file with defined page units.", "Invalid File");
                        return;
                    }

                    if (Scalebar.ScalebarHelpers.IsImperialUnit(pageUnits))
                    {
                        // This is not a metric template - ensure user selects metric template for metric default
                        Dialogs.ShowMessage(Language.Strings.InvalidTemplateFileSelected ?? "Template must use metric page units (e.g. mm, cm, m). Please select a metric template.", "Invalid Template Units");
                        return;
                    }

                    // If the template content appears incompatible with the current document, warn and set doc units
                    var res = testFile.GetAreValreLixTemplateUnitsValid(RhinoDoc.ActiveDoc, out string checkError);
                    // On a mismatch with the active document, the returned text is shown as a
                    // Yes/No question defaulting to No, and a null text shows an empty prompt. Yes
                    // sets the active document's page units at once, before Apply and whether or
                    // not the options dialog is later cancelled. No shows TemplateImportAborted
                    // and keeps the earlier pending path.
                    if (!res)
                    {
                        var makeChoice = MessageBox.Show(RhinoEtoApp.MainWindow, checkError ?? "", MessageBoxButtons.YesNo, MessageBoxType.Warning, MessageBoxDefaultButton.No);
                        if (makeChoice == DialogResult.Yes)
                        {
                            RhinoDoc.ActiveDoc.PageUnitSystem = testFile.Settings.PageUnitSystem;
                        }
                        else
                        {
                            MessageBox.Show(Language.Strings.TemplateImportAborted, MessageBoxType.Information);
                            return;
                        }
                    }

                    // store pending selection; only apply when the user saves/applies settings
                    lastMetricTemplatePath = selectedPath;
                    // The pending path changes only here, after every check has passed; the label
                    // shows the short form and its tooltip keeps the full path.
                    lblMetricTemplateDisplay.Text = ShortenForDisplay(selectedPath);
                    lblMetricTemplateDisplay.ToolTip = selectedPath;
                    tbTemplateFilePath.Text = ShortenForDisplay(selectedPath);
                }
            }

            /// <summary>
            /// Imperial counterpart of the metric browse, with the same existence, extension, read,
            /// template and page-unit checks but requiring imperial units; this handler does not
            /// compare with or change the active document.
            /// </summary>
            private void BtnBrowseImperial_Click(object sender, EventArgs e)
            {
                var openDialog = new OpenFileDialog
                {
                    Title = Language.Strings.DefaultImperialTemplateFile,
                    MultiSelect = false
                }; ;
                openDialog.Filters.Add(new FileFilter("Rhino Template (*.3dm)", "*.3dm"));
                if (openDialog.ShowDialog(this) == DialogResult.Ok)
                {
                    var selectedPath = openDialog.FileName;
                    if (!System.IO.File.Exists(selectedPath) || !System.IO.Path.GetExtension(selectedPath).Equals(".3dm", StringComparison.OrdinalIgnoreCase))
                    {
                        Dialogs.ShowMessage(Language.Strings.InvalidTemplateFileSelected ?? "Please select a Rhino template (*.3dm) file.", "Invalid File");
                        return;
                    }

                    // Disposed when the if block exits, whichever return is taken.
                    using var testFile = TryReadFile3dm(selectedPath);
                    if (testFile == null)
                    {
                        Dialogs.ShowMessage(Language.Strings.InvalidTemplateFileSelected ?? "Please select a valid Rhino template (*.3dm) file.", "Invalid File");
                        return;
                    }

                    if (!testFile.GetIsValidValreLixTemplate(out string validationError))
                    {
                        MessageBox.Show(Language.Strings.InvalidTemplate + "\n\n" + validationError, Language.Strings.Warning, MessageBoxType.Warning);
                        return;
                    }

                    var pageUnits = testFile.Settings.PageUnitSystem;
                    if (pageUnits == UnitSystem.None)
                    {
                        Dialogs.ShowMessage(Language.Strings.InvalidTemplateFileSelected ?? "Template must specify page units. Please select a valid Rhino template (*.3dm) file with defined page units.", "Invalid File");
                        return;
                    }

                    if (!Scalebar.ScalebarHelpers.IsImperialUnit(pageUnits))
                    {
                        // Imperial setter must point to imperial template
                        Dialogs.ShowMessage(Language.Strings.InvalidTemplateFileSelected ?? "Template must use imperial page units (e.g. in, ft). Please select an imperial template.", "Invalid Template Units");
                        return;
                    }

                    // store pending selection; only apply when the user saves/applies settings
                    lastImperialTemplatePath = selectedPath;
                    // Every rejection returns above, so a failed pick leaves the previous pending
                    // imperial path and its label as they were.
                    lblImperialTemplateDisplay.Text = ShortenForDisplay(selectedPath);
                    lblImperialTemplateDisplay.ToolTip = selectedPath;
                }
            }

            /// <summary>
            /// Lighter metric picker that checks only existence, returning silently for a missing
            /// file, and the .3dm extension; it stores the path without reading the template or
            /// checking its units.
            /// </summary>
            private void BtnChooseMetricTemplateFile_Click(object sender, EventArgs e)
            {
                var openDialog = new OpenFileDialog
                {
                    Title = Language.Strings.DefaultMetricTemplateFile,
                    MultiSelect = false
                }; ;
                openDialog.Filters.Add(new FileFilter("Rhino Template (*.3dm)", "*.3dm"));
                if (openDialog.ShowDialog(this) == DialogResult.Ok)
                {
                    var selectedPath = openDialog.FileName;
                    if (!System.IO.File.Exists(selectedPath))
                        return;
                    if (!System.IO.Path.GetExtension(selectedPath).Equals(".3dm", StringComparison.OrdinalIgnoreCase))
                    {
                        Dialogs.ShowMessage(Language.Strings.InvalidTemplateFileSelected ?? "Please select a Rhino template (*.3dm) file.", "Invalid File");
                        return;
                    }

                    // store pending selection; only apply when the user saves/applies settings
                    lastMetricTemplatePath = selectedPath;
                    lblMetricTemplateDisplay.Text = ShortenForDisplay(selectedPath);
                    lblMetricTemplateDisplay.ToolTip = selectedPath;
                    tbTemplateFilePath.Text = ShortenForDisplay(selectedPath);
                }
            }

            public bool IsValid()
            {
                // do not persist settings automatically; require user to press Save/Apply
                return true;
            }

            private void GrdKVP_KeyUp(object sender, KeyEventArgs e)
            {
                var grd = (GridView)sender;
                if (e.Key == Keys.Delete && grd.SelectedItem != null)
                {
                    ((System.Collections.ObjectModel.ObservableCollection<KVP>)grd.DataStore).Remove((KVP)grd.SelectedItem);
                }
            }

            private void GrdStringWrapper_KeyUp(object sender, KeyEventArgs e)
            {
                var grd = (GridView)sender;
                if (e.Key == Keys.Delete && grd.SelectedItem != null)
                {
                    ((System.Collections.ObjectModel.ObservableCollection<StringWrapper>)grd.DataStore).Remove((StringWrapper)grd.SelectedItem);
                }
            }

            /// <summary>
            /// When the user clicks the panel tab
            /// </summary>
            /// <param name="active"></param>
            /// <returns></returns>
            public bool OnActivate(bool active)
            {
                // Deactivation needs no work; only activation reloads state.
                if (!active)
                    return true;
                // This function seems to refresh everytime the user opens the settings panel
                // rather than persist values
                PersistentSettings plugInSettings = ValreLixPlugIn.Instance.Settings;
                var doc = RhinoDoc.ActiveDoc;
                // initialize pending fields from persisted settings
                lastMetricTemplatePath = plugInSettings.GetMetricTemplateFilePath();
                lastImperialTemplatePath = plugInSettings.GetImperialTemplateFilePath();
                lblMetricTemplateDisplay.Text = ShortenForDisplay(lastMetricTemplatePath);
                lblMetricTemplateDisplay.ToolTip = lastMetricTemplatePath;
                lblImperialTemplateDisplay.Text = ShortenForDisplay(lastImperialTemplatePath);
                lblImperialTemplateDisplay.ToolTip = lastImperialTemplatePath;
                tbTemplateFilePath.Text = ShortenForDisplay(plugInSettings.GetTemplateFilePath());

                return true;
            }

            /// <summary>
            /// Writes each pending path that is not null, empty or whitespace to the plug-in
            /// settings; a blank one leaves the stored value as it was.
            /// </summary>
            public bool OnApply()
            {
                if (IsValid())
                {
                    PersistentSettings plugInSettings = ValreLixPlugIn.Instance.Settings;
                    if (!string.IsNullOrWhiteSpace(lastMetricTemplatePath))
                        plugInSettings.SetMetricTemplateFilePath(lastMetricTemplatePath);
                    if (!string.IsNullOrWhiteSpace(lastImperialTemplatePath))
                        plugInSettings.SetImperialTemplateFilePath(lastImperialTemplatePath);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Pending paths are left as they are; the next OnActivate reloads them from settings,
            /// so picks that were not applied are discarded then.
            /// </summary>
            public void OnCancel() { }
        }
    }
}
