/*
 * Modal support dialog that collects an email address and a comment for an exception passed in by
 * the caller. Show builds the dialog and runs it modally over Rhino's main window. Send records
 * the exception with both fields through Serilog's static logger at error level and then closes.
 * Cancel sets Result to Cancel and closes without logging.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using TELSAZO.Pack.Data;
using AssemblyResource = TELSAZO.Pack.Resources.ResourceManager;
using TELSAZO.Pack.Language;
using Serilog;
using TELSAZO.Pack.Properties;

namespace TELSAZO.Pack.Views
{
    public class EtoSupport : Dialog<DialogResult>
    {
        TextBox tbFrom;
        TextArea taComment;
        Button btnSend;
        Button btnCancel;
        Exception exception;


        public EtoSupport(RhinoDoc doc, Exception ex)
        {
            tbFrom = new TextBox()
            {
                Width = 300,
                ToolTip = Strings.Email
            };

            taComment = new TextArea()
            {
                Width = 300,
                Height = 150,
                ToolTip = Strings.Comment
            };

            btnSend = new Button()
            {
                Text = Strings.Send,
                Width = 100,
                Enabled = true
            };

            btnCancel = new Button()
            {
                Text = Strings.Cancel,
                Width = 100,
                Enabled = true
            };

            exception = ex;

            Icon = AssemblyResource.appicon_eto;
            // Width 500 with height -1, which lets Eto size the height to fit the content.
            ClientSize = new Size(500, -1);
            // Title joins the informal application name from the project settings with the
            // localized Support text.
            Title = $"{Settings.Default.InformalApplicationName} - {Strings.Support}";

            var layout = new DynamicLayout
            {
                DefaultSpacing = new Size(5, 5),
                Padding = new Padding(10)
            };
            layout.AddSeparateRow(new Control[] {new Label() {Text = Strings.SupportErrorBodyPrompt } });
            layout.AddSeparateRow(new[] { tbFrom });
            layout.AddSeparateRow(new[] { taComment });
            layout.AddSeparateRow(new[] { btnCancel, null, btnSend });
            Content = layout;

            btnSend.Click += BtnSend_Click;
            btnCancel.Click += BtnCancel_Click;
        }


        private void BtnCancel_Click(object? sender, EventArgs e)
        {
            Result = DialogResult.Cancel;
            Close();
        }

        private void BtnSend_Click(object? sender, EventArgs e)
        {
            Result = DialogResult.Ok;
            // The message template properties Email and Comment carry the two text fields as
            // structured values next to the exception.
            Log.Error(exception, "{Email}: {Comment}", tbFrom.Text, taComment.Text);
            Close();

        }

        /// <summary>
        /// Blocks until the dialog closes; callers get no result back.
        /// </summary>
        internal static void Show(RhinoDoc doc, Exception ex)
        {
            var dialog = new EtoSupport(doc, ex);
            dialog.ShowModal(RhinoEtoApp.MainWindow);
        }
    }
}
