using Eto.Forms;
using System;

namespace TELSAZO.Pack.Extensions;

public static class EtoTextBox_Extensions
{
    public static void ForceUppercase(this TextBox box)
    {
        // Avoid duplicate subscription
        box.TextChanged -= Uppercase_OnTextChanged;
        box.TextChanged += Uppercase_OnTextChanged;
    }

    private static void Uppercase_OnTextChanged(object sender, EventArgs e)
    {
        TextBox tb = (TextBox)sender;

        // Preserve caret/selection
        int caret = tb.CaretIndex;
        Range<int> sel = tb.Selection;

        // Normalize to uppercase and only if something changed
        string before = tb.Text ?? string.Empty;
        string after = before.ToUpperInvariant();

        if (before != after)
        {
            // Setting Text raises TextChanged again and re-enters this handler. That pass finds
            // the text already uppercase, so nothing is set and the recursion stops.
            tb.Text = after;

            // Restore caret/selection safely after TextChanged raised by Text set
            if (sel.Length() > 0)
                tb.Selection = sel;
            else
                tb.CaretIndex = caret;
        }
    }
}
