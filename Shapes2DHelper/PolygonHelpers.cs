/*
 * Turns the attribute pairs of a list of polygons into a table. GetAttributeNameList gathers
 * distinct attribute names in first-seen order and skips polygons whose Attributes is null.
 * GetAttributesTable adds a "Polygon Id" column plus one column per name, then one row for each
 * polygon that has attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;

namespace Shapes2DHelper
{
    public class PolygonHelpers
    {
        public static List<string> GetAttributeNameList(List<Polygon> polygons)
        {
            List<String> attList = new List<string>();

            foreach (Polygon p in polygons)
            {
                if (p.Attributes != null)
                {
                    foreach (Tuple<string, string> att in p.Attributes)
                    {
                        if (!attList.Contains(att.Item1))
                        {
                            attList.Add(att.Item1);
                        }
                    }
                }
            }

            return attList;
        }

        /// <summary>
        /// Returns null, not an empty table, when no polygon has any attribute.
        /// </summary>
        public static DataTable GetAttributesTable(List<Polygon> polygons)
        {
            List<string> attList = GetAttributeNameList(polygons);

            if (attList.Count > 0)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add(new DataColumn("Polygon Id"));

                for (int i = 0; i < attList.Count; i++)
                {
                    dt.Columns.Add(new DataColumn(attList[i]));
                }

                foreach (Polygon p in polygons)
                {
                    if (p.Attributes != null)
                    {
                        DataRow dr = dt.NewRow();
                        dr[dt.Columns.IndexOf(dt.Columns["Polygon Id"])] = p.Id;

                        foreach (Tuple<string, string> att in p.Attributes)
                        {
                            // A repeated name within one polygon overwrites the earlier value in
                            // that row. Columns for names a polygon lacks stay empty.
                            dr[dt.Columns.IndexOf(dt.Columns[att.Item1])] = att.Item2;
                        }

                        dt.Rows.Add(dr);
                    }    
                }

                return dt;
            }

            return null;
        }
    }
}
