// Stand-in for RhinoCommon (Rhino is the host; not served here): commands, run by name through Rhino.Hosting.Host.
using Rhino.PlugIns;

namespace Rhino.Commands
{
	public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4 }

	public enum RunMode { Interactive = 0, Scripted = 1 }

	[Flags]
	public enum Style { Hidden = 1, ScriptRunner = 2 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CommandStyleAttribute : Attribute
	{
		public CommandStyleAttribute(Style styles) { }
	}

	/// <summary>A command; Rhino makes one of each public subclass when it loads the plug-in that holds it.</summary>
	public abstract class Command
	{
		public abstract string EnglishName { get; }
		/// <summary>The loaded plug-in whose assembly holds this command.</summary>
		public PlugIn PlugIn => PlugIn.Loaded.FirstOrDefault(p => p.Assembly == GetType().Assembly);

		/// <summary>Called by the host; derived commands override it as <c>protected</c>.</summary>
		protected internal abstract Result RunCommand(RhinoDoc doc, RunMode mode);
	}
}
