// Stand-in for Eto.Forms (not served here): widgets, controls, containers and windows that hold their state; nothing is drawn.
using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;

namespace Eto
{
	public delegate void StyleWidgetHandler<TWidget>(TWidget widget) where TWidget : Widget;

	// Default styles (style name null) are applied to every widget of the type when it is created.
	public static class Style
	{
		static readonly List<(string style, Type type, Action<Widget> apply)> handlers = new();

		/// <summary>
		/// Handlers added under a style name are stored but never applied, since widgets here have
		/// no Style property; Eto applies them to widgets given that style.
		/// </summary>
		public static void Add<TWidget>(string style, StyleWidgetHandler<TWidget> handler) where TWidget : Widget
		{
			lock (handlers) handlers.Add((style, typeof(TWidget), w => handler((TWidget)w)));
		}

		internal static void ApplyDefaults(Widget widget)
		{
			List<(string style, Type type, Action<Widget> apply)> all;
			lock (handlers) all = handlers.ToList();
			foreach (var h in all)
				if (h.style == null && h.type.IsInstanceOfType(widget)) h.apply(widget);
		}
	}

	public abstract class Widget : IDisposable
	{
		protected Widget() { Style.ApplyDefaults(this); }
		// No platform handler exists here.
		public object Handler => null;
		public bool IsDisposed { get; private set; }
		public void Dispose() { Dispose(true); }
		protected virtual void Dispose(bool disposing) { IsDisposed = true; }
	}

	public abstract class WidgetHandler<TControl, TWidget> where TWidget : Widget
	{
		public TControl Control { get; set; }
	}
}

namespace Eto.Forms.ThemedControls
{
	public class ThemedAboutDialogHandler : WidgetHandler<Dialog, AboutDialog> { }
}

namespace Eto.Forms
{
	public interface IBindable
	{
		object DataContext { get; set; }
		event EventHandler<EventArgs> DataContextChanged;
	}

	public abstract class BindableWidget : Widget, IBindable
	{
		object dataContext;
		internal bool HasOwnDataContext { get; private set; }

		// Without a context of its own a widget uses its parent's.
		public object DataContext
		{
			get => HasOwnDataContext ? dataContext : InheritedDataContext;
			set { dataContext = value; HasOwnDataContext = true; NotifyDataContextChanged(); }
		}

		internal virtual object InheritedDataContext => null;
		public event EventHandler<EventArgs> DataContextChanged;
		internal virtual void NotifyDataContextChanged() => DataContextChanged?.Invoke(this, EventArgs.Empty);
	}

	public class Control : BindableWidget
	{
		int width = -1, height = -1, loadStage;
		bool enabled = true;

		public virtual int Width { get => width; set => Resize(value, height); }
		public virtual int Height { get => height; set => Resize(width, value); }
		public virtual Size Size { get => new Size(Width, Height); set => Resize(value.Width, value.Height); }

		void Resize(int w, int h)
		{
			if (w == width && h == height) return;
			width = w;
			height = h;
			OnSizeChanged(EventArgs.Empty);
		}

		public virtual bool Enabled
		{
			get => enabled;
			set { if (enabled == value) return; enabled = value; EnabledChanged?.Invoke(this, EventArgs.Empty); }
		}

		public virtual bool Visible { get; set; } = true;
		public virtual string ToolTip { get; set; }
		public Color BackgroundColor { get; set; }
		public virtual bool AllowDrop { get; set; }

		public Container Parent { get; private set; }

		public Window ParentWindow
		{
			get
			{
				for (Control c = this; c != null; c = c.Parent)
					if (c is Window w) return w;
				return null;
			}
		}

		internal override object InheritedDataContext => Parent?.DataContext;

		internal void SetParent(Container parent)
		{
			if (Parent == parent) return;
			Parent = parent;
			if (!HasOwnDataContext) NotifyDataContextChanged();
			if (parent != null) LoadTo(parent.loadStage);
		}

		public event EventHandler<EventArgs> EnabledChanged;
		public event EventHandler<EventArgs> SizeChanged;
		public event EventHandler<EventArgs> LoadComplete;
		public event EventHandler<MouseEventArgs> MouseDoubleClick;
		/// <summary>
		/// MouseUp, KeyDown and GotFocus have no raiser here, so they never fire; Eto raises them
		/// on user input.
		/// </summary>
		public event EventHandler<MouseEventArgs> MouseUp;
		public event EventHandler<KeyEventArgs> KeyDown;
		public event EventHandler<KeyEventArgs> KeyUp;
		public event EventHandler<EventArgs> GotFocus;
		public event EventHandler<EventArgs> LostFocus;

		protected virtual void OnSizeChanged(EventArgs e) => SizeChanged?.Invoke(this, e);
		protected virtual void OnPreLoad(EventArgs e) { }
		protected virtual void OnLoad(EventArgs e) { }
		protected virtual void OnLoadComplete(EventArgs e) => LoadComplete?.Invoke(this, e);

		// The load sequence (pre-load, load, load complete) as when the control is first shown.
		internal void LoadTo(int stage)
		{
			if (loadStage < 1 && stage >= 1) { loadStage = 1; OnPreLoad(EventArgs.Empty); }
			if (loadStage < 2 && stage >= 2) { loadStage = 2; OnLoad(EventArgs.Empty); }
			if (loadStage < 3 && stage >= 3) { loadStage = 3; OnLoadComplete(EventArgs.Empty); }
		}

