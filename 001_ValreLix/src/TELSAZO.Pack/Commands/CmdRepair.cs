/*
 * Turns each reference dimension style in the document into a local style with the same name and
 * id. The reference style is duplicated and the original deleted; the copy gets the saved name and
 * id back and is added as a non-reference style. RunCommand first requires EULA acceptance and
 * then a valid license, and it shows any exception in a dialog.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

using System;
using System.Linq;

using TELSAZO.Pack.Language;

namespace TELSAZO.Pack.Commands
{
    [CommandStyle(Style.ScriptRunner)]
    public class CmdRepair : Command
    {
        static CmdRepair _instance;
        public CmdRepair()
        {
            _instance = this;
        }

        ///<summary>The only instance of the CmdDLPKRepair command.</summary>
        public static CmdRepair Instance => _instance;

        public override string EnglishName => "DLPKRepair";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                // A declined EULA fails the command; an invalid license writes a message and fails
                // it.
                if (!TELSAZO.Licensing.EULAManagement.EnsureUserHasAcceptedEULA(PlugIn))
                {
                    return Result.Failure;
                }
                else if (!TELSAZO.Pack.Licensing.LicenseSpringLicensing.IsValid)
                {
                    RhinoApp.WriteLine(Strings.LicenseNotValid);
                    return Result.Failure;
                }

                return CommandLogic(doc, mode);
            }
            catch (Exception e)
            {
                TELSAZO.Pack.UI.EtoSupport.Show(doc, e);
                return Result.Failure;
            }
        }

        protected Result CommandLogic(RhinoDoc doc, RunMode mode)
        {
            // This fixes the errors caused by placeholders. Deletes the root placeholder rhino doc and replaces it with the evaluated on system.
            foreach (Rhino.DocObjects.DimensionStyle dimStyle in doc.DimStyles)
            {
                if (dimStyle.IsReference)
                {
                    // The name and id are saved before the deletion so that the copy can take both
                    // over.
                    string dimStyleName = dimStyle.Name;
                    Guid dimStyleGuid = dimStyle.Id;

                    // https://discourse.mcneel.com/t/commit-merge-dimension-style-objects-live-updates-and-object-attribute-changes/40262
                    Rhino.DocObjects.DimensionStyle brandNewDimStyle = dimStyle.Duplicate();

                    // The copy is added only when the deletion succeeds, so a style that cannot be
                    // deleted stays as it was.
                    if (doc.DimStyles.Delete(dimStyle.Index, true))
                    {
                        brandNewDimStyle.Name = dimStyleName;
                        brandNewDimStyle.Id = dimStyleGuid;
                        RhinoApp.WriteLine(dimStyle.Name + " - " + Strings.SetToActive + ".");
                        // The false flag adds the copy as a local style rather than a reference
                        // style.
                        doc.DimStyles.Add(brandNewDimStyle, false);
                    }
                }
            }

            return Result.Success;
        }
    }
}
