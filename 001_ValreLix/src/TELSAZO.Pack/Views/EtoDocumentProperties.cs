/*
 * Builds a Rhino options page for this plug-in's per-document settings: the page creates its inner
 * Eto panel lazily and forwards activate, apply and cancel calls to it. The panel has a label
 * showing the template file path, a button to change that path, a drawing-identification-mode
 * dropdown and a block-name-prefix text box. Edits stay in `modified_template_file_path` and in
 * the controls until `OnApply` writes them into the plug-in's `DocumentSettings`. Each activation
 * reloads the path and prefix from those settings, so edits that were never applied are discarded.
 * When apply changes the path to a non-null value, any attached template is disassociated first,
 * and then the load result is reported or an `UpdatePack` action is queued for the document.
 */
using System;
using Rhino.UI;
using Eto.Forms;
using Eto.Drawing;
using Rhino;
using Rhino.PlugIns;
using Rhino.Render;
using Rhino.Display;
using Rhino.UI.Controls;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System.IO;
using System.Collections.Generic;
using TELSAZO.Pack.Data;
using AssemblyResource = TELSAZO.Pack.Resources.ResourceManager;
using System.ComponentModel.Design.Serialization;
using Rhino.Commands;
using TELSAZO.Pack.Language;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;

namespace TELSAZO.Pack.Views
{
  class EtoDocumentProperties: OptionsDialogPage
  {
    /// <summary>
    /// Stays null until Rhino first reads `PageControl`, so each override below treats null as
    /// "nothing shown, nothing to do" and reports success.
    /// </summary>
    EtoOptionsPageControl m_page_control;

    public EtoDocumentProperties()
      : base("ValreLix") { }

    public override bool OnActivate(bool active)
    {
      if (m_page_control is null)
        return true;

      return m_page_control.OnActivate(active);
    }

    public override bool OnApply()
    {
      if (m_page_control is null)
        return true;

      return m_page_control.OnApply();
    }

    public override void OnCancel()
    {
      if (m_page_control is null)
        return;

      m_page_control.OnCancel();
    }

    public override object PageControl
    {
      get
      {
        // Created on first request and reused afterwards, so the pending edits live as long as
        // this page object does.
        if (m_page_control is null)
          m_page_control = new EtoOptionsPageControl();

        return m_page_control;
      }
    }

    public override System.Drawing.Image PageImage => AssemblyResource.telsazo_pack_logo_64x64;

    class EtoOptionsPageControl : RhinoScrollableDialogPanel
    {
      private const int STD_TBX_WIDTH = 300;
      private const int STD_LBL_WIDTH = 200;
      /// <summary>
      /// Eto `Padding` takes left, top, right, bottom, so the settings rows are indented 10 and
      /// pushed down 5 below the section separator.
      /// </summary>
      private Padding SEC_PADDING = new Padding(10, 5, 0, 0);

      /// <summary>
      /// Pending template path. Null means "no template", and only `OnApply` copies it into the
      /// document settings.
      /// </summary>
      private string modified_template_file_path;
      /// <summary>
      /// Refilled on every activation with the document's layers that are not deleted.
      /// </summary>
      private List<Rhino.DocObjects.Layer> document_layers = new List<Rhino.DocObjects.Layer>();

      Label lbTemplateFilePath;
      Button btnChooseTemplateFile;
      TextBox tbInstanceDefinitionNamePrefix;
      Label lblDrawingIdentificationMode;
      EnumDropDown<DrawingIdentificationMode> eddDrawingIdentificationMode;

