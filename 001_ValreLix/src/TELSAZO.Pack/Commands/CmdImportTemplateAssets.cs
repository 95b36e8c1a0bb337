/*
 * Imports materials, layers, hatch patterns, annotation styles and linetypes from the template
 * into the document, either all five kinds or one chosen kind, optionally narrowed by a filter
 * expression. In scripted runs the kind and filter are read from command-line options before
 * anything is imported; interactive runs skip the prompts and import everything unfiltered. When a
 * template is attached, the source is the plug-in's cached template archive. Otherwise it is the
 * template file named in the document settings, or in the plug-in settings when the document has
 * none, read from disk for this run only. Redraw is switched off during the import and switched
 * back on afterwards, including in RunCommand's exception handler.
 */
namespace TELSAZO.Pack.Commands
{
    using System;
    using System.IO;
    using System.Linq;
    using Eto.Forms;
    using Rhino;
    using Rhino.DocObjects;
    using Rhino.FileIO;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;
    using Rhino.UI;
    using TELSAZO.Pack.Extensions;
    using TELSAZO.Pack.Language;
    using TELSAZO.Pack.UI;


    public class CmdImportTemplateAssets : Rhino.Commands.Command
    {
        private static CmdImportTemplateAssets _instance;

        public CmdImportTemplateAssets()
        {
            _instance = this;
        }

        public static CmdImportTemplateAssets Instance
        {
            get { return _instance; }
        }

        #region Rhino Command Methods

        public override string EnglishName
        {
            get
            {
                return "DLPKImportTemplateAssets";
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
                // CommandLogic disables redraw before importing, so an exception thrown mid-import
                // would leave it off. Re-enabling it here keeps the viewports from staying frozen
                // after a failure.
                doc.Views.RedrawEnabled = true;
                EtoSupport.Show(doc, ex);
                return Rhino.Commands.Result.Failure;
            }
        }
        #endregion

