/*
 * Shows the end-user license agreement dialog modally over the main window from a hidden command,
 * and turns any exception into a dialog and a Failure result.
 */
namespace TELSAZO.Pack.Commands
{
    using System;
    using Eto.Forms;
    using Rhino;
    using Rhino.DocObjects;
    using Rhino.DocObjects.Tables;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;
    using Rhino.UI;
    using TELSAZO.Pack.Extensions;
    using TELSAZO.Pack.Language;
    using TELSAZO.Pack.UI;
    using TELSAZO.Pack.Licensing;

    [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden)]
    public class CmdEULA : Rhino.Commands.Command
    {
        private static CmdEULA _instance;

        public CmdEULA()
        {
            _instance = this;
        }

        public static CmdEULA Instance
        {
            get { return _instance; }
        }

        #region Rhino Command Methods

        public override string EnglishName
        {
            get
            {
                return "DLPKEULA";
            }
        }

        /// <summary>
        /// Unlike the other commands there is no EULA or license gate here, so the agreement can be
        /// opened before it has been accepted and while no license is valid.
        /// </summary>
        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            try
            {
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
            // The dialog is built for RhinoDoc.ActiveDoc rather than the doc argument. The command
            // returns Success however the dialog is closed.
            var eulaDialog = new EtoEULA(Rhino.RhinoDoc.ActiveDoc);
            eulaDialog.ShowModal(RhinoEtoApp.MainWindow);

            return Rhino.Commands.Result.Success;
        }
    }
}
