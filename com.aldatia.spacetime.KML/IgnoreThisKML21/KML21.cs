namespace IgnoreThisKML21
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeStampType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ContainerType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FolderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GroundOverlayType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(NetworkLinkType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolyStyleType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LinkType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IconType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScaleType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OrientationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LocationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GeometryType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ModelType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolygonType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LinearRingType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LineStringType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PointType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MultiGeometryType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LodType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LatLonBoxType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LatLonAltBoxType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RegionType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ListStyleType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BalloonStyleType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IconStyleIconType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ColorStyleType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LineStyleType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LabelStyleType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IconStyleType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StyleSelectorType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StyleMapType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StyleType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimePrimitiveType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeSpanType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ItemIconType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LookAtType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FeatureType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OverlayType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScreenOverlayType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PlacemarkType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DocumentType))]
    public abstract class ObjectType 
    {
        private string idField;
        
        private string targetIdField;

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "ID")]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "NCName")]
        public string targetId
        {
            get
            {
                return this.targetIdField;
            }
            set
            {
                this.targetIdField = value;
            }
        }
    }
    
}
