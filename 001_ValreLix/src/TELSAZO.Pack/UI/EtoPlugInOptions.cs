/*
 * Provides a Rhino options page with a metric template picker, an imperial template picker and a
 * language drop-down, all backed by ValreLixPlugIn.Instance.Settings. The outer OptionsDialogPage
 * creates the inner scrollable panel the first time it is needed and forwards OnActivate, OnApply
 * and OnCancel to it. On activation the panel loads the saved paths and language key into both the
 * controls and its last* fields. Each picker change is checked against the file on disk and is
 * then either accepted into the matching last* field or reverted to it. OnApply writes the last*
 * fields back to settings, skipping blank ones, and applies a non-blank language override.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;
using TELSAZO.Pack.Scalebar;
using Eto.Drawing;
using Eto.Forms;
using Rhino.FileIO;
using Rhino.UI;
using Rhino.UI.Controls;

namespace TELSAZO.Pack.UI
{
    internal class EtoPlugInOptions : OptionsDialogPage
    {
        /// <summary>
        /// Null until Rhino first reads PageControl, which is why every forwarder below uses ?. and
        /// supplies a fallback.
        /// </summary>
        EtoOptionsPageControl m_page_control;

        public EtoPlugInOptions() : base("ValreLix") { }

        /// <summary>
        /// Before the panel exists there is nothing to load, so activation reports success and lets
        /// the page proceed.
        /// </summary>
        public override bool OnActivate(bool active) 
        {
            return m_page_control?.OnActivate(active) ?? true;
        }

        /// <summary>
        /// With no panel nothing can have been edited, so apply succeeds without touching settings.
        /// </summary>
        public override bool OnApply() 
        {
            return m_page_control?.OnApply() ?? true;
        }

        public override void OnCancel() 
        {
            m_page_control?.OnCancel();
        }

        /// <summary>
        /// Creates the panel once and reuses it, so the pending values in its last* fields persist
        /// between activations of the page.
        /// </summary>
        public override object PageControl => m_page_control ?? (m_page_control = new EtoOptionsPageControl());
        public override System.Drawing.Image PageImage => Resources.ResourceManager.telsazo_pack_logo_64x64;

        // panel class that contains all of the page controls
        class EtoOptionsPageControl : Rhino.UI.Controls.RhinoScrollableDialogPanel
        {
            static readonly int STD_BTN_WIDTH = 300;
            static readonly int STD_TBX_WIDTH = 300;
            static readonly int STD_LBL_WIDTH = 200;
            static readonly Padding SEC_PADDING = new Padding(10, 5, 0, 0);
            static readonly Padding STD_SPC_PADDING = new Padding(0, 20, 0, 10);

            Button btnResetDefaultMetricTemplate;
            Button btnResetDefaultImperialTemplate;
            FilePicker fpMetricTemplate;
            FilePicker fpImperialTemplate;
            Button btnResetDefaultTemplates;
            DropDown ddlLanguage;

            /// <summary>
            /// Pending values that Apply will save. A picker handler overwrites its field only
            /// after a file passes every check, so a rejected choice puts the picker back to this
            /// value.
            /// </summary>
            string lastMetricTemplatePath;
            string lastImperialTemplatePath;
            /// <summary>
            /// Holds the language Key, not the display text. OnActivate matches it against
            /// ListItem.Key and OnApply passes it to LanguageManager.
            /// </summary>
            string lastLanguageOverride;

            /// <summary>
            /// Builds the controls and layout only. No settings are read here; the pickers and
            /// drop-down are filled by OnActivate.
            /// </summary>
            public EtoOptionsPageControl() : base(RhinoLayout.PaddingType.Dialog)
            {
                btnResetDefaultMetricTemplate = new Button { Text = Strings.Reset };
                btnResetDefaultImperialTemplate = new Button { Text = Strings.Reset };

                // The filter only shapes the browse dialog. FpMetricTemplate_FilePathChanged still
                // checks that the file exists and has the .3dm extension itself.
                fpMetricTemplate = new FilePicker { Width = STD_TBX_WIDTH,
                    CurrentFilter = new FileFilter($"ValreLix {Strings.Template} (*.3dm)", "*.3dm"),
                    ToolTip = Strings.DefaultMetricTemplateFileTip,
                    Title = Strings.DefaultMetricTemplateFile,
                };

                fpImperialTemplate = new FilePicker { Width = STD_TBX_WIDTH, 
                    CurrentFilter = new FileFilter($"ValreLix {Strings.Template} (*.3dm)", "*.3dm"),
                    ToolTip = Strings.DefaultImperialTemplateFileTip,
                    Title = Strings.DefaultImperialTemplateFile
                };

                btnResetDefaultTemplates = new Button {Text = "Reset Default ValreLix Metric Templates", Width = STD_BTN_WIDTH};
                ddlLanguage = new DropDown { Width = STD_TBX_WIDTH };

                var doc = Rhino.RhinoDoc.ActiveDoc;

                // Each supported-language tuple adds one item, with the display text as the
                // visible label and the code as the Key. The third tuple element is ignored.
                foreach (var (code, display, _) in Language.LanguageManager.SupportedLanguages)
                    ddlLanguage.Items.Add(new Eto.Forms.ListItem { Text = display, Key = code });

                // The null entries in the rows below are stretchable spacers that keep each picker
                // and its Reset button left-aligned. The final Add(null) takes the leftover
                // height, so the sections stay at the top.
                var layout = new DynamicLayout { DefaultSpacing = new Size(0, 10) };
                layout.AddSeparateRow(new EtoLabelSeparator { Text = $"ValreLix {Strings.TemplateManagerGeneralTab}", Padding = new Padding(0, 10, 0, 10)});
                layout.BeginVertical();
                layout.AddSeparateRow(new Control[3] { new Label { Text = Strings.DefaultMetricTemplateFile, TextAlignment = TextAlignment.Left }, null, null});
                layout.AddSeparateRow(new Control[3] { fpMetricTemplate, btnResetDefaultMetricTemplate, null});
                layout.AddSeparateRow(new Control[3] { new Label { Text = Strings.DefaultImperialTemplateFile, TextAlignment = TextAlignment.Left }, null, null});
                layout.AddSeparateRow(new Control[3] { fpImperialTemplate, btnResetDefaultImperialTemplate, null});
                layout.EndVertical();
                layout.BeginVertical();
                layout.AddSeparateRow(new EtoLabelSeparator { Text = Strings.Language, Padding = SEC_PADDING});
                layout.EndVertical();
                layout.BeginVertical();
                // The trailing null keeps the drop-down at its fixed width instead of stretching
                // it across the row.
                layout.AddSeparateRow(ddlLanguage, null);
                layout.EndVertical();
                layout.Add(null);

                Content = layout;

                // Runs after every control is built and configured, so none of the initial
                // property assignments above reach the handlers.
                AttachEvents();
            }

            /// <summary>
            /// Safely reads a file as a Rhino 3DM file.
            /// Returns null if the file is null, inaccessible, or not a valid 3DM.
            /// </summary>
            static File3dm TryReadFile3dm(string path)
            {
                // Any exception thrown while reading, such as a locked or corrupt file, becomes
                // null. The change handlers therefore deal with every read failure in a single
                // branch.
                try
                {
                    return File3dm.Read(path);
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Shortens a full .3dm file path for display, trimming the drive and folders if necessary.
            /// Returns just the file name with a leading '...' to indicate omission of parent paths.
            /// </summary>
            static string ShortenForDisplay(string fullPath)
            {
                // Null or blank input yields an empty string rather than a bare ".../".
                if (string.IsNullOrWhiteSpace(fullPath))
                    return string.Empty;

                string fileName = Path.GetFileName(fullPath);

                if (string.IsNullOrEmpty(fileName))
                    return fullPath; // maybe it's already just a name

                // Example: "C:\Projects\A\page.3dm" gives ".../page.3dm". A path ending in a
                // separator has no file name and is returned unchanged by the check above.
                return ".../" + fileName;
            }

            void DetachEvents()
            {
                fpMetricTemplate.FilePathChanged -= FpMetricTemplate_FilePathChanged;
                fpImperialTemplate.FilePathChanged -= FpImperialTemplate_FilePathChanged;
                btnResetDefaultMetricTemplate.Click -= BtnResetDefaultMetricTemplate_Click;
                btnResetDefaultImperialTemplate.Click -= BtnResetDefaultImperialTemplate_Click;
                ddlLanguage.SelectedIndexChanged -= DdlLanguage_SelectedIndexChanged;
            }

            void AttachEvents()
            {
                // Detaching first makes this idempotent. Calling it twice still leaves exactly one
                // subscription per event, because removing a handler that was never added does
                // nothing.
                DetachEvents();
                fpMetricTemplate.FilePathChanged += FpMetricTemplate_FilePathChanged;
                fpImperialTemplate.FilePathChanged += FpImperialTemplate_FilePathChanged;
                btnResetDefaultMetricTemplate.Click += BtnResetDefaultMetricTemplate_Click;
                btnResetDefaultImperialTemplate.Click += BtnResetDefaultImperialTemplate_Click;
                ddlLanguage.SelectedIndexChanged += DdlLanguage_SelectedIndexChanged;
            }

            void DdlLanguage_SelectedIndexChanged(object sender, EventArgs e)
            {
                // Only a ListItem selection is recorded. With nothing selected, SelectedValue is
                // null and the previous key is kept.
                if (ddlLanguage.SelectedValue is Eto.Forms.ListItem listItem)
                {
                    lastLanguageOverride = listItem.Key;
                }
            }

            void BtnResetDefaultMetricTemplate_Click(object sender, EventArgs e)
            {
                // The default button is No, so pressing Enter keeps the current path. A reset
                // changes only the pending value; settings change on Apply.
                var result = MessageBox.Show(RhinoEtoApp.MainWindow, "Are you sure you want to reset default template paths? This will not delete any files, just clear the saved paths in the plugin settings.", MessageBoxButtons.YesNo, MessageBoxType.Warning, MessageBoxDefaultButton.No);
                if (result == DialogResult.Yes)
                {
                    // The default goes into the pending field before the picker, so the two agree
                    // even if a change handler runs on this assignment.
                    lastMetricTemplatePath = Data.SettingDefaults.METRIC_TEMPLATE_FILE_PATH;
                    fpMetricTemplate.FilePath = lastMetricTemplatePath;
                }
            }

            void BtnResetDefaultImperialTemplate_Click(object sender, EventArgs e)
            {
                // Same reset flow for the imperial path, with a shorter confirmation message.
                var result = MessageBox.Show(RhinoEtoApp.MainWindow, "Are you sure you want to reset default template paths?", MessageBoxButtons.YesNo, MessageBoxType.Warning, MessageBoxDefaultButton.No);
                if (result == DialogResult.Yes)
                {
                    lastImperialTemplatePath = Data.SettingDefaults.IMPERIAL_TEMPLATE_FILE_PATH;
                    fpImperialTemplate.FilePath = lastImperialTemplatePath;
                }
            }

            /// <summary>
            /// Validation pipeline for the metric picker. Each failed step shows a message and puts
            /// the picker back to lastMetricTemplatePath. Only a path that passes every step
            /// becomes the pending value.
            /// </summary>
            void FpMetricTemplate_FilePathChanged(object sender, EventArgs e)
            {
                var path = fpMetricTemplate.FilePath;

                // basic file checks
                if (string.IsNullOrWhiteSpace(path))
                    return;

                // A missing file is rejected before its extension is looked at. The extension
                // compare ignores case, so "plan.3DM" passes.
                if (!File.Exists(path) || !Path.GetExtension(path).Equals(".3dm", StringComparison.OrdinalIgnoreCase))
                {
                    // The ?? fallback text appears only when the localized string is null.
                    Dialogs.ShowMessage(Strings.InvalidTemplateFileSelected ?? "Please select a Rhino template (*.3dm) file.", "Invalid File");
                    fpMetricTemplate.FilePath = lastMetricTemplatePath;
                    return;
                }

                // try to read the file with Rhino
                using (var tempDoc = TryReadFile3dm(path))
                {
                    if (tempDoc == null)
                    {
                        Dialogs.ShowMessage(Strings.InvalidTemplateFileSelected ?? "Please select a valid Rhino template (*.3dm) file.", "Invalid File");
                        fpMetricTemplate.FilePath = lastMetricTemplatePath;
                        return;
                    }

                    // ensure ValreLix structure
                    if (!tempDoc.GetIsValidValreLixTemplate(out var error))
                    {
                        MessageBox.Show($"{Strings.InvalidTemplate}\n\n{error}", Strings.Warning, MessageBoxType.Warning);
                        fpMetricTemplate.FilePath = lastMetricTemplatePath;
                        return;
                    }

                    // METRIC CHECK
                    var unitSystem = tempDoc.Settings.PageUnitSystem;
                    // Runs first so that None never reaches the metric test below, which only
                    // rejects units reported as imperial.
                    if (unitSystem == Rhino.UnitSystem.None)
                    {
                        Dialogs.ShowMessage(Strings.InvalidTemplateFileSelected ?? "Template must specify page units. Please select a valid Rhino template (*.3dm) file with defined page units.", "Invalid File");
                        fpMetricTemplate.FilePath = lastMetricTemplatePath;
                        return;
                    }

                    // Metric here means not flagged by ScalebarHelpers.IsImperialUnit; any defined
                    // unit it does not flag is accepted.
                    if (ScalebarHelpers.IsImperialUnit(unitSystem))
                    {
                        Dialogs.ShowMessage(Strings.InvalidTemplateFileSelected ?? "Template must use metric page units (e.g. mm, cm, m). Please select a metric template.", "Invalid Template Units");
                        fpMetricTemplate.FilePath = lastMetricTemplatePath;
                        return;
                    }

                    // unit checks for mismatch
                    if (!tempDoc.GetAreValreLixTemplateUnitsValid(Rhino.RhinoDoc.ActiveDoc, out var unitMismatchError))
                    {
                        if (MessageBox.Show(RhinoEtoApp.MainWindow, $"{unitMismatchError}", MessageBoxButtons.YesNo, MessageBoxType.Warning, MessageBoxDefaultButton.No) == DialogResult.Yes)
                        {
                            Rhino.RhinoDoc.ActiveDoc.PageUnitSystem = tempDoc.Settings.PageUnitSystem;
                        }
                        else
                        {
                            MessageBox.Show(Strings.TemplateImportAborted, MessageBoxType.Information);
                            fpMetricTemplate.FilePath = lastMetricTemplatePath;
                            return;
                        }
                    }

                    // Reached only when every check passed, or when the unit mismatch was accepted
                    // with Yes.
                    lastMetricTemplatePath = path;
                }
            }

            /// <summary>
            /// Mirrors the metric pipeline, except that the unit test requires a unit
            /// IsImperialUnit flags. There is no comparison against the active document, so this
            /// handler never changes the document's units.
            /// </summary>
            void FpImperialTemplate_FilePathChanged(object sender, EventArgs e)
            {
                var path = fpImperialTemplate.FilePath;

                // basic file checks
                if (string.IsNullOrWhiteSpace(path))
                    return;

                if (!File.Exists(path) || !Path.GetExtension(path).Equals(".3dm", StringComparison.OrdinalIgnoreCase))
                {
                    Dialogs.ShowMessage(Strings.InvalidTemplateFileSelected ?? "Please select a Rhino template (*.3dm) file.", "Invalid File");
                    fpImperialTemplate.FilePath = lastImperialTemplatePath;
                    return;
                }

                // try to read the file with Rhino
                using (var tempDoc = TryReadFile3dm(path))
                {
                    if (tempDoc == null)
                    {
                        Dialogs.ShowMessage(Strings.InvalidTemplateFileSelected ?? "Please select a valid Rhino template (*.3dm) file.", "Invalid File");
                        fpImperialTemplate.FilePath = lastImperialTemplatePath;
                        return;
                    }

                    // ensure ValreLix structure
                    if (!tempDoc.GetIsValidValreLixTemplate(out var error))
                    {
                        MessageBox.Show($"{Strings.InvalidTemplate}\n\n{error}", Strings.Warning, MessageBoxType.Warning);
                        fpImperialTemplate.FilePath = lastImperialTemplatePath;
                        return;
                    }

                    // IMPERIAL CHECK
                    var unitSystem = tempDoc.Settings.PageUnitSystem;
                    if (unitSystem == Rhino.UnitSystem.None)
                    {
                        Dialogs.ShowMessage(
                            Strings.InvalidTemplateFileSelected ??
                            "Template must specify page units. Please select a valid Rhino template (*.3dm) file with defined page units.",
                            "Invalid File");

                        fpImperialTemplate.FilePath = lastImperialTemplatePath;
                        return;
                    }

                    if (!ScalebarHelpers.IsImperialUnit(unitSystem))
                    {
                        Dialogs.ShowMessage(
                            Strings.InvalidTemplateFileSelected ??
                            "Template must use imperial page units (e.g. in, ft). Please select an imperial template.",
                            "Invalid Template Units");

                        fpImperialTemplate.FilePath = lastImperialTemplatePath;
                        return;
                    }

                    // Only a fully checked path is kept for Apply.
                    lastImperialTemplatePath = path;
                }
            }

            // validation entry point
            public bool IsValid() => true;

            /// <summary>
            /// The Delete key removes the selected row from the grid's ObservableCollection, which
            /// notifies the grid. The hard casts require DataStore to be an
            /// ObservableCollection&lt;KVP&gt; and throw InvalidCastException otherwise.
            /// </summary>
            void GrdKVP_KeyUp(object sender, KeyEventArgs e)
            {
                var gridView = (GridView)sender;
                if (e.Key == Keys.Delete && gridView.SelectedItem != null)
                    ((ObservableCollection<KVP>)gridView.DataStore).Remove((KVP)gridView.SelectedItem);
            }

            /// <summary>
            /// Same Delete-key removal for grids whose DataStore is an
            /// ObservableCollection&lt;StringWrapper&gt;.
            /// </summary>
            void GrdStringWrapper_KeyUp(object sender, KeyEventArgs e)
            {
                var gridView = (GridView)sender;
                if (e.Key == Keys.Delete && gridView.SelectedItem != null)
                    ((ObservableCollection<StringWrapper>)gridView.DataStore).Remove((StringWrapper)gridView.SelectedItem);
            }

            /// <summary>
            /// On each activation the panel reloads from settings, which discards unapplied edits
            /// from an earlier visit. Deactivation does nothing and returns true.
            /// </summary>
            public bool OnActivate(bool active) 
            {
                if (!active) return true;
                var persistentSettings =  ValreLixPlugIn.Instance.Settings;
                var doc = Rhino.RhinoDoc.ActiveDoc;

                lastMetricTemplatePath = persistentSettings.GetMetricTemplateFilePath();
                lastImperialTemplatePath = persistentSettings.GetImperialTemplateFilePath();

                fpMetricTemplate.FilePath = lastMetricTemplatePath;
                fpImperialTemplate.FilePath = lastImperialTemplatePath;
                lastLanguageOverride = persistentSettings.GetLanguageOverride();
                
                // Linear search by Key. If no item matches, the current selection is left
                // unchanged.
                for (int i = 0; i < ddlLanguage.Items.Count; i++)
                {
                    if (ddlLanguage.Items[i] is Eto.Forms.ListItem listItem)
                    {
                        if (listItem.Key == lastLanguageOverride)
                        {
                            ddlLanguage.SelectedIndex = i;
                            break;
                        }
                    }
                }
                return true;
            }

            public bool OnApply() 
            {
                if (IsValid())
                {
                    var persistentSettings =  ValreLixPlugIn.Instance.Settings;

                    // A blank pending path, for example when settings returned none, is not
                    // written, so the stored path stays as it was.
                    if (!string.IsNullOrWhiteSpace(lastMetricTemplatePath))
                        persistentSettings.SetMetricTemplateFilePath(lastMetricTemplatePath);

                    if (!string.IsNullOrWhiteSpace(lastImperialTemplatePath))
                        persistentSettings.SetImperialTemplateFilePath(lastImperialTemplatePath);

                    // Read before writing, so the check below can tell whether the language
                    // actually changed. For example, saved key A and chosen key B show the restart
                    // notice, while choosing A again does not.
                    var prevOverride = persistentSettings.GetLanguageOverride();
                    if (!string.IsNullOrWhiteSpace(lastLanguageOverride))
                    {
                        persistentSettings.SetLanguageOverride(lastLanguageOverride);

                        // Apply language override immediately.
                        // Either runtime UI refresh for full effect or restart Rhino. 
                        // Currently Rhino needs to bevrestarted to use full translation.
                        Language.LanguageManager.Apply(lastLanguageOverride);

                        // If it changed, ask for a restart.
                        if (lastLanguageOverride != prevOverride)
                            Dialogs.ShowMessage(Strings.LanguageRestartRequired, Strings.Information);
                    }
                    return true;
                }
                else
                    return false;
            }

            /// <summary>
            /// Settings need no rollback here, because pending edits live only in the panel's
            /// fields and are reloaded on the next activation.
            /// </summary>
            public void OnCancel() { }
        }
    }
}
