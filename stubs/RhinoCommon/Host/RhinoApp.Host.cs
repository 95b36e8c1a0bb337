// Stand-in for RhinoCommon (Rhino is the host; not served here): RhinoApp's idle event, version and scripting.
using Rhino.Hosting;

namespace Rhino
{
	public static partial class RhinoApp
	{
		/// <summary>Raised by <see cref="Host.RaiseIdle"/>, where Rhino would go idle.</summary>
		public static event EventHandler Idle;

		internal static void OnIdle() => Idle?.Invoke(null, EventArgs.Empty);

		/// <summary>The Rhino version the plug-in is built for.</summary>
		public static Version Version { get; } = new Version(8, 0, 0, 0);

		/// <summary>Lets pending window messages run; there is no message loop here, so nothing is pending.</summary>
		public static void Wait() { }

		/// <summary>Runs a command-line script: command names and the answers to their prompts. False if a command is unknown.</summary>
		public static bool RunScript(string script, bool echo) => Host.RunScript(script, echo);
	}
}
