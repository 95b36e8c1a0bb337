/*
 * Shows the licence text from an embedded RTF resource in a modal dialog, with Agree disabled
 * until the confirmation checkbox is ticked. `UserAgreedToTerms` follows the checkbox state:
 * Disagree clears it before closing, and Agree only closes. Callers therefore read the property
 * after the dialog returns. Closing the window another way leaves whatever the checkbox last set.
 */
using TELSAZO.Pack.Data;
using AssemblyResource = TELSAZO.Pack.Resources.ResourceManager;
using TELSAZO.Pack.Language;
using Eto.Drawing;
using Eto.Forms;
using Rhino;

namespace TELSAZO.Pack.Views
{
  public class EtoEULA : Dialog
  {
    /// <summary>
    /// Starts false, so a dialog closed without any interaction reads as not agreed.
    /// </summary>
    bool userAgreedToTerms = false;

    RichTextArea rtEULA;

    CheckBox cbIHaveReadAndAgreeToEULA;
    Button btnDisagree;
    Button btnAgree;

    internal bool UserAgreedToTerms { get => userAgreedToTerms; set => userAgreedToTerms = value; }

    public EtoEULA(RhinoDoc doc) : base()
    {
      rtEULA = new RichTextArea()
      {
        Rtf = AssemblyResource.eula,
        AllowDrop = false,
        ToolTip = Strings.EULA,
        ReadOnly = true,
        Height = 380,
      };

      // Ticking or clearing this is the only way the agreement flag becomes true or the Agree
      // button becomes usable.
      cbIHaveReadAndAgreeToEULA = new CheckBox()
      {
        Text = Strings.EULAPersonalStatement,
        Checked = false,
        Enabled = true,
      };

      btnDisagree = new Button()
      {
        Text = Strings.Disagree,
        Width = 100,
      };

      btnAgree = new Button()
      {
        Text = Strings.Agree,
        Width = 100,
        Enabled = false,
      };

      ClientSize = new Size(800, 450);
      Title = Strings.EULAViewTitle;

      Icon = AssemblyResource.appicon_eto;

      DynamicLayout layout = new DynamicLayout
      {
        DefaultSpacing = new Size(5, 5),
        Padding = new Padding(10),
      };

      layout.AddSeparateRow(new Control[]{
        new Label()
        {
          Text = Strings.ConditionalPermissionStatement,
        }
      });
      layout.AddSeparateRow(rtEULA);

      // The null entry is an expanding gap that keeps Disagree at the left and the checkbox and
      // Agree at the right.
      layout.AddSeparateRow(
        btnDisagree,
        null,
        cbIHaveReadAndAgreeToEULA,
        btnAgree
      );

      // Tell the dialog what content to display
      Content = layout;

      cbIHaveReadAndAgreeToEULA.CheckedChanged += CbIHaveReadAndAgreeToEULA_CheckedChanged;
      btnAgree.Click += BtnAgree_Click;
      btnDisagree.Click += BtnDisagree_Click;
    }

    void BtnDisagree_Click(object sender, System.EventArgs e)
    {
      UserAgreedToTerms = false;

      Close();
    }

    /// <summary>
    /// No flag change is needed, because Agree is enabled only while the checkbox has already set
    /// the flag to true.
    /// </summary>
    void BtnAgree_Click(object sender, System.EventArgs e) => Close();

    void CbIHaveReadAndAgreeToEULA_CheckedChanged(object sender, System.EventArgs e)
    {
      var cb = sender as CheckBox;

      // The flag and the button state are set together, so Agree is clickable exactly when the
      // flag is true.
      if (cb.Checked.Value == true)
      {
        UserAgreedToTerms = true;
        btnAgree.Enabled = true;
      }
      else
      {
        UserAgreedToTerms = false;
        btnAgree.Enabled = false;
      }

    }
  }
}
