/*
 * Shows a modal message box through Eto's MessageBox.Show and returns the DialogResult of the
 * button pressed. The two overloads differ in the title: the first passes none, and the second
 * passes one and defaults to an OK button, an information icon and the default button.
 */
using Eto.Drawing;
using Eto.Forms;

namespace TELSAZO.Common.UI.Dialogs
{
    /// <summary>
    /// Branding and button captions of a <see cref="TelsazoMessageBox"/>.
    /// </summary>
    public class TelsazoMessageBoxOptions
    {
        public Icon BrandIcon { get; set; }
        public Image BrandImage { get; set; }
        public string Yes { get; set; }
        public string No { get; set; }
        public string Cancel { get; set; }
    }

    /// <summary>
    /// Branded message box; the answer is the button the user chose.
    /// </summary>
    public static class TelsazoMessageBox
    {
        public static DialogResult Show(Control parent, TelsazoMessageBoxOptions options, string text, MessageBoxButtons buttons, MessageBoxType type, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(parent, text, buttons, type, defaultButton);
        }

        /// <summary>
        /// With only text and title given, this makes a single-button information box.
        /// </summary>
        public static DialogResult Show(Control parent, TelsazoMessageBoxOptions options, string text, string title, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxType type = MessageBoxType.Information, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Default)
        {
            return MessageBox.Show(parent, text, title, buttons, type, defaultButton);
        }
    }
}
