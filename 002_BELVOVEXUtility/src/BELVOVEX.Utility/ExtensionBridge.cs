/*
 * Exposes the document-setup extension methods as plain static calls, each passing the document
 * and template file on to add missing dimension styles or linetypes.
 */
using Rhino ;
using BELVOVEX.Utility.ExtensionMethods;

namespace BELVOVEX.Utility
{
    public static class ExtensionBridge
    {
        public static void InitialiseRequiredStyles(RhinoDoc doc, Rhino.FileIO.File3dm template_file)
        {
            doc.GenerateDefaultStyles(template_file) ;
        }


        public static void InitialiseReqiredLineTypes (RhinoDoc doc, Rhino.FileIO.File3dm template_file)
        {
            doc.GenerateDefaultLinetypes(template_file) ;
        }


    }
}
