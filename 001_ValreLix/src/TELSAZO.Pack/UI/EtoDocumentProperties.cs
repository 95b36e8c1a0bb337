using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;
using TELSAZO.Pack.Resources;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.UI.Controls;

namespace TELSAZO.Pack.UI
{
  /// <summary>
  /// The document-properties page for the plugin. Its panel is created lazily, and every callback
  /// treats a missing panel as a no-op.
  /// </summary>
  internal class EtoDocumentProperties : OptionsDialogPage
  {
    EtoOptionsPageControl m_page_control;

    public EtoDocumentProperties()
      : base("ValreLix")
    {
    }

    /// <summary>
    /// Called when a page is activated or deactivated.
    /// When this function is called with active is true, you should read
    /// the settings from the document and update the UI elements on your
    /// page. When this function is called with active is false, you should
    /// check the UI page for any settings that were changed since the last
    /// time OnActivate(true) was called and write those settings to the
    /// document. Returns true on success, false on failure.
    /// </summary>
    /// <param name="active"></param>
    /// <returns></returns>
    public override bool OnActivate(bool active)
    {
      // The CreateControl function is called the first time a page is
      // shown in the dialog box. Any things that need to be set to display
      // the current properties should take place in your class' OnActivate
      // function.
      return (m_page_control is null ? true : m_page_control.OnActivate(active));
    }

    /// <summary>
    /// Called when the user clicks OK in the parent dialog.
    /// This is when you should make sure that the settings you collected earlier
    /// in calls to OnActivate(false) are actually written to the current document.
    /// </summary>
    /// <returns></returns>
    public override bool OnApply()
    {
      // If the page was never shown there is nothing to apply, so success is reported.
      return (m_page_control is null ? true : m_page_control.OnApply());
    }

    /// <summary>
    /// Called when the user clicks Cancel in the parent dialog.
    /// You should free any memory or resources allocated just for this dialog page.
    /// </summary>
    public override void OnCancel()
    {
      if (m_page_control is null) return;
      m_page_control.OnCancel();
    }

    public override object PageControl
    {
      // The panel is created on first access and reused after that.
      get { return m_page_control ?? (m_page_control = new EtoOptionsPageControl()); }
    }

    public override System.Drawing.Image PageImage
    {
      get { return ResourceManager.telsazo_pack_logo_64x64; }
    }

    /// <summary>
    /// Holds the template path, drawing identification mode and block name prefix until OnApply
    /// writes them.
    /// </summary>
    class EtoOptionsPageControl : RhinoScrollableDialogPanel
    {
      int STD_TBX_WIDTH = 300,
          STD_LBL_WIDTH = 200;

      Padding SEC_PADDING = new Padding(10, 5, 0, 0);

      Label lbTemplateFilePath;
      Button btnChooseTemplateFile;
      /// <summary>
      /// This is the document template path not yet applied, where null means none.
      /// pending_plugin_default_template_path is set only when the default template is copied for
      /// editing. OnApply writes it as the new plugin default and OnCancel drops it.
      /// </summary>
      string modified_template_file_path;
      string pending_plugin_default_template_path;
      TextBox tbInstanceDefinitionNamePrefix;
      Label lblDrawingIdentificationMode;
      EnumDropDown<DrawingIdentificationMode> eddDrawingIdentificationMode;

      List<Layer> document_layers = new List<Layer>();

