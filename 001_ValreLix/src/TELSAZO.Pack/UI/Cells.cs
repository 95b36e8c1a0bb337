/*
 * Provides a grid cell that hosts a date-time picker. The picker's value, enabled state and
 * background colour are bound to the row's data context through the three bindings passed in at
 * construction. The grid calls OnCreateCell to build the picker for a cell.
 */
using System;

using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;

using Eto.Drawing;
using Eto.Forms;

using Rhino.UI;
using Rhino.UI.Controls;

namespace TELSAZO.Pack.UI
{
  internal class GridDateTimeCell : CustomCell
  {
    IndirectBinding<DateTime?> binding;
    IndirectBinding<bool> enabled_binding;
    IndirectBinding<Color> background_binding;
    /// <summary>
    /// Holds only the most recently created picker, because each OnCreateCell call replaces it.
    /// </summary>
    public DateTimePicker dtp;

    public GridDateTimeCell(IndirectBinding<DateTime?> binding, IndirectBinding<bool> enabled_binding, IndirectBinding<Color>background_binding)
    {
      this.binding = binding;
      this.enabled_binding = enabled_binding;
      this.background_binding = background_binding;
    }

    protected override Control OnCreateCell(CellEventArgs args)
    {
      dtp = new DateTimePicker();
      dtp.BindDataContext(c => c.Value, binding);
      dtp.BindDataContext(c => c.Enabled, this.enabled_binding, DualBindingMode.TwoWay, false);
      dtp.BindDataContext(c => c.BackgroundColor, this.background_binding);
      return dtp;
    }
  }
}
