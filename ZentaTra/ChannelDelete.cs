/*
 * Removes one channel from a multi-channel file by writing a trimmed copy to a temporary file and
 * moving it over the original, or deletes the file when it holds a single channel. The main header
 * is read first, and its channel count and header length are lowered. The global records, 768 zero
 * bytes and each kept channel's record group then follow in channel order. Pixel data is read from
 * after the original header in one block and copied row by row, skipping the removed channel's
 * record in each row.
 */
using System.IO;
using RecordHolders.ZentaTra;

namespace ZentaTra
{
    public static class ChannelDelete
    {
        public static void Delete(string filename, int index)
        {
            var mainHeader = SelectiveRead.ReadMainHeaderInfoRecord(filename);
            // The source file's channel count, record size and header length are captured before
            // the header is changed below, because the loops and the pixel read need the original
            // values.
            int numberOfChannels = mainHeader.NumberOfChannels;
            int bytesPerDataRecord = mainHeader.BytesPerDataRecord;
            int headerLength = mainHeader.BytesInHeader;
            int channelCount = mainHeader.NumberOfChannels;

            int imageWidth = mainHeader.LastElementOfFile - mainHeader.InitialElementOfFile + 1;
            int imageHeight = mainHeader.LastLineOfFile - mainHeader.InitialLineOfFile + 1;


            // Removing the only channel leaves nothing, so the file itself is deleted and index is
            // not looked at.
            if (mainHeader.NumberOfChannels == 1)
            {
                if (File.Exists(filename))
                    File.Delete(filename);
                return;
            }

            
            //the following code works with more than one channel, not just 2
            
            string tempFile = Path.GetTempFileName();
            // These are lowered before the header bytes are written, so the output describes one
            // channel fewer and a header shorter by one channel header.
            mainHeader.NumberOfChannels = numberOfChannels - 1;
            mainHeader.BytesInHeader -= mainHeader.BytesPerChannelHeader;

            using (FileStream output = File.OpenWrite(tempFile))
            {
                output.Write(mainHeader.DataArray, 0, mainHeader.DataArray.Length);

                var comments = SelectiveRead.ReadMainHeaderComments(filename);
                output.Write(comments.DataArray, 0, comments.DataArray.Length);

                var georeference1 = SelectiveRead.ReadGeoreferenceRecord(filename, 0);
                output.Write(georeference1.DataArray, 0, georeference1.DataArray.Length);

                var georeference2 = SelectiveRead.ReadGeoreferenceRecord(filename, 1);
                output.Write(georeference2.DataArray, 0, georeference2.DataArray.Length);

                var calibration = SelectiveRead.ReadCalibrationRecord(filename);
                output.Write(calibration.DataArray, 0, calibration.DataArray.Length);

                var controlPointFile = SelectiveRead.ReadControlPointFileNameRecord(filename);
                output.Write(controlPointFile.DataArray, 0, controlPointFile.DataArray.Length);

                output.Write(new byte[768], 0, 768);

                // Each kept channel's records go out in this order: header, red, green and blue
                // tables, label and database names, comments, thematic colors, farm product data.
                // Channels keep their source order, with the removed one closed up.
                for (int i = 0; i < numberOfChannels; i++)
                {
                    if (i == index)
                        continue;

                    var channelHeader = SelectiveRead.ReadChannelHeaderInfoRecord(filename, i);
                    output.Write(channelHeader.DataArray, 0, channelHeader.DataArray.Length);

                    var colorTableRed = SelectiveRead.ReadColorTableRecord(filename, i, ColorTableColors.Red);
                    output.Write(colorTableRed.DataArray, 0, colorTableRed.DataArray.Length);
                    var colorTableGreen = SelectiveRead.ReadColorTableRecord(filename, i, ColorTableColors.Green);
                    output.Write(colorTableGreen.DataArray, 0, colorTableGreen.DataArray.Length);
                    var colorTableBlue = SelectiveRead.ReadColorTableRecord(filename, i, ColorTableColors.Blue);
                    output.Write(colorTableBlue.DataArray, 0, colorTableBlue.DataArray.Length);

                    var labelFile = SelectiveRead.ReadLabelFileName(filename, i);
                    output.Write(labelFile.DataArray, 0, labelFile.DataArray.Length);

                    var databaseFile = SelectiveRead.ReadDatabaseFileNameRecord(filename, i);
                    output.Write(databaseFile.DataArray, 0, databaseFile.DataArray.Length);

                    var comments1 = SelectiveRead.ReadChannelHeaderCommentsRecord(filename, i);
                    output.Write(comments1.DataArray, 0, comments1.DataArray.Length);

                    var layerColors = SelectiveRead.ReadThematicColorTableEntries(filename, i);
                    output.Write(layerColors.DataArray, 0, layerColors.DataArray.Length);

                    var farmProductData = SelectiveRead.ReadFarmProductData(filename, i);
                    output.Write(farmProductData.DataArray, 0, farmProductData.DataArray.Length);

                }

                byte[] pixelData;
                int allChannelsDataLength = 0;

                System.Collections.Generic.List<int> bytesPerPixels = new System.Collections.Generic.List<int>();
                //find total byte length of all data being read
                for (int i = 0; i < numberOfChannels; i++)
                {
                    var channelHeader = SelectiveRead.ReadChannelHeaderInfoRecord(filename, i);
                    // Each channel adds imageHeight times bytesPerDataRecord, so 3 channels of
                    // 100-byte records over 2 rows total 600 bytes, giving a row stride of 300.
                    allChannelsDataLength += imageHeight * bytesPerDataRecord;
                    bytesPerPixels.Add((int)channelHeader.BytesPerPixel);
                }

                using (FileStream input = File.OpenRead(filename))
                {
                    // Reading starts at the original header length, where pixel data begins in the
                    // source file.
                    pixelData = SelectiveRead.ReadBytes(input, headerLength, allChannelsDataLength);
                }

                int dataRowPointer = 0;
                // Rows on the outside and channels on the inside keep the output interleaved by
                // line, with each row holding the kept channels' records in order.
                for (int i = 0; i < imageHeight; i++)
                {
                    for (int j = 0; j < numberOfChannels; j++)
                    {
                        if (j == index)
                            continue;
                        // Channel j starts j times bytesPerDataRecord into a row; with the figures
                        // above, row 1 of channel 2 starts at 200 plus 1 times 300, which is byte
                        // 500.
                        dataRowPointer = 0;
                        for (int k = 0; k < j; k++)
                        {
                            dataRowPointer += bytesPerDataRecord;
                        }
                        //calculate current pointer in the channel we are looking at
                        output.Write(pixelData, dataRowPointer + i * (allChannelsDataLength / imageHeight), bytesPerDataRecord);
                    }
                }
            }

            // The original is removed first because File.Move does not overwrite an existing
            // target.
            File.Delete(filename);
            File.Move(tempFile, filename);
            File.Delete(tempFile);

        }
    }
}
