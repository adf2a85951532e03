/*
 * Reads the layer (channel) records of a .mif file and turns them into lists of headers,
 * deleted-layer indexes or layer preview objects. Each method reads the main header for the
 * channel count and then visits channel indexes 0 to count minus 1. Two methods go through
 * SelectiveRead and two load a full DDS_MIFObject. The three methods other than
 * GetAllChannelHeaderInfoRecords catch read errors inside their loop, show a message box and
 * return whatever was collected before the failure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RecordHolders.ZentaTra;
using MapLib;

namespace ZentaTra
{
    public static class LayerList
    {
        /// <summary>
        /// Has no try block, so failures in opening or reading the file reach the caller. Returns
        /// one header per channel, in channel order.
        /// </summary>
        public static List<ChannelHeaderInfoRecord> GetAllChannelHeaderInfoRecords(string filename)
        {
            DDS_MIFObject mif = new DDS_MIFObject(filename);

            MainHeaderInfoRecord main = mif.MainHeaderInfo;
            List<ChannelHeaderInfoRecord> layers = new List<ChannelHeaderInfoRecord>();

            for (int idx = 0; idx < main.NumberOfChannels; idx++)
            {
                layers.Add(mif.GetChannelHeaderInfo(idx));
            }

            return layers;
        }

        // Returns the index of any layer marked as 'deleted' in the .mif
        public static List<int> GetAllDeletedLayersIndexes(string filename)
        {
            List<int> deletedLayerIndexes = new List<int>();

            try
            {
                MainHeaderInfoRecord mainHeaderInfo = SelectiveRead.ReadMainHeaderInfoRecord(filename);
                for (int i = 0; i < mainHeaderInfo.NumberOfChannels; i++)
                {
                    FarmProductData data = SelectiveRead.ReadFarmProductData(filename, i);
                    if (data.LayerName == "!DELETED LAYER!")
                    {
                        deletedLayerIndexes.Add(i);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem reading the layers in the file: " + filename + Environment.NewLine + Environment.NewLine +
                "That error was - " + Environment.NewLine + Environment.NewLine + ex.Message);
            }

            return deletedLayerIndexes;
        }

        /// <summary>
        /// Reads per-channel data through SelectiveRead rather than loading a whole DDS_MIFObject.
        /// </summary>
        public static List<ILayerPreviewInfo> GetAllMifLayersFast(string filename)
        {
            List<ILayerPreviewInfo> miflayers = new List<ILayerPreviewInfo>();

            try
            {
                MainHeaderInfoRecord mainHeaderInfo = SelectiveRead.ReadMainHeaderInfoRecord(filename);
                for (int i = 0; i < mainHeaderInfo.NumberOfChannels; i++)
                {
                    FarmProductData data = SelectiveRead.ReadFarmProductData(filename, i);

                    string fieldName = data.FieldName;
                    // Empty names are replaced with the same catch-all texts the file browser uses
                    // for its filters, and "Unknown" stands in for a layer name.
                    if (fieldName.Length == 0)
                    {
                        fieldName = "All fields";
                    }
                    string seasonName = data.SeasonName;
                    if (seasonName.Length == 0)
                    {
                        seasonName = "All seasons";
                    }
                    string layerName = data.LayerName;
                    if (layerName.Length == 0)
                    {
                        layerName = "Unknown";
                    }

                    // Deleted layers are left out, but i stays the original channel index. With 3
                    // channels where channel 1 is deleted, the result holds layers with indexes 0
                    // and 2. An empty name has already become "Unknown" here, so it never matches
                    // the marker.
                    if (layerName != "!DELETED LAYER!")
                    {
                        // Every layer gets the X-axis pixel size from the file's single main
                        // header.
                        miflayers.Add(new MifLayer(i, layerName, filename, fieldName, seasonName, data.CropType, mainHeaderInfo.XAxisPixelSize));
                    }  
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem reading the layers in the file: " + filename + Environment.NewLine + Environment.NewLine +
                "That error was - " + Environment.NewLine + Environment.NewLine + ex.Message);
            }

            return miflayers;
        }

        /// <summary>
        /// Unlike the fast version, this keeps deleted layers. It is built outside the try, so a
        /// failure while constructing the DDS_MIFObject is not caught here.
        /// </summary>
        public static List<ILayerPreviewInfo> GetAllMifLayers(string filename)
        {
            DDS_MIFObject mif = new DDS_MIFObject(filename);
            List<ILayerPreviewInfo> miflayers = new List<ILayerPreviewInfo>();

            try
            {
                MainHeaderInfoRecord mainHeaderInfo = mif.MainHeaderInfo;
                for (int i = 0; i < mainHeaderInfo.NumberOfChannels; i++)
                {
                    FarmProductData data = mif.GetFarmProductData(i);

                    string fieldName = data.FieldName;
                    if (fieldName.Length == 0)
                    {
                        fieldName = "All fields";
                    }
                    string seasonName = data.SeasonName;
                    if (seasonName.Length == 0)
                    {
                        seasonName = "All seasons";
                    }
                    string layerName = data.LayerName;
                    if (layerName.Length == 0)
                    {
                        layerName = "Unknown";
                    }

                    miflayers.Add(new MifLayer(i, layerName, filename, fieldName, seasonName, data.CropType, mainHeaderInfo.XAxisPixelSize));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem getting layers from " + filename + Environment.NewLine + Environment.NewLine  + ex.Message);
            }

            return miflayers;
        }
    }
}
