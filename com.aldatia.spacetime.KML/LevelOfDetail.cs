/*
 * Holds level-of-detail pixel limits and fade extents as plain floats, and the setters store any
 * value without checks. The constructor starts MinLodPixels at 0 and MaxLodPixels at -1, while
 * both carry a marked default of -1. A new object therefore writes minLodPixels as 0 and leaves
 * maxLodPixels out until it changes. The fade extents start at 0, equal to their marked default,
 * and are likewise left out.
 */
using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    [XmlType(TypeName = "LodType")]
    public class LevelOfDetail : ObjectType
    {
        public LevelOfDetail()
        {
            minLod = 0;
            maxLod = -1;
            minFade = 0;
            maxFade = 0;
        }

        private float minLod;
        private float maxLod;
        private float minFade;
        private float maxFade;

        [XmlElement(ElementName = "minLodPixels", DataType = "float")]
        [System.ComponentModel.DefaultValue(-1f)]
        public float MinLodPixels
        {
            get { return minLod; }
            set { minLod = value; }
        }
        [XmlElement(ElementName = "maxLodPixels", DataType = "float")]
        [System.ComponentModel.DefaultValue(-1f)]
        public float MaxLodPixels
        {
            get { return maxLod; }
            set { maxLod = value; }
        }
        [XmlElement(ElementName = "minFadeExtent", DataType = "float")]
        [System.ComponentModel.DefaultValue(0f)]
        public float MinFadeExtent
        {
            get { return minFade; }
            set { minFade = value; }
        }
        [XmlElement(ElementName = "maxFadeExtent", DataType = "float")]
        [System.ComponentModel.DefaultValue(0f)]
        public float MaxFadeExtent
        {
            get { return maxFade; }
            set { maxFade = value; }
        }
    }
}
