// Stand-in for Eto.Forms (not served here): grids with a data store, a row selection kept in step with it, and descriptive columns.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Eto.Forms
{
	public abstract class Cell : Widget { }

	public abstract class SingleValueCell<T> : Cell
	{
		public IndirectBinding<T> Binding { get; set; }
	}

	public class TextBoxCell : SingleValueCell<string> { }

	public class CheckBoxCell : SingleValueCell<bool?> { }

	public class ProgressCell : SingleValueCell<float?> { }

	// Nothing shows cells by itself; ShowRows does what a shown grid does with a custom cell: for each row it creates
	// the cell's control, gives it the row's item as data context and configures it for that row.
	public class CustomCell : Cell
	{
		protected virtual Control OnCreateCell(CellEventArgs args) => null;
		protected virtual void OnConfigureCell(CellEventArgs args, Control control) { }

		public IList<Control> ShowRows(Grid grid) => grid.RowItems().Select((item, row) =>
		{
			var args = new CellEventArgs(grid, this, row, grid.Columns.Select(c => c.DataCell).ToList().IndexOf(this), item);
			var control = OnCreateCell(args);
			control.DataContext = item;
			OnConfigureCell(args, control);
			return control;
		}).ToList();
	}

	public class CellEventArgs : EventArgs
	{
		/// <summary>
		/// Only the grid and item are kept in this stub; Eto's CellEventArgs also gives the cell
		/// and row.
		/// </summary>
		public CellEventArgs(Grid grid, Cell cell, int row, int column, object item) { Grid = grid; Item = item; }
		public Grid Grid { get; }
		public object Item { get; protected set; }
	}

	public class GridCellMouseEventArgs : MouseEventArgs
	{
		public GridCellMouseEventArgs(GridColumn gridColumn, int column, object item) { GridColumn = gridColumn; Column = column; Item = item; }
		public GridColumn GridColumn { get; }
		public int Column { get; }
		public object Item { get; }
	}

	public class GridColumn : Widget
	{
		public Cell DataCell { get; set; }
		public string HeaderText { get; set; }
		public TextAlignment HeaderTextAlignment { get; set; }
		public bool Editable { get; set; }
		public bool AutoSize { get; set; } = true;
		public bool Resizable { get; set; } = true;
		public bool Expand { get; set; }
		public int Width { get; set; } = -1;
	}

	public class GridColumnCollection : Collection<GridColumn> { }

	public abstract class Grid : Control
	{
		internal readonly SortedSet<int> selected = new();

		public GridColumnCollection Columns { get; } = new();
		public bool ShowHeader { get; set; } = true;
		public bool AllowColumnReordering { get; set; }
		public bool AllowMultipleSelection { get; set; }
		public bool AllowEmptySelection { get; set; } = true;
		public GridLines GridLines { get; set; }
		public event EventHandler<EventArgs> SelectionChanged;
		public event EventHandler<GridCellMouseEventArgs> CellClick;

		internal abstract IList<object> RowItems();

		public virtual IEnumerable<int> SelectedRows
		{
			get => selected.ToList();
			set => Reselect(value ?? Enumerable.Empty<int>());
		}

		public int SelectedRow
		{
			get => selected.Count > 0 ? selected.Min : -1;
			set => Reselect(value >= 0 ? new[] { value } : Array.Empty<int>());
		}

		public virtual IEnumerable<object> SelectedItems
		{
			get
			{
				var rows = RowItems();
				return selected.Where(i => i < rows.Count).Select(i => rows[i]).ToList();
			}
		}

		public object SelectedItem => SelectedItems.FirstOrDefault();

		// Adds the row to the selection (or makes it the selection when only one row may be selected).
		public virtual void SelectRow(int row)
		{
			if (row < 0 || row >= RowItems().Count) return;
			if (!AllowMultipleSelection) Reselect(new[] { row });
			else if (selected.Add(row)) OnSelectionChanged(EventArgs.Empty);
		}

		public virtual void UnselectAll() => Reselect(Array.Empty<int>());

		/// <summary>
		/// Does nothing in this stub, unlike Eto, which starts editing the given cell.
		/// </summary>
		public void BeginEdit(int row, int column) { }

		void Reselect(IEnumerable<int> rows)
		{
			int count = RowItems().Count;
			var next = rows.Where(r => r >= 0 && r < count).Take(AllowMultipleSelection ? int.MaxValue : 1).ToList();
			if (selected.SetEquals(next)) return;
			selected.Clear();
			selected.UnionWith(next);
			OnSelectionChanged(EventArgs.Empty);
		}

		protected virtual void OnSelectionChanged(EventArgs e) => SelectionChanged?.Invoke(this, e);

		// A click on a cell, as user input raises it.
		public GridCellMouseEventArgs RaiseCellClick(int row, int column)
		{
			var rows = RowItems();
			var e = new GridCellMouseEventArgs(column >= 0 && column < Columns.Count ? Columns[column] : null, column,
				row >= 0 && row < rows.Count ? rows[row] : null);
			CellClick?.Invoke(this, e);
			return e;
		}
	}

	public class GridView : Grid
	{
		internal object store;

		// Returns the very object assigned; a new store clears the selection.
		public IEnumerable<object> DataStore
		{
			get => store as IEnumerable<object> ?? (store as IEnumerable)?.Cast<object>();
			set => SetStore(value);
		}

		internal void SetStore(object value)
		{
			if (store is INotifyCollectionChanged oldStore) oldStore.CollectionChanged -= StoreChanged;
			store = value;
			if (store is INotifyCollectionChanged newStore) newStore.CollectionChanged += StoreChanged;
			if (selected.Count == 0) return;
			selected.Clear();
			OnSelectionChanged(EventArgs.Empty);
		}

		internal override IList<object> RowItems() => (store as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

		// Keeps the selection on the same items when rows are added or removed; a reset or move clears it.
		void StoreChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			int before = selected.Count;
			var kept = e.Action switch
			{
				NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0 =>
					selected.Select(i => i >= e.NewStartingIndex ? i + e.NewItems.Count : i).ToList(),
				NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0 =>
					selected.Where(i => i < e.OldStartingIndex || i >= e.OldStartingIndex + e.OldItems.Count)
						.Select(i => i >= e.OldStartingIndex ? i - e.OldItems.Count : i).ToList(),
				NotifyCollectionChangedAction.Replace => selected.ToList(),
				_ => new List<int>(),
			};
			selected.Clear();
			selected.UnionWith(kept);
			if (selected.Count != before) OnSelectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Does nothing in this stub, unlike Eto, which reloads the given rows from the data store.
		/// </summary>
		public void ReloadData(IEnumerable<int> rows) { }
	}

	public class GridView<T> : GridView
	{
		public new IEnumerable<T> DataStore
		{
			get => store as IEnumerable<T>;
			set => SetStore(value);
		}

		public new T SelectedItem => base.SelectedItem is T item ? item : default;
	}
}
