// Runs the ValreLix plug-in as Rhino would: a new document (millimetres, or the unit system named by the first
// argument, e.g. "Inches"), the plug-in loaded, one idle pass (the panel opens), then each line of standard input
// as a command by its English name, and at the end the plug-in shut down. The user here agrees to the EULA first
// and then dismisses every window; what was shown is printed after each command.
using Eto.Forms;
using Rhino;
using Rhino.Hosting;
using TELSAZO.Pack.UI;

var doc = RhinoDoc.Create();
doc.ModelUnitSystem = args.Length > 0 ? Enum.Parse<UnitSystem>(args[0], true) : UnitSystem.Millimeters;
doc.PageUnitSystem = doc.ModelUnitSystem;

var plugIn = Host.LoadPlugIn(typeof(TELSAZO.Pack.ValreLixPlugIn).Assembly);
Host.RaiseIdle();
Console.WriteLine($"{plugIn.Name} {plugIn.Version} loaded; document units: {doc.ModelUnitSystem}");

UserQueue.Enqueue((EtoEULA eula) =>
{
	eula.Children.OfType<CheckBox>().First().Checked = true;
	eula.Children.OfType<Button>().Last().PerformClick();
});
Console.WriteLine($"EULA accepted: {TELSAZO.Licensing.EULAManagement.EnsureUserHasAcceptedEULA(plugIn)}");

string line;
while ((line = Console.ReadLine()) != null)
{
	if (string.IsNullOrWhiteSpace(line)) continue;
	UserQueue.Clear();
	Console.WriteLine($"Command: {line.Trim()}");
	var result = Host.RunCommand(line.Trim());
	foreach (var shown in UserQueue.Shown)
		Console.WriteLine($"  shown: {shown}");
	Console.WriteLine($"  -> {result}");
	Host.RaiseIdle();
}

Host.Shutdown();
