// Stand-in for Eto.Forms (not served here): layouts and containers that keep their children (the structure only; nothing is measured).
using System.Collections.ObjectModel;
using Eto.Drawing;

namespace Eto.Forms
{
	// A collection that hands each added item to its owner (null rows and stack items become empty ones) and tells it of removals.
	internal sealed class OwnedCollection<T> : Collection<T>
	{
		readonly Func<T, T> adding;
		readonly Action<T> removed;

		public OwnedCollection(Func<T, T> adding, Action<T> removed) { this.adding = adding; this.removed = removed; }

		protected override void InsertItem(int index, T item) => base.InsertItem(index, adding(item));

		protected override void SetItem(int index, T item)
		{
			var old = this[index];
			base.SetItem(index, adding(item));
			removed(old);
		}

		protected override void RemoveItem(int index)
		{
			var old = this[index];
			base.RemoveItem(index);
			removed(old);
		}

		protected override void ClearItems()
		{
			var old = this.ToList();
			base.ClearItems();
			old.ForEach(removed);
		}
	}

	public class TableCell
	{
		/// <summary>
		/// scaleWidth is dropped here, unlike Eto, whose TableCell keeps it as ScaleWidth.
		/// </summary>
		public TableCell(Control control, bool scaleWidth = false) { Control = control; }
		public Control Control { get; set; }
		public static implicit operator TableCell(Control control) => new TableCell(control);
	}

	public class TableRow
	{
		TableLayout layout;

		public TableRow()
		{
			Cells = new OwnedCollection<TableCell>(c => { layout?.Adopt(c.Control); return c; }, c => layout?.Release(c.Control));
		}

		public TableRow(params TableCell[] cells) : this()
		{
			foreach (var c in cells ?? Array.Empty<TableCell>()) Cells.Add(c);
		}

		public Collection<TableCell> Cells { get; }
		public bool ScaleHeight { get; set; }

		internal void Attach(TableLayout owner)
		{
			layout = owner;
			foreach (var c in Cells) owner?.Adopt(c.Control);
		}

		internal void Detach()
		{
			foreach (var c in Cells) layout?.Release(c.Control);
			layout = null;
		}
	}

	public class TableLayout : Layout
	{
		public TableLayout()
		{
			Rows = new OwnedCollection<TableRow>(r => { r ??= new TableRow(); r.Attach(this); return r; }, r => r.Detach());
		}

		public Collection<TableRow> Rows { get; }
		public Size Spacing { get; set; }

		public override IEnumerable<Control> Controls => Rows.SelectMany(r => r.Cells).Select(c => c.Control).Where(c => c != null);

		public static TableLayout AutoSized(Control control) => new TableLayout { Rows = { new TableRow(control) } };
	}

	public class StackLayoutItem
	{
		public StackLayoutItem() { }
		/// <summary>
		/// expand is dropped here, unlike Eto, whose StackLayoutItem keeps it as Expand.
		/// </summary>
		public StackLayoutItem(Control control, bool expand = false) { Control = control; }
		public Control Control { get; set; }
		public static implicit operator StackLayoutItem(Control control) => new StackLayoutItem(control);
	}

	public class StackLayout : Panel
	{
		public StackLayout()
		{
			Items = new OwnedCollection<StackLayoutItem>(i => { i ??= new StackLayoutItem(); Adopt(i.Control); return i; }, i => Release(i.Control));
		}

		public Collection<StackLayoutItem> Items { get; }
		public Orientation Orientation { get; set; }
		public int Spacing { get; set; }
		public HorizontalAlignment HorizontalContentAlignment { get; set; }
		public VerticalAlignment VerticalContentAlignment { get; set; }

		public override IEnumerable<Control> Controls => Items.Select(i => i.Control).Where(c => c != null);
	}

	public abstract class DynamicItem { }

	public class DynamicControl : DynamicItem
	{
		public Control Control { get; set; }
	}

	public class DynamicRow
	{
		public List<DynamicItem> Items { get; } = new();
	}

