/*
 * Runs an interactive, destructive clean-up of the active Rhino document. First, a command-line
 * option loop edits static settings, which persist between runs in the same session. A Yes/No
 * warning must then be confirmed, and the model may be converted to millimetres. Template
 * materials, hatch patterns, dimension styles and linetypes are imported. A fixed sequence of
 * steps follows, each gated by one setting: closing layouts, exploding blocks, by-layer
 * properties, a forced annotation style, purging, layer case and flattening, prefixing, deleting
 * hidden layers and duplicates, and overriding plot colour and weight. Redraw is off for the whole
 * sequence and is switched back on at the end, or by RunCommand when an exception escapes.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;
using TELSAZO.Pack.Language;

namespace TELSAZO.Pack.Commands
{
    /// <summary>
    /// The script-runner style is what allows the duplicate-deletion step further down to call
    /// RhinoApp.RunScript from inside this command.
    /// </summary>
    [CommandStyle(Style.ScriptRunner)]
    public class CmdPrepareXREF : Command
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command
        /// object.
        /// </summary>
        static CmdPrepareXREF _instance;
        public CmdPrepareXREF()
        {
            _instance = this;
        }

        ///<summary>The only instance of the CmdDLPKPrepareXREF command.</summary>
        public static CmdPrepareXREF Instance => _instance;

        /// <summary>
        /// The name typed at the Rhino command line to start the command.
        /// </summary>
        public override string EnglishName => "DLPKPrepareXREF";

        // Settings.
        static string xref_layers_prefix = "";
        static bool xref_layers_flatten = true;
        static bool xref_layers_case = true;
        static bool xref_blocks_explode = true;
        static bool xref_blocks_explode_layer = true;
        static bool xref_purge = true;
        static bool xref_objects_properties_by_layer = true;
        static bool xref_layout_delete = true;
        /// <summary>
        /// Either the name of the dimension style forced onto every annotation, or Strings.None to
        /// skip that step. It is also the name used when the style has to be created.
        /// </summary>
        static string xref_annotation_style = "ES_CONSULTANT";
        static bool xref_layers_wysiwyg = true;
        static bool xref_objects_delete_duplicates = true;
        static bool xref_override_layers_print_colour = true;
        /// <summary>
        /// Only the RGB part of this colour reaches the layers, because alpha is reset to 255 after
        /// the option loop.
        /// </summary>
        static Color xref_layers_print_colour = Color.Black;
        static bool xref_override_layers_print_line_weight = true;

        // Recursive function to flatten the layer structure
        private void FlattenLayerStructure(Rhino.DocObjects.Layer[] layers)
        {
            // Walks the given layers depth first. A layer with children is only descended into,
            // while a childless layer is renamed to its upper-cased full path and detached from
            // its parent. Deleted and reference layers are skipped together with everything below
            // them.
            foreach (var layer in layers)
            {
                if (layer.IsDeleted || layer.IsReference)
                    continue;

                var layerChildren = layer.GetChildren();
                // GetChildren gives null for a layer without children, so null marks the leaf
                // layers that get renamed.
                if (layerChildren is null)
                {
                    // Flatten the hierarchy by changing the layer names to level names & remove the parent layer.
                    layer.Name = layer.FullPath.Replace("::", ">").ToUpper();
                    // The name was built from the full path before the parent link is cleared. For
                    // example, "Arch::Doors" becomes "ARCH>DOORS" and then moves to the top level;
                    // renaming after clearing would lose the "Arch" part.
                    layer.ParentLayerId = Guid.Empty;
                    // Edits to the layer object reach the document's layer table only through
                    // CommitChanges.
                    layer.CommitChanges();
                }
                else
                {
                    // The recursion depth equals the nesting depth of the layer tree.
                    FlattenLayerStructure(layerChildren);
                }
            }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                return CommandLogic(doc, mode);
            } catch (Exception e)
            {
                // CommandLogic switches redraw off partway through. Redraw is restored here before
                // the error dialog, otherwise the views would stay frozen after a failure.
                doc.Views.RedrawEnabled = true;
                EtoSupport.Show(doc, e);
                return Result.Failure;
            }
        }

        Result CommandLogic(RhinoDoc doc, RunMode mode)
        {
            //! ANNOTATION STYLES
            string[] xref_annotation_style_options = new string[]
            {
                "ES_CONSULTANT",
                Strings.None
            };
            // Maps the stored style to its list position: Strings.None selects entry 1, and any
            // other value selects entry 0.
            int xref_annotation_style_option_current_list_option_index = xref_annotation_style == Strings.None ? 1 : 0;

            // Settings Selection
            while (true)
            {
                // The toggles are rebuilt from the static settings on every pass, so the prompt
                // always shows the values chosen so far.
                OptionToggle xref_layers_flatten_option = new OptionToggle(xref_layers_flatten, Strings.No, Strings.Yes);
                OptionToggle xref_layers_case_option = new OptionToggle(xref_layers_case, Strings.No, Strings.Yes);
                OptionToggle xref_blocks_explode_option = new OptionToggle(xref_blocks_explode, Strings.No, Strings.Yes);
                OptionToggle xref_blocks_explode_layer_option = new OptionToggle(xref_blocks_explode_layer, Strings.No, Strings.Yes);
                OptionToggle xref_purge_option = new OptionToggle(xref_purge, Strings.No, Strings.Yes);
                OptionToggle xref_objects_properties_by_layer_option = new OptionToggle(xref_objects_properties_by_layer, Strings.No, Strings.Yes);
                OptionToggle xref_layout_delete_option = new OptionToggle(xref_layout_delete, Strings.No, Strings.Yes);
                OptionToggle xref_layers_wysiwyg_option = new OptionToggle(xref_layers_wysiwyg, Strings.No, Strings.Yes);
                OptionToggle xref_objects_delete_duplicates_option = new OptionToggle(xref_objects_delete_duplicates, Strings.No, Strings.Yes);
                OptionColor xref_layers_print_colour_option = new OptionColor(xref_layers_print_colour);
                OptionToggle xref_override_layers_print_colour_option = new OptionToggle(xref_override_layers_print_colour, Strings.No, Strings.Yes);
                OptionToggle xref_override_layers_print_line_weight_option = new OptionToggle(xref_override_layers_print_line_weight, Strings.No, Strings.Yes);

                // A new GetOption is built on each pass, so the option indices below are valid
                // only for this iteration.
                GetOption gSettingSelection = new GetOption();
                gSettingSelection.ClearCommandOptions();
                gSettingSelection.SetCommandPrompt(Strings.ConversionOptions + ":");
                // Accepting nothing lets Enter end the loop, because a Nothing result falls into
                // the final else and breaks.
                gSettingSelection.AcceptNothing(true);
                // Add options.
                int opt_xref_layers_prefix = gSettingSelection.AddOption(Strings.PrefixOption, xref_layers_prefix, false);
                int opt_xref_layers_flatten = gSettingSelection.AddOptionToggle(Strings.LayersFlattenOption, ref xref_layers_flatten_option);
                int opt_xref_layers_case = gSettingSelection.AddOptionToggle(Strings.LayersCaseOption, ref xref_layers_case_option);
                int opt_xref_blocks_explode = gSettingSelection.AddOptionToggle(Strings.BlocksExplodeOption, ref xref_blocks_explode_option);
                int opt_xref_blocks_explode_layer = gSettingSelection.AddOptionToggle(Strings.ForceBlockLayerOption, ref xref_blocks_explode_layer_option);
                int opt_xref_purge = gSettingSelection.AddOptionToggle(Strings.PurgeOption, ref xref_purge_option);
                int opt_xref_objects_properties_by_layer = gSettingSelection.AddOptionToggle(Strings.ObjectsByLayerOption, ref xref_objects_properties_by_layer_option);
                int opt_xref_layout_delete = gSettingSelection.AddOptionToggle(Strings.DeleteLayoutsOption, ref xref_layout_delete_option);
                int opt_xref_annotation_style = gSettingSelection.AddOptionList(Strings.StyleOption, xref_annotation_style_options, xref_annotation_style_option_current_list_option_index);
                int opt_xref_layers_wysiwyg = gSettingSelection.AddOptionToggle(Strings.WYSIWYGOption, ref xref_layers_wysiwyg_option);
                int opt_xref_objects_delete_duplicates = gSettingSelection.AddOptionToggle(Strings.DeleteDuplicatesOption, ref xref_objects_delete_duplicates_option);
                int opt_xref_layers_print_colour = gSettingSelection.AddOptionColor(Strings.LayerPrintColourOption, ref xref_layers_print_colour_option);
                int opt_xref_override_layers_print_colour = gSettingSelection.AddOptionToggle(Strings.OverridePrintColourOption, ref xref_override_layers_print_colour_option);
                int opt_xref_override_layers_print_line_weight = gSettingSelection.AddOptionToggle(Strings.OverridePrintWidthOption, ref xref_override_layers_print_line_weight_option);

                // Get
                GetResult result_gSettingSelection = gSettingSelection.Get();
                // Escape cancels the whole command before anything in the document has changed.
                if (result_gSettingSelection == GetResult.Cancel) { return Result.Cancel; }

                // Only an option click keeps the loop going. Any result other than Option or
                // Cancel leaves the loop and the processing starts.
                if (result_gSettingSelection == GetResult.Option)
                {
                    CommandLineOption option = gSettingSelection.Option();
                    if (option != null)
                    {
                        // The prefix is not a toggle, so it opens its own string prompt instead of
                        // reading an option value.
                        if (option.Index == opt_xref_layers_prefix)
                        {
                            GetString get_xref_layers_prefix = new GetString();
                            get_xref_layers_prefix.AcceptNothing(true);
                            get_xref_layers_prefix.SetCommandPrompt(Strings.Prefix);
                            get_xref_layers_prefix.Get();
                            // The entered text is trimmed before it is stored. For example, "  ARC
                            // " is stored as "ARC".
                            if (get_xref_layers_prefix.StringResult() != null) {
                                xref_layers_prefix = get_xref_layers_prefix.StringResult().Trim();
                            }
                        }
                        else if (option.Index== opt_xref_layers_flatten) { xref_layers_flatten = xref_layers_flatten_option.CurrentValue; }
                        else if (option.Index == opt_xref_layers_case) { xref_layers_case = xref_layers_case_option.CurrentValue; }
                        else if (option.Index == opt_xref_blocks_explode) { xref_blocks_explode = xref_blocks_explode_option.CurrentValue; }
                        else if (option.Index == opt_xref_blocks_explode_layer) { xref_blocks_explode_layer = xref_blocks_explode_layer_option.CurrentValue; }
                        else if (option.Index == opt_xref_purge) { xref_purge = xref_purge_option.CurrentValue; }
                        else if (option.Index == opt_xref_objects_properties_by_layer) { xref_objects_properties_by_layer = xref_objects_properties_by_layer_option.CurrentValue; }
                        else if (option.Index == opt_xref_layout_delete) { xref_layout_delete = xref_layout_delete_option.CurrentValue; }
                        else if (option.Index == opt_xref_annotation_style) {
                            // CurrentListOptionIndex is the entry that was picked. Picking entry 1
                            // stores Strings.None, which disables the forced-style step.
                            xref_annotation_style_option_current_list_option_index = option.CurrentListOptionIndex;
                            xref_annotation_style = xref_annotation_style_options[xref_annotation_style_option_current_list_option_index];
                        }
                        else if (option.Index == opt_xref_objects_delete_duplicates) { xref_objects_delete_duplicates = xref_objects_delete_duplicates_option.CurrentValue; }
                        else if (option.Index == opt_xref_layers_print_colour) { xref_layers_print_colour = xref_layers_print_colour_option.CurrentValue; }
                        else if (option.Index == opt_xref_layers_wysiwyg) { xref_layers_wysiwyg = xref_layers_wysiwyg_option.CurrentValue; }
                        else if (option.Index == opt_xref_override_layers_print_colour) { xref_override_layers_print_colour = xref_override_layers_print_colour_option.CurrentValue; }
                        else if (option.Index == opt_xref_override_layers_print_line_weight) { xref_override_layers_print_line_weight = xref_override_layers_print_line_weight_option.CurrentValue; }
                    }
                }
                else { break; }
            }

            // Rebuilds the colour with alpha 255 and the same RGB. For example, ARGB(0,10,20,30)
            // becomes (255,10,20,30), so the colour later assigned to layers is opaque.
            xref_layers_print_colour = Color.FromArgb(255, xref_layers_print_colour.R, xref_layers_print_colour.G, xref_layers_print_colour.B);

            // Major change warning.
            ShowMessageResult result_WarningMessageConfirm = Dialogs.ShowMessage(
                this,
                Strings.DestructiveOperationWarning,
                Strings.Warning,
                ShowMessageButton.YesNo,
                ShowMessageIcon.Warning,
                ShowMessageDefaultButton.Button2,
                ShowMessageOptions.None,
                ShowMessageMode.Standard);
            // The default button is No (Button2), so any answer other than Yes cancels before the
            // document is touched.
            if (result_WarningMessageConfirm != ShowMessageResult.Yes) { return Result.Cancel; }

            // Check the INSUNITS for the model.
            UnitSystem demandedModelUnits = UnitSystem.Millimeters;
            // The mismatch message is filled with the current units and the required millimetres.
            if (doc.ModelUnitSystem != demandedModelUnits) {
                result_WarningMessageConfirm = Dialogs.ShowMessage(
                    this,
                    string.Format(Strings.ModelUnitsMismatchMessage, doc.ModelUnitSystem, demandedModelUnits),
                    Strings.Warning,
                    ShowMessageButton.YesNo,
                    ShowMessageIcon.Warning,
                    ShowMessageDefaultButton.Button2,
                    ShowMessageOptions.None,
                    ShowMessageMode.Standard);

                // Answering No keeps the current units and continues with the clean-up.
                if (result_WarningMessageConfirm == ShowMessageResult.Yes)
                {
                    ShowMessageResult shouldScaleUpObjects = Dialogs.ShowMessage(
                        this,
                        Strings.ModelRequiresScalingQuestion,
                        Strings.Question,
                        ShowMessageButton.YesNo,
                        ShowMessageIcon.Question,
                        ShowMessageDefaultButton.Button2,
                        ShowMessageOptions.None,
                        ShowMessageMode.Standard);

                    // The second answer is passed as the scale flag. True scales the geometry into
                    // millimetres, while false only changes the unit label.
                    doc.AdjustModelUnitSystem(demandedModelUnits, shouldScaleUpObjects == ShowMessageResult.Yes);
                }
            }

            //! Move title block assets into the local Rhino document.
            File3dm templateCachedFile = ValreLixPlugIn.Instance.TemplateFileCache;
            // When no template is cached, the import is skipped and the remaining steps still run.
            if (templateCachedFile != null)
            {
                // The template's dimension styles are imported before the forced-style step, so
                // FindName can find a style of that name from the template instead of creating
                // one.
                doc.Materials.ImportFromArchive(templateCachedFile, null);
                doc.HatchPatterns.ImportFromArchive(templateCachedFile, null);
                doc.DimStyles.ImportFromArchive(templateCachedFile, null);
                doc.Linetypes.ImportFromArchive(templateCachedFile, null);
            }

            //! Disable redraws to speed up the sort
            doc.Views.RedrawEnabled = false;

            // Delete page and 3D views if selected
            if (xref_layout_delete)
            {
                // Only page views are closed; the model views stay open.
                foreach (RhinoPageView view in doc.Views.GetPageViews()) { view.Close(); }
            }

            // Explode blocks
            if (xref_blocks_explode)
            {
                // FindByObjectType returns an array, so the explosion below can add and delete
                // objects without disturbing this loop.
                foreach (InstanceObject instanceObject in doc.Objects.FindByObjectType(ObjectType.InstanceReference))
                {
                    // Before each explosion, the active view is switched to match the space the
                    // instance lives in.
                    switch (instanceObject.Attributes.Space)
                    {
                        case ActiveSpace.ModelSpace:
                            {
                                if (doc.Views.ModelSpaceIsActive == false)
                                {
                                    // Model space needs to be active otherwise text geometry explodes wrongly at the world origin.
                                    doc.Views.ActiveView = doc.Views.GetStandardRhinoViews()[0];
                                }
                                break;
                            }
                        case ActiveSpace.PageSpace:
                            {
                                if (doc.Views.ModelSpaceIsActive == true)
                                {
                                    // Switch to a page view if model space is active & the object is in paperspace
                                    doc.Views.ActiveView = doc.Views.Find(instanceObject.Attributes.ViewportId); // Page view.
                                }
                                break;
                            }
                        default: { break; }
                    }

                    // The two true flags explode nested instances as well and delete the original
                    // instance, so the returned ids are loose pieces.
                    Guid[] explodedGuids = doc.Objects.AddExplodedInstancePieces(instanceObject, true, true);

                    // Force the layer of the exploded block to match the block.
                    if (xref_blocks_explode_layer)
                    {
                        // Each piece is moved to the layer of the instance it came from. For
                        // example, a block on WALLS whose geometry was drawn on layer 0 ends up
                        // entirely on WALLS.
                        foreach (Guid explodedGuid in explodedGuids)
                        {
                            Rhino.DocObjects.RhinoObject explodedObject = doc.Objects.FindId(explodedGuid);
                            explodedObject.Attributes.LayerIndex = instanceObject.Attributes.LayerIndex;
                            explodedObject.CommitChanges();
                        }
                    }
                }
            }

            // Set all objects to match properties from their layer
            if (xref_objects_properties_by_layer)
            {
                // This runs after the explosion, so the pieces just created are also switched to
                // take every property from their layer.
                foreach (var rhinoObject in doc.Objects)
                {
                    rhinoObject.Attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromLayer;
                    rhinoObject.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromLayer;
                    rhinoObject.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromLayer;
                    rhinoObject.Attributes.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromLayer;
                    rhinoObject.Attributes.ColorSource = ObjectColorSource.ColorFromLayer;
                    rhinoObject.CommitChanges();
                }
            }

            // Force an annotation style
            if (xref_annotation_style != Strings.None && xref_annotation_style.Trim() != string.Empty)
            {
                // FindName gives null when no style of that name exists, which leads to creating
                // one.
                DimensionStyle forcedDimStyle = doc.DimStyles.FindName(xref_annotation_style);
                if (forcedDimStyle is null)
                {
                    // Add returns the new style's index. The style is fetched by that index, given
                    // a dimension scale of 100 and a text height of 2, and written back with
                    // Modify.
                    var index = doc.DimStyles.Add(xref_annotation_style);
                    forcedDimStyle = doc.DimStyles[index];
                    forcedDimStyle.DimensionScale = 100.0;
                    forcedDimStyle.TextHeight = 2.0;
                    forcedDimStyle.Name = xref_annotation_style;
                    doc.DimStyles.Modify(forcedDimStyle, index, true);
                }

                // Every annotation is pointed at the forced style by id, whatever style it used
                // before.
                foreach (var rhinoObject in doc.Objects.FindByObjectType(ObjectType.Annotation))
                {
                    var annotationObject = (AnnotationObjectBase)rhinoObject;
                    annotationObject.AnnotationGeometry.DimensionStyleId = forcedDimStyle.Id;
                    annotationObject.CommitChanges();
                }
            }

            // Remove block definitions together with their references
            if (xref_purge)
            {
                // Deletes every block definition together with its remaining instances (second
                // argument), without prompts. When explosion was on, the geometry already survives
                // as loose pieces.
                foreach (Rhino.DocObjects.InstanceDefinition instanceDefinition in doc.InstanceDefinitions) { doc.InstanceDefinitions.Delete(instanceDefinition.Index, true, true); }
            }

            // Convert all layer names to uppercase.
            if (xref_layers_case)
            {
                foreach (Rhino.DocObjects.Layer layer in doc.Layers)
                {
                    if (layer.IsDeleted || layer.IsReference)
                        continue;

                    // Only names that contain a lowercase character are rewritten, so layers
                    // already in upper case are not committed again.
                    if (layer.Name.Any(char.IsLower))
                    {
                        layer.Name = layer.Name.ToUpper();
                        layer.CommitChanges();
                    }
                }
            }

            // Flatten the "typical" layer structure
            if (xref_layers_flatten)
            {
                // Runs after the case step. ToArray takes a snapshot of the layer table, which is
                // the list of layers walked by FlattenLayerStructure.
                FlattenLayerStructure(doc.Layers.ToArray());
            }

            // Apply prefix to layer structure
            if (xref_layers_prefix != null && xref_layers_prefix.Trim().Length > 0)
            {
                foreach (Rhino.DocObjects.Layer layer in doc.Layers)
                {
                    if (layer.IsDeleted || layer.IsReference)
                        continue;

                    // A layer is skipped when its full path or its name already starts with the
                    // prefix. With prefix ARC, layer WALLS becomes ARC_WALLS, while ARC_WALLS
                    // itself and any child of an ARC layer are left alone.
                    if (!layer.FullPath.StartsWith(xref_layers_prefix) && !layer.Name.StartsWith(xref_layers_prefix))
                    {
                        layer.Name = xref_layers_prefix + "_" + layer.Name;
                        layer.CommitChanges();
                    }
                }
                // Block definitions get the same prefix and underscore. Deleted and reference
                // definitions are skipped.
                foreach (Rhino.DocObjects.InstanceDefinition def in doc.InstanceDefinitions)
                {
                    if (def.IsDeleted || def.IsReference)
                        continue;

                    if (!def.Name.StartsWith(xref_layers_prefix))
                    {
                        // Modify renames the definition, keeps its description and runs quietly
                        // (false).
                        doc.InstanceDefinitions.Modify(def, xref_layers_prefix + "_" + def.Name, def.Description, false);
                    }
                }
            }

            // What you see is what you get on the XREF. Removed invisible layers.
            if (xref_layers_wysiwyg)
            {
                foreach (Rhino.DocObjects.Layer layer in doc.Layers)
                {
                    if (layer.IsDeleted || layer.IsReference)
                        continue;

                    // Only layers whose IsVisible is false are deleted, without prompts.
                    if (layer.IsVisible == false) { doc.Layers.Delete(layer, true); }
                }
            }

            // Find duplicates and delete them.
            // SelDups


            if (xref_objects_delete_duplicates)
            {
                // Runs Rhino's own commands with echo off: clear the selection, select duplicate
                // objects, then delete the selection.
                RhinoApp.RunScript("_SelNone _SelDup _Delete", false);
            }

            // This second purge pass runs after the renaming, hidden-layer and duplicate steps, so
            // layers emptied by those steps are removed too.
            if (xref_purge)
            {
                // Remove (empty) layers from the layer list.
                foreach (Rhino.DocObjects.Layer layer in doc.Layers)
                {
                    // Reference layers are kept even when they are empty.
                    if (layer.IsReference == false)
                    {
                        // A layer is deleted when FindByLayer returns no objects for it.
                        if (doc.Objects.FindByLayer(layer).Length == 0) { doc.Layers.Delete(layer, true); }
                    }
                }

                // Remove unused HatchPatterns.
                HashSet<int> usedHatchIndices = new HashSet<int>();
                // Collects the pattern index of each live, non-reference hatch; patterns outside
                // this set are treated as unused.
                foreach (var rhinoObject in doc.Objects.FindByObjectType(ObjectType.Hatch))
                {
                    var hatch = (HatchObject)rhinoObject;
                    if (hatch.IsDeleted == false && hatch.IsReference == false)
                    {
                        usedHatchIndices.Add(hatch.HatchGeometry.PatternIndex);
                    }
                }

                foreach (HatchPattern hatchPattern in doc.HatchPatterns)
                {
                    if (!usedHatchIndices.Contains(hatchPattern.Index))
                    {
                        // Patterns used by no hatch are deleted, including ones just imported from
                        // the template.
                        doc.HatchPatterns.Delete(hatchPattern, true);
                    }
                }

                // Remove unused linetypes.
                HashSet<int> usedLinetypeIndices = new HashSet<int>();
                // Collects the linetype index of each live, non-reference curve.
                foreach (var rhinoObject in doc.Objects.FindByObjectType(ObjectType.Curve))
                {
                    var curve = (CurveObject)rhinoObject;
                    if (curve.IsDeleted == false && curve.IsReference == false)
                    {
                        usedLinetypeIndices.Add(curve.Attributes.LinetypeIndex);
                    }
                }
                // Layer linetypes also count as used, so a linetype set only on a layer survives.
                // Objects set to take their linetype from the layer depend on it.
                foreach (Rhino.DocObjects.Layer layer in doc.Layers) { usedLinetypeIndices.Add(layer.LinetypeIndex); }

                foreach (Rhino.DocObjects.Linetype linetype in doc.Linetypes)
                {
                    if (!usedLinetypeIndices.Contains(linetype.Index))
                    {
                        // Any linetype found neither on a curve nor on a layer is deleted.
                        doc.Linetypes.Delete(linetype);
                    }
                }

                // Remove instance defintions that are not referenced.
                foreach (var instanceDefinition in doc.InstanceDefinitions)
                {
                    // A definition is deleted when GetReferences(0) returns no instances for it.
                    if (instanceDefinition.GetReferences(0).Length == 0)
                    {
                        doc.InstanceDefinitions.Delete(instanceDefinition);
                    }
                }
            }

            // Force a print color on all layers
            if (xref_override_layers_print_colour)
            {
                foreach (Rhino.DocObjects.Layer layer in doc.Layers)
                {
                    if (layer.IsDeleted || layer.IsReference)
                        continue;

                    // Every live, non-reference layer receives the same opaque colour built after
                    // the option loop.
                    layer.PlotColor = xref_layers_print_colour;
                    layer.CommitChanges();
                }
            }

            // Force the same print weight (0.18mm) on all layers
            if (xref_override_layers_print_line_weight)
            {
                foreach (Rhino.DocObjects.Layer layer in doc.Layers)
                {
                    if (layer.IsDeleted || layer.IsReference)
                        continue;

                    // Every live, non-reference layer is given plot weight 0.18.
                    layer.PlotWeight = 0.18;
                    layer.CommitChanges();
                }
            }


            // Redraw
            doc.Views.RedrawEnabled = true;
            return Result.Success;
        }
    }
}
