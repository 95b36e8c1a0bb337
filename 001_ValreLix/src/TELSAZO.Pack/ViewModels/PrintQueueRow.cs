/*
 * Represents one layout's entry in the export queue: its page view, a progress value and the file
 * name assigned by the parent PackExportViewModel. Each setter raises PropertyChanged only when
 * the value actually changes, and Layout compares by reference. UniqueFileNameWithExtension reads
 * the parent's current TextCaseOverride on each access, and no change notification is raised for
 * it.
 */
using Rhino;
using Rhino.Display;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TELSAZO.Pack.ViewModels
{
    internal class PrintQueueRow : INotifyPropertyChanged
    {
        private float? progress;
        private RhinoPageView layout;
        private string unique_file_name;
        /// <summary>
        /// The parent is kept so that the extension and text case can follow the export-wide
        /// setting.
        /// </summary>
        private PackExportViewModel parent;
        internal PrintQueueRow(PackExportViewModel parent, RhinoPageView rpv)
        {
            this.parent = parent;
            Layout = rpv;
        }
        public float? Progress
        {
            get => progress;
            set
            {
                if (progress != value)
                {
                    progress = value;
                    OnPropertyChanged();
                }
            }
        }
        public string UniqueFileName
        {
            get => unique_file_name;
            set
            {
                if (unique_file_name != value)
                {
                    unique_file_name = value;
                    OnPropertyChanged();
                }
            }
        }
        public string UniqueFileNameWithExtension
        {
            get
            {
                // For the unique name "a-plan", the Upper override gives "A-PLAN.PDF" and Lower
                // gives "a-plan.pdf".
                var file_name = unique_file_name + ".pdf";
                switch (parent.TextCaseOverride)
                {
                    case TextCaseOverride.Upper: return file_name.ToUpper();
                    case TextCaseOverride.Lower: return file_name.ToLower();
                    default: return file_name;
                } 
            }
        }

        public RhinoPageView Layout
        {
            get => layout;
            set
            {
                if (!ReferenceEquals(layout, value))
                {
                    layout = value;
                    OnPropertyChanged();
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This method is internal, so code in the same assembly can raise notifications on the
        /// row.
        /// </summary>
        internal void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
