// Stand-in for Eto.Forms (not served here): list controls that select among the items of their data store by index, key or value.
using System.Collections.ObjectModel;
using Eto.Drawing;

namespace Eto.Forms
{
	public class ListItem
	{
		string key;
		public string Text { get; set; }
		// Without a key of its own an item is keyed by its text.
		public string Key { get => key ?? Text; set => key = value; }
	}

	public class ListItemCollection : ObservableCollection<ListItem> { }

	public abstract class ListControl : CommonControl
	{
		internal IEnumerable<object> dataStore;
		int selectedIndex = -1;

		public IndirectBinding<string> ItemTextBinding { get; set; }
		public IndirectBinding<string> ItemKeyBinding { get; set; }
		public Color TextColor { get; set; } = SystemColors.ControlText;
		public event EventHandler<EventArgs> SelectedIndexChanged;
		public event EventHandler<EventArgs> SelectedValueChanged;

		// A new data store clears the selection.
		public IEnumerable<object> DataStore
		{
			get { EnsureItems(); return dataStore; }
			set
			{
				var old = SelectedValue;
				dataStore = value;
				Select(-1, old);
			}
		}

		public ListItemCollection Items
		{
			get
			{
				if (DataStore is not ListItemCollection items) DataStore = items = new ListItemCollection();
				return items;
			}
		}

		internal virtual void EnsureItems() { }

		internal List<object> ItemList()
		{
			EnsureItems();
			return dataStore?.ToList() ?? new List<object>();
		}

		public int SelectedIndex
		{
			get => selectedIndex;
			set => Select(value >= 0 && value < ItemList().Count ? value : -1, SelectedValue);
		}

		public object SelectedValue
		{
			get
			{
				var items = ItemList();
				return selectedIndex >= 0 && selectedIndex < items.Count ? items[selectedIndex] : null;
			}
			set => Select(value == null ? -1 : ItemList().FindIndex(x => Equals(x, value)), SelectedValue);
		}

		public string SelectedKey
		{
			get => SelectedValue is { } item ? KeyOf(item) : null;
			set => Select(value == null ? -1 : ItemList().FindIndex(x => KeyOf(x) == value), SelectedValue);
		}

		void Select(int index, object oldValue)
		{
			bool indexChanged = index != selectedIndex;
			selectedIndex = index;
			if (indexChanged) OnSelectedIndexChanged(EventArgs.Empty);
			if (!Equals(oldValue, SelectedValue)) SelectedValueChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnSelectedIndexChanged(EventArgs e) => SelectedIndexChanged?.Invoke(this, e);

		// Without a binding: a list item's Key/Text, else a public Key/Text property, else the item as text.
		internal string KeyOf(object item) => ItemKeyBinding != null ? ItemKeyBinding.GetValue(item) : item is ListItem li ? li.Key : Named(item, "Key");
		internal string TextOf(object item) => ItemTextBinding != null ? ItemTextBinding.GetValue(item) : item is ListItem li ? li.Text : Named(item, "Text");

		static string Named(object item, string name) =>
			item == null ? null : Convert.ToString(Binding.FindProperty(item.GetType(), name, false)?.GetValue(item) ?? item);
	}

	public class DropDown : ListControl { }

	public class ListBox : ListControl { }

	public class ComboBox : DropDown
	{
		string text;

		// Free text; a new selection shows the selected item's text, a cleared selection (a new data store) keeps the text.
		public string Text
		{
			get => text ?? (SelectedValue is { } item ? TextOf(item) : "");
			set => text = value;
		}

		public bool ReadOnly { get; set; }

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			if (SelectedIndex >= 0) text = null;
			base.OnSelectedIndexChanged(e);
		}
	}

	// Items are the enum's values, keyed by their number and shown by GetText (or their name); made on first use.
	public class EnumDropDown<T> : DropDown
	{
		public Func<T, string> GetText { get; set; }
		public bool SortAlphabetically { get; set; }

		internal override void EnsureItems()
		{
			if (dataStore != null) return;
			var items = Enum.GetValues(typeof(T)).Cast<T>()
				.Select(v => new ListItem { Text = GetText != null ? GetText(v) : v.ToString(), Key = ((Enum)(object)v).ToString("D") });
			if (SortAlphabetically) items = items.OrderBy(i => i.Text, StringComparer.CurrentCulture);
			dataStore = items.ToList();
		}

		public new T SelectedValue
		{
			get => SelectedKey is { } key ? (T)Enum.Parse(typeof(T), key) : default;
			set => SelectedKey = ((Enum)(object)value).ToString("D");
		}
	}
}
