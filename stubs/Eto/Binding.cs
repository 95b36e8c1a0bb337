// Stand-in for Eto.Forms (not served here): bindings that really read and write through properties, delegates and data contexts.
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace Eto.Forms
{
	/// <summary>
	/// Only TwoWay exists here; Eto also offers OneWay, OneWayToSource, OneTime and Manual.
	/// </summary>
	public enum DualBindingMode { TwoWay }

	public abstract class Binding
	{
		// A chain of properties from the parameter binds read/write; any other expression is read-only.
		public static IndirectBinding<TValue> Property<T, TValue>(Expression<Func<T, TValue>> propertyExpression)
		{
			var path = PropertyPath(propertyExpression.Body, propertyExpression.Parameters[0]);
			if (path != null) return new PropertyBinding<TValue>(path, false);
			return new DelegateBinding<T, TValue>(propertyExpression.Compile());
		}

		public static IndirectBinding<TValue> Delegate<T, TValue>(Func<T, TValue> getValue) => new DelegateBinding<T, TValue>(getValue);

		internal static string PropertyPath(Expression body, ParameterExpression parameter)
		{
			var names = new List<string>();
			while (body is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } u) body = u.Operand;
			while (body is MemberExpression { Member: PropertyInfo } m)
			{
				names.Insert(0, m.Member.Name);
				body = m.Expression;
			}
			return body == parameter && names.Count > 0 ? string.Join(".", names) : null;
		}

		// The most derived public property of that name (a property hidden with 'new' is not ambiguous).
		internal static PropertyInfo FindProperty(Type type, string name, bool ignoreCase)
		{
			var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | (ignoreCase ? BindingFlags.IgnoreCase : 0);
			for (var t = type; t != null; t = t.BaseType)
			{
				var found = t.GetProperties(flags).FirstOrDefault(p => p.GetIndexParameters().Length == 0 && string.Equals(p.Name, name,
					ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
				if (found != null) return found;
			}
			return type.IsInterface ? type.GetInterfaces().Select(i => FindProperty(i, name, ignoreCase)).FirstOrDefault(p => p != null) : null;
		}

		internal static object Coerce(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value)) return value;
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (target.IsInstanceOfType(value)) return value;
			if (target.IsEnum) return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
			if (target == typeof(string)) return Convert.ToString(value, CultureInfo.CurrentCulture);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target)) return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
			return value;
		}
	}

	public abstract class IndirectBinding<T> : Binding
	{
		public T GetValue(object dataItem) => InternalGetValue(dataItem);
		public void SetValue(object dataItem, T value) => InternalSetValue(dataItem, value);
		protected abstract T InternalGetValue(object dataItem);
		protected abstract void InternalSetValue(object dataItem, T value);
	}

	// Reads and writes a (dotted) property path on the data item's runtime type.
	public class PropertyBinding<T> : IndirectBinding<T>
	{
		readonly string[] path;
		readonly bool ignoreCase;

		public PropertyBinding(string property, bool ignoreCase = true)
		{
			path = property.Split('.');
			this.ignoreCase = ignoreCase;
		}

		object Owner(object item)
		{
			for (int i = 0; i < path.Length - 1 && item != null; i++)
				item = FindProperty(item.GetType(), path[i], ignoreCase)?.GetValue(item);
			return item;
		}

		protected override T InternalGetValue(object dataItem)
		{
			var owner = Owner(dataItem);
			var value = owner == null ? null : FindProperty(owner.GetType(), path[^1], ignoreCase)?.GetValue(owner);
			return Coerce(value, typeof(T)) is T t ? t : default;
		}

		protected override void InternalSetValue(object dataItem, T value)
		{
			var owner = Owner(dataItem);
			var property = owner == null ? null : FindProperty(owner.GetType(), path[^1], ignoreCase);
			if (property?.CanWrite == true) property.SetValue(owner, Coerce(value, property.PropertyType));
		}
	}

	// Read-only: a value written back is dropped.
	internal sealed class DelegateBinding<T, TValue> : IndirectBinding<TValue>
	{
		readonly Func<T, TValue> getValue;

		public DelegateBinding(Func<T, TValue> getValue) { this.getValue = getValue; }

		protected override TValue InternalGetValue(object dataItem) => dataItem is T item ? getValue(item) : default;
		protected override void InternalSetValue(object dataItem, TValue value) { }
	}

	// Links a control property with a source (two-way): the source pushes its value on attach and on PropertyChanged,
	// the control writes back on its '<Property>Changed' event.
	public sealed class DualBinding<T>
	{
		readonly object control;
		readonly PropertyInfo property;
		readonly Func<object> source;
		readonly Func<object, object> read;
		readonly Action<object, object> write;
		readonly object defaultControlValue, defaultContextValue;
		INotifyPropertyChanged watched;
		bool updating;

		internal DualBinding(object control, PropertyInfo property, Func<object> source, Func<object, object> read, Action<object, object> write,
			object defaultControlValue, object defaultContextValue, IBindable contextOwner)
		{
			this.control = control;
			this.property = property ?? throw new ArgumentException("The control has no such property.");
			this.source = source;
			this.read = read;
			this.write = write;
			this.defaultControlValue = defaultControlValue;
			this.defaultContextValue = defaultContextValue;
			control.GetType().GetEvent(property.Name + "Changed")?.AddEventHandler(control, new EventHandler<EventArgs>((s, e) => UpdateSource()));
			if (contextOwner != null) contextOwner.DataContextChanged += (s, e) => Attach();
			Attach();
		}

		void Attach()
		{
			var src = source();
			if (!ReferenceEquals(src, watched))
			{
				if (watched != null) watched.PropertyChanged -= SourceChanged;
				watched = src as INotifyPropertyChanged;
				if (watched != null) watched.PropertyChanged += SourceChanged;
			}
			UpdateControl();
		}

		void SourceChanged(object sender, PropertyChangedEventArgs e) => UpdateControl();

		public void UpdateControl()
		{
			var src = source();
			if (src == null || updating) return;
			updating = true;
			try { property.SetValue(control, Binding.Coerce(read(src) ?? defaultControlValue, property.PropertyType)); }
			finally { updating = false; }
		}

		public void UpdateSource()
		{
			var src = source();
			if (src == null || updating) return;
			updating = true;
			try { write(src, property.GetValue(control) ?? defaultContextValue); }
			finally { updating = false; }
		}
	}

	public static class BindableExtensions
	{
		/// <summary>
		/// The mode argument is ignored and every link made here is two-way, whereas Eto honours
		/// one-way and one-time modes.
		/// </summary>
		public static DualBinding<TValue> BindDataContext<TWidget, TValue>(this TWidget control, Expression<Func<TWidget, TValue>> controlProperty,
			IndirectBinding<TValue> sourceBinding, DualBindingMode mode = DualBindingMode.TwoWay, TValue defaultControlValue = default) where TWidget : IBindable
		{
			var name = Binding.PropertyPath(controlProperty.Body, controlProperty.Parameters[0]);
			return new DualBinding<TValue>(control, name == null ? null : Binding.FindProperty(control.GetType(), name, false),
				() => control.DataContext, item => sourceBinding.GetValue(item),
				(item, value) => sourceBinding.SetValue(item, Binding.Coerce(value, typeof(TValue)) is TValue v ? v : default),
				defaultControlValue, default(TValue), control);
		}

		/// <summary>
		/// Here too the mode is ignored, so values always flow both ways between control and data
		/// context.
		/// </summary>
		public static DualBinding<T> BindDataContext<T>(this IBindable bindable, string controlPropertyName, string dataContextPropertyName,
			DualBindingMode mode = DualBindingMode.TwoWay, T defaultControlValue = default, T defaultContextValue = default) =>
			Link<T>(bindable, controlPropertyName, () => bindable.DataContext, dataContextPropertyName, defaultControlValue, defaultContextValue, bindable);

		public static DualBinding<T> Bind<T>(this IBindable bindable, string propertyName, object source, string sourcePropertyName) =>
			Link<T>(bindable, propertyName, () => source, sourcePropertyName, default(T), default(T), null);

		static DualBinding<T> Link<T>(IBindable bindable, string controlPropertyName, Func<object> source, string sourcePropertyName,
			T defaultControlValue, T defaultContextValue, IBindable contextOwner)
		{
			var path = new PropertyBinding<object>(sourcePropertyName, false);
			return new DualBinding<T>(bindable, Binding.FindProperty(bindable.GetType(), controlPropertyName, false), source,
				item => path.GetValue(item), (item, value) => path.SetValue(item, value), defaultControlValue, defaultContextValue, contextOwner);
		}
	}
}
