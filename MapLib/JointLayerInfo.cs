/*
 * Holds one joint layer's id, layer keys and values together with its legend bins, color tables
 * and pixel area. Stats is worked out from Values on first read and then kept.
 */
using System.Collections.Generic;
using CommonLib.HelperCode;
using System.Collections.ObjectModel;

namespace MapLib
{
    public class JointLayerInfo
    {
        private DataStatistics _stats;

        public JointLayerInfo()
        {
        }

        public string JointLayerId { get; set; }
        public List<string> LayerKeys { get; set; }
        public List<double> Values { get; set; }

        public DataStatistics Stats
        {
            get
            {
                // Built once from Values and cached, so a Values list assigned after the first
                // read of Stats is not reflected in it.
                if (_stats == null)
                    _stats = StatsHelpers.GetStatisticsFromList(Values);
                return _stats;
            }
        }

        public ObservableCollection<HistogramBin> DataLegendBins { get; set; }
        public ContinuousColorTables ContinuousColorTable { get; set; }
        public List<DiscreteColorTableEntry> ColorTableList { get; set; }
        public double PixelArea { get; set; }
    }
}
