using Eto.Drawing;
using Rhino.ApplicationSettings;

namespace TELSAZO.Pack.Utilities
{
    /// <summary>
    /// Every member is recomputed on each read, so colours follow a theme switch without a restart.
    /// Each colour read queries Rhino's paint colour again.
    /// </summary>
    public static class ThemeManager
    {
        // Returns true if Rhino's UI is in dark mode (based on theme brightness)
        public static bool IsDarkMode
        {
            get
            {
                try
                {
                    var paintColor = AppearanceSettings.GetPaintColor(PaintColor.NormalStart);
                    // Integer mean of the three 0–255 channels. For example, (40, 40, 60) gives
                    // 46, which is below 128 and so counts as dark.
                    var brightness = (paintColor.R + paintColor.G + paintColor.B) / 3;
                    return brightness < 128;
                }
                catch
                {
                    return false; // Default to light mode on error
                }
            }
        }

        // Control and panel background color
        public static Color Background => IsDarkMode ? Colors.Black : Colors.White;

        // Primary text color for labels, inputs, and buttons
        public static Color Text => IsDarkMode ? Colors.White : Colors.Black;

        // Subtle text color for disabled fields or hints
        public static Color SubtleText => IsDarkMode ? Colors.Gray : Colors.DarkGray;

        // Border color based on focus state
        public static Color Border(bool focused)
        {
            return focused
                ? Colors.DeepSkyBlue     // Focused border
                : (IsDarkMode ? Colors.DarkGray : Colors.LightGrey); // Unfocused border
        }

        // Icon color for UI glyphs (like clear “X”)
        public static Color Icon => IsDarkMode ? Colors.LightGrey : Colors.Gray;

        // Placeholder text color in empty textboxes or comboboxes
        public static Color Placeholder => IsDarkMode ? Colors.Gray : Colors.Gray;

        // Fill for disabled input fields (flat gray)
        public static Color DisabledBackground => IsDarkMode ? new Color(0.2f, 0.2f, 0.2f) : Colors.LightSlateGray;

        // Fill for active input fields (TextBox, ComboBox)
        public static Color ActiveBackground => IsDarkMode ? new Color(0.3f, 0.3f, 0.3f) : Colors.White;

        /// <summary>
        /// Each read creates a new Font instance.
        /// </summary>
        public static Font DefaultFont => new Font(SystemFont.Default, 10);
        public static Font SmallFont => new Font(SystemFont.Default, 8);
        public static Font HeaderFont => new Font(SystemFont.Bold, 12);

        public static float CornerRadius => 8;
        public static Padding ControlPadding => new Padding(10, 5);
        public static Padding TightPadding => new Padding(4, 2);
        public static int ControlHeight => 32;
        
        public static Size ClearButtonSize => new Size(20, 20);
        public static Size IconSize => new Size(20, 20);
    }
}
