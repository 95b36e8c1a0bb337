/*
 * Holds a snapshot of one layer's plot weight, display and plot colours, visibility, lock state,
 * name and linetype name as a serializable data contract. Each property is a plain get/set over a
 * private field with no checks. The linetype is stored by name rather than by reference.
 */
using System;
using Rhino.Display;
using System.Drawing;
using System.Runtime.Serialization;

namespace BELVOVEX.Utility
{
    /// <summary>
    /// With DataContract, only members marked DataMember are serialized, so a new property without
    /// the attribute is silently left out.
    /// </summary>
    [DataContract]
    public class LayerStatePersistence
    {
        #region properties

        private double plotWeight;
        private Color color;
        private Color plotColor;
        private bool isVisible;
        private bool isLocked;
        private String name;
        private String linetypeName;


        /// <summary>
        /// No Name is given, so the property name is the serialized key, and renaming a property
        /// breaks data already saved.
        /// </summary>
        [DataMember]
        public double PlotWeight
        {
            get { return plotWeight; }
            set { plotWeight = value; }
        }

        [DataMember]
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
        [DataMember]
        public Color PlotColor
        {
            get { return plotColor; }
            set { plotColor = value; }
        }
        [DataMember]
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }
        [DataMember]
        public bool IsLocked
        {
            get { return isLocked; }
            set { isLocked = value; }
        }
        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [DataMember]
        public string LinetypeName
        {
            get { return linetypeName; }
            set { linetypeName = value; }
        }

        #endregion
    }
}
