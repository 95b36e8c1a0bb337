/*
 * Asks what to do with a file that already exists. Replace, Skip and Cancel set the dialog result
 * to Ok, Ignore or Cancel and then close the dialog. ApplyToAll reports whether the checkbox was
 * ticked to apply that choice to the remaining files. The message label starts empty and is filled
 * only through Message.
 */
using System;

using TELSAZO.Pack.Language;
using TELSAZO.Pack.Resources;

using Eto.Drawing;
using Eto.Forms;

using Rhino;

namespace TELSAZO.Pack.UI
{
  internal class EtoExistingFileDialog : Dialog<DialogResult>
  {
    Button btnSkip, btnReplace, btnCancel;
    Label lblMessage;
    CheckBox cbxAll;

    public bool ApplyToAll
    {
      // Checked is nullable and starts as false here, so Value returns false until the box is
      // ticked.
      get => this.cbxAll.Checked.Value;
    }

    public string Message
    {
      get => this.lblMessage.Text;
      set => this.lblMessage.Text = value;
    }

    public EtoExistingFileDialog()
    {
      // initialize controls
      btnSkip = new Button { Text = Strings.Skip };
      btnReplace = new Button { Text = Strings.Replace };
      btnCancel = new Button { Text = Strings.Cancel };
      lblMessage = new Label();
      cbxAll = new CheckBox { Text = Strings.OverwriteFileMessage, Checked = false };

      // initialize dialog props
      Title = Strings.OverwriteFileDialogTitle;
      Resizable = true;
      Icon = ResourceManager.appicon_eto;

      // register event handlers
      this.btnSkip.Click += BtnSkip_Click;
      this.btnReplace.Click += BtnReplace_Click;
      this.btnCancel.Click += BtnCancel_Click;

      // build the dialog layout
      var r = new DynamicLayout { Padding = 10, Spacing = new Size(10, 10) };

      r.AddSeparateRow(
        lblMessage
      );

      r.AddSeparateRow(
        this.cbxAll
      );

      // The null inserts a flexible gap that pushes Skip and Cancel to the far side from Replace.
      r.AddSeparateRow(
        btnReplace, null, btnSkip, btnCancel
       );

      Content = r;
    }

    private void BtnReplace_Click(object sender, EventArgs e)
    {
      Result = DialogResult.Ok;
      this.Close();
    }

    private void BtnSkip_Click(object sender, EventArgs e)
    {
      // Ignore marks this one file as skipped, as distinct from Cancel, which ends the whole
      // choice.
      Result = DialogResult.Ignore;
      this.Close();
    }

    private void BtnCancel_Click(object sender, EventArgs e)
    {
      Result = DialogResult.Cancel;
      this.Close();
    }
  }

}
