/*
 * Loads files embedded in this assembly as manifest resources and hands them out as raw bytes,
 * text, System.Drawing images and icons, or Eto images and icons. Every public property calls a
 * private helper that builds the full resource name by putting "TELSAZO.Pack.Resources." in front
 * of a file name. For example, "appicon.ico" becomes "TELSAZO.Pack.Resources.appicon.ico". Nothing
 * is cached, so each property read opens the resource again and returns a new object.
 */
using Eto.Drawing;
using Rhino.UI;
using System.IO;
using System.Reflection;
using System.Resources;

namespace TELSAZO.Pack.Resources
{
    internal static class ResourceManager
    {
        /// <summary>
        /// Returns the complete bytes of an embedded .3dm template file. The full manifest name is
        /// written out in the property itself instead of using a helper.
        /// </summary>
        internal static byte[] default_template_metric
        {
            get
            {
                string manifestResourceName = "TELSAZO.Pack.Resources.default_r8_template_metric.3dm";
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestResourceName))
                {
                    // The buffer is sized from the stream's Length, so it has exactly one byte per
                    // byte of the resource.
                    byte[] file = new byte[stream.Length];
                    stream.Read(file, 0, file.Length);
                    return file;
                }
            }
        }

        /// <summary>
        /// Works the same way as default_template_metric, only with the imperial template.
        /// </summary>
        internal static byte[] default_template_imperial
        {
            get
            {
                string manifestResourceName = "TELSAZO.Pack.Resources.default_r8_template_imperial.3dm";
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestResourceName))
                {
                    byte[] file = new byte[stream.Length];
                    stream.Read(file, 0, file.Length);
                    return file;
                }
            }
        }

        /// <summary>
        /// Loaded as an Eto Bitmap through LoadAssemblyResourceEtoImage, for use in Eto UI.
        /// </summary>
        internal static Eto.Drawing.Image panel_banner
        {
            get => LoadAssemblyResourceEtoImage("panel-banner.png");
        }

        internal static Image panel_logo
        {
            get => LoadAssemblyResourceEtoImage("plugin-logo-256x256_no_background.png");
        }

        /// <summary>
        /// Returns a System.Drawing.Icon, for APIs that need a Windows Forms icon instead of an Eto
        /// one.
        /// </summary>
        internal static System.Drawing.Icon appicon
        {
            get => LoadAssemblyResourceIcon("appicon.ico");             
        }

        /// <summary>
        /// Loads the same appicon.ico as appicon, then converts it to an Eto icon with Rhino.UI's
        /// ToEto extension.
        /// </summary>
        internal static Eto.Drawing.Icon appicon_eto
        {
            // appicon, 48x48, 32bit, all effects
            get => LoadAssemblyResourceIcon("appicon.ico").ToEto();
        }

        internal static System.Drawing.Icon appicon_detail
        {
            // appicon_detail, 160x160, 32bit, large
            get => LoadAssemblyResourceIcon("appicon_detail.ico");
        }

        /// <summary>
        /// Each icons_* property goes through LoadAssemblyResourceImageIcon, which returns an Eto
        /// Icon. An Eto Icon is an Eto Image, so these Image-typed properties can return it
        /// directly.
        /// </summary>
        internal static Eto.Drawing.Image icons_24x24_refresh
        {
            // icons_24x24_refresh, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_refresh.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_folderChoose
        {
            // icons_24x24_folderChoose, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_folderChoose.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_folderOpen
        {
            // icons_24x24_folderOpen, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_folderOpen.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_refresh_disabled
        {
            // icons_24x24_refresh_disabled, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_refresh_disabled.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_pdfAdd
        {
            // icons_24x24_pdfAdd, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_pdfAdd.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_pdfAdd_disabled
        {
            // icons_24x24_pdfAdd_disabled, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_pdfAdd_disabled.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_pdfDuplicate
        {
            // icons_24x24_pdfDuplicate, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_pdfDuplicate.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_pdfDuplicate_disabled
        {
            // icons_24x24_pdfDuplicate_disabled, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_pdfDuplicate_disabled.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_pdfExport
        {
            // icons_24x24_pdfExport, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_pdfExport.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_pdfExport_disabled
        {
            // icons_24x24_pdfExport_disabled, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_pdfExport_disabled.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_pdfSort
        {
            // icons_24x24_pdfSort, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_pdfSort.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_pdfSort_disabled
        {
            // icons_24x24_pdfSort_disabled, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_pdfSort_disabled.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_pdfKeyplan
        {
            // icons_24x24_pdfKeyplan, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_pdfKeyplan.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_pdfKeyplan_disabled
        {
            // icons_24x24_pdfKeyplan_disabled, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_pdfKeyplan_disabled.png", new Size(24, 24));
        }
        internal static Eto.Drawing.Image icons_24x24_detail_panel
        {
            // icons_24x24_detail_panel, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_detail_panel.png", new Size (24,24) );
        }

        /// <summary>
        /// Works like the 24x24 icon properties, with a different embedded PNG.
        /// </summary>
        internal static Eto.Drawing.Image icons_54x54_panel_logo
        {
            get => LoadAssemblyResourceImageIcon("plugin-banner-logo-54x54.png", new Size(54, 54) );
        }

        internal static Eto.Drawing.Image icons_24x24_detail_panel_disabled
        {
            // icons_24x24_detail_panel_disabled, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_24x24_detail_panel_disabled.png", new Size(24, 24));
        }

        internal static Eto.Drawing.Image icons_64x64_detail_panel
        {
            // icons_64x64_detail_panel, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_64x64_detail_panel.png", new Size(64, 64));
        }

        internal static Eto.Drawing.Image icons_64x64_detail_panel_disabled
        {
            // icons_64x64_detail_panel_disabled, 32bit, windows
            get => LoadAssemblyResourceImageIcon("icons_64x64_detail_panel_disabled.png", new Size(64, 64));
        }

        /// <summary>
        /// Returns the embedded RTF file as raw text, formatting codes included, read by
        /// LoadAssemblyResourceString.
        /// </summary>
        internal static string eula
        {
            get => LoadAssemblyResourceString("eula_v2.rtf"); 
        }


        /// <summary>
        /// The same telsazo_pack_logo_64x64.png is offered three ways: as an Eto bitmap here, and
        /// below as a System.Drawing icon and as a System.Drawing image.
        /// </summary>
        internal static Eto.Drawing.Image telsazo_pack_logo_64x64_eto
        {
            get => LoadAssemblyResourceEtoImage("telsazo_pack_logo_64x64.png"); 
        }

        /// <summary>
        /// Converts the PNG into a System.Drawing.Icon at size 32 through Rhino's DrawingUtilities.
        /// </summary>
        internal static System.Drawing.Icon telsazo_pack_logo_64x64_sysicon_32
        {
            get => LoadAssemblyResourceImageAsIcon("telsazo_pack_logo_64x64.png", 32);                         
        }

        internal static System.Drawing.Image telsazo_pack_logo_64x64
        {
            get => LoadAssemblyResourceImage("telsazo_pack_logo_64x64.png");
        }

        internal static System.Drawing.Image telsazo_pack_logo_16x16
        {
            get => LoadAssemblyResourceImage("telsazo_pack_logo_16x16.png"); 
        }

        internal static System.Drawing.Image telsazo_pack_logo_16x16_disabled
        {
            get => LoadAssemblyResourceImage("telsazo_pack_logo_16x16_disabled.png"); 
        }

        /// <summary>
        /// Builds a System.Drawing image that stays usable after the resource stream is closed.
        /// </summary>
        private static System.Drawing.Image LoadAssemblyResourceImage(string resource_name)
        {
            string manifestResourceName = "TELSAZO.Pack.Resources." + resource_name;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestResourceName))
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
            {
              // Image.FromStream needs its stream kept open for the whole life of the image.
              // Copying into a new Bitmap separates the result from the stream, so both using
              // blocks can dispose the stream and the temporary image.
              return new System.Drawing.Bitmap(image);
            }
        }

        /// <summary>
        /// Eto loads the named resource from this assembly itself, so no stream is handled here.
        /// </summary>
        private static Eto.Drawing.Image LoadAssemblyResourceEtoImage(string resource_name)
        {
            return Eto.Drawing.Bitmap.FromResource("TELSAZO.Pack.Resources." + resource_name, System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Eto's Icon.FromResource reads the named resource from this assembly and returns an Eto
        /// Icon.
        /// </summary>
        private static Eto.Drawing.Icon LoadAssemblyResourceImageIcon(string resource_name, Eto.Drawing.Size size)
        {
            return Eto.Drawing.Icon.FromResource("TELSAZO.Pack.Resources." + resource_name, System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Gives the full resource name and a size to Rhino's
        /// DrawingUtilities.LoadIconWithScaleDown.
        /// </summary>
        private static System.Drawing.Icon LoadAssemblyResourceImageAsIcon(string resource_name, int size)
        {
            return DrawingUtilities.LoadIconWithScaleDown("TELSAZO.Pack.Resources." + resource_name, size);
        }

        /// <summary>
        /// Builds a System.Drawing.Icon straight from the embedded .ico stream, which is disposed
        /// when the using block ends.
        /// </summary>
        private static System.Drawing.Icon LoadAssemblyResourceIcon(string resource_name)
        {
            string manifestResourceName = "TELSAZO.Pack.Resources." + resource_name;
            
            Assembly the_assembly = Assembly.GetExecutingAssembly();
            string[] names = the_assembly.GetManifestResourceNames();
            
            using (Stream stream = the_assembly.GetManifestResourceStream(manifestResourceName))
            {
                return new System.Drawing.Icon(stream);
            }
        }
        
        /// <summary>
        /// Reads the whole resource as one string.
        /// </summary>
        private static string LoadAssemblyResourceString(string resource_name)
        {
            string manifestResourceName = "TELSAZO.Pack.Resources." + resource_name;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestResourceName))
            {
                // A StreamReader built only from a stream uses UTF-8 as its default encoding and
                // detects a byte-order mark if one is present.
                StreamReader reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
        }
    }
}
