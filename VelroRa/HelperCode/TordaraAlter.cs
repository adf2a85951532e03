/*
 * Rewrites a document file on disk to delete or replace one layer. Both methods read the preview
 * and info sections, load the layer data they keep, adjust the layer list and recompute the
 * bitmask and data byte offsets of each affected layer. They then rebuild the whole file from a
 * fresh preview section, the info object serialized again and all layer bytes concatenated in
 * order, passed through TordaraWrite.CreateTordaraByteArray with the document's compression
 * method. The new bytes go to a temporary file first, and the original is replaced only after that
 * write finishes. A missing file makes either method return without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VelroRa.HelperCode.FileComponents;

namespace VelroRa.HelperCode
{
    public class TordaraAlter
    {
        #region Public Methods

        /// <summary>
        /// layerIndex is zero-based into the document's layers. Removing a layer from a
        /// single-layer document deletes the whole file instead of writing an empty document.
        /// </summary>
        public static void DeleteLayer(string filename, int layerIndex)
        {
            if (!File.Exists(filename))
                return;

            TordaraDocumentPreview tordaraDocInfo = TordaraRead.ReadTordaraDocumentPreview(filename);

            // if there is only one layer just delete the file
            if (tordaraDocInfo.NumberOfLayers == 1)
            {
                File.Delete(filename);
                return;
            }

            string tempFile = Path.GetTempFileName();

            // read in all the info to be preserved
            string documentInfoAsXml;
            TordaraDocumentInfo tordaraDocInfo_New = TordaraRead.ReadTordaraDocumentInfoSection(filename, out documentInfoAsXml, tordaraDocInfo.CompressionMethod);
            // Holds the kept layers in their original order, so once the skipped layer is also
            // removed from DataLayers, allData[i] matches DataLayers[i].
            List<TordaraLayerData> allData = new List<TordaraLayerData>(tordaraDocInfo.NumberOfLayers - 1);
            int layerIndexCounter = 0;
            string errorMsgBitmask;
            foreach (TordaraLayerInfo tordaraLayerInfo in tordaraDocInfo_New.DataLayers)
            {
                // collect all the layer data, besides the one to be deleted
                if (layerIndexCounter != layerIndex)
                {
                    // Reads by the original index, which is why RemoveAt runs only after this
                    // loop; removing first would shift every later layer onto the wrong index.
                    TordaraLayerData tordaraLayerData = TordaraRead.ReadTordaraLayerDataSection(filename, layerIndexCounter, tordaraDocInfo_New, out errorMsgBitmask);
                    allData.Add(tordaraLayerData);
                }

                layerIndexCounter++;
            }

            // go ahead and remove the layer from the info
            tordaraDocInfo_New.DataLayers.RemoveAt(layerIndex);

            // update the start byte offsets
            tordaraDocInfo_New.DateLastModified = DateTime.Now;
            // The modification dates are updated before the info is serialized, so the rewritten
            // file carries them.
            tordaraDocInfo_New.DateLastModifiedUtc = DateTime.UtcNow;
            // The document's single column and row count is used for every layer, so all layers
            // share one bitmask size: GetArrayLength turns the pixel count and 32 into a count of
            // Int32 values, and sizeof(Int32) converts that count to bytes.
            int pixelCount = tordaraDocInfo_New.GeoreferenceInfo.NumberOfColumns * tordaraDocInfo_New.GeoreferenceInfo.NumberOfRows;
            int bitmaskByteCount = sizeof(Int32) * TordaraRead.GetArrayLength(pixelCount, 32);

            // Only layers at or after the removed position move. When the last layer was removed,
            // layerIndex equals Count and the loop runs zero times.
            if (layerIndex <= tordaraDocInfo_New.DataLayers.Count)
            {
                long offset = 0;
                for (int i = layerIndex; i < tordaraDocInfo_New.DataLayers.Count; i++)
                {
                    // Each layer starts where the previous one ends, at the previous bitmask
                    // offset plus that layer's full GetAllBytes length, and its data follows
                    // bitmaskByteCount bytes after its bitmask. Example: three layers of 1000,
                    // 2000 and 1500 bytes with layer 0 at offset 0; after deleting index 1, the
                    // new layer 1 gets a bitmask offset of 1000 and a data offset of 1000 +
                    // bitmaskByteCount.
                    if (i > 0)
                        offset = tordaraDocInfo_New.DataLayers[i - 1].BitmaskStartByteOffset + allData[i - 1].GetAllBytes(tordaraDocInfo_New.DataLayers[i-1].DataType).Length;
                    tordaraDocInfo_New.DataLayers[i].BitmaskStartByteOffset = offset;
                    tordaraDocInfo_New.DataLayers[i].DataStartByteOffset = offset + bitmaskByteCount;
                    offset += allData[i].GetAllBytes(tordaraDocInfo_New.DataLayers[i].DataType).Length;
                }
            }
            string documentInfoXmlNew = CommonLib.HelperCode.SerializeToAndFromString.Serialize(tordaraDocInfo_New);
            byte[] docPreviewBytes = TordaraRead.GetTordaraDocumentPreviewSection(tordaraDocInfo_New, "BRIROREN Image", 1);
            // The buffer is sized by the XML string's character count.
            byte[] docInfoBytes = TordaraByteHelpers.SetString(new byte[documentInfoXmlNew.Length], 0, documentInfoXmlNew.Length, documentInfoXmlNew);
            int totalDataByteCount = 0;

            layerIndexCounter = 0;
            foreach (TordaraLayerInfo tordaraLayerInfo in tordaraDocInfo_New.DataLayers)
            {
                totalDataByteCount += allData[layerIndexCounter].GetAllBytes(tordaraLayerInfo.DataType).Length;

                layerIndexCounter++;
            }

            // Two passes over the layers: the first sums the lengths to size a single buffer, and
            // the second copies each layer's bytes into it back to back in layer order, matching
            // the offsets computed above.
            byte[] allLayerData = new byte[totalDataByteCount];
            layerIndexCounter = 0;
            int dataIndex = 0;
            foreach (TordaraLayerInfo tordaraLayerInfo in tordaraDocInfo_New.DataLayers)
            {
                byte[] data = allData[layerIndexCounter].GetAllBytes(tordaraLayerInfo.DataType);
                int len = data.Length;
                Buffer.BlockCopy(data, 0, allLayerData, dataIndex, len);
                dataIndex += len;
                layerIndexCounter++;
            }

            // since the documentInfoAsXml is written one time only, the document preview and info sections
            // will need to be created by the documentInfo
            byte[] tordaraByteArray = TordaraWrite.CreateTordaraByteArray(docPreviewBytes, docInfoBytes, allLayerData, tordaraDocInfo_New.CompressionMethod);
            CommonLib.HelperCode.IO.FileIoHelpers.WriteByteArrayToDisk(tordaraByteArray, tempFile);

            // The original is removed only after the temp file is fully written, and File.Move
            // then puts the new content under the original name.
            File.Delete(filename);
            File.Move(tempFile, filename);
            File.Delete(tempFile);
        }
        /// <summary>
        /// Keeps the layer count and order. The layer at layerIndex gets the supplied info and
        /// data, and the other layers are read back from the file unchanged.
        /// </summary>
        public static void ReplaceLayer(string filename, int layerIndex, TordaraLayerInfo tordaraLayerInfo, TordaraLayerData tordaraLayerData)
        {
            if (!File.Exists(filename))
                return;

            string tempFile = Path.GetTempFileName();

            // read in all the info that is to be preserved
            string documentInfoAsXml;
            TordaraDocumentPreview tordaraDocInfo = TordaraRead.ReadTordaraDocumentPreview(filename);
            TordaraDocumentInfo tordaraDocInfo_New = TordaraRead.ReadTordaraDocumentInfoSection(filename, out documentInfoAsXml, tordaraDocInfo.CompressionMethod);

            // remove the old layer info and add the new one
            tordaraDocInfo_New.DataLayers.RemoveAt(layerIndex);
            // The info list is swapped before reading, but the read loop never reads at
            // layerIndex, so every index it does read still describes a layer as stored in the
            // file.
            tordaraDocInfo_New.DataLayers.Insert(layerIndex, tordaraLayerInfo);

            // read in the data layers
            List<TordaraLayerData> allData = new List<TordaraLayerData>(tordaraDocInfo.NumberOfLayers);
            int layerIndexCounter = 0;
            string errorMsgBitmask;
            foreach (TordaraLayerInfo tordaraLayerInfo_ in tordaraDocInfo_New.DataLayers)
            {
                if (layerIndexCounter == layerIndex)
                    allData.Add(tordaraLayerData);
                else
                {
                    TordaraLayerData tordaraLayerData_ = TordaraRead.ReadTordaraLayerDataSection(filename, layerIndexCounter, tordaraDocInfo_New, out errorMsgBitmask);
                    allData.Add(tordaraLayerData_);
                }

                layerIndexCounter++;
            }
            // update the start byte offsets
            tordaraDocInfo_New.DateLastModified = DateTime.Now;
            tordaraDocInfo_New.DateLastModifiedUtc = DateTime.UtcNow;
            int pixelCount = tordaraDocInfo_New.GeoreferenceInfo.NumberOfColumns * tordaraDocInfo_New.GeoreferenceInfo.NumberOfRows;
            int bitmaskByteCount = sizeof(Int32) * TordaraRead.GetArrayLength(pixelCount, 32);

            // Layers before layerIndex keep their offsets. From the replaced layer on, offsets are
            // rebuilt because the new data may differ in length, for example when its DataType has
            // a different element size.
            if (layerIndex <= tordaraDocInfo_New.DataLayers.Count)
            {
                long offset = 0;
                for (int i = layerIndex; i < tordaraDocInfo_New.DataLayers.Count; i++)
                {
                    if (i > 0)
                        offset = tordaraDocInfo_New.DataLayers[i - 1].BitmaskStartByteOffset + allData[i - 1].GetAllBytes(tordaraDocInfo_New.DataLayers[i - 1].DataType).Length;
                    tordaraDocInfo_New.DataLayers[i].BitmaskStartByteOffset = offset;
                    tordaraDocInfo_New.DataLayers[i].DataStartByteOffset = offset + bitmaskByteCount;
                    offset += allData[i].GetAllBytes(tordaraDocInfo_New.DataLayers[i].DataType).Length;
                }
            }

            string documentInfoXmlNew = CommonLib.HelperCode.SerializeToAndFromString.Serialize(tordaraDocInfo_New);
            byte[] docPreviewBytes = TordaraRead.GetTordaraDocumentPreviewSection(tordaraDocInfo_New, "BRIROREN Image", 1);
            byte[] docInfoBytes = TordaraByteHelpers.SetString(new byte[documentInfoXmlNew.Length], 0, documentInfoXmlNew.Length, documentInfoXmlNew);
            int totalDataByteCount = 0;

            layerIndexCounter = 0;
            foreach (TordaraLayerInfo tordaraLayerInfo_ in tordaraDocInfo_New.DataLayers)
            {
                totalDataByteCount += allData[layerIndexCounter].GetAllBytes(tordaraLayerInfo_.DataType).Length;
                layerIndexCounter++;
            }

            byte[] allLayerData = new byte[totalDataByteCount];
            layerIndexCounter = 0;
            int dataIndex = 0;
            foreach (TordaraLayerInfo tordaraLayerInfo_ in tordaraDocInfo_New.DataLayers)
            {
                byte[] data = allData[layerIndexCounter].GetAllBytes(tordaraLayerInfo_.DataType);
                int len = data.Length;
                Buffer.BlockCopy(data, 0, allLayerData, dataIndex, len);
                dataIndex += len;
                layerIndexCounter++;
            }

            // since the documentInfoAsXml is written one time only, the document preview and info sections
            // will need to be created by the documentInfo
            byte[] tordaraByteArray = TordaraWrite.CreateTordaraByteArray(docPreviewBytes, docInfoBytes, allLayerData, tordaraDocInfo_New.CompressionMethod);
            CommonLib.HelperCode.IO.FileIoHelpers.WriteByteArrayToDisk(tordaraByteArray, tempFile);

            File.Delete(filename);
            File.Move(tempFile, filename);
            File.Delete(tempFile);
        }

        #endregion
    }
}
