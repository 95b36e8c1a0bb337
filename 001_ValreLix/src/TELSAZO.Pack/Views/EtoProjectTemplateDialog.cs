/*
 * Shows a small modal dialog asking which template action to take and reports the choice as a
 * TemplateFileDialogResult. Each of the four buttons sets Result to its own value and closes the
 * dialog. Result starts as Cancel, so closing the window without a button also yields Cancel.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using TELSAZO.Pack.Data;
using AssemblyResource = TELSAZO.Pack.Resources.ResourceManager;
using TELSAZO.Pack.Language;
using Rhino.Render;

namespace TELSAZO.Pack.Views
{
    class EtoProjectTemplateDialog : Dialog<TemplateFileDialogResult>
    {
        Button btnLinkExisting;
        Button btnLinkNew;
        Button btnClear;
        Button btnCancel;

        public EtoProjectTemplateDialog()
        {
            btnLinkExisting = new Button()
            {
                Text = Strings.LinkToExistingTemplate,
                Width = 110
            };
            btnLinkNew = new Button()
            {
                Text = Strings.CreateProjectTemplate,
                Width = 110
            };

            btnClear = new Button()
            {
                Text = Strings.Clear,
                Width = 110
            };

            btnCancel = new Button()
            {
                Text = Strings.Cancel,
                Width = 110
            };

            Result = TemplateFileDialogResult.Cancel;
            Icon = AssemblyResource.appicon_eto;
            // Fixed 550 by 125 size, enough for the prompt row and the button row.
            DynamicLayout layout = new DynamicLayout()
            {
                Padding = new Padding(20),
                Width = 550,
                Spacing = new Size(10, 10),
                Height = 125
            };
            Title = Strings.TemplateActions;

            layout.BeginVertical();
            layout.AddSeparateRow(new Control[] {new Label() { Text = Strings.ProjectTemplateDialogTip } });
            layout.EndBeginVertical();
            layout.BeginVertical();
            // The null entries between buttons are scaling spacers that spread the four buttons
            // across the row.
            layout.AddSeparateRow(btnLinkExisting, null, btnLinkNew, null, btnClear, null, btnCancel);
            layout.EndBeginVertical();
            Content = layout;
            btnLinkExisting.Click += BtnLinkExisting_Click;
            btnLinkNew.Click += BtnLinkNew_Click;
            btnClear.Click += BtnClear_Click;
            btnCancel.Click += BtnCancel_Click;
        }

        /// <summary>
        /// Each handler stores its value before Close, because Close ends the modal loop and the
        /// stored Result is what ShowModal returns.
        /// </summary>
        private void BtnClear_Click(object sender, EventArgs e)
        {
            Result = TemplateFileDialogResult.Clear;
            Close();
        }

        private void BtnLinkNew_Click(object sender, EventArgs e)
        {
            Result = TemplateFileDialogResult.LinkNew;
            Close();
        }

        private void BtnLinkExisting_Click(object sender, EventArgs e)
        {
            Result = TemplateFileDialogResult.LinkExisting;
            Close();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Result = TemplateFileDialogResult.Cancel;
            Close();
        }
    }
}
