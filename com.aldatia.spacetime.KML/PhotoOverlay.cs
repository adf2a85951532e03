/*
 * Extends Overlay with rotation, view volume, image pyramid, point and shape. Rotation starts at 0
 * and shape at Rectangle, each matching its marked default. Two boolean flags sit beside them;
 * they are excluded from the XML themselves and are false until set.
 */
using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    [XmlType(TypeName = "PhotoOverlayType")]
    public class PhotoOverlay: Overlay
     {
        private double rotationField;
        private bool rotationFieldSpecified;
        private ViewVolume viewVolumeField;
        private ImagePyramid imagePyramidField;
        private Point pointField;
        private ShapeEnum shapeField;
        private bool shapeFieldSpecified;

        public PhotoOverlay() 
        {
           rotationField =  0;
           shapeField = ShapeEnum.Rectangle; 
        }

        [XmlElement(ElementName = "rotation", DataType = "double")]
        [System.ComponentModel.DefaultValue(0)]
        public double Rotation
        {
         get { return this.rotationField; }
         set { this.rotationField = value; }
        }

        [XmlIgnore]
        public bool rotationSpecified 
        {
         get { return this.rotationFieldSpecified; }
         set { this.rotationFieldSpecified = value; }
        }

        /// <summary>
        /// ViewVolume, ImagePyramid and Point start null and are omitted from the output until
        /// assigned.
        /// </summary>
        [XmlElement(ElementName = "ViewVolume", Type = typeof(ViewVolume))]
        public ViewVolume ViewVolume
        {
         get { return this.viewVolumeField; }
         set { this.viewVolumeField = value; }
        }

        [XmlElement(ElementName = "ImagePyramid", Type = typeof(ImagePyramid))]
        public ImagePyramid ImagePyramid
        {
         get { return this.imagePyramidField; }
         set { this.imagePyramidField = value; }
        }

        [XmlElement(ElementName = "Point", Type = typeof(Point))]
        public Point Point
        {
         get { return this.pointField; }
         set { this.pointField = value; }
        }

        [XmlElement(ElementName = "shape", Type = typeof(ShapeEnum))]
        [System.ComponentModel.DefaultValue(ShapeEnum.Rectangle)]
        public ShapeEnum shape
        {
         get { return this.shapeField; }
         set { this.shapeField = value; }
        }

        /// <summary>
        /// XmlSerializer pairs a member with a property of the same name plus Specified. Shape is
        /// written only while this flag is true, and reading a shape element sets the flag. With
        /// the flag false and shape at its default of Rectangle, a new overlay writes no shape
        /// element.
        /// </summary>
        [XmlIgnore]
        public bool shapeSpecified
        {
         get { return this.shapeFieldSpecified; }
         set { this.shapeFieldSpecified = value; }
        }
        
    }
}
