// Stand-in for RhinoCommon (Rhino is the host; not served here): the plug-in base class, loaded by Rhino.Hosting.Host.
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino.FileIO;
using Rhino.UI;

namespace Rhino.PlugIns
{
	/// <summary>
	/// This stub defines only Success; RhinoCommon's LoadReturnCode also has error values that let
	/// a plug-in refuse to load.
	/// </summary>
	public enum LoadReturnCode { Success = 0 }

	public enum PlugInLoadTime { AtStartup = 1, WhenNeeded = 2 }

	/// <summary>One per plug-in assembly. The protected hooks are <c>protected internal</c> here so that the host can call them;
	/// derived classes in other assemblies still override them as <c>protected</c>.</summary>
	public abstract class PlugIn
	{
		internal static readonly List<PlugIn> Loaded = new();

		PersistentSettings settings;

		public Assembly Assembly => GetType().Assembly;
		public Guid Id => Assembly.GetCustomAttribute<GuidAttribute>() is { } g ? new Guid(g.Value) : GetType().GUID;
		public string Name => Assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? Assembly.GetName().Name;
		public string Version => Assembly.GetName().Version?.ToString() ?? "0.0.0.0";
		public PersistentSettings Settings => settings ??= new PersistentSettings();
		public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;

		public static PlugIn Find(Guid plugInId) => Loaded.FirstOrDefault(p => p.Id == plugInId);

		protected internal virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
		protected internal virtual void OnShutdown() { }
		protected internal virtual void OptionsDialogPages(List<OptionsDialogPage> pages) { }
		protected internal virtual void DocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> pages) { }
		protected internal virtual void ObjectPropertiesPages(ObjectPropertiesPageCollection collection) { }
		protected internal virtual bool ShouldCallWriteDocument(FileWriteOptions options) => false;
		protected internal virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) { }
		protected internal virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) { }
	}
}