      /// <summary>
      /// Refreshes the dropdown from the saved settings but the label from the pending path.
      /// Calling this after a template choice therefore also resets any dropdown change that has
      /// not been applied.
      /// </summary>
      private void UpdateUI()
      {
        var archive = ValreLixPlugIn.Instance.DocumentSettings;

        var drawing_id_mode = archive.GetDrawingIdentificationMode();
        eddDrawingIdentificationMode.SelectedValue = drawing_id_mode;

        // A null path shows the "not set" text instead of an empty label.
        if (modified_template_file_path == null)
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

      public EtoOptionsPageControl() :
        base(RhinoLayout.PaddingType.None)
      {
        RhinoDoc doc = RhinoDoc.ActiveDoc;
        var archive = ValreLixPlugIn.Instance.DocumentSettings;

        btnChooseTemplateFile = new Button()
        {
          Text = Strings.DefaultMetricTemplateFile,
        };

        lblDrawingIdentificationMode = new Label()
        {
          Text = Strings.DrawingIdentificationMode,
        };

        eddDrawingIdentificationMode = new EnumDropDown<DrawingIdentificationMode>()
        {
          ToolTip = Strings.DrawingIdentificationModeTip,
        };

        // Read before the closing `UpdateUI` call so the label shows the stored path from the
        // start. The prefix box, by contrast, is only filled in `OnActivate`.
        modified_template_file_path = archive.GetTemplateFilePath();

        lbTemplateFilePath = new Label()
        {
          Text = Strings.DefaultMetricTemplateFile,
          Width = STD_LBL_WIDTH,
        };

        // `MaxLength` limits the prefix the user can type to six characters.
        tbInstanceDefinitionNamePrefix = new TextBox()
        {
          Width = STD_TBX_WIDTH,
          MaxLength = 6,
          ToolTip = Strings.BlockNamePrefixTip,
        };

        // Create main layout
        var dlayout = new DynamicLayout
        {
          DefaultSpacing = new Size(0, 10),
        };

        dlayout.Add(new EtoLabelSeparator()
        {
          Text = Strings.TemplateManagerGeneralTab,
          Padding = new Padding(0, 10, 0, 10),
        });

        dlayout.BeginVertical(SEC_PADDING);
        dlayout.AddRow(new Control[]{
            lbTemplateFilePath
        });

        dlayout.AddRow(new Control[]{
            btnChooseTemplateFile
        });

        dlayout.AddRow(new Control[]{
            lblDrawingIdentificationMode
        });

        dlayout.AddRow(new Control[]{
            eddDrawingIdentificationMode
        });

        dlayout.AddRow(new Control[]{
          new Label() { Text = Strings.BlockNamePrefix }
        });

        dlayout.AddRow(new Control[]{
          tbInstanceDefinitionNamePrefix
        });
        dlayout.EndBeginVertical();
        // Adding null places an expanding empty cell after the section, which keeps the rows
        // packed at the top of the scrollable panel.
        dlayout.Add(null);

        Content = dlayout;

        AttachEvents();
        UpdateUI();
      }

      void DetachEvents()
      {
        btnChooseTemplateFile.Click -= BtnChooseTemplateFile_Click;
      }

      void AttachEvents()
      {
        // Unsubscribing first means repeated calls leave exactly one subscription.
        DetachEvents();

        btnChooseTemplateFile.Click += BtnChooseTemplateFile_Click;
      }
      /// <summary>
      /// `Clear` sets the pending path to null. `LinkExisting` takes the path from an open-file
      /// dialog. `LinkNew` creates a file from a save dialog and takes its path. Any other choice,
      /// or cancelling a file dialog, returns before `UpdateUI` and leaves the pending path
      /// unchanged. Nothing here touches the settings; that waits for `OnApply`.
      /// </summary>
      void BtnChooseTemplateFile_Click(object sender, EventArgs e)
      {
        var plugin_archive = ValreLixPlugIn.Instance.Settings;
        var archive = ValreLixPlugIn.Instance.DocumentSettings;
        // Read from the plug-in-wide settings rather than the document settings; it is the copy
        // source when a new file is made without an attached template.
        string default_template_file_path = plugin_archive.GetTemplateFilePath();

        var choose_dialog = new EtoProjectTemplateDialog();
        var choice = choose_dialog.ShowModal(this);

        if (choice == TemplateFileDialogResult.Clear)
        {
          modified_template_file_path = null;
        }
        else if (choice == TemplateFileDialogResult.LinkExisting)
        {
          var dialog = new Eto.Forms.OpenFileDialog
          {
            Title = Strings.ChooseTemplateToBind,
          };

          dialog.Filters.Add(new FileFilter(Strings.ValreLix + " " + Strings.Template, ".3dm"));

          if (dialog.ShowDialog(this) != DialogResult.Ok)
            return;

          modified_template_file_path = dialog.FileName;
        }
        else if (choice == TemplateFileDialogResult.LinkNew)
        {
          var dialog = new Eto.Forms.SaveFileDialog
          {
            Title = Strings.CreateProjectTemplate,
          };

          dialog.Filters.Add(new FileFilter(Strings.ValreLix + " " + Strings.Template, ".3dm"));

          if (dialog.ShowDialog(this) != DialogResult.Ok)
            return;

          // With a template attached, the in-memory cache is written to the chosen file at the
          // cache's own archive version. Otherwise the plug-in's default template file is copied
          // there instead.
          if (ValreLixPlugIn.Instance.TemplateIsAttached)
          {
            try
            {
              ValreLixPlugIn.Instance.TemplateFileCache.Write(dialog.FileName, ValreLixPlugIn.Instance.TemplateFileCache.ArchiveVersion);
              // Assigned only after the write returns. On failure, the message is shown, the old
              // pending path is kept and `UpdateUI` still runs.
              modified_template_file_path = dialog.FileName;
            }
            catch { MessageBox.Show(Strings.CouldNotWriteTemplateFile, MessageBoxType.Error); }
          }
          else
          {
            try
            {
              // Passing true overwrites an existing file at the chosen location, matching the save
              // dialog's own overwrite prompt.
              File.Copy(default_template_file_path, dialog.FileName, true);
              modified_template_file_path = dialog.FileName;
            }
            catch { MessageBox.Show(Strings.CouldNotCopyTemplateFile, MessageBoxType.Error); }
          }
        }
        else
          return;

        UpdateUI();
      }

      public bool OnActivate(bool active)
      {
        // Deactivation saves nothing; pending values are kept until the next activation overwrites
        // them.
        if (!active)
          return true;

        RhinoDoc doc = RhinoDoc.ActiveDoc;

        var archive = ValreLixPlugIn.Instance.DocumentSettings;

        // Update document layer reference
        {
          document_layers.Clear();

          foreach (var layer in doc.Layers)
          {
            if (layer.IsDeleted)
              continue;

            document_layers.Add(layer);
          }
        }

        // Update UI components from document properties
        {
          // Resets the pending path to the saved one, so a template choice that was never applied
          // does not survive leaving and returning to the page.
          modified_template_file_path = archive.GetTemplateFilePath();

          tbInstanceDefinitionNamePrefix.Text = archive.GetInstanceDefinitionNamePrefix();

          UpdateUI();
        }

        return true;
      }

      public bool OnApply()
      {
        var archive = ValreLixPlugIn.Instance.DocumentSettings;

        // Set miscellaneous process settings
        {
          // The prefix and mode are saved on every apply, whether or not they changed.
          archive.SetInstanceDefinitionNamePrefix(tbInstanceDefinitionNamePrefix.Text);
          archive.SetDrawingIdentificationMode(eddDrawingIdentificationMode.SelectedKey);
        }

        // Miscellaneous Components
        {
          // Must be computed before the setter below, or the comparison would always see equal
          // values.
          bool template_path_changed = archive.GetTemplateFilePath() != modified_template_file_path;

          archive.SetTemplateFilePath(modified_template_file_path);

          if (template_path_changed)
          {
            // Clearing the path to null only stores null; no template is disassociated in that
            // case.
            if (modified_template_file_path != null)
            {
              if (ValreLixPlugIn.Instance.TemplateIsAttached)
                ValreLixPlugIn.Instance.DisassociateTemplate();
              // Written again after `DisassociateTemplate`, so the new path is what remains in
              // settings whatever that call changed.
              archive.SetTemplateFilePath(modified_template_file_path);

              // A null cache after the path change is reported on the command line, and no pack
              // update is queued.
              if (ValreLixPlugIn.Instance.TemplateFileCache == null)
              {
                RhinoApp.WriteLine(Strings.CouldNotLoadTemplate);
              }
              else
              {
                RhinoApp.WriteLine(Strings.SuccessLoadingTemplateCache);
                // `EnqueueUnique` with `UpdatePack` requests a pack refresh of the plug-in's
                // current document against the new template.
                ValreLixPlugIn.Instance.EnqueueUnique(ValreLixPlugIn.Instance.Document, ObjectQueueAction.QueueAction.UpdatePack);
              }
            }
          }
        }

        return true;
      }

      /// <summary>
      /// Nothing to undo, because no setting is written before `OnApply`, and `OnActivate` reloads
      /// the controls.
      /// </summary>
      public void OnCancel()
      {

      }

    }
  }
}
