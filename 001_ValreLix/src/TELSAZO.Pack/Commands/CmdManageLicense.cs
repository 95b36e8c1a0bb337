/*
 * Opens the license manager dialog for the document once the EULA has been accepted, asking for
 * confirmation first when a valid license already exists. Exceptions are shown in a dialog and
 * returned as Failure.
 */
namespace TELSAZO.Pack.Commands
{
    using System;
    using TELSAZO.Pack.Extensions;
    using TELSAZO.Pack.Language;
    using TELSAZO.Pack.Licensing;
    using TELSAZO.Pack.UI;
    using Eto.Forms;
    using Rhino.UI;

    public class CmdManageLicense : Rhino.Commands.Command
    {
        public CmdManageLicense()
        {
            Instance = this;
        }

        public static CmdManageLicense Instance
        {
            get;
            private set;
        }

        #region Rhino Command Methods

        public override string EnglishName
        {
            get
            {
                return "DLPKLicenseManager";
            }
        }

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            try
            {
                if (false == TELSAZO.Licensing.EULAManagement.EnsureUserHasAcceptedEULA(PlugIn))
                    return Rhino.Commands.Result.Failure;

                // Unlike the other commands there is no license validity check here, so the
                // manager can be reached while no valid license exists.
                return CommandLogic(doc, mode);
            }
            catch (Exception ex)
            {
                EtoSupport.Show(doc, ex);
                return Rhino.Commands.Result.Failure;
            }
        }


        #endregion


        private Rhino.Commands.Result CommandLogic(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // With a valid license, a Yes/No warning is shown first, and any answer other than Yes
            // returns Cancel without opening the manager. Both branches then open the same modal
            // dialog, and the command returns Success however it is closed.
            if (LicenseSpringLicensing.IsValid)
            {
                var result = Rhino.UI.Dialogs.ShowMessage(
                    this,
                    Strings.LicenseAlreadyExists,
                    Strings.LicenseManager,
                    Rhino.UI.ShowMessageButton.YesNo,
                    Rhino.UI.ShowMessageIcon.Exclamation);

                if (result != Rhino.UI.ShowMessageResult.Yes)
                    return Rhino.Commands.Result.Cancel;

                new EtoLicenseManager(doc).ShowModal(RhinoEtoApp.MainWindow);
            }
            else
            {
                new EtoLicenseManager(doc).ShowModal(RhinoEtoApp.MainWindow);
            }

            return Rhino.Commands.Result.Success;
        }
    }
}
