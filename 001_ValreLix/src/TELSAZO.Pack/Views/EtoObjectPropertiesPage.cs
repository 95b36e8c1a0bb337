using Rhino;
using Rhino.DocObjects;
using Rhino.Render;
using Rhino.UI;
using System.Drawing;
using Rhino.DocObjects.Tables;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;

namespace TELSAZO.Pack.Views
{
    /// <summary>
    /// Properties pages can show in Rhino's Properties panel when an item is selected.
    /// </summary>
    class EtoObjectPropertiesPage : ObjectPropertiesPage
    {
        public override PropertyPageType PageType
        {
            get
            {
                return PropertyPageType.Object;

            }
        }

        // This override is optional.
        // The default is ALL objects.
        public override ObjectType SupportedTypes => ObjectType.InstanceReference | ObjectType.Detail;

        // This is the caption of the properties page.
        public override string EnglishPageTitle => "ValreLix Properties";

        WTObjectPropertiesPageControl m_page_control;

        //This is the icon that is displayed for the properties page.
        //sizeInPixels is 16 and 32
        public override Icon PageIcon(Size sizeInPixels)
        {
            return TELSAZO.Pack.Resources.ResourceManager.appicon_detail;
        }

        public override object PageControl
        {
            // Built on the first request and then reused, so every later selection refreshes the
            // same control instance through UpdatePage.
            get { return m_page_control ?? (m_page_control = new WTObjectPropertiesPageControl()); }
        }

        /// <summary>
        /// SupportedTypes already limits the page to instance references and details; this also
        /// hides it unless the current selection holds ValreLix objects.
        /// </summary>
        public override bool ShouldDisplay(ObjectPropertiesPageEventArgs e)
        {
            // This is the function that determines if the page
            // should be added to the Properties panel.

            if (e.Document.Objects.SelectionContainsValreLixObjects() == false)
                return false;

            return true;
        }

        /// <summary>
        /// Forwards to the cached control built by PageControl.
        /// </summary>
        public override void UpdatePage(ObjectPropertiesPageEventArgs e)
        {
            // This function is called when the page needs to be
            // updated and usually indicates something else has
            // changed in Rhino that you may need to reflect in the page.
            m_page_control.UpdatePage();
        }
    }
}
