/*
 * Exposes the document's page layouts as an observable list of RhinoPageViewViewModel items
 * ordered by page number. Initialise clears and refills the same collection instance, so views
 * bound to RhinoPageViews see the change without rebinding. A null document leaves the list empty.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Rhino;
using Rhino.Display;

namespace TELSAZO.Pack.ViewModels
{
    internal class MainPanelViewModel : INotifyPropertyChanged
    {
        private readonly ObservableCollection<RhinoPageViewViewModel> _rpvs = new ObservableCollection<RhinoPageViewViewModel>();
        public MainPanelViewModel(RhinoDoc doc)
        {
            Initialise(doc);
        }
        public void Initialise(RhinoDoc doc)
        {
            _rpvs.Clear();
            if (doc is null)
                return;
            
            var layout_list = doc.Views.GetPageViews().ToList();
            // Page numbers 2, 0 and 1 end up in the order 0, 1, 2.
            layout_list.Sort((a, b) => a.PageNumber.CompareTo(b.PageNumber));
            foreach (var layout in layout_list)
                _rpvs.Add(new RhinoPageViewViewModel(layout));

        }
        public ObservableCollection<RhinoPageViewViewModel> RhinoPageViews => _rpvs;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
