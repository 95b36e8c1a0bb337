/*
 * Generates match lines for the document's detail views behind the usual EULA and license gates,
 * and maps the generator's outcome to the command result. Exceptions are shown in a dialog and
 * returned as Failure.
 */
namespace TELSAZO.Pack.Commands
{
    using System;
    using Eto.Forms;
    using Rhino.DocObjects;
    using Rhino.DocObjects.Tables;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;
    using Rhino.UI;
    using TELSAZO.Pack.Extensions;
    using TELSAZO.Pack.Language;
    using TELSAZO.Pack.UI;

    public class CmdGenerateMatchLines : Rhino.Commands.Command
    {
        public CmdGenerateMatchLines()
        {
            Instance = this;
        }

        /// <summary>
        /// An auto-property that the constructor sets once; the private setter keeps other code
        /// from replacing it.
        /// </summary>
        public static CmdGenerateMatchLines Instance
        {
            get;
            private set;
        }

        #region Rhino Command Methods

        public override string EnglishName
        {
            get
            {
                return "DLPKGenerateMatchLines";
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
            // The Value of the generator's return decides the result: true gives Success and false
            // gives Failure. The argument true is passed as is, and any exception from the
            // generator is caught in RunCommand and shown in a dialog.
            if (doc.GenerateDetailViewMatchLines(true).Value)
                return Rhino.Commands.Result.Success;
            return Rhino.Commands.Result.Failure;
        }
    }
}
