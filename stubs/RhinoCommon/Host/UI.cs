// Stand-in for RhinoCommon (Rhino is the host; not served here): Rhino.UI - main window, panels, option and property pages,
// message dialogs (answered through the Eto stand-in's user queue), icons.
using System.Reflection;
using Eto.Forms;
using Rhino.DocObjects;
using Rhino.PlugIns;

namespace Rhino.UI
{
	public static class RhinoEtoApp
	{
		static Window mainWindow;
		public static Window MainWindow => mainWindow ??= new Form { Title = "Rhino" };
	}

	public enum PanelType { PerDoc = 0, System = 1 }

	public enum ShowPanelReason { Show = 0, Hide = 1, ShowOnDeactivate = 2 }

	public interface IPanel
	{
		void PanelShown(uint documentSerialNumber, ShowPanelReason reason);
		void PanelHidden(uint documentSerialNumber, ShowPanelReason reason);
		void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
	}

	/// <summary>Registered panels. A panel object is made on opening, with the document's serial number when its class takes one;
	/// a <see cref="PanelType.System"/> panel has one object for all documents, a per-document panel one for each.</summary>
	public static class Panels
	{
		internal sealed class Registration
		{
			public PlugIn PlugIn; public Type Type; public string Caption; public PanelType PanelType; public bool Visible;
			public readonly Dictionary<uint, object> Instances = new();
			public uint Key(RhinoDoc doc) => PanelType == PanelType.System ? 0 : doc?.RuntimeSerialNumber ?? 0;
		}
		internal static readonly Dictionary<Guid, Registration> Registered = new();

		public static void RegisterPanel(PlugIn plugIn, Type type, string caption, Assembly iconAssembly, string iconResourceId, PanelType panelType) =>
			Registered[type.GUID] = new Registration { PlugIn = plugIn, Type = type, Caption = caption, PanelType = panelType };

		public static bool IsPanelVisible(Guid panelId) => Registered.TryGetValue(panelId, out var r) && r.Visible;

		public static void OpenPanel(Guid panelId)
		{
			if (!Registered.TryGetValue(panelId, out var r)) return;
			var doc = RhinoDoc.ActiveDoc;
			var panel = GetOrCreate(r, doc);
			r.Visible = true;
			(panel as IPanel)?.PanelShown(doc?.RuntimeSerialNumber ?? 0, ShowPanelReason.Show);
		}

		public static void ClosePanel(Guid panelId)
		{
			if (!Registered.TryGetValue(panelId, out var r) || !r.Visible) return;
			r.Visible = false;
			var sn = RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0;
			foreach (var panel in r.Instances.Values.OfType<IPanel>()) panel.PanelHidden(sn, ShowPanelReason.Hide);
		}

		public static T GetPanel<T>(RhinoDoc rhinoDoc) where T : class =>
			Registered.TryGetValue(typeof(T).GUID, out var r) && r.Instances.TryGetValue(r.Key(rhinoDoc), out var p) ? p as T : null;

		internal static object GetOrCreate(Registration r, RhinoDoc doc)
		{
			var key = r.Key(doc);
			if (r.Instances.TryGetValue(key, out var panel)) return panel;
			var sn = doc?.RuntimeSerialNumber ?? 0;
			panel = r.Type.GetConstructor(new[] { typeof(uint) }) is { } ctor ? ctor.Invoke(new object[] { sn }) : Activator.CreateInstance(r.Type);
			return r.Instances[key] = panel;
		}
	}

	public abstract class StackedDialogPage
	{
		protected StackedDialogPage(string englishPageTitle) { EnglishPageTitle = englishPageTitle; }
		public string EnglishPageTitle { get; }
		public virtual string LocalPageTitle => EnglishPageTitle;
		public abstract object PageControl { get; }
		public virtual System.Drawing.Image PageImage => null;
		public virtual bool OnActivate(bool active) => true;
		public virtual bool OnApply() => true;
		public virtual void OnCancel() { }
	}

	public abstract class OptionsDialogPage : StackedDialogPage
	{
		protected OptionsDialogPage(string englishPageTitle) : base(englishPageTitle) { }
	}

	public enum PropertyPageType { Object = 0, Material = 1, Display = 2, Custom = 3 }

	public class ObjectPropertiesPageEventArgs : EventArgs
	{
		public ObjectPropertiesPageEventArgs(ObjectPropertiesPage page, RhinoDoc document) { Page = page; Document = document; }
		public ObjectPropertiesPage Page { get; }
		public RhinoDoc Document { get; }
	}

