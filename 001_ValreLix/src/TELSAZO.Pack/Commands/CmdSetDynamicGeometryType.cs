/*
 * Toggles the dynamic-geometry type of each selected object. An object marked Undefined is set to
 * ExtendToBoundingBox, any other value is reset to Undefined, and one line is written per object.
 * RunCommand first requires an accepted EULA and a valid license. With an empty selection nothing
 * changes, but the command still returns Success.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;

using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;
using TELSAZO.Pack.Language;

namespace TELSAZO.Pack.Commands
{
    [CommandStyle(Style.ScriptRunner)]
    public class CmdSetDynamicGeometryType : Command
    {
        static CmdSetDynamicGeometryType _instance;
        public CmdSetDynamicGeometryType()
        {
            _instance = this;
        }

        ///<summary>The only instance of the CmdDLPKSetDynamicGeometryType command.</summary>
        public static CmdSetDynamicGeometryType Instance => _instance;

        public override string EnglishName => "DLPKSetDynamicGeometryType";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                if (!TELSAZO.Licensing.EULAManagement.EnsureUserHasAcceptedEULA(PlugIn))
                {
                    return Result.Failure;
                }
                if (!TELSAZO.Pack.Licensing.LicenseSpringLicensing.IsValid)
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
            // The two false arguments leave selected lights and grips out of the loop.
            foreach (Rhino.DocObjects.RhinoObject rhinoObject in doc.Objects.GetSelectedObjects(false, false))
            {
                // Each object flips on its own. In a mixed selection, for example one Undefined
                // object and one ExtendToBoundingBox object, the two swap values rather than
                // ending up equal.
                if (rhinoObject.GetDynamicGeometryType() == DynamicGeometryType.Undefined)
                {
                    RhinoApp.WriteLine("Setting to: ExtendToBoundingBox");
                    rhinoObject.SetDynamicGeometryType(DynamicGeometryType.ExtendToBoundingBox);
                }
                else
                {
                    RhinoApp.WriteLine("Setting to: Undefined");
                    rhinoObject.SetDynamicGeometryType(DynamicGeometryType.Undefined);
                }
            }

            return Result.Success;
        }
    }
}
