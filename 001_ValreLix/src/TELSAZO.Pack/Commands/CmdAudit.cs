/*
 * Runs a standards audit on the document from a hidden command. RunCommand first requires EULA
 * acceptance and then a valid license before handing off to CommandLogic. When the audit finds no
 * violations, CommandLogic prints a success message; otherwise it opens a modal wizard built on
 * the audit result. Any exception from the gates or the logic is shown in a dialog and returned as
 * Failure.
 */
namespace TELSAZO.Pack.Commands
{
    using System;
    using Eto.Forms;
    using Rhino.DocObjects;
    using Rhino.Input;
    using Rhino.UI;
    using TELSAZO.Pack.Extensions;
    using TELSAZO.Pack.Language;
    using TELSAZO.Pack.Licensing;
    using TELSAZO.Pack.UI;
    using TELSAZO.Licensing;

    /// <summary>
    /// Hidden keeps the command out of command-name autocomplete, and ScriptRunner lets it run
    /// scripts through RhinoApp.RunScript.
    /// </summary>
    [System.Runtime.InteropServices.Guid("B46BEB30-BC23-4CEB-8418-D7B73A18BCF1")]
    [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden | Rhino.Commands.Style.ScriptRunner)]
    public class CmdAudit : Rhino.Commands.Command
    {
        /// <summary>
        /// The constructor sets this field, and Rhino constructs each command class once when the
        /// plug-in loads, so it holds that single instance and is null before then.
        /// </summary>
        private static CmdAudit _instance;

        public CmdAudit()
        {
            _instance = this;
        }

        public static CmdAudit Instance
        {
            get { return _instance; }
        }

        #region Rhino Command Methods

        public override string EnglishName
        {
            get
            {
                return "DLPKAudit";
            }
        }

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            try
            {
                // The EULA gate runs before the license check, so a user who has not accepted the
                // agreement never sees the license message.
                if (false == EULAManagement.EnsureUserHasAcceptedEULA(PlugIn))
                    return Rhino.Commands.Result.Failure;

                if (false == LicenseSpringLicensing.IsValid)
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
            StandardsComplianceResult auditResult = doc.StandardsAudit();
            if (false == auditResult.HasViolations)
            {
                Rhino.RhinoApp.WriteLine(Strings.AuditSuccessMessage);
                return Rhino.Commands.Result.Success;
            }

            // The wizard gets the same result object, so it works on exactly the violations found
            // above. The command returns Success whether or not the user resolves them.
            var wizard = new EtoAuditWizard(doc, auditResult);
            wizard.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
            return Rhino.Commands.Result.Success;
        }
    }
}
