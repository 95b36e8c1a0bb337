/*
 * A Rhino command that gives layers an opaque plot colour and reports how many it changed.
 * RunCommand first requires an accepted EULA and a valid licence, failing otherwise. It turns any
 * exception into a shown error and a Failure result. CommandLogic does the layer work.
 */
using Rhino;
using Rhino.Commands;

using System;
using System.Drawing;

using TELSAZO.Pack.Language;

namespace TELSAZO.Pack.Commands
{
    public class CmdFixLayerPlotTransparency : Command
    {
        public override string EnglishName => "WTFixLayerPlotTransparency";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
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
            // The layers the audit reports as LayerPlotTransparency get their plot colour made opaque.
            int count = 0;
            foreach (Rhino.DocObjects.Layer layer in doc.Layers)
            {
                // Deleted layers, reference layers and layers whose plot colour already has alpha
                // 255 are skipped, so the count covers only layers actually changed.
                if (layer.IsDeleted || layer.IsReference || layer.PlotColor.A == 255)
                    continue;

                // Only alpha is replaced and the RGB channels are kept. CommitChanges writes the
                // edited layer back to the document table.
                layer.PlotColor = Color.FromArgb(255, layer.PlotColor);
                layer.CommitChanges();
                count++;
            }

            RhinoApp.WriteLine(string.Format(Strings.FixedLayerPlotTransparency, count));
            return Result.Success;
        }
    }
}