      /// <summary>
      /// Two empty paths are equal, and one empty path equals nothing. Paths are made absolute,
      /// trailing separators are trimmed and case is ignored, so "C:\T\a.3dm\" equals "c:\t\A.3dm".
      /// If normalising throws, the raw strings are compared instead.
      /// </summary>
      static bool PathsAreEqual(string path_a, string path_b)
      {
        if (string.IsNullOrEmpty(path_a) || string.IsNullOrEmpty(path_b))
          return string.IsNullOrEmpty(path_a) == string.IsNullOrEmpty(path_b);

        try
        {
          var normalized_a = Path.GetFullPath(path_a).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
          var normalized_b = Path.GetFullPath(path_b).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
          return string.Equals(normalized_a, normalized_b, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
          return string.Equals(path_a, path_b, StringComparison.OrdinalIgnoreCase);
        }
      }

      private void UpdateUI()
      {
        // The mode is reloaded from document settings here, so any dropdown choice not yet applied
        // is replaced.
        eddDrawingIdentificationMode.SelectedValue = ValreLixPlugIn.Instance.DocumentSettings.GetDrawingIdentificationMode();

        if (modified_template_file_path is null)
        {
          lbTemplateFilePath.Text = Strings.ProjectTemplateNotSet;
          btnChooseTemplateFile.Text = Strings.TemplateActions;
        }
        else
        {
          lbTemplateFilePath.Text = modified_template_file_path;
          btnChooseTemplateFile.Text = Strings.TemplateActions;
        }

      }

      public EtoOptionsPageControl()
          : base(RhinoLayout.PaddingType.None)
      {
        btnChooseTemplateFile = new Button { Text = Strings.DefaultMetricTemplateFile };

        lblDrawingIdentificationMode = new Label { Text = Strings.DrawingIdentificationMode, TextAlignment = TextAlignment.Left };
        eddDrawingIdentificationMode = new EnumDropDown<DrawingIdentificationMode> { ToolTip = Strings.DrawingIdentificationModeTip };

        var doc = RhinoDoc.ActiveDoc;
        var doc_archive = ValreLixPlugIn.Instance.DocumentSettings;
        modified_template_file_path = doc_archive.GetTemplateFilePath();
        lbTemplateFilePath = new Label() { Text = Strings.DefaultMetricTemplateFile, TextAlignment = TextAlignment.Left, Width = STD_TBX_WIDTH };
        // MaxLength caps the typed block name prefix at six characters.
        tbInstanceDefinitionNamePrefix = new TextBox { MaxLength = 6, ToolTip = Strings.BlockNamePrefixTip, Width = STD_TBX_WIDTH };

        DynamicLayout layout = new DynamicLayout() { DefaultSpacing = new Size(0, 10) };

        layout.Add(new EtoLabelSeparator { Text = Strings.TemplateManagerGeneralTab, Padding = new Padding(0, 10, 0, 10) });

        layout.BeginVertical(padding: SEC_PADDING); // BEGIN SECTION - Template
        layout.AddRow(lbTemplateFilePath);
        layout.EndBeginVertical();
        layout.AddRow(btnChooseTemplateFile);
        layout.EndBeginVertical();
        layout.AddRow(new Label { Text = Strings.DrawingIdentificationMode, TextAlignment = TextAlignment.Left });
        layout.EndBeginVertical();
        layout.AddRow(eddDrawingIdentificationMode);

        layout.EndBeginVertical();
        layout.AddRow(new Label { Text = Strings.BlockNamePrefix, TextAlignment = TextAlignment.Left });
        layout.EndBeginVertical();
        layout.AddRow(tbInstanceDefinitionNamePrefix);

        layout.EndBeginVertical();
        layout.Add(null);


        Content = layout;

        AttachEvents();
        UpdateUI();
      }

      #region Events
      void DetachEvents()
      {
        btnChooseTemplateFile.Click -= BtnChooseTemplateFile_Click;
      }

      void AttachEvents()
      {
        // Detaching first means repeated calls never register the handler twice.
        DetachEvents();

        btnChooseTemplateFile.Click += BtnChooseTemplateFile_Click;
      }

      void BtnChooseTemplateFile_Click(object sender, EventArgs e)
      {
        var plugin_settings = ValreLixPlugIn.Instance.Settings;
        var doc_settings = ValreLixPlugIn.Instance.DocumentSettings;
        var template_attached = ValreLixPlugIn.Instance.TemplateIsAttached;
        var default_path = plugin_settings.GetTemplateFilePath();

        // Compared once, using the paths as they stand at click time.
        var is_default_template = PathsAreEqual(default_path, modified_template_file_path);
        // We know:
        // we have_untracked_changes if we attempt to associate an untracked file with this document
        var have_untracked_changes = !is_default_template && !string.IsNullOrEmpty(modified_template_file_path);
        var source_template_file_exists = File.Exists(default_path);
        //
        var template_dialog = new EtoProjectTemplateDialog();
        var template_file_result = template_dialog.ShowModal(this);
        //
        if (template_file_result == TemplateFileDialogResult.Clear)
        {
          // Only the pending path is cleared here. OnApply then disassociates the template.
          modified_template_file_path = null;
        }
        else if (template_file_result == TemplateFileDialogResult.Reload)
        {
          // Reload takes effect at once; it is not deferred to OnApply.
          ValreLixPlugIn.Instance.ReloadTemplate(ValreLixPlugIn.Instance.Document);
        }
        else if (template_file_result == TemplateFileDialogResult.ChooseOpen)
        {
          var open_file_dialog = new OpenFileDialog
          {
            Title = Strings.ChooseTemplateToBind
          };
          open_file_dialog.Filters.Add(new FileFilter(Strings.ValreLix + " " + Strings.Template, ".3dm"));
          // Cancelling leaves both the path and the label unchanged.
          if (open_file_dialog.ShowDialog(this) != DialogResult.Ok) return;
          modified_template_file_path = open_file_dialog.FileName;
        }
        else if (template_file_result == TemplateFileDialogResult.Edit)
        {
          /*
            Template Edit
            =============
            Copy default template file
            Have user save the location of the saved template file
            Open copy.
          */

          // If user tries to edit the default template, give the opportunity to create a new one and connect it to the plugin AND this doc.
          if (is_default_template)
          {
            var message_box_options = new TELSAZO.Common.UI.Dialogs.TelsazoMessageBoxOptions { BrandIcon = Resources.ResourceManager.appicon_eto };
            var result = TELSAZO.Common.UI.Dialogs.TelsazoMessageBox.Show(this,
            message_box_options,
            Strings.DefaultTemplateCannotBeEdited,
            MessageBoxButtons.OKCancel,
            MessageBoxType.Warning,
            MessageBoxDefaultButton.OK);

            if (result != DialogResult.Ok) return;
            var save_file_dialog = new SaveFileDialog
            {
              Title = Strings.CreateProjectTemplate,
            };
            save_file_dialog.Filters.Add(new FileFilter(Strings.ValreLix + " " + Strings.Template, ".3dm"));
            if (save_file_dialog.ShowDialog(this) != DialogResult.Ok) return;

            // The copy must not land on the default path itself, which would make the default its
            // own edited copy.
            if (PathsAreEqual(save_file_dialog.FileName, default_path))
            {
              TELSAZO.Common.UI.Dialogs.TelsazoMessageBox.Show(this,
              new TELSAZO.Common.UI.Dialogs.TelsazoMessageBoxOptions { BrandIcon = Resources.ResourceManager.appicon_eto },
              Strings.CannotSaveTemplateToDefaultPath,
              MessageBoxButtons.OK,
              MessageBoxType.Error,
              MessageBoxDefaultButton.OK);
              return;
            }

            try
            {
              // Overwrite is true, so an existing file at the chosen location is replaced.
              File.Copy(default_path, save_file_dialog.FileName, true);
              modified_template_file_path = save_file_dialog.FileName;
            }
            catch
            {
              TELSAZO.Common.UI.Dialogs.TelsazoMessageBox.Show(this,
              new TELSAZO.Common.UI.Dialogs.TelsazoMessageBoxOptions { BrandIcon = Resources.ResourceManager.appicon_eto },
              Strings.CouldNotCopyTemplateFile,
              MessageBoxButtons.OK,
              MessageBoxType.Error,
              MessageBoxDefaultButton.OK);
              return;
            }

            // The new copy also becomes the plugin default, but only once OnApply runs.
            pending_plugin_default_template_path = modified_template_file_path;
          }

          // At this point
          // We've saved the user's chosen project template
          // The default template does not have pending changes
          // We know if we have already edited the project's template file 
          //
          // Determine the path of the project template to open
          default_path = pending_plugin_default_template_path ?? modified_template_file_path ?? plugin_settings.GetTemplateFilePath();

          // If the template doesn't exist, copy it from the old source
          if (!File.Exists(default_path))
          {
            // If the template is currently linked to the plugin, then
            // we must copy the plugin's internal template to disk
            if (template_attached)
            {
              try
              {
                ValreLixPlugIn.Instance.TemplateFileCache.Write(default_path, ValreLixPlugIn.Instance.TemplateFileCache.ArchiveVersion);
              }
              catch
              {
                TELSAZO.Common.UI.Dialogs.TelsazoMessageBox.Show(this,
                new TELSAZO.Common.UI.Dialogs.TelsazoMessageBoxOptions { BrandIcon = Resources.ResourceManager.appicon_eto },
                Strings.CouldNotWriteTemplateFile,
                MessageBoxButtons.OK,
                MessageBoxType.Error,
                MessageBoxDefaultButton.OK);

                return;
              }
            }
            else
            {
              try
              {
                File.Copy(modified_template_file_path, default_path);
              }
              catch
              {
                TELSAZO.Common.UI.Dialogs.TelsazoMessageBox.Show(this,
                new TELSAZO.Common.UI.Dialogs.TelsazoMessageBoxOptions { BrandIcon = Resources.ResourceManager.appicon_eto },
                Strings.CouldNotCopyTemplateFile,
                MessageBoxButtons.OK,
                MessageBoxType.Error,
                MessageBoxDefaultButton.OK);
                return;
              }
            }
          }

          // Launch the project template in a new instance of the application
          try
          {
            // A new instance of the running executable is started with the template path. The path
            // is quoted so spaces survive, and UseShellExecute is false so the executable runs
            // directly.
            string mainModuleFilePath = Process.GetCurrentProcess().MainModule.FileName;
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
              FileName = mainModuleFilePath,
              Arguments = $"\"{default_path}\"",
              UseShellExecute = false
            };
            Process.Start(processStartInfo);
          }
          catch
          {
            TELSAZO.Common.UI.Dialogs.TelsazoMessageBox.Show(this,
              new TELSAZO.Common.UI.Dialogs.TelsazoMessageBoxOptions { BrandIcon = Resources.ResourceManager.appicon_eto },
              Strings.CouldNotOpenTemplateFile,
              MessageBoxButtons.OK,
              MessageBoxType.Error,
              MessageBoxDefaultButton.OK);
          }

          UpdateUI();
        }
        // Every outcome that did not return early refreshes the label, including Clear and Reload.
        lbTemplateFilePath.Text = modified_template_file_path ?? Strings.ProjectTemplateNotSet;
      }
      #endregion

