// Runs the ValreLix plug-in as Rhino would: a new document (millimetres, or the unit system named by the first
// argument, e.g. "Inches"), the plug-in loaded, one idle pass (the panel opens), then each line of standard input
// as a command by its English name, and at the end the plug-in shut down.
using Rhino;
using Rhino.Hosting;

var doc = RhinoDoc.Create();
doc.ModelUnitSystem = args.Length > 0 ? Enum.Parse<UnitSystem>(args[0], true) : UnitSystem.Millimeters;
doc.PageUnitSystem = doc.ModelUnitSystem;

var plugIn = Host.LoadPlugIn(typeof(TELSAZO.Pack.ValreLixPlugIn).Assembly);
Host.RaiseIdle();
Console.WriteLine($"{plugIn.Name} {plugIn.Version} loaded; document units: {doc.ModelUnitSystem}");

string line;
while ((line = Console.ReadLine()) != null)
{
	if (string.IsNullOrWhiteSpace(line)) continue;
	Console.WriteLine($"Command: {line.Trim()}");
	var result = Host.RunCommand(line.Trim());
	Console.WriteLine($"  -> {result}");
	Host.RaiseIdle();
}

Host.Shutdown();
