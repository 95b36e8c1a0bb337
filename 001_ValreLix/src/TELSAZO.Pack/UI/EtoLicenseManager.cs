/*
 * Shows a modal dialog where the user types a product key and activates or deactivates a license
 * through LicenseSpringLicensing. The key box is checked against PRODUCT_KEY_PATTERN on every text
 * change, on Enter and again on Activate, and Activate only calls the licensing service when the
 * text matches. After a successful activation or deactivation the dialog refreshes the document's
 * EtoMainPanel, if it exists, and then closes. The Deactivate button is shown only while the
 * current license is valid. It is set when the dialog is built and again after a failed
 * deactivation.
 */
using System;
using System.Text.RegularExpressions;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using Rhino;

using TELSAZO.Pack.Data;
using TELSAZO.Pack.Licensing;
using TELSAZO.Pack.Utilities;

namespace TELSAZO.Pack.UI
{
    public class EtoLicenseManager : Dialog<DialogResult>
    {
        
        /// <summary>
        /// Used only to find the document's EtoMainPanel so its state can be refreshed after the
        /// license changes.
        /// </summary>
        RhinoDoc doc;

        DynamicLayout layout_unlicensed;
        MaskedTextBox mtbLicenseKey;

        LinkButton lbObtainLicenseKey;
        Label lbLicenseDetails;
        Label laMessage;

        Button btnCancel;
        Button btnActivate;
        Button btnDeactivate;

        public EtoLicenseManager(RhinoDoc doc)
        {
            layout_unlicensed = new DynamicLayout
            {
                DefaultSpacing = new Eto.Drawing.Size(5, 5),
                Padding = new Padding(10, 10, 10, 10)
            };

            // The masked provider limits what can be typed. The text is still checked separately
            // against PRODUCT_KEY_PATTERN in the TextChanged, KeyUp and Activate handlers.
            mtbLicenseKey = new MaskedTextBox
            {
                PlaceholderText = SettingDefaults.PRODUCT_KEY_PLACEHOLDER_TEXT,
                ShowPlaceholderWhenEmpty = true,
                MaxLength = 19,
                Provider = new FixedMaskedTextProvider(SettingDefaults.PRODUCT_KEY_TEXTBOX_FILTER, null, true, false),
                ToolTip = Language.Strings.EnterLicenseKey     
            };


            lbObtainLicenseKey = new LinkButton { Text = Language.Strings.ObtainBetaLicense };
            lbLicenseDetails = new Label { Width = 300, ToolTip = Language.Strings.Comment };


            laMessage = new Label { Text = Language.Strings.EnterLicenseKeyMessage, VerticalAlignment = VerticalAlignment.Top };


            btnCancel = new Button { Text = Language.Strings.Cancel, Width = 100, Enabled = true };
            // Activate starts enabled while the box is empty. The first text change resets it to
            // whether the text matches the pattern.
            btnActivate = new Button { Text = Language.Strings.Activate, Width = 100, Enabled = true };
            btnDeactivate = new Button { Text = Language.Strings.Deactivate, Width = 100, Enabled = true };

            // A height of -1 leaves the height to Eto, so with AutoSize the dialog is 500 wide and
            // as tall as its rows.
            ClientSize = new Size(500, -1);
            Title = TELSAZO.Pack.Properties.Settings.Default.InformalApplicationName + " - " + Language.Strings.Licensing;
            this.doc = doc;



            Icon = Resources.ResourceManager.appicon_eto;
            AutoSize = true;

            layout_unlicensed.AddSeparateRow(new Label { Text = Language.Strings.EnterLicenseKey});
          
            layout_unlicensed.AddSeparateRow(mtbLicenseKey);
            
            layout_unlicensed.AddSeparateRow(laMessage);
            layout_unlicensed.AddSeparateRow(lbObtainLicenseKey);
            layout_unlicensed.AddSeparateRow(new Label { Text = string.Empty });
            // The null cell is a scaling spacer, so Cancel and Deactivate sit on the left and
            // Activate is pushed to the right edge.
            layout_unlicensed.AddSeparateRow(btnCancel, btnDeactivate, null, btnActivate);

            mtbLicenseKey.TextChanged += MtbLicenseKey_TextChanged;
            mtbLicenseKey.KeyUp += MtbLicenseKey_KeyUp;
            btnActivate.Click += BtnActivate_Click;
            btnDeactivate.Click += BtnDeactivate_Click;
            btnCancel.Click += BtnCancel_Click;
            lbObtainLicenseKey.Click += LbObtainLicenseKey_Click;

            Content = layout_unlicensed;

            // Must run after the buttons exist, because it sets the Deactivate button's visibility
            // from the current license.
            UpdateUI();
            
        }

