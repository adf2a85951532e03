namespace MapLib
{
    /// <summary>
    /// One line of a layer's statistics list: an attribute and its value.
    /// </summary>
    public class MapStat
    {
        public string Attribute { get; set; }
        public string Value { get; set; }
        public string Value2 { get; set; }

        public MapStat(string attribute, string value)
        {
            Attribute = attribute;
            Value = value;
        }

        public MapStat(string attribute, string value, string value2)
            : this(attribute, value)
        {
            Value2 = value2;
        }

        public override string ToString()
        {
            // Value2 is optional. When it is null the " / " part is left out, so ("Area", "5")
            // gives "Area: 5" and adding "10" gives "Area: 5 / 10".
            return Attribute + ": " + Value + (Value2 != null ? " / " + Value2 : "");
        }
    }
}
