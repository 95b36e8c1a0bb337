using Eto.Drawing;
using Rhino.ApplicationSettings;
using SD = Eto.Drawing;

namespace TELSAZO.Pack.Utilities
{
    public static class ThemeManager
    {
        // Returns true if Rhino's UI is in dark mode (based on theme brightness)
        public static bool IsDarkMode
        {
            get
            {
                try
                {
                    var control = AppearanceSettings.GetPaintColor(PaintColor.NormalStart);
                    var brightness = (control.R + control.G + control.B) / 3;
                    return brightness < 128;
                }
                catch
                {
                    return false; // Default to light mode on error
                }
            }
        }

        // Control and panel background color
        public static SD.Color Background => IsDarkMode ? SD.Colors.Black : SD.Colors.White;

        // Primary text color for labels, inputs, and buttons
        public static SD.Color Text => IsDarkMode ? SD.Colors.White : SD.Colors.Black;

        // Subtle text color for disabled fields or hints
        public static SD.Color SubtleText => IsDarkMode ? SD.Colors.Gray : SD.Colors.DarkGray;

        // Border color based on focus state
        public static SD.Color Border(bool focused)
        {
            return focused
                ? SD.Colors.DeepSkyBlue     // Focused border
                : (IsDarkMode ? SD.Colors.DarkGray : SD.Colors.LightGrey); // Unfocused border
        }

        // Icon color for UI glyphs (like clear “X”)
        public static SD.Color Icon => IsDarkMode ? SD.Colors.LightGrey : SD.Colors.Gray;

        // Placeholder text color in empty textboxes or comboboxes
        public static SD.Color Placeholder => IsDarkMode ? SD.Colors.Gray : SD.Colors.Gray;

        // Fill for disabled input fields (flat gray)
        public static SD.Color DisabledBackground => IsDarkMode ? new SD.Color(0.2f, 0.2f, 0.2f) : SD.Colors.LightSlateGray;

        // Fill for active input fields (TextBox, ComboBox)
        public static SD.Color ActiveBackground => IsDarkMode ? new SD.Color(0.3f, 0.3f, 0.3f) : SD.Colors.White;

        public static SD.Font DefaultFont => new SD.Font(SD.SystemFont.Default, 10);
        public static SD.Font SmallFont => new SD.Font(SD.SystemFont.Default, 8);
        public static SD.Font HeaderFont => new SD.Font(SD.SystemFont.Bold, 12);

        public static float CornerRadius => 8;
        public static SD.Padding ControlPadding => new SD.Padding(10, 5);
        public static SD.Padding TightPadding => new SD.Padding(4, 2);
        public static int ControlHeight => 32;
        
        public static SD.Size ClearButtonSize => new SD.Size(20, 20);
        public static SD.Size IconSize => new SD.Size(20, 20);
    }
}
