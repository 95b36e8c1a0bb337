/*
 * Copies named dimension styles from an opened 3dm file into a Rhino document;
 * GenerateDefaultStyles calls it with the fixed default names and overwrite off. The single-name
 * overload wraps its name in an array and delegates to the array overload, which looks up each
 * name in both the document and the file.
 */
using Rhino;
using Rhino.FileIO;
using Rhino.Runtime ;
using Rhino.DocObjects;

namespace BELVOVEX.Utility.ExtensionMethods
{
    public static class File3dm_ExtensionMethods
	{
        public static bool ImportDimensionStyle(this File3dm file, RhinoDoc doc, string style_name, bool overwrite)
        {
            return file.ImportDimensionStyle(doc, new string[] { style_name }, overwrite) ;
        }


        /// <summary>
        /// From the given  3dm file to the specified rhino document, import the named dimension styles.
        /// </summary>
        public static bool ImportDimensionStyle(this File3dm file, RhinoDoc doc, string [] style_names, bool overwrite)
        {
            if (file == null)
                return false ;

            // Only a name missing from the file clears this flag; a style already in the document
            // and left as is because overwrite is false still counts as success.
            var overallsuccess = true ;
            foreach ( var name in style_names )
            {
                var DocumentStyle = doc.DimStyles.FindName( name ) ;
                var source = file.AllDimStyles.FindName( name ) ;
                
                // We dont have the source
                if ( source == null )
                {
                    // Skipping goes on to the remaining names, so three names with one absent from
                    // the file import two and return false.
                    overallsuccess = false ;
                    continue;
                }

                if (DocumentStyle == null)
                {
                    doc.DimStyles.Add(source, false);
                }
                else 
                {
                    // overwrite rather than add.
                    if (overwrite)
                    {
                        doc.DimStyles.Modify(source, DocumentStyle.Index, true);
                    }
                    else 
                    {
                        // do nothing...
                    }
                }
            }

            return overallsuccess ;
        }
	}
}
