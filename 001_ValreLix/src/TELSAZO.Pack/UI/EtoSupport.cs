/*
 * Modal support form that collects an email address and a comment. On Send, it writes both with
 * the given exception to the Serilog logger as a single error entry and closes with Ok. Cancel
 * closes with DialogResult.Cancel and logs nothing. Show is the entry point and opens the form
 * owned by Rhino's main window.
 */
using TELSAZO.Pack.Language;
using TELSAZO.Pack.Properties;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using Serilog;
using System;

namespace TELSAZO.Pack.UI
{
    public class EtoSupport : Dialog<DialogResult>
    {
        TextBox tbFrom = new TextBox { Width = 300, ToolTip = Strings.Email };
        TextArea taComment = new TextArea { Width = 300, Height = 150, ToolTip = Strings.Comment };
        Button btnSend = new Button { Text = Strings.Send, Width = 100, Enabled = true };
        Button btnCancel = new Button { Text = Strings.Cancel, Width = 100, Enabled = true };

        Exception exception;

        public EtoSupport(RhinoDoc doc, Exception ex)
        {
            Icon = Resources.ResourceManager.appicon_eto;
            // A height of -1 lets Eto size the height to the content, while the width is fixed at
            // 500.
            ClientSize = new Size(500, -1);
            Title = $"{Settings.Default.InformalApplicationName} - {Strings.Support}";

            var layout = new DynamicLayout
            {
                DefaultSpacing = new Size(5,5),
                Padding = new Padding(10),
            };

            layout.AddSeparateRow(
                new Label { Text = Strings.SupportErrorBodyPrompt }
            );

            layout.AddSeparateRow(
                tbFrom
            );

            layout.AddSeparateRow(
                taComment
            );

            layout.AddSeparateRow(
                btnCancel, null, btnSend
            );

            Content = layout;

            exception = ex;

            btnSend.Click += BtnSend_Click;
            btnCancel.Click += BtnCancel_Click;
        }

        void BtnCancel_Click(object sender, EventArgs e)
        {
            Result = DialogResult.Cancel;
            Close();
        }

        void BtnSend_Click(object sender, EventArgs e)
        {
            Result = DialogResult.Ok;

            // In the structured template, the two texts become the Email and Comment properties
            // and are attached to the exception captured in the constructor.
            Log.Error(exception, "{Email}: {Comment}", tbFrom.Text, taComment.Text);

            Close();
        }

        internal static void Show(RhinoDoc doc, Exception ex)
        {
            new EtoSupport(doc, ex).ShowModal(RhinoEtoApp.MainWindow);
        }
    }
}
