/*
 * A panel that shows a bold label with a divider line filling the rest of the row, where Text and
 * Color read and write the label and divider directly.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI.Controls;

namespace TELSAZO.Pack.UI
{
  class EtoLabelSeparator : Panel
  {
    private readonly Label m_label;
    private readonly Divider m_divider;

    public string Text
    {
      set => m_label.Text = value;
      get => m_label.Text;
    }

    public Color Color
    {
      get => m_divider.Color;
      set => m_divider.Color = value;
    }


    public EtoLabelSeparator()
    {
      m_label = new Label {Font = new Font(SystemFont.Bold)};
      m_divider = new Divider();

      // On macOS the divider starts dark gray, and setting Color later still replaces it.
      if (Rhino.Runtime.HostUtils.RunningOnOSX)
      {
        m_divider.Color = Colors.DarkGray;
      }

      // The divider's item is set to expand, so it takes whatever width the label leaves.
      Content = new StackLayout
      {
        Orientation = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        Spacing = 2,
        Items =
        {
          m_label,
          new StackLayoutItem(m_divider, true)
        }
      };
    }
  }
}