        void LbObtainLicenseKey_Click(object sender, EventArgs e)
        {
            LinkUtilities.OpenUrl(TELSAZO.Pack.Properties.Settings.Default.ProductURL);
        }

        private void MtbLicenseKey_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter only triggers activation when the key matches the pattern. An incomplete key
            // is ignored, so the licensing service is never called with it.
            if (e.Key == Keys.Enter)
            {
                if (Regex.IsMatch(mtbLicenseKey.Text, SettingDefaults.PRODUCT_KEY_PATTERN))
                {
                    btnActivate.PerformClick();
                }
            }
        }

        private void MtbLicenseKey_TextChanged(object sender, EventArgs e)
        {
            btnActivate.Enabled = Regex.IsMatch(mtbLicenseKey.Text, SettingDefaults.PRODUCT_KEY_PATTERN);
        }

        void UpdateUI()
        {
            btnDeactivate.Visible = LicenseSpringLicensing.IsValid;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Result = DialogResult.Cancel;
            Close();
        }

        private void BtnActivate_Click(object sender, EventArgs e)
        {
            // The pattern is checked again here because the button starts enabled and can be
            // clicked before any text is entered. A non-matching key just clears the message
            // label.
            if (Regex.IsMatch(mtbLicenseKey.Text, SettingDefaults.PRODUCT_KEY_PATTERN))
            {
                laMessage.Text = Language.Strings.CheckingLicense;

                string message;
                bool activated = LicenseSpringLicensing.Activate(mtbLicenseKey.Text, out message);
                if (activated)
                {


                    MessageBox.Show(Language.Strings.LicenseSuccessfullyActivated, Language.Strings.Message, MessageBoxType.Information);

                    // GetPanel returns null when the panel has not been created for this document.
                    // In that case no refresh is needed and the dialog still closes.
                    var etoMainPanel = Rhino.UI.Panels.GetPanel<EtoMainPanel>(doc);
                    if (etoMainPanel != null)
                    {
                        etoMainPanel.UpdateUIState(doc);
                    }


                    Close();
                }
                else
                {
                    // The reason returned by Activate is shown both in the dialog and in a warning
                    // box. The dialog stays open so the key can be corrected.
                    laMessage.Text = message;
                    MessageBox.Show(message, Language.Strings.Message, MessageBoxType.Warning);
                }
            }
            else
            {
                laMessage.Text = string.Empty;
            }
        }

        private void BtnDeactivate_Click(object sender, EventArgs e)
        {
            var license = TELSAZO.Pack.Licensing.LicenseSpringLicensing.CurrentLicense;

            // With no license, or one that is no longer valid, the click does nothing and the
            // dialog stays open.
            if ((license != null) && license.IsValid())
            {

                string result;
                bool success = LicenseSpringLicensing.Deactivate(out result);
                if (success)
                {
                    MessageBox.Show(Language.Strings.LicenseSuccessfullyDeactivated, Language.Strings.Message, MessageBoxType.Information);
                   
                    var main_panel = Rhino.UI.Panels.GetPanel<EtoMainPanel>(doc);
                    if (main_panel != null)
                    {
                        main_panel.UpdateUIState(doc);
                        // AsyncInvoke queues AdjustLayout on the UI thread. It runs after this
                        // handler returns, which is after UpdateUIState and the dialog's Close.
                        Application.Instance.AsyncInvoke(() =>
                        {
                            main_panel.AdjustLayout();
                        });

                    }

                    Close();
                }
                else
                {
                    // After a failed deactivation the Deactivate button's visibility is recomputed
                    // from the license state, and the dialog stays open.
                    UpdateUI();
                }
            }
        }



    }

}
