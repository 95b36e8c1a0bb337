/*
 * Helpers over a block definition: one merges the bounding boxes of its member geometry, the other
 * writes its user dictionary as user strings onto the objects that reference it and commits each
 * object.
 */
using System.Linq ;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;

namespace BELVOVEX.Utility.ExtensionMethods
{
    public static class InstanceDEfinition_ExtensionMethods
	{
        public static BoundingBox GetBoundingBox(this InstanceDefinition idef)
        {
            // Starting from the empty box, Union grows it to cover each member, so a definition
            // with no members returns the empty box.
            var BB = BoundingBox.Empty ;

            foreach ( var object_ in idef.GetObjects() )
            {
                BB.Union( object_.Geometry.GetBoundingBox( true ) ) ;
            }

            return BB ;
        }



        /// <summary>
        /// Transfer the user dictionary from an instance definition to all the instanced objects so that it is easier to extract by other parties.
        /// </summary>
        public static void CopyUserDictionaryToInstanceObjectsAttributes(this InstanceDefinition idef, bool replace )
        {
            foreach ( var instance in idef.GetReferences( 1 ) )
            {
                foreach ( var key in idef.UserDictionary.Keys )
                {
                    // An existing user string is overwritten only when replace is true; absent
                    // keys are always added, with each value converted by ToString.
                    if (instance.Attributes.GetUserString(key) != null )
                    {
                        if (replace)
                            instance.Attributes.SetUserString(key, idef.UserDictionary[key].ToString());
                        else
                        {
                            // do nothing
                        }
                    }
                    else
                        instance.Attributes.SetUserString( key, idef.UserDictionary[key].ToString() ) ;
                }                
                instance.CommitChanges();
            }
        }
	}
}
