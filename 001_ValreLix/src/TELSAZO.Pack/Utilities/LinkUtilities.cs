/*
 * Opens a URL in the system's default handler, picking the launch method from the current OS. Any
 * failure is written to the Rhino command line instead of being thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Rhino;

namespace TELSAZO.Pack.Utilities
{
    public static class LinkUtilities
    {
        public static void OpenUrl(string url)
        {
            try
            {
                // On Windows, UseShellExecute lets the shell find the registered handler, because
                // a URL is not an executable file.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    var psi = new ProcessStartInfo
                    {
                        FileName        = url,
                        UseShellExecute = true  // hand off to OS
                    };
                    Process.Start(psi);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // macOS hands the URL to the open command as one argument, so it needs no
                    // manual quoting.
                    var psi = new ProcessStartInfo("open");
                    psi.ArgumentList.Add(url);
                    Process.Start(psi);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    // On an OS that matches none of these branches, nothing is launched and no
                    // message is printed.
                    var psi = new ProcessStartInfo("xdg-open");
                    psi.ArgumentList.Add(url);
                    Process.Start(psi);
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Could not open link: {url}");
                RhinoApp.WriteLine($"Error: {ex.Message}");
            }
        }
    }
}