      public bool OnActivate(bool active)
      {
        // Deactivation writes nothing; edits stay in fields until OnApply.
        if (!active) return true;
        var doc_archive = ValreLixPlugIn.Instance.DocumentSettings;
        var Doc = RhinoDoc.ActiveDoc;

        document_layers.Clear();

        foreach (var layer in Doc.Layers)
        {
          if (!layer.IsDeleted) document_layers.Add(layer);
        }

        // The stored path is read again on every activation, discarding any choice that was not
        // applied.
        modified_template_file_path = doc_archive.GetTemplateFilePath();
        tbInstanceDefinitionNamePrefix.Text = doc_archive.GetInstanceDefinitionNamePrefix();
        UpdateUI();

        return true;
      }

      public bool OnApply()
      {
        var doc_archive = ValreLixPlugIn.Instance.DocumentSettings;
        var plugin_settings = ValreLixPlugIn.Instance.Settings;

        doc_archive.SetInstanceDefinitionNamePrefix(tbInstanceDefinitionNamePrefix.Text);
        doc_archive.SetDrawingIdentificationMode(eddDrawingIdentificationMode.SelectedKey);


        // This must be compared before SetTemplateFilePath, otherwise the two paths would always
        // be equal.
        var have_changes_to_template_path = !PathsAreEqual(doc_archive.GetTemplateFilePath(), modified_template_file_path);
        doc_archive.SetTemplateFilePath(modified_template_file_path);

        if (pending_plugin_default_template_path != null)
        {
          plugin_settings.SetTemplateFilePath(pending_plugin_default_template_path);
          pending_plugin_default_template_path = null;
        }

        // Reload the template file
        if (have_changes_to_template_path && modified_template_file_path != null) ValreLixPlugIn.Instance.ReloadTemplate(ValreLixPlugIn.Instance.Document);
        else if (have_changes_to_template_path) ValreLixPlugIn.Instance.DisassociateTemplate();

        return true;
      }

      public void OnCancel()
      {
        // Only the pending plugin default is dropped. The document path is read again on the next
        // OnActivate.
        pending_plugin_default_template_path = null;
      }
    }
  }

}
