/*
 * Wraps one RhinoPageView and reads every displayed value on demand through extension methods on
 * the page view, so nothing is cached in this class. Only ShowNorth and Print are writable. Each
 * writes to the layout, enqueues the layout once with the plug-in under its own queue action, and
 * then notifies. The remaining properties raise no notifications of their own.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Rhino.Display;
using Rhino.DocObjects;
using static TELSAZO.Pack.Data.ObjectQueueAction;
using TELSAZO.Pack.Extensions;

namespace TELSAZO.Pack.ViewModels
{

    internal class RhinoPageViewViewModel : INotifyPropertyChanged
    {
        private RhinoPageView _rpv;
        public RhinoPageViewViewModel(RhinoPageView rpv)
        {
            _rpv = rpv;
        }
        public RhinoPageView RhinoPageView => _rpv;
        public string InferredLayoutRevision => _rpv.GetInferredLayoutRevision();
        public string DrawingTitle
        {
            get => _rpv.GetDrawingTitle();
        }
        public string PageName => _rpv.PageName;
        public bool ShowNorth
        { 
            set
            {
                // The guard ensures that setting the current value neither enqueues the layout nor
                // notifies.
                if (value == _rpv.GetShowNorth())
                    return;
                _rpv.SetShowNorth(value);
                // Changing the north display queues an Update for the layout, while Print queues
                // an UpdatePack.
                ValreLixPlugIn.Instance.EnqueueUnique(_rpv, QueueAction.Update);
                OnPropertyChanged();
            }
            get => _rpv.GetShowNorth();
        }
        public bool Print
        {
            set
            {
                if (value == _rpv.GetPrint())
                    return;
                _rpv.SetPrint(value);
                ValreLixPlugIn.Instance.EnqueueUnique(_rpv, QueueAction.UpdatePack);
                OnPropertyChanged();
            }
            get => _rpv.GetPrint();
        }
        public string ScaleString => _rpv.GenerateLayoutScaleString();
        /// <summary>
        /// This returns the same value as InferredLayoutRevision, since both call the same method.
        /// </summary>
        public string Revision => _rpv.GetInferredLayoutRevision();
        public string Tag => _rpv.GetTag();
        public string StampName
        {
            // A layout without a stamp definition yields an empty string rather than null.
            get => _rpv.GetStampArchiveInstanceDefinition()?.Name ?? string.Empty; 
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
