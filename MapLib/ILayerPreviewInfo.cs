using System.ComponentModel;

namespace MapLib
{
    /// <summary>
    /// A layer of a grower's field file as the layer browsers list it (Tordara, PCTv and MIF layers).
    /// </summary>
    public interface ILayerPreviewInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// As an INotifyPropertyChanged, an implementation is expected to raise PropertyChanged
        /// when these values change, so bound layer lists update.
        /// </summary>
        string GrowerName { get; set; }
        string FarmName { get; set; }
        string FieldName { get; set; }
        string SeasonName { get; set; }
        string LayerName { get; set; }
        string LayerDisplayName { get; set; }
        string Filename { get; set; }
        int LayerIndex { get; set; }
        bool IsSelected { get; set; }
    }
}
