/*
 * Finds or builds scalebar block definitions for a drawing ratio. FindScaleBar first reuses a
 * document definition tagged as a scalebar whose stored scale matches the ratio within the model
 * tolerance. Failing that, it imports a matching template from the 3dm archive, and only then does
 * it call GenerateScaleBar. GenerateScaleBar names the new definition, takes its curves, hatches
 * and text from GenerateScaleBarGeometry, and tags it with the ratio, unit system and scalebar
 * category so that later lookups can reuse it. GenerateScaleBarGeometry gets a unit policy and
 * label formatter from CreatePolicy and its stop distances from ComputeScaleStops.
 */
using TELSAZO.Common.RhinoTables;
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Pack.Language;
using TELSAZO.Pack.Scalebar;
using Rhino;
using Rhino.Collections;
using Rhino.FileIO;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELSAZO.Pack.Extensions
{
    internal static class InstanceDefinitionScalebar
    {
        /// <summary>
        /// Encodes every sizing input into the name, for example
        /// "SB_{style}_{units}_1:100_W50_S4_F2.5_H3" for ratio 100, width 50, 4 stops, text 2.5 and
        /// bar 3, before applying the document's definition name prefix. Enums appear by their
        /// names, and numbers are formatted with the current culture.
        /// </summary>
        private static string PreferredScalebarInstanceDefinitionName(
            UnitSystem modelUnits,
            double targetPaperWidth,
            int targetStops,
            double textHeightPaper,
            double barHeightPaper,
            ScalebarStyle scalebarStyle,
            string definitionNamePrefix,
            double ratio)
        {
            return ($"{definitionNamePrefix}_{scalebarStyle}_{modelUnits}_1:{ratio}_W{targetPaperWidth}_S{targetStops}_F{textHeightPaper}_H{barHeightPaper}")
                .ApplyAlphaPrefix(
                    ValreLixPlugIn.Instance.DocumentSettings.GetInstanceDefinitionNamePrefix(),
                    '_'
                );
        }

        internal static InstanceDefinition FindScaleBar(
            this InstanceDefinitionTable table,
            File3dm archive,

            UnitSystem modelUnits,
            double ratio,
            double modelToPaperScale,
            double targetPaperWidth,

            int targetStops,
            string paperSizeName,

            double textHeightPaper,
            double barHeightPaper,
            ScalebarStyle scalebarStyle,
            string definitionNamePrefix)
        {

            // Steps run from cheapest to most costly: reuse a document definition, then import an
            // archive template, then generate new geometry. The first step that succeeds returns.
            var doc = table.Document;

            // Reuse an existing scalebar definition with a matching scale
            foreach (InstanceDefinition existingDefinition in table.FindTemplateObjectCategory(TemplateObjectCategory.Scalebar))
            {
                // Candidates come in name order from FindTemplateObjectCategory, so the first
                // definition within tolerance wins. For example, with a tolerance of 0.001, a
                // stored scale of 100.0005 matches ratio 100.
                if (Math.Abs(existingDefinition.GetScale() - ratio) < doc.ModelAbsoluteTolerance)
                    return existingDefinition;
            }

            string definitionName = PreferredScalebarInstanceDefinitionName(
                modelUnits,
                targetPaperWidth,
                targetStops,
                textHeightPaper,
                barHeightPaper,
                scalebarStyle,
                definitionNamePrefix,
                ratio
            );

            InstanceDefinition definition = null;

            // Load all existing templates
            InstanceDefinitionGeometry[] templates = archive.GetScalebarInstanceDefinitions();

            UnitSystem archivePageUnitSystem = archive.Settings.PageUnitSystem;
            UnitSystem archiveModelUnitSystem = archive.Settings.ModelUnitSystem;
            UnitSystem docPageUnitSystem = doc.PageUnitSystem;
            UnitSystem docModelUnitSystem = doc.ModelUnitSystem;

            // Template scales were stored in archive units, so they are rescaled by the
            // page-to-model unit change. For example, with mm pages in both files, an archive
            // model in mm and a document model in m, the page factor is 1, the model factor is
            // 0.001, and unitScaleFactor is 1000.
            double pageScaleFactor = RhinoMath.UnitScale(archivePageUnitSystem, docPageUnitSystem);
            double modelScaleFactor = RhinoMath.UnitScale(archiveModelUnitSystem, docModelUnitSystem);
            // A zero model factor falls back to 1 so that the division cannot produce infinity.
            double unitScaleFactor = modelScaleFactor == 0.0 ? 1.0 : pageScaleFactor / modelScaleFactor;

            // Attempt to find a suitable template
            foreach (var template in templates)
            {
                // With the factor of 1000 from the example above, a template scale of 0.1 matches
                // a ratio of 100.
                if (Math.Abs(template.UserDictionary.GetScale() * unitScaleFactor - ratio) < doc.ModelAbsoluteTolerance)
                {
                    // The preferred name is only a starting point; if it is taken, an unused
                    // variant is chosen before the imported definition is renamed.
                    if (doc.InstanceDefinitions.Find(definitionName) != null)
                        definitionName = doc.InstanceDefinitions.GetUnusedInstanceDefinitionName(definitionName);

                    // Use the template
                    definition = doc.InstanceDefinitions.ImportFromArchive(archive, template.Id, true);

                    doc.InstanceDefinitions.Modify(definition.Index, definitionName, Strings.GeneratedObjectWarning, true);

                    // The scale is rewritten only when the imported value still differs from the
                    // ratio by more than the tolerance, because the unit conversion may leave the
                    // stored value off.
                    if (Math.Abs(definition.GetScale() - ratio) > doc.ModelAbsoluteTolerance)
                        definition.SetScale(ratio);

                    definition.TrySetUnitSystem(doc.ModelUnitSystem);

                    // Return the definition.
                    return definition;
                }
            }

            // Steal the default scalebar attributes
            ArchivableDictionary documentSettings = ValreLixPlugIn.Instance.DocumentSettings;
            // All three attribute sets sit on the titleblock layer, which is located or created
            // from the archive using the layer id in the document settings.
            Layer titleblockLayer = doc.Layers.FindOrCreateArchiveLayer(archive, documentSettings.GetTitleblockLayerId());
            // Linework, hatch and label each get their own ObjectAttributes instance, even though
            // the values are identical, so that each geometry kind can be given its own
            // attributes.
            ObjectAttributes attributesLinework = new ObjectAttributes()
            {
                LayerIndex = titleblockLayer.Index,
                DisplayOrder = 1 // Force it to the front.
            };
            ObjectAttributes attributesHatch = new ObjectAttributes()
            {
                LayerIndex = titleblockLayer.Index,
                DisplayOrder = 1 // Force it to the front.
            };
            ObjectAttributes attributesLabel = new ObjectAttributes()
            {
                LayerIndex = titleblockLayer.Index,
                DisplayOrder = 1 // Force it to the front.
            };
            // No match was found, generate a new scalebar definition.
            definition = doc.InstanceDefinitions.GenerateScaleBar(
                modelUnits,
                targetPaperWidth,
                targetStops,
                ratio,
                modelToPaperScale,
                scalebarStyle,
                ScalebarStopDistribution.Exponential,
                paperSizeName,
                textHeightPaper,
                barHeightPaper,
                attributesLinework,
                attributesHatch,
                attributesLabel,
                definitionNamePrefix);

            // Return the scale bar.
            return definition;
        }

        /// <summary>
        /// Creates the definition at the world origin and then tags it. Without SetScale and
        /// SetTemplateObjectCategory, FindScaleBar would never find it again and would generate a
        /// duplicate on every call.
        /// </summary>
        internal static InstanceDefinition GenerateScaleBar(this InstanceDefinitionTable table,
            UnitSystem modelUnits,
            double targetPaperWidth,
            int targetStops,
            double ratio,
            double modelToPaperScale,

            ScalebarStyle scalebarStyle,
            ScalebarStopDistribution distribution,
            string paperSizeName,

            double textHeightPaper,
            double barHeightPaper,
            ObjectAttributes attributesLinework,
            ObjectAttributes attributesHatch,
            ObjectAttributes attributesLabel,
            string definitionNamePrefix)
        {
            RhinoDoc doc = table.Document;

            string preferredName = PreferredScalebarInstanceDefinitionName(
                modelUnits,
                targetPaperWidth,
                targetStops,
                textHeightPaper,
                barHeightPaper,
                scalebarStyle,
                definitionNamePrefix,
                ratio);

            // Keeps the preferred name when it is free; otherwise Rhino supplies an unused
            // variant, so Add does not collide with an existing name.
            string definitionName = preferredName;
            if (doc.InstanceDefinitions.Find(preferredName) != null)
                definitionName = doc.InstanceDefinitions.GetUnusedInstanceDefinitionName(preferredName);

            var scalebarGeometry = table.GenerateScaleBarGeometry(
                modelUnits,
                ratio,
                targetPaperWidth,
                targetStops,
                modelToPaperScale,
                scalebarStyle,
                distribution,
                paperSizeName,
                attributesLinework,
                attributesHatch,
                attributesLabel,
                textHeightPaper,
                barHeightPaper);

            // The geometry and attribute lists are parallel, with entry k of each belonging
            // together, which is why GenerateScaleBarGeometry adds to both in lockstep.
            int index = doc.InstanceDefinitions.Add(
                definitionName,
                Strings.GeneratedObjectWarning,
                Point3d.Origin,
                scalebarGeometry.Geometry,
                scalebarGeometry.Attributes
            );

            // Add returns the new table index, which is used here to fetch the live definition
            // that the tags are written to.
            InstanceDefinition definition = doc.InstanceDefinitions[index];
            definition.TrySetUnitSystem(doc.ModelUnitSystem);
            definition.SetScale(ratio);
            definition.SetTemplateObjectCategory(TemplateObjectCategory.Scalebar);

            return definition;
        }

        /// <summary>
        /// Lays out the bar on the XY plane in paper units with the zero stop at the origin. Tick
        /// x-coordinates are stop distances multiplied by displayScale, the overall title label
        /// hangs below the origin, and the stop labels sit above the bar. The method returns
        /// parallel geometry and attribute lists.
        /// </summary>
        internal static (List<GeometryBase> Geometry, List<ObjectAttributes> Attributes) GenerateScaleBarGeometry(this InstanceDefinitionTable table,
            UnitSystem modelUnits,

            double paperToModelRatio,
            double targetPaperWidth,
            int targetStops,
            double modelToPaperScale,

            ScalebarStyle scalebarStyle,
            ScalebarStopDistribution distribution,
            string paperSizeName,

            ObjectAttributes attributesLinework,
            ObjectAttributes attributesHatch,
            ObjectAttributes attributesLabel,
            double textHeightPaper,
            double barHeightPaper)
        {
            // The caption is built from the inverse of the ratio, so ratio 100 passes 0.01.
            string label = ScalebarHelpers.BuildScaleLabel(modelUnits, table.Document.PageUnitSystem, (1.0 / paperToModelRatio), paperSizeName);

            // The reduced height (0.8333 of the paper text height) is used only as a vertical
            // spacing offset; the text entities themselves use textHeightPaper.
            double textHeight = textHeightPaper * 0.8333;

            // Imperial models are measured in inches; metric models keep their own units.
            UnitSystem targetUnits = ScalebarHelpers.IsImperialUnit(modelUnits) ? UnitSystem.Inches : modelUnits;

            // unitScale converts model units to target units, for example 12 for feet to inches. A
            // non-positive result falls back to 1 so the division below stays finite.
            double unitScale = RhinoMath.UnitScale(modelUnits, targetUnits);
            if (unitScale <= 0.0)
                unitScale = 1.0;

            // Dividing by unitScale makes displayScale map target units to paper length. A
            // non-positive value is forced to 1 for the same reason.
            double displayScale = modelToPaperScale / unitScale;
            if (displayScale <= 0.0)
                displayScale = 1.0;

            ScalebarRenderOptions opt = new ScalebarRenderOptions
            {
                TargetUnits = targetUnits,
                UnitMode = ScalebarUnitMode.Auto,
                OnlyLastLabelHasSuffix = true
            };

            var (unitsPolicy, labelFormatter) = CreatePolicy(opt);

            // Compute parameter settings
            double targetWidthUnits = targetPaperWidth / displayScale;
            double unitsPerPaper = 1.0 / displayScale;

            // ComputeScaleStops returns 0 followed by distances that may be descending; sorting
            // puts them in increasing order so that consecutive pairs bound the hatched segments.
            double[] stops = ComputeScaleStops(unitsPolicy.ComputeBestFit(targetWidthUnits, unitsPerPaper, targetUnits), targetStops, distribution);
            Array.Sort(stops);

            // Display units are chosen once for the whole bar. Individual labels can still be
            // promoted to larger metric units further down.
            UnitSystem displayUnits = unitsPolicy.ComputeDisplayUnits(unitsPerPaper, targetUnits, opt);

            List<GeometryBase> geometry = new List<GeometryBase>();
            List<ObjectAttributes> attributes = new List<ObjectAttributes>();

            // The bar runs from -barHalfHeight to +barHalfHeight, centered on y = 0.
            double barHalfHeight = barHeightPaper * 0.5;
            Point3d workingPoint = new Point3d(0, 0, 0);
            Plane measurementPlane = Plane.WorldXY;
            // The title label is top-aligned on a plane shifted down by the spacing offset, so it
            // sits below the origin.
            measurementPlane.Translate(new Vector3d(workingPoint.X, workingPoint.Y - textHeight, 0));

            geometry.Add(
                new TextEntity()
                {
                    PlainText = label,
                    Plane = measurementPlane,
                    TextHorizontalAlignment = TextHorizontalAlignment.Left,
                    TextVerticalAlignment = TextVerticalAlignment.Top,
                    TextHeight = textHeightPaper
                }
            );
            attributes.Add(attributesLabel);

            // Each stop gets a tick line and a value label. Every stop except the last also gets a
            // hatch reaching to the next stop, so N stops produce N-1 hatches.
            for (int i = 0; i < stops.Length; i++)
            {
                workingPoint.X = stops[i] * displayScale;
                bool lastItem = i == (stops.Length - 1);
                if (!lastItem)
                {
                    double nextActualCoord = stops[i + 1] * displayScale; // next actual measurement

                    // Even segments fill the upper half of the bar (0 to +barHalfHeight) and odd
                    // segments the lower half, so the fills alternate. A null hatch is skipped
                    // along with its attributes, which keeps the two lists aligned.
                    var hatch = Hatch.Create(Plane.WorldXY, new Rectangle3d(Plane.WorldXY, new Point3d(workingPoint.X, i % 2 == 0 ? barHalfHeight : 0, 0), new Point3d(nextActualCoord, i % 2 == 0 ? 0 : -barHalfHeight, 0)).ToNurbsCurve(), Enumerable.Empty<Curve>(), 0, 0, 1);
                    if (hatch != null)
                    {
                        geometry.Add(hatch);
                        attributes.Add(attributesHatch);
                    }
                }

                // Each tick is a vertical line spanning the full bar height at the stop's paper
                // x-coordinate.
                geometry.Add(new PolylineCurve(new List<Point3d>() { new Point3d(workingPoint.X, -barHalfHeight, 0), new Point3d(workingPoint.X, barHalfHeight, 0) }));
                attributes.Add(attributesLinework);

                Plane reportingPlane = Plane.WorldXY;
                // Stop labels are bottom-aligned and centered on the tick, one spacing offset
                // above the top edge of the bar.
                reportingPlane.Translate(new Vector3d(workingPoint.X, workingPoint.Y + barHalfHeight + textHeight, 0));

                // Compute text below
                double displayValueUnits = unitsPolicy.ToDisplayValue(stops[i], targetUnits, displayUnits);
                UnitSystem displayUnitsForLabel = displayUnits;
                double labelDisplayValue = displayValueUnits;
                // Metric promotion runs in sequence: 2500 mm becomes 2.5 m, and 1500000 mm becomes
                // 1500 m and then 1.5 km. Imperial values are left unchanged.
                if (!ScalebarHelpers.IsImperialUnit(targetUnits))
                {
                    if (displayUnitsForLabel == UnitSystem.Millimeters && labelDisplayValue >= 1000.0)
                    {
                        labelDisplayValue /= 1000.0;
                        displayUnitsForLabel = UnitSystem.Meters;
                    }
                    if (displayUnitsForLabel == UnitSystem.Meters && labelDisplayValue >= 1000.0)
                    {
                        labelDisplayValue /= 1000.0;
                        displayUnitsForLabel = UnitSystem.Kilometers;
                    }
                }

                // Because OnlyLastLabelHasSuffix is set, only the final stop shows its unit
                // suffix, for example "0, 1.25, 2.5, 5, 10 m".
                string labelString = !opt.OnlyLastLabelHasSuffix || lastItem ? labelFormatter.FormatValueWithSuffix(labelDisplayValue, displayUnitsForLabel) : labelFormatter.FormatValue(labelDisplayValue, displayUnitsForLabel);

                geometry.Add(
                    new TextEntity()
                    {
                        PlainText = labelString,
                        Plane = reportingPlane,
                        TextHorizontalAlignment = TextHorizontalAlignment.Center,
                        TextVerticalAlignment = TextVerticalAlignment.Bottom,
                        TextHeight = textHeightPaper
                    }
                );
                attributes.Add(attributesLabel);
            }

            return (geometry, attributes);
        }

        /// <summary>
        /// Explicit Imperial or Metric modes pick their own policy and formatter. Auto chooses by
        /// whether the target unit is imperial. Any other mode throws.
        /// </summary>
        private static (IScalebarUnitsPolicy, IScalebarLabelFormatter) CreatePolicy(ScalebarRenderOptions opt)
        {
            switch (opt.UnitMode)
            {
                case ScalebarUnitMode.Imperial:
                    return (new ImperialUnitsPolicy(), new ImperialLabelFormatter());
                case ScalebarUnitMode.Metric:
                    return (new MetricUnitsPolicy(), new MetricLabelFormatter());
                case ScalebarUnitMode.Auto:
                    return ScalebarHelpers.IsImperialUnit(opt.TargetUnits)
                        ? (new ImperialUnitsPolicy(), new ImperialLabelFormatter())
                        : (new MetricUnitsPolicy(), new MetricLabelFormatter());
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns targetStops + 1 values starting at 0. With fit 10 and 4 stops, Exponential gives
        /// 0, 10, 5, 2.5, 1.25, while the other distribution gives 0, 2.5, 5, 7.5, 10. targetStops
        /// must be at least zero; with zero stops the result is just the single value 0.
        /// </summary>
        private static double[] ComputeScaleStops(double fit, int targetStops, ScalebarStopDistribution distribution)
        {
            double[] stops = new double[targetStops + 1];
            stops[0] = 0.0;

            for (int i = 1; i <= targetStops; i++)
            {
                // Exponential halves the distance at each step, so the values come out in
                // descending order and rely on the caller's sort.
                if (distribution == ScalebarStopDistribution.Exponential)
                    stops[i] = fit * Math.Pow(0.5, i - 1);
                else
                    stops[i] = fit * i / targetStops;
            }

            return stops;
        }
    }
}
