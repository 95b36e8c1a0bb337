/*
 * Renumbers every page view from zero in page-name order, comparing names ordinally and ignoring
 * case.
 */
using System;
using System.Linq;
using Rhino.DocObjects.Tables;

namespace TELSAZO.Pack.Extensions
{
    internal static class ViewTable_Extensions
    {
        /// <summary>Renumbers the layouts in the order of their page names.</summary>
        public static void SortPageViewsByName(this ViewTable views)
        {
            RhinoPageView[] pages = views.GetPageViews().OrderBy(p => p.PageName, StringComparer.OrdinalIgnoreCase).ToArray();

            // Names "b" and "A" give A number 0 and b number 1.
            for (int i = 0; i < pages.Length; i++)
                pages[i].PageNumber = i;
        }
    }
}
