/*
 * Shows the licence text in a read-only rich text area and lets the user accept it only after
 * ticking an acknowledgement box. The checkbox handler keeps userAgreedToTerms and the Agree
 * button's enabled state in step, so Agree can close the dialog only while the box is ticked.
 * Disagree clears the flag before closing. The outcome is read through UserAgreedToTerms once the
 * dialog has closed.
 */
using System;
using System.Security.Cryptography;
using Rhino;
using Eto.Forms;

using Eto.Drawing;

using TELSAZO.Pack.Language;
using TELSAZO.Pack.Resources;

using Serilog;

namespace TELSAZO.Pack.UI
{
  public class EtoEULA : Dialog
  {

    bool userAgreedToTerms;
    RichTextArea rtEULA;
    CheckBox cbIHaveReadAndAgreeToEULA;
    Button btnDisagree;
    Button btnAgree;

    public EtoEULA(RhinoDoc doc)
    {
      rtEULA = new RichTextArea() { Rtf = ResourceManager.eula, AllowDrop = false, ToolTip = Strings.EULA, ReadOnly = true, Height = 380, CaretIndex = 0 };
      cbIHaveReadAndAgreeToEULA = new CheckBox { Checked=false, Text=Strings.EULAPersonalStatement, Enabled = true };
      btnDisagree = new Button { Text = Strings.Disagree, Width=100 };
      // Agree starts disabled, and only the checkbox handler enables it.
      btnAgree = new Button { Text = Strings.Agree, Width=100, Enabled=false };

      ClientSize = new Size(800, 450);
      Title = Strings.EULAViewTitle;
      Icon = ResourceManager.appicon_eto;

      // Places the caret at the start so the licence opens at its first line.
      rtEULA.CaretIndex = 0;

      DynamicLayout layout = new DynamicLayout { DefaultSpacing = new Eto.Drawing.Size(5, 5), Padding = new Eto.Drawing.Padding(10) };
      layout.AddSeparateRow(new Control[] {new Label {Text=Strings.ConditionalPermissionStatement } });
      layout.AddSeparateRow(new Control[] { rtEULA });
      layout.AddSeparateRow(new Control[] { btnDisagree, null, cbIHaveReadAndAgreeToEULA, btnAgree });

      Content = layout;

      cbIHaveReadAndAgreeToEULA.CheckedChanged += CbIHaveReadAndAgreeToEULA_CheckedChanged;
      btnAgree.Click += BtnAgree_Click;
      btnDisagree.Click += BtnDisagree_Click;
    }

    void BtnDisagree_Click(object sender, EventArgs e)
    {
      UserAgreedToTerms = false;
      this.Close();
    }

    void BtnAgree_Click(object sender, EventArgs e)
    {
      // Leaves the flag as the checkbox set it, which is true whenever this button is enabled.
      this.Close();
    }

    void CbIHaveReadAndAgreeToEULA_CheckedChanged(object sender, EventArgs e)
    {
      try
      {
        if (((CheckBox)sender).Checked == true)
        {
          userAgreedToTerms = true;
          btnAgree.Enabled = true;
          try
          {
            // Moves the caret to the end of the text after acceptance, and a null Text gives index
            // 0.
            rtEULA.CaretIndex = rtEULA.Text?.Length ?? 0;
          }
          catch (Exception ex)
          {
            // Non-fatal UI failure.
            Log.Warning(ex, "Failed to move EULA rich text caret after acceptance.");
          }
        }
        else
        {
          userAgreedToTerms = false;
          btnAgree.Enabled = false;
        }
      }
      catch (Exception ex)
      {
        // Log unexpected failures and reset the agreement state.
        Log.Error(ex, "Unexpected error while handling EULA checkbox change.");
        // An unexpected error withdraws the agreement and disables Agree, so a failure leaves the
        // dialog unaccepted.
        userAgreedToTerms = false;
        btnAgree.Enabled = false;
      }
    }

    /// <summary>
    /// Disagree writes the flag through this setter, while the checkbox handler writes the field
    /// directly.
    /// </summary>
    internal bool UserAgreedToTerms { get => userAgreedToTerms; set => userAgreedToTerms = value; }
  }
}
