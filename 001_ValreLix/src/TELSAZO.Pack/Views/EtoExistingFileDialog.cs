/*
 * Asks whether to replace, skip or cancel when a file already exists. The caller sets `Message`
 * and shows the dialog modally. It then reads `Result` and `ApplyToAll`, which is the state of the
 * checkbox. Replace maps to `Ok`, Skip to `Ignore` and Cancel to `Cancel`. Closing the window
 * without a button leaves `Result` at its default value.
 */
using TELSAZO.Pack.Data;
using AssemblyResource = TELSAZO.Pack.Resources.ResourceManager;
using TELSAZO.Pack.Language;
using Eto.Drawing;
using Eto.Forms;
using Rhino;

namespace TELSAZO.Pack.Views
{
  /* Dialog In Eto */
  class EtoExistingFileDialog : Dialog<DialogResult>
  {
    Button btnSkip;
    Button btnReplace;
    Button btnCancel;
    Label lblMessage;
    CheckBox cbxAll;

    /// <summary>
    /// The checkbox is created with `Checked` false and no third state is enabled, so `Value` holds
    /// a bool here.
    /// </summary>
    public bool ApplyToAll => cbxAll.Checked.Value;
    public string Message { get => lblMessage.Text; set => lblMessage.Text = value; }

    public EtoExistingFileDialog() : base()
    {
      btnSkip = new Button()
      {
        Text = Strings.Skip,
      };

      btnReplace = new Button()
      {
        Text = Strings.Replace,
      };

      btnCancel = new Button()
      {
        Text = Strings.Cancel
      };

      lblMessage = new Label();

      cbxAll = new CheckBox()
      {
        Text = Strings.OverwriteFileMessage,
        Checked = false,
      };

      Title = Strings.OverwriteFileDialogTitle;
      Resizable = true;

      Icon = AssemblyResource.appicon_eto;

      btnSkip.Click += BtnSkip_Click;
      btnReplace.Click += BtnReplace_Click;
      btnCancel.Click += BtnCancel_Click;

      DynamicLayout layout = new DynamicLayout
      {
        Padding = new Padding(10),
        Spacing = new Size(10, 10),
      };

      layout.AddSeparateRow(lblMessage);
      layout.AddSeparateRow(cbxAll);
      // The null cell pushes Skip and Cancel to the right edge and keeps Replace on the left.
      layout.AddSeparateRow(
        btnReplace,
        null,
        btnSkip,
        btnCancel
      );

      Content = layout;

    }
    void BtnReplace_Click(object sender, System.EventArgs e)
    {
      // Replace is reported as `Ok`, so callers test for `Ok` to overwrite and `Ignore` to skip.
      Result = DialogResult.Ok;
      Close();
    }
    void BtnSkip_Click(object sender, System.EventArgs e)
    {
      Result = DialogResult.Ignore;
      Close();
    }
    void BtnCancel_Click(object sender, System.EventArgs e)
    {
      Result = DialogResult.Cancel;
      Close();
    }
  }
}
