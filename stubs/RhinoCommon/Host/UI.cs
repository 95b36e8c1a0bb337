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
		/// <summary>
		/// A Form made on first use stands in here for Rhino's own main window.
		/// </summary>
		public static Window MainWindow => mainWindow ??= new Form { Title = "Rhino" };
	}

	public enum PanelType { System = 1 }

	public enum ShowPanelReason { Show = 0 }

	public interface IPanel
	{
		void PanelShown(uint documentSerialNumber, ShowPanelReason reason);
		void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
	}

	/// <summary>Registered panels. A panel object is made on first opening, with the document's serial number when its class takes one;
	/// a <see cref="PanelType.System"/> panel has one object for all documents.</summary>
	public static class Panels
	{
		internal sealed class Registration { public Type Type; public bool Visible; public object Panel; }
		internal static readonly Dictionary<Guid, Registration> Registered = new();

		/// <summary>
		/// Caption, icon, plug-in and panel type are dropped in this stub, unlike Rhino, which
		/// shows the caption and icon.
		/// </summary>
		public static void RegisterPanel(PlugIn plugIn, Type type, string caption, Assembly iconAssembly, string iconResourceId, PanelType panelType) =>
			Registered[type.GUID] = new Registration { Type = type };

		public static bool IsPanelVisible(Guid panelId) => Registered.TryGetValue(panelId, out var r) && r.Visible;

		public static void OpenPanel(Guid panelId)
		{
			if (!Registered.TryGetValue(panelId, out var r)) return;
			var sn = RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0;
			r.Panel ??= r.Type.GetConstructor(new[] { typeof(uint) }) is { } ctor ? ctor.Invoke(new object[] { sn }) : Activator.CreateInstance(r.Type);
			r.Visible = true;
			(r.Panel as IPanel)?.PanelShown(sn, ShowPanelReason.Show);
		}

		/// <summary>
		/// The document argument is ignored, and null comes back until the panel has been opened.
		/// </summary>
		public static T GetPanel<T>(RhinoDoc rhinoDoc) where T : class =>
			Registered.TryGetValue(typeof(T).GUID, out var r) ? r.Panel as T : null;
	}

	public abstract class StackedDialogPage
	{
		/// <summary>
		/// The page title is dropped, unlike Rhino, which keeps it as the page's English title.
		/// </summary>
		protected StackedDialogPage(string englishPageTitle) { }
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

	public enum PropertyPageType { Object = 0, Custom = 3 }

	public class ObjectPropertiesPageEventArgs : EventArgs
	{
		public ObjectPropertiesPageEventArgs(RhinoDoc document) { Document = document; }
		public RhinoDoc Document { get; }
	}

	public abstract class ObjectPropertiesPage
	{
		public abstract string EnglishPageTitle { get; }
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

	public enum ShowMessageButton { OK = 0, YesNo = 4 }
	public enum ShowMessageIcon { None = 0, Question = 32, Warning = 48, Exclamation = 48 }
	public enum ShowMessageDefaultButton { Button1 = 0, Button2 = 256 }
	[Flags] public enum ShowMessageOptions { None = 0 }
	public enum ShowMessageMode { Standard = 0 }
	public enum ShowMessageResult { None = 0, Yes = 6 }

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
				_ => MessageBoxButtons.OKCancel,
			};
			var type = icon switch
			{
				ShowMessageIcon.Warning => MessageBoxType.Warning,
				ShowMessageIcon.Question => MessageBoxType.Question,
				_ => MessageBoxType.Information,
			};
			var defaultEto = defaultButton == ShowMessageDefaultButton.Button1 ? MessageBoxDefaultButton.OK : MessageBoxDefaultButton.No;
			var result = MessageBox.Show(parent as Control ?? RhinoEtoApp.MainWindow, message, title, etoButtons, type, defaultEto);
			// The stub enum has no OK or No, so every answer but Yes gives None, whereas Rhino
			// reports each button.
			return Enum.TryParse<ShowMessageResult>(result.ToString(), true, out var r) ? r : ShowMessageResult.None;
		}
	}

	public static class DrawingUtilities
	{
		/// <summary>Loads an icon resource from the calling assembly at the size asked for.</summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static System.Drawing.Icon LoadIconWithScaleDown(string iconName, int sizeDesired)
		{
			using var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(iconName);
			return stream == null ? null : new System.Drawing.Icon(stream, sizeDesired, sizeDesired);
		}
	}

	public static class EtoExtensions
	{
		/// <summary>
		/// Only the size is kept, in memory, so a window's location is not restored, unlike Rhino.
		/// </summary>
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
