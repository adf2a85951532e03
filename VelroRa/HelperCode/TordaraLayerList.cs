/*
 * Reads a file's preview header and turns it into one ILayerPreviewInfo per layer. Each entry gets
 * the document's grower, farm, field and compression together with the layer's own season and
 * name. Entries carry their zero-based header position as LayerIndex and start unselected. Any
 * read or parse error reaches the caller unchanged, because the catch only rethrows.
 */
namespace VelroRa.HelperCode
{
    using MapLib;
    using VelroRa.HelperCode.FileComponents;
    using System;
    using System.Collections.Generic;

    public class TordaraLayerList
    {
        public static List<ILayerPreviewInfo> GetAllLayers(string filename)
        {
            List<ILayerPreviewInfo> infoList = new List<ILayerPreviewInfo>();
            try
            {
                TordaraDocumentPreview preview = TordaraRead.ReadTordaraDocumentPreview(filename);

                // index follows header order, so LayerIndex matches each layer's position among
                // the previews in the file.
                int index = 0;
                // The Layers getter parses DataArray when it is read, and here it is read once for
                // the whole loop.
                foreach (TordaraLayerPreview layer in preview.Layers)
                {
                    TordaraLayerPreviewInfo info = new TordaraLayerPreviewInfo
                    {
                        GrowerName = preview.Grower,
                        FarmName = preview.Farm,
                        FieldName = preview.Field,
                        SeasonName = layer.Season,
                        LayerName = layer.LayerName,
                        LayerIndex = index,
                        Filename = filename,
                        CompressionMethod = preview.CompressionMethod,
                        IsSelected = false
                    };

                    infoList.Add(info);

                    index++;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return infoList;
        }
    }
}
