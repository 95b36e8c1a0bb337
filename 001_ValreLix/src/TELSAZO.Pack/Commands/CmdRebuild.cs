/*
 * Replaces the title-block definitions in the document and places them again on each layout.
 * Definitions found by their template category are deleted, together with their instances, while
 * the plug-in's ReplacingTemplateBlocks flag is set. Each page view that still yields a
 * title-block definition then gets a new instance on the title-block layer, followed by an update
 * call. The command cancels without changing anything when the plug-in has no cached template.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;
using TELSAZO.Pack.Language;

using TELSAZO.Core.Domain.Enums;
using Rhino.Runtime;

namespace TELSAZO.Pack.Commands
{
    [CommandStyle(Style.ScriptRunner)]
    public class CmdRebuild : Command
    {
        static CmdRebuild _instance;
        public CmdRebuild()
        {
            _instance = this;
        }

        ///<summary>The only instance of the CmdDLPKRebuild command.</summary>
        public static CmdRebuild Instance => _instance;

        public override string EnglishName => "DLPKRebuild";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                return CommandLogic(doc, mode);
            } catch (Exception e)
            {
                EtoSupport.Show(doc, e);
                return Result.Failure;
            }
        }

        // Title block definitions removed & replaced with the latest from the template.
        protected Result CommandLogic(RhinoDoc doc, RunMode mode)
        {
            // Without a cached template there is nothing to rebuild from, so the command cancels
            // before deleting anything.
            if (ValreLixPlugIn.Instance.TemplateFileCache == null)
            {
                RhinoApp.WriteLine(Strings.InvalidTemplate);
                return Result.Cancel;
            }

            // Remove old definitions.
            Rhino.DocObjects.InstanceDefinition[] titleBlockDefinitions = doc.InstanceDefinitions.FindTemplateObjectCategory(TemplateObjectCategory.TitleBlock);
            // This plug-in-wide flag is true only while the deletions below run.
            ValreLixPlugIn.Instance.ReplacingTemplateBlocks = true;
            // Each definition is deleted together with its instances, without prompts.
            foreach (Rhino.DocObjects.InstanceDefinition instanceDefinition in titleBlockDefinitions) { doc.InstanceDefinitions.Delete(instanceDefinition.Index, true, true); }
            ValreLixPlugIn.Instance.ReplacingTemplateBlocks = false;

            // Insert new definitions
            RhinoPageView[] pageViews = doc.Views.GetPageViews();

            foreach (RhinoPageView pageView in pageViews)
            {
                if (pageView.GetTitleBlockInstanceDefinition() != null)
                {
                    // The instance is placed with the identity transform, in that layout's
                    // viewport and on the title-block layer.
                    doc.Objects.AddInstanceObject(pageView.GetTitleBlockInstanceDefinition().Index, Transform.Identity, new Rhino.DocObjects.ObjectAttributes { ViewportId = pageView.ActiveViewportID, LayerIndex = doc.Layers.GetTitleBlockLayer().Index });
                    pageView.UpdateTitleBlockInstanceDefinition();
                }
            }

            doc.Views.Redraw();

            // The counts are the definitions deleted and the layouts inspected, for example "3
            // rebuilt across 5 layouts". They are not the number of instances added.
            RhinoApp.WriteLine($"{Strings.Scalebar}: {titleBlockDefinitions.Length} rebuilt across {pageViews.Length} layouts.");

            return Result.Success;
        }
    }
}
