namespace IgnoreThisKML22 {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://earth.google.com/kml/2.2")]
    public enum unitsEnumType {
        
        /// <remarks/>
        fraction,
        
        /// <remarks/>
        pixels,
        
        /// <remarks/>
        insetPixels,
    }
}