	public abstract class ObjectPropertiesPage
	{
		public abstract string EnglishPageTitle { get; }
		public virtual string LocalPageTitle => EnglishPageTitle;
		public abstract object PageControl { get; }
		public virtual PropertyPageType PageType => PropertyPageType.Custom;
		public virtual ObjectType SupportedTypes => ~(ObjectType)0;
		public virtual System.Drawing.Icon PageIcon(System.Drawing.Size sizeInPixels) => null;
		public virtual bool ShouldDisplay(ObjectPropertiesPageEventArgs e) => true;
		public virtual void UpdatePage(ObjectPropertiesPageEventArgs e) { }
	}

	public class ObjectPropertiesPageCollection : List<ObjectPropertiesPage>
	{
	}

	public enum ShowMessageButton { OK = 0, OKCancel = 1, AbortRetryIgnore = 2, YesNoCancel = 3, YesNo = 4, RetryCancel = 5 }
	public enum ShowMessageIcon { None = 0, Error = 16, Question = 32, Warning = 48, Exclamation = 48, Information = 64 }
	public enum ShowMessageDefaultButton { Button1 = 0, Button2 = 256, Button3 = 512 }
	[Flags] public enum ShowMessageOptions { None = 0, SetForeground = 1, TopMost = 2 }
	public enum ShowMessageMode { Standard = 0, ApplicationModal = 1 }
	public enum ShowMessageResult { None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7 }

	/// <summary>Message dialogs are Eto message boxes: the Eto stand-in's user queue answers them.</summary>
	public static class Dialogs
	{
		public static ShowMessageResult ShowMessage(string message, string title) =>
			ShowMessage(null, message, title, ShowMessageButton.OK, ShowMessageIcon.None);

		public static ShowMessageResult ShowMessage(object parent, string message, string title, ShowMessageButton buttons, ShowMessageIcon icon,
			ShowMessageDefaultButton defaultButton = ShowMessageDefaultButton.Button1, ShowMessageOptions options = ShowMessageOptions.None, ShowMessageMode mode = ShowMessageMode.Standard)
		{
			var etoButtons = buttons switch
			{
				ShowMessageButton.OK => MessageBoxButtons.OK,
				ShowMessageButton.YesNo => MessageBoxButtons.YesNo,
				ShowMessageButton.YesNoCancel => MessageBoxButtons.YesNoCancel,
				_ => MessageBoxButtons.OKCancel,
			};
			var type = icon switch
			{
				ShowMessageIcon.Error => MessageBoxType.Error,
				ShowMessageIcon.Warning => MessageBoxType.Warning,
				ShowMessageIcon.Question => MessageBoxType.Question,
				_ => MessageBoxType.Information,
			};
			var defaultEto = defaultButton == ShowMessageDefaultButton.Button1 ? MessageBoxDefaultButton.OK : MessageBoxDefaultButton.No;
			var result = MessageBox.Show(parent as Control ?? RhinoEtoApp.MainWindow, message, title, etoButtons, type, defaultEto);
			return Enum.TryParse<ShowMessageResult>(result.ToString(), true, out var r) ? r : ShowMessageResult.None;
		}
	}

	public static class DrawingUtilities
	{
		/// <summary>Loads an icon resource (from the calling assembly unless one is given) at the size asked for.</summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static System.Drawing.Icon LoadIconWithScaleDown(string iconName, int sizeDesired, Assembly assembly = null)
		{
			using var stream = (assembly ?? Assembly.GetCallingAssembly()).GetManifestResourceStream(iconName);
			return stream == null ? null : new System.Drawing.Icon(stream, sizeDesired, sizeDesired);
		}
	}

	public static class EtoExtensions
	{
		static readonly Dictionary<string, Eto.Drawing.Size> positions = new();

		public static void SavePosition(this Window window, string name = null) => positions[name ?? window.GetType().FullName] = window.Size;

		public static bool RestorePosition(this Window window, string name = null)
		{
			if (!positions.TryGetValue(name ?? window.GetType().FullName, out var size)) return false;
			window.Size = size;
			return true;
		}

		public static Eto.Drawing.Icon ToEto(this System.Drawing.Icon icon)
		{
			var stream = new MemoryStream();
			icon.Save(stream);
			stream.Position = 0;
			return new Eto.Drawing.Icon(stream);
		}
	}
}
