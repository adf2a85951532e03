/*
 * Keeps an ordered list of Coordinate objects and converts it to and from the whitespace-separated
 * tuple text used as XML content. Parsing splits the text into coordinates and replaces the whole
 * list. Writing joins each Coordinate's own text with two spaces.
 */
using System;
using System.Xml.Serialization;
using System.Collections;

namespace com.aldatia.spacetime.KML
{       
    [Serializable]
    public class CoordinateList
   {
       private ArrayList coords = new ArrayList();

       public CoordinateList() 
       {
           this.coords = new ArrayList();
       }
       public CoordinateList(Coordinate[] coordinates)
       {
           this.coords.AddRange(coordinates);
       }
       public CoordinateList(string coordinateString): this()
       {
           this.initialize(coordinateString);
       }

       private void initialize(string coordinateString)
       {
           char[] whitespaceChars = { ' ', '\f', '\n', '\r', '\t', '\v' };
           // Splits on whitespace only, and commas inside each piece separate the numbers.
           // RemoveEmptyEntries keeps every piece at least one character long, which the
           // trailing-character check below relies on.
           string[] tokens = coordinateString.Split(whitespaceChars, StringSplitOptions.RemoveEmptyEntries);

           System.Collections.Generic.List<string> newTokens = new System.Collections.Generic.List<string>();
           for (int i = 0; i < tokens.Length; ++i) {
               // A trailing comma lets each number be cut off at the next comma. Example:
               // "10,20,30" becomes "10,20,30," and yields "10,20,30"; "10,20" yields "10,20,0". A
               // piece holding several triples, such as "1,2,3,4,5,6", gives two coordinates. A
               // leftover single value, as the 4 in "1,2,3,4", is dropped.
               if (tokens[i].Substring(tokens[i].Length - 1, 1) != ",") tokens[i] = tokens[i] + ",";

               while (tokens[i].Contains(",")) {
                   string lon = tokens[i].Substring(0, tokens[i].IndexOf(","));
                   tokens[i] = tokens[i].Substring(lon.Length + 1);
                   if (!tokens[i].Contains(",")) break;

                   string lat = tokens[i].Substring(0, tokens[i].IndexOf(","));
                   tokens[i] = tokens[i].Substring(lat.Length + 1);

                   string alt = "0";
                   if (tokens[i].Length > 0) {
                       alt = tokens[i].Substring(0, tokens[i].IndexOf(","));
                       tokens[i] = tokens[i].Substring(alt.Length + 1);
                   }

                   newTokens.Add(lon + "," + lat + "," + alt);
               }
           }
           tokens = newTokens.ToArray();

           // The old contents are cleared only after the whole string has been split, and each
           // tuple then goes through Coordinate's parser and normalization. An empty or
           // whitespace-only string leaves the list empty.
           this.coords.Clear();
           foreach (string token in tokens)
           {
               this.coords.Add(new Coordinate(token));
           }
       }

       [XmlText(DataType = "string")]
       public string Serialized
       {
           get { return this.ToString();}
           set { this.initialize(value);}
       }

       [XmlIgnore]
       public int Count
       {
           get { return coords.Count; }
       }

       [XmlIgnore]
       public Coordinate this[int index]
       {
           get { return (Coordinate)coords[index]; }
       }

		public void Clear()
		{
			coords.Clear();
		}

		public void Add(Coordinate c)
		{
			coords.Add(c);
		}

		public void Remove(Coordinate c)
		{
			// ArrayList.Remove compares with Coordinate.Equals. This drops the first entry within
			// 0.000001 on each component, which need not be the same object.
			coords.Remove(c);
		}

       public override String ToString()
       {
           if (coords.Count == 0) return string.Empty;
           Coordinate c = (Coordinate)coords[0];
           if (c == null) return string.Empty;
           string serialized = c.Serialized;
           for (int i = 1; i < this.coords.Count; i++)
           {
               serialized = serialized + "  " + ((Coordinate)this.coords[i]).Serialized;
           }
           return serialized;
       }

       public Coordinate[] ToArray()
       {
           return (Coordinate[])coords.ToArray(typeof(Coordinate));
       }
   }
}
