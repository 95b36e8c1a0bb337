/*
 * Builds a borderless text-box cell for a grid. The cell's text, enabled state and background
 * colour are bound to the row's data context. Its maximum length and width are fixed once, in the
 * constructor, and applied to every text box the cell creates.
 */
using System.Linq.Expressions;

using TELSAZO.Pack;

using Eto.Drawing;
using Eto.Forms;

using Rhino.UI;

namespace TELSAZO.Pack.UI
{
  internal class CustomRevisionCell : CustomCell
  {

    IndirectBinding<string> value_binding;
    IndirectBinding<bool> enabled_binding;
    IndirectBinding<Color> background_binding;
    uint max_length;
    int width;

    public CustomRevisionCell(IndirectBinding<string> value_binding, IndirectBinding<bool> enabled_binding, IndirectBinding<Color> background_binding, uint max_length, int width)
    {
      this.value_binding = value_binding;
      this.enabled_binding = enabled_binding;
      this.background_binding = background_binding;
      this.max_length = max_length;
      this.width = width;
    }

    protected override Control OnCreateCell(CellEventArgs args)
    {
      TextBox textbox = new TextBox();

      textbox.BindDataContext(c => c.Text, this.value_binding);
      textbox.BindDataContext(c => c.Enabled, this.enabled_binding, DualBindingMode.TwoWay, false);
      textbox.BindDataContext(c => c.BackgroundColor, this.background_binding);
      // The limit is stored unsigned, so a negative limit cannot be passed in, and it is cast to
      // int for MaxLength.
      textbox.MaxLength = (int)max_length;
      textbox.Width = width;
      textbox.ShowBorder = false;
      return textbox;
    }

    /// <summary>
    /// Only defers to the base class, so no per-row setup happens beyond the bindings made at
    /// creation.
    /// </summary>
    protected override void OnConfigureCell(CellEventArgs args, Control control)
    {
      base.OnConfigureCell(args, control);
    }
  }
}
