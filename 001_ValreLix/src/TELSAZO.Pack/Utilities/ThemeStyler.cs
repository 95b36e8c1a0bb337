using Eto.Forms;
using System;
using TELSAZO.Pack.Language;
using SD = Eto.Drawing;

namespace TELSAZO.Pack.Utilities
{
    /// <summary>
    /// Applies global dark/light theme to native Eto controls.
    /// </summary>
    public static class ThemeStyler
    {
        private static bool IsDarkMode => ThemeManager.IsDarkMode;

        /// <summary>
        /// ReadOnly, not Enabled, carries the disabled state, so the box keeps its own colours and
        /// the DisabledBackground fill shows. The text is replaced only when the box is both
        /// disabled and varies.
        /// </summary>
        public static void ApplyTextBox(TextBox tb, bool enabled = true, bool varies = false)
        {
            // Disallow caret/selection. Keep it looking enabled, unlike disabled text boxes where we show a varies UI.
            tb.Enabled = true;

            // Disallow typing but don't have the textbox look disabled.
            tb.ReadOnly = !enabled;

            tb.BackgroundColor = enabled ? ThemeManager.ActiveBackground : ThemeManager.DisabledBackground;
            tb.TextColor = ThemeManager.Text;
            tb.Font = ThemeManager.DefaultFont;

            //Show "varies" if disabled and the value varies
            if (!enabled & varies)
                tb.Text = $"({Strings.Varies.ToLower()})";
        }

        /// <summary>
        /// Unlike ApplyTextBox, colours change only in the disabled-and-varies case. Otherwise the
        /// background and text colour stay as they were.
        /// </summary>
        public static void ApplyComboBox(ComboBox cb, bool enabled = true, bool varies = false)
        {
            // Disallow caret/selection. Keep it looking enabled, unlike disabled ComboBox where we show a varies UI.
            cb.Enabled = true;

            // Disallow typing but don't have the textbox look disabled.
            cb.ReadOnly = !enabled;

            cb.Font = ThemeManager.DefaultFont;

            //Show "varies" if disabled and the value varies
            if (!enabled & varies)
            {
                cb.Text = $"({Strings.Varies.ToLower()})";
                // The list is reduced to the placeholder alone, so the drop-down offers no other
                // value.
                cb.DataStore = new[] {cb.Text};

                cb.BackgroundColor = ThemeManager.DisabledBackground;
                cb.TextColor = ThemeManager.Text;
            }
        }

        public static void ApplyDropDown(DropDown dd, bool enabled = true)
        {
            dd.Enabled = enabled;
            // Native Eto control already handles theming
            dd.Font = ThemeManager.DefaultFont;
        }

        public static void ApplyCheckBox(CheckBox cb)
        {
            // Native Eto control already handles theming
            cb.TextColor = ThemeManager.Text;
            cb.Font = ThemeManager.DefaultFont;
        }

        public static void ApplyButton(Button btn, bool enabled = true)
        {
            btn.Enabled = enabled;
            btn.BackgroundColor = enabled ? ThemeManager.ActiveBackground : ThemeManager.DisabledBackground;
            btn.TextColor = ThemeManager.Text;
            btn.Font = ThemeManager.DefaultFont;
        }
        
        /// <summary>
        /// The flag only picks the text colour: true uses the highlight colour and false uses the
        /// system text colour.
        /// </summary>
        public static void ApplyLinkButton(this LinkButton lb, bool currentlyUnassigned = true)
        {
            // Eto LinkButtons don't respond well to any editing of their colors.
            // The only way to do anything close to what we want is to use their custom Active/Inactive flag
            // to edit TextColor.
            if (currentlyUnassigned)
            {
                // Highlight color for a link-style button
                lb.TextColor = SD.Colors.DeepSkyBlue;
            }
            else
            {
                // Use the system text color (not a constant), so it adjusts with theming.
                lb.TextColor = SD.SystemColors.ControlText;
            }

            // Keep consistent font
            lb.Font = ThemeManager.DefaultFont;
        }

        public static void ApplyDialogTheme(Dialog dialog)
        {
            // Light mode returns at once, so dialogs keep their platform colours.
            if (!IsDarkMode)
                return;

            dialog.BackgroundColor = ThemeManager.Background;

            // Recursively apply theme to dialog content
            ApplyThemeToControl(dialog.Content);
        }

        /// <summary>
        /// Walks the content tree depth-first and stops at null content. The first matching case
        /// wins, so more specific types must stay above Panel. Types with no case, such as
        /// DropDown, are left untouched.
        /// </summary>
        private static void ApplyThemeToControl(Control control)
        {
            if (control == null)
                return;

            switch (control)
            {
                case Label label:
                    label.TextColor = ThemeManager.Text;
                    break;
                
                case TextBox textBox:
                    textBox.BackgroundColor = ThemeManager.ActiveBackground;
                    textBox.TextColor = ThemeManager.Text;
                    break;

                case Button button:
                    button.TextColor = ThemeManager.Text;
                    break;
                
                case CheckBox checkBox:
                    checkBox.TextColor = ThemeManager.Text;
                    break;
                
                case RadioButton radioButton:
                    radioButton.TextColor = ThemeManager.Text;
                    break;
                
                case GroupBox groupBox:
                    groupBox.TextColor = ThemeManager.Text;
                    groupBox.BackgroundColor = ThemeManager.Background;
                    ApplyThemeToControl(groupBox.Content);
                    break;
                
                case GridView grid:
                    grid.BackgroundColor = ThemeManager.ActiveBackground;
                    break;
                
                case Scrollable scrollable:
                    scrollable.BackgroundColor = ThemeManager.Background;
                    ApplyThemeToControl(scrollable.Content);
                    break;

                case TableLayout tableLayout:
                    foreach (var row in tableLayout.Rows)
                        foreach (var cell in row.Cells)
                            ApplyThemeToControl(cell.Control);
                    break;

                case DynamicLayout dynamicLayout:
                    foreach (var child in dynamicLayout.Controls)
                        ApplyThemeToControl(child);
                    break;

                case StackLayout stackLayout:
                    foreach (var item in stackLayout.Items)
                        ApplyThemeToControl(item.Control);
                    break;

                case Panel panel:
                    panel.BackgroundColor = ThemeManager.Background;
                    ApplyThemeToControl(panel.Content);
                    break;
            }
        }
    }
}