		internal virtual void Unload() => loadStage = 0;

		// Events that only user input raises; tests raise them here.
		public void RaiseMouseDoubleClick() => MouseDoubleClick?.Invoke(this, new MouseEventArgs());
		public void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);
		public void RaiseLostFocus() => LostFocus?.Invoke(this, EventArgs.Empty);
	}

	public abstract class CommonControl : Control
	{
		public Font Font { get; set; }
	}

	public abstract class Container : Control
	{
		public Size ClientSize { get; set; }

		// The direct children.
		public virtual IEnumerable<Control> Controls => Enumerable.Empty<Control>();

		// All descendants, depth first.
		public IEnumerable<Control> Children =>
			Controls.SelectMany(c => new[] { c }.Concat((c as Container)?.Children ?? Enumerable.Empty<Control>()));

		internal void Adopt(Control child) => child?.SetParent(this);
		internal void Release(Control child) { if (child?.Parent == this) child.SetParent(null); }

		internal override void NotifyDataContextChanged()
		{
			base.NotifyDataContextChanged();
			foreach (var c in Controls.ToList())
				if (!c.HasOwnDataContext) c.NotifyDataContextChanged();
		}

		protected override void OnPreLoad(EventArgs e) { foreach (var c in Controls.ToList()) c.LoadTo(1); base.OnPreLoad(e); }
		protected override void OnLoad(EventArgs e) { foreach (var c in Controls.ToList()) c.LoadTo(2); base.OnLoad(e); }
		protected override void OnLoadComplete(EventArgs e) { foreach (var c in Controls.ToList()) c.LoadTo(3); base.OnLoadComplete(e); }

		internal override void Unload()
		{
			base.Unload();
			foreach (var c in Controls.ToList()) c.Unload();
		}
	}

	public abstract class Layout : Container { }

	public class Panel : Container
	{
		Control content;

		public Control Content
		{
			get => content;
			set
			{
				if (content == value) return;
				Release(content);
				content = value;
				Adopt(value);
			}
		}

		public Padding Padding { get; set; }
		public override IEnumerable<Control> Controls => content == null ? Enumerable.Empty<Control>() : new[] { content };
	}

	/// <summary>
	/// No Paint event or Invalidate exists here, so nothing is ever drawn; Eto's Drawable raises
	/// Paint to render.
	/// </summary>
	public class Drawable : Panel { }

	public abstract class Window : Panel
	{
		internal bool IsOpen { get; set; }

		public string Title { get; set; }
		public Icon Icon { get; set; }
		public bool Resizable { get; set; } = true;
		public bool AutoSize { get; set; }

		// Closing may be cancelled; a window that was open is then unloaded.
		public virtual void Close()
		{
			// No Closing or Closed event is raised here, and only an OnClosing override sees the
			// close, while Eto raises both events.
			var e = new CancelEventArgs();
			OnClosing(e);
			if (e.Cancel) return;
			if (!IsOpen) return;
			IsOpen = false;
			Unload();
		}

		protected virtual void OnClosing(CancelEventArgs e) { }

		internal void Open()
		{
			IsOpen = true;
			LoadTo(3);
		}
	}

	/// <summary>
	/// No Show method exists here, so a form cannot be opened; Eto's Form.Show opens it without
	/// blocking.
	/// </summary>
	public class Form : Window { }

	public class Dialog : Window
	{
		public Button AbortButton { get; set; }

		// Does not block: runs the load sequence, lets the next answer of the user queue act on the dialog,
		// then closes it if the answer left it open (as a user closing the window).
		public void ShowModal(Control owner = null)
		{
			Open();
			var answer = UserQueue.Next("Dialog: " + Title);
			if (answer is Action<Window> act) act(this);
			else if (answer != null && !TakeAnswer(answer)) throw UserQueue.Misfit(answer, GetType().Name);
			if (IsOpen) Close();
		}

		internal virtual bool TakeAnswer(object answer) => false;
	}

	public class Dialog<T> : Dialog
	{
		public T Result { get; set; }

		public new T ShowModal(Control owner = null)
		{
			base.ShowModal(owner);
			return Result;
		}

		internal override bool TakeAnswer(object answer)
		{
			if (answer is not T result) return false;
			Result = result;
			Close();
			return true;
		}
	}

	public class MouseEventArgs : EventArgs
	{
		public bool Handled { get; set; }
	}

	public class KeyEventArgs : EventArgs
	{
		readonly char? keyChar;
		public KeyEventArgs(Keys key, char? keyChar = null) { Key = key; this.keyChar = keyChar; }
		public Keys Key { get; }
		public bool IsChar => keyChar != null;
		public char KeyChar => keyChar ?? '\0';
		public bool Handled { get; set; }
	}

	public enum Keys
	{
		Delete = 56, Enter = 71
	}

	public enum DialogResult { None, Ok, Cancel, Yes, No, Abort, Ignore }
	public enum Orientation { Horizontal }
	public enum HorizontalAlignment { Stretch }
	public enum VerticalAlignment { Top, Stretch }
	public enum TextAlignment { Left, Center }
	public enum WrapMode { None, Word }
	public enum DockPosition { Top }
	public enum FileAction { SelectFolder }
	[Flags] public enum DateTimePickerMode { Date = 1 }
	[Flags] public enum GridLines { None = 0, Horizontal = 1 }
}
