/*
 * Defines a Rhino command, run by typing DLPKAbout, that opens an EtoAbout dialog modally over
 * Rhino's main window. Any exception from the dialog is passed to EtoSupport.Show and the command
 * reports Failure, so the exception never reaches Rhino.
 */
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;
using Rhino;
using Rhino.Commands;
using System;

namespace TELSAZO.Pack.Commands
{
    public class CmdAbout : Rhino.Commands.Command
    {
        static CmdAbout _instance;
        /// <summary>
        /// Each construction overwrites the static field, so Instance returns the most recently
        /// built command, or null before any is built.
        /// </summary>
        public CmdAbout() { _instance = this; }

        ///<summary>The only instance of the CmdAbout command.</summary>
        public static CmdAbout Instance => _instance;

        public override string EnglishName => "DLPKAbout";

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                return CommandLogic(doc, mode);
            }
            catch (Exception ex)
            {
                // The exception is shown to the user here instead of being rethrown, so callers
                // only ever see Success or Failure.
                EtoSupport.Show(doc, ex);
                return Rhino.Commands.Result.Failure;
            }
        }

        protected Rhino.Commands.Result CommandLogic(RhinoDoc doc, RunMode mode)
        {
            var dialog = new TELSAZO.Pack.UI.EtoAbout(doc);
            dialog.ShowDialog(Rhino.UI.RhinoEtoApp.MainWindow);
            return Rhino.Commands.Result.Success;
        }
    }
}