	public class DynamicTable : DynamicItem
	{
		internal DynamicTable Parent { get; set; }
		public List<DynamicRow> Rows { get; } = new();
	}

	public class DynamicGroup : DynamicTable
	{
		public GroupBox GroupBox { get; internal set; }
	}

	// Rows of controls in nested vertical sections and groups; a group's GroupBox exists from BeginGroup on.
	public class DynamicLayout : Panel
	{
		readonly DynamicTable top = new();
		DynamicTable current;

		public DynamicLayout() { current = top; }

		public new Padding? Padding { get; set; }
		public Padding? DefaultPadding { get; set; }
		public Size? Spacing { get; set; }
		public Size? DefaultSpacing { get; set; }

		/// <summary>
		/// The padding, spacing and scale arguments are ignored here, whereas Eto applies them to
		/// the new section.
		/// </summary>
		public DynamicTable BeginVertical(Padding? padding = null, Size? spacing = null, bool? xscale = null, bool? yscale = null) =>
			Begin(new DynamicTable());

		public void EndVertical() => current = current.Parent ?? top;

		public DynamicTable EndBeginVertical()
		{
			EndVertical();
			return BeginVertical();
		}

		public void BeginCentered() => BeginVertical();

		public void EndCentered() => EndVertical();

		/// <summary>
		/// The title is dropped and the group box gets no text, unlike Eto, which shows the title
		/// on the group box.
		/// </summary>
		public DynamicGroup BeginGroup(string title)
		{
			var group = new DynamicGroup { GroupBox = new GroupBox() };
			Adopt(group.GroupBox);
			return (DynamicGroup)Begin(group);
		}

		public void EndGroup() => EndVertical();

		DynamicTable Begin(DynamicTable table)
		{
			table.Parent = current;
			var row = new DynamicRow();
			row.Items.Add(table);
			current.Rows.Add(row);
			current = table;
			return table;
		}

		public DynamicRow AddRow(params Control[] controls)
		{
			var row = new DynamicRow();
			foreach (var c in controls ?? Array.Empty<Control>())
			{
				row.Items.Add(new DynamicControl { Control = c });
				Adopt(c);
			}
			current.Rows.Add(row);
			return row;
		}

		public DynamicRow AddSeparateRow(params Control[] controls)
		{
			BeginVertical();
			var row = AddRow(controls);
			EndVertical();
			return row;
		}

		/// <summary>
		/// xscale and yscale are ignored here, whereas Eto uses them to decide whether the control
		/// stretches.
		/// </summary>
		public DynamicControl Add(Control control, bool? xscale = null, bool? yscale = null)
		{
			var item = new DynamicControl { Control = control };
			var row = new DynamicRow();
			row.Items.Add(item);
			current.Rows.Add(row);
			Adopt(control);
			return item;
		}

		public DynamicControl AddSpace() => Add(null);

		public override IEnumerable<Control> Controls => Walk(top);

		static IEnumerable<Control> Walk(DynamicTable table)
		{
			foreach (var item in table.Rows.SelectMany(r => r.Items))
			{
				if (item is DynamicControl { Control: { } c }) yield return c;
				if (item is DynamicGroup g) yield return g.GroupBox;
				if (item is DynamicTable t)
					foreach (var inner in Walk(t)) yield return inner;
			}
		}
	}

	public class GroupBox : Panel
	{
		public Color TextColor { get; set; } = SystemColors.ControlText;
	}

	public class Scrollable : Panel
	{
		public bool ExpandContentWidth { get; set; } = true;
		public bool ExpandContentHeight { get; set; } = true;
	}

	public class TabPage : Panel
	{
		public string Text { get; set; }
	}

	public class TabControl : Container
	{
		public TabControl()
		{
			Pages = new OwnedCollection<TabPage>(p => { Adopt(p); return p; }, p => Release(p));
		}

		public Collection<TabPage> Pages { get; }
		public DockPosition TabPosition { get; set; }
		public override IEnumerable<Control> Controls => Pages.Where(p => p != null);
	}
}
