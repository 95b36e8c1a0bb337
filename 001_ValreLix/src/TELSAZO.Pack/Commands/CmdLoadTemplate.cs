/*
 * Reloads the template for the document through the plug-in, behind the EULA and license gates,
 * and returns whatever result the plug-in's reload reports. Any exception is shown in a dialog and
 * returned as Failure.
 */
namespace TELSAZO.Pack.Commands
{
    using System;
    using Eto.Forms;
    using Rhino.FileIO;
    using TELSAZO.Pack.Extensions;
    using TELSAZO.Pack.Language;
    using TELSAZO.Pack.UI;

    public class CmdLoadTemplate : Rhino.Commands.Command
    {
        /// <summary>
        /// The constructor sets this to the single instance Rhino creates; it is null before that.
        /// </summary>
        private static CmdLoadTemplate _instance;

        public CmdLoadTemplate()
        {
            _instance = this;
        }

        public static CmdLoadTemplate Instance
        {
            get { return _instance; }
        }

        #region Rhino Command Methods

        public override string EnglishName
        {
            get
            {
                return "DLPKLoadTemplate";
            }
        }

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            try
            {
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
            // All loading work, and the success, failure or cancel outcome, come from
            // ReloadTemplate. This command adds no messages of its own.
            return ValreLixPlugIn.Instance.ReloadTemplate(doc);
        }
    }
}