        protected Rhino.Commands.Result CommandLogic(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // These defaults are used as is outside scripted mode: every asset kind, with a null
            // filter passed to each ImportFromArchive call.
            var importTemplateMode = ImportTemplateMode.All;
            string filter = null;
            // Only scripted runs prompt. The loop keeps asking until the get returns something
            // other than Option or Cancel, such as Enter, so several options can be changed in one
            // run.
            if (mode == Rhino.Commands.RunMode.Scripted)
            {
                while (true)
                {
                    // A new GetOption is built on each pass, so the option list is rebuilt with
                    // the values chosen so far shown beside their names.
                    var optionGetter = new GetOption();
                    optionGetter.ClearCommandOptions();
                    optionGetter.SetCommandPrompt(Strings.ImportTemplateAssetsPrompt);
                    optionGetter.AcceptString(false);
                    // Accepting nothing lets Enter end the loop with the current choices instead
                    // of being treated as a failed get.
                    optionGetter.AcceptNothing(true);

                    var importTemplateIndex = optionGetter.AddOptionEnumList(Strings.ImportTemplateMode, importTemplateMode);
                    var filterExpressionIndex = optionGetter.AddOption(Strings.FilterExpression, filter);

                    var getResult = optionGetter.Get();

                    // Cancel ends the command before anything is imported.
                    if (getResult == GetResult.Cancel)
                        return Rhino.Commands.Result.Cancel;

                    if (getResult != GetResult.Option)
                        break;

                    var option = optionGetter.Option();
                    if (option != null)
                    {
                        // Each handled option continues the loop so the prompt appears again. An
                        // option that matches neither index also falls through to the next pass.
                        if (option.Index == importTemplateIndex)
                        {
                            importTemplateMode = optionGetter.GetSelectedEnumValue<ImportTemplateMode>();
                            continue;
                        }
                        if (option.Index == filterExpressionIndex)
                        {
                            var filterGetter = new GetString();
                            filterGetter.SetCommandPrompt(Strings.FilterExpression);
                            // Only a literal string result replaces the filter. Any other outcome
                            // of the sub-prompt keeps the previous value, which may still be null.
                            if (filterGetter.GetLiteralString() == GetResult.String)
                                filter = filterGetter.StringResult();
                            continue;
                        }

                    }
                }
            }


            // When a template is attached, its cached archive is used directly and no file is read
            // here.
            if (ValreLixPlugIn.Instance.TemplateIsAttached)
            {
                doc.Views.RedrawEnabled = false;
                var archive = ValreLixPlugIn.Instance.TemplateFileCache;

                switch (importTemplateMode)
                {
                    // For All, the import order is materials, layers, hatch patterns, annotation
                    // styles, then linetypes; each call gets the same filter.
                    case ImportTemplateMode.All:
                        doc.Materials.ImportFromArchive(archive, filter);
                        doc.Layers.ImportFromArchive(archive, filter);
                        doc.HatchPatterns.ImportFromArchive(archive, filter);
                        doc.DimStyles.ImportFromArchive(archive, filter);
                        doc.Linetypes.ImportFromArchive(archive, filter);
                        break;
                    case ImportTemplateMode.Layers:
                        doc.Layers.ImportFromArchive(archive, filter);
                        break;
                    case ImportTemplateMode.Hatches:
                        doc.HatchPatterns.ImportFromArchive(archive, filter);
                        break;
                    case ImportTemplateMode.AnnotationStyles:
                        doc.DimStyles.ImportFromArchive(archive, filter);
                        break;
                    case ImportTemplateMode.LineTypes:
                        doc.Linetypes.ImportFromArchive(archive, filter);
                        break;
                    case ImportTemplateMode.Materials:
                        doc.Materials.ImportFromArchive(archive, filter);
                        break;
                }

                doc.Views.RedrawEnabled = true;
            }
            else // Import the template objects from file
            {
                // The document's own template path takes precedence; the plug-in-wide setting is
                // used only when the document setting returns null.
                string templateFile = ValreLixPlugIn.Instance.DocumentSettings.GetTemplateFilePath();
                if (templateFile == null)
                    templateFile = ValreLixPlugIn.Instance.Settings.GetTemplateFilePath();

                // The path is echoed before the existence check, so the name of a missing file
                // still appears in the output.
                Rhino.RhinoApp.WriteLine(Strings.Template + ":" + templateFile );
                // File.Exists returns false for both a null and a missing path, so both cases fail
                // with the load error. The ?? keeps a null resource string from being printed.
                if (false == File.Exists(templateFile))
                {
                    Rhino.RhinoApp.WriteLine(Strings.ErrorLoadingTemplate ?? "");
                    return Rhino.Commands.Result.Failure;
                }

                // File3dm.Read returns null when the file cannot be read. The using block disposes
                // this archive after the import, whereas the cached archive above is not disposed
                // here.
                using (var archive = File3dm.Read(templateFile))
                {
                    if (null == archive)
                    {
                        Rhino.RhinoApp.WriteLine(Strings.ErrorLoadingTemplate ?? "");
                        return Rhino.Commands.Result.Failure;
                    }

                    doc.Views.RedrawEnabled = false;
                    switch (importTemplateMode)
                    {
                        case ImportTemplateMode.All:
                            doc.Materials.ImportFromArchive(archive, filter);
                            doc.Layers.ImportFromArchive(archive, filter);
                            doc.HatchPatterns.ImportFromArchive(archive, filter);
                            doc.DimStyles.ImportFromArchive(archive, filter);
                            doc.Linetypes.ImportFromArchive(archive, filter);
                            break;
                        case ImportTemplateMode.Layers:
                            doc.Layers.ImportFromArchive(archive, filter);
                            break;
                        case ImportTemplateMode.Hatches:
                            doc.HatchPatterns.ImportFromArchive(archive, filter);
                            break;
                        case ImportTemplateMode.AnnotationStyles:
                            doc.DimStyles.ImportFromArchive(archive, filter);
                            break;
                        case ImportTemplateMode.LineTypes:
                            doc.Linetypes.ImportFromArchive(archive, filter);
                            break;
                        case ImportTemplateMode.Materials:
                            doc.Materials.ImportFromArchive(archive, filter);
                            break;
                    }

                    doc.Views.RedrawEnabled = true;
                }
            }
            return Rhino.Commands.Result.Success;
        }
    }
}
