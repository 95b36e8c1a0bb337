using Eto.Drawing;
using Eto.Forms;
using TELSAZO.Pack.Language;
using TELSAZO.Pack.Licensing;
using System;
using System.Runtime.InteropServices;
using TELSAZO.Pack.Resources;
using TELSAZO.Pack.Properties;
using Rhino.Runtime;
using System.Diagnostics;
using TELSAZO.Pack.Extensions;

namespace TELSAZO.Pack.UI
{
    public class EtoAbout : AboutDialog
    {
        public EtoAbout(Rhino.RhinoDoc doc)
        {
            Title = ValreLixPlugIn.Instance.AssemblyInformationalVersion + " " + Strings.About;
            Copyright = ValreLixPlugIn.Instance.AssemblyLegalCopyright ?? "";
            ProgramName = Settings.Default.InformalApplicationName ;
            Version = ValreLixPlugIn.Instance.AssemblyInformationalVersion ?? "";
            Website = new Uri("http://torvarel.example");
            WebsiteLabel = "torvarel.example";
            Logo = ResourceManager.telsazo_pack_logo_64x64_eto;
            ProgramDescription = 
$@"
{Strings.MarketingTag}
Rhino {Rhino.RhinoApp.Version} ({RuntimeInformation.FrameworkDescription})
{ReportEnvironment()}

{Strings.AboutBetaMessage}

";              
            License = LicenseSpringLicensing.LicenseStatusUserDescription;
            // The window icon can be set only when the themed handler is in use, because only that
            // handler exposes the underlying dialog control; other handlers keep their default
            // icon.
            if (Handler is Eto.Forms.ThemedControls.ThemedAboutDialogHandler handle)
            {
                handle.Control.Icon = ResourceManager.appicon_eto;

            }
        }
        private string ReportEnvironment()
        {
            // The memory figure is the total working set of every running process at this moment,
            // formatted in gigabytes by ToMemorySize.
            long sum = 0;
            Process[] processes = Process.GetProcesses();
            foreach (Process proc in processes)
                sum += proc.WorkingSet64;

            string env_info =
$@"{HostUtils.OperatingSystemProductName} {HostUtils.OperatingSystemVersion} (build:{HostUtils.OperatingSystemBuildNumber}) {HostUtils.OperatingSystemInstallationType}
{Strings.AvailableMemory}: {sum.ToMemorySize(Int64_ExtensionMethods.SizeUnits.GB)}";
            // The Mono text is appended directly after the memory line, with no separator added
            // here.
            if (HostUtils.RunningInMono)
                env_info += Strings.RunningInMono;

            return env_info;
            

        }
    }
}
