using System;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
namespace BELVOVEX.Utility.ExtensionMethods
{
    public static class RhinoDoc_ExtensionMethods
    {
        public static string [] DEFAULT_STYLE_NAMES = new string[] {DEFAULT_VEG_TAG_STYLE_NAME , DEFAULT_VEG_LEADER_STYLE_NAME, DEFAULT_DATA_TABLE_STYLE_NAME, DEFAULT_TICK_STYLE_NAME} ;
        public const string DEFAULT_VEG_TAG_STYLE_NAME = "ES_VEG_TAG" ;
        public const string DEFAULT_VEG_LEADER_STYLE_NAME = "ES_VEG_LEADER" ;
        public const string DEFAULT_DATA_TABLE_STYLE_NAME = "ES_DATA_TABLE" ;
        public const string DEFAULT_TICK_STYLE_NAME =   "ES_TICK" ;

        private static readonly string instance_definition_suffix_key = "au.com.dalvarel.plugin.instance_definition_suffix" ;
        private static readonly string surface_file_path_key = "au.com.dalvarel.plugin.surface_file_path" ;

        public static string GetSurfaceFilePath( this RhinoDoc doc )
        {
            return doc.Strings.GetValue( surface_file_path_key ) ;
        }

        public static void SetSurfaceFilePath( this RhinoDoc doc, string value)
        {
            doc.Strings.SetString(surface_file_path_key, value) ;
        }

        public static string GetInstanceDefinitionSuffix( this RhinoDoc doc )
        {
            return doc.Strings.GetValue( instance_definition_suffix_key ) ;
        }

        public static void SetInstanceDefinitionSuffix( this RhinoDoc doc, string value)
        {
            doc.Strings.SetString(instance_definition_suffix_key, value) ;
        }


        public static Layer FindOrCreateLayer(this RhinoDoc doc, string name, System.Drawing.Color colour)
        {
            Layer layer = doc.Layers.FindName( name ) ;
            if ( layer == null )
            {
                layer = doc.Layers[doc.Layers.Add(name, colour)];
            }

            return layer ;
        }

        /// <summary>
        /// Generate required linetypes from the specified 3dm file if these are missing.
        /// </summary>
        public static void GenerateDefaultLinetypes( this RhinoDoc doc, Rhino.FileIO.File3dm template_file)
        {
            var linetypes = new string [] { "ES_SITE_BOUNDARY", "ES_MEMBRANE", "ES_STAGE_BOUNDARY", "ES_STRUCTURE_OVER", "ES_GUIDE", "ES_CREASE", "ES_EDGE", "ES_MOVEMENT" } ;
            var needsSettingUp = false ;
            
            // Can we find these linetypes.
            foreach ( var linetype_name in linetypes )
            {
                var lt = doc.Linetypes.FindName(linetype_name);
                if ( lt == null )
                {
                    needsSettingUp = true ;
                    break;
                }
            }

            // Yes, all styles already exists in the current document.
            if (!needsSettingUp)
                return ;

            foreach (var linetype_name in linetypes )
            {
                var lt = doc.Linetypes.FindName(linetype_name);
                if (lt == null)
                {
                    if (template_file != null)
                    {
                        Rhino.DocObjects.Linetype source_lt = template_file.AllLinetypes.FindName(linetype_name);
                        if (source_lt != null )
                        {
                            doc.Linetypes.Add(source_lt);
                            continue ;
                        }
                    }

                    // If we didnt have a template file or
                    // we didnt have a source lt, then make
                    // a plain one.
                    doc.Linetypes.Add(linetype_name, new double[] {}) ;
                }
            }            
        }


        /// <summary>
        /// Generate required dimension styles into the current rhino document from a file3dm if these are missing.
        /// </summary>
        public static void GenerateDefaultStyles(this RhinoDoc doc, Rhino.FileIO.File3dm template_file)
        {
            bool needsSettingUp = false ;
            
            foreach (var style_name in DEFAULT_STYLE_NAMES)
            {
                
                var rds = doc.DimStyles.FindName(style_name);

                // Does not have a version of the style in the doc.
                if (rds == null)
                {
                    needsSettingUp = true ; 
                    break ; // no point in continuing over the styles.
                }
            }

            // Yes, all styles already exists in the current document.
            if (!needsSettingUp)
                return ;

            // Needs to import predetermined profiles.
            try
            {
                template_file.ImportDimensionStyle(doc, DEFAULT_STYLE_NAMES, false ) ;
            }
            catch (Exception ex)
            {
                // Eat it.
                RhinoApp.WriteLine( ex.Message ) ;
            }
        }
    }
}
