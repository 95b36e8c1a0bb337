using System.Reflection;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Hosting;
using TELSAZO.Pack;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValreLix.Tests;

/// <summary>The plug-in loaded once through the stand-in host, a fresh document per test, and the command logic
/// that lies behind the licence gate.</summary>
static class TestHost
{
	/// <summary>
	/// One plug-in instance serves every test in the run.
	/// </summary>
	static ValreLixPlugIn plugIn;

	public static ValreLixPlugIn PlugIn => plugIn ??= Load();

	static ValreLixPlugIn Load()
	{
		// the plug-in's log, settings folder and default templates go to a folder of the test run
		var home = Directory.CreateTempSubdirectory("valrelix-tests-").FullName;
		// These are set before loading, so the plug-in's folders resolve under the run's folder.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, "config")).FullName);
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(home, "data")).FullName);
		var loaded = (ValreLixPlugIn)Host.LoadPlugIn(typeof(ValreLixPlugIn).Assembly);
		// A first idle pass lets the start-up work run.
		Host.RaiseIdle();
		return loaded;
	}

	/// <summary>What the user answers in the EULA dialog: ticks the statement, then agrees (or declines).</summary>
	public static void AnswerEula(bool agree) => UserQueue.Enqueue((EtoEULA eula) =>
	{
		// The statement box comes first. The agree button is the last button and decline is the
		// first.
		eula.Children.OfType<CheckBox>().First().Checked = agree;
		(agree ? eula.Children.OfType<Button>().Last() : eula.Children.OfType<Button>().First()).PerformClick();
	});

	public static RhinoDoc NewDocument(UnitSystem units = UnitSystem.Millimeters)
	{
		_ = PlugIn;
		// Clears answers and input left over by an earlier test.
		UserQueue.Clear();
		Host.ClearInput();
		var doc = RhinoDoc.Create();
		doc.ModelUnitSystem = units;
		doc.PageUnitSystem = units;
		return doc;
	}

	/// <summary>A new layout as Rhino's view creation queues it (behind the licence check), and the idle pass's work on it.</summary>
	public static RhinoPageView AddLayout(RhinoDoc doc, string name)
	{
		var view = doc.Views.AddPageView(name, 420, 297);
		// Processed at once rather than on the next idle pass.
		PlugIn.EnqueueUnique(view, ObjectQueueAction.QueueAction.Add);
		PlugIn.ProcessUpdateQueue();
		return view;
	}

	/// <summary>Runs a command's own logic (its protected CommandLogic), as the command does once its checks pass.</summary>
	public static Result RunLogic(string englishName, RhinoDoc doc, RunMode mode = RunMode.Interactive)
	{
		var command = Host.Commands[englishName];
		// Taken by reflection so the command's own checks, licence included, are skipped.
		var logic = command.GetType().GetMethod("CommandLogic", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		return (Result)logic.Invoke(command, new object[] { doc, mode });
	}

	/// <summary>What the plug-in writes to the command line while it runs.</summary>
	public static string Output(Action run)
	{
		var previous = Console.Out;
		var writer = new StringWriter();
		Console.SetOut(writer);
		// Console.Out is restored even if run throws.
		try { run(); }
		finally { Console.SetOut(previous); }
		return writer.ToString();
	}

	public static string Output(Func<Result> run, out Result result)
	{
		// A lambda cannot assign an out parameter, so the result goes through this local.
		Result r = default;
		var text = Output(() => { r = run(); });
		result = r;
		return text;
	}

	/// <summary>Calls a private or internal member by name.</summary>
	public static object Call(object target, string method, params object[] args) =>
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
}
