/*
 * Restores the plug-in's settings to their defaults from a hidden command that requires EULA
 * acceptance and a valid license, then prints a confirmation. Failures are shown in a dialog and
 * returned as Failure.
 */
namespace TELSAZO.Pack.Commands
{
    using System;
    using Eto.Forms;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;
    using Rhino.UI;
    using TELSAZO.Pack.Extensions;
    using TELSAZO.Pack.Language;
    using TELSAZO.Pack.UI;

    /// <summary>
    /// Hidden keeps the command out of command-name autocomplete, so it is reached by typing its
    /// full name or from a script.
    /// </summary>
    [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden)]
    public class CmdFactoryReset : Rhino.Commands.Command
    {
        private static CmdFactoryReset _instance;

        public CmdFactoryReset()
        {
            _instance = this;
        }

        public static CmdFactoryReset Instance
        {
            get { return _instance; }
        }

        #region Rhino Command Methods

        public override string EnglishName
        {
            get
            {
                return "DLPKFactoryReset";
            }
        }

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            try
            {
                // Both gates must pass before any settings change. A user without EULA acceptance
                // or a valid license gets Failure, and the settings stay untouched.
                if (false == TELSAZO.Licensing.EULAManagement.EnsureUserHasAcceptedEULA(PlugIn))
                    return Rhino.Commands.Result.Failure;

                if (false == Licensing.LicenseSpringLicensing.IsValid)
                {
                    Rhino.RhinoApp.WriteLine(Strings.LicenseNotValid);
                    return Rhino.Commands.Result.Failure;
                }

                return CommandLogic(doc, mode);
            }
            catch (Exception ex)
            {
                EtoSupport.Show(doc, ex);
                return Rhino.Commands.Result.Failure;
            }
        }
        #endregion

        protected Rhino.Commands.Result CommandLogic(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // The current document's measurement system is handed to ApplyDefaultSettings together
            // with true. The confirmation is printed every time that call returns without
            // throwing.
            ValreLixPlugIn.Instance.Settings.ApplyDefaultSettings(doc.GetMeasurementSystem(), true);
            Rhino.RhinoApp.WriteLine(Strings.SettingsResetMessage);
            return Rhino.Commands.Result.Success;
        }
    }
}
