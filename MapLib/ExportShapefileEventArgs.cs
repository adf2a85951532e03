/*
 * Carries a zone raster and its list of zones to handlers of a shapefile export event, both held
 * in settable properties.
 */
using System.Collections.Generic;
using CommonLib.HelperCode;

namespace MapLib
{
    public class ExportShapefileEventArgs : System.EventArgs
    {
        public ExportShapefileEventArgs(RasterStore zoneRasterStore, List<ZoneInfo> listOfZones)
        {
            ZoneRasterStore = zoneRasterStore;
            ListOfZones = listOfZones;
        }

        public RasterStore ZoneRasterStore { get; set; }

        public List<ZoneInfo> ListOfZones { get; set; }
    }
}
