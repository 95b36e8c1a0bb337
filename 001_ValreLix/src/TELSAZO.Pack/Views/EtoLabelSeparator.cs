/*
 * Draws a section heading: a label followed by a divider line that fills the rest of the row. On
 * macOS the divider is drawn dark gray.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime;
using Rhino.UI.Controls;

namespace TELSAZO.Pack.Views
{
  class EtoLabelSeparator : Panel
  {
    readonly Label m_label;
    readonly Divider m_divider;

    public string Text { get => m_label.Text; set => m_label.Text = value; }
    public Color Color { get => m_divider.Color; set => m_divider.Color = value; }

    public EtoLabelSeparator()
    {
      m_label = new Label();
      m_divider = new Divider();
      if (HostUtils.RunningOnOSX)
        m_divider.Color = Colors.DarkGray;

      Content = new StackLayout
      {
        Orientation = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        Spacing = 2,
        Items = { m_label, new StackLayoutItem(m_divider, true) }
      };
    }
  }
}
