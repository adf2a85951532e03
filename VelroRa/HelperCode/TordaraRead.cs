/*
 * Reads a .tordara file, laid out as a fixed 32768-byte preview block, a body, and a 16-byte MD5
 * hash of everything before it as the last bytes. Readers first check that hash, then find the
 * serialized TordaraDocumentInfo at the start of the body by scanning for its closing tag, and
 * deserialize it. When the body is compressed, the whole file is loaded, the preview and hash are
 * stripped, and the rest is decompressed first. The info's LengthInStringForm and per-layer
 * bitmask/data offsets then locate one layer's live-pixel bitmask and values.
 * GetRasterStoreFromTordara combines these pieces with georeference, index and color table data
 * into a RasterStore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using CommonLib.HelperCode;
using CommonLib.HelperCode.Extensions;
using CommonLib.HelperCode.IO;
using MapLib;
using VelroRa.HelperCode.FileComponents;

namespace VelroRa.HelperCode
{
   /// <summary>
   /// Holds only static helpers and no fields, so the methods share no state and every call reopens
   /// the file by name.
   /// </summary>
   public class TordaraRead
   {
     /// <summary>
     /// Returns the format name parsed from the preview block, without reading the body or checking
     /// the hash.
     /// </summary>
     public static string ReadDocumentPreviewFormatType(string filename)
     {
        // get the first 32768 bytes of the file (preview + fixed section)
        var tordaraDocumentPreview = ReadTordaraDocumentPreview(filename);

        return tordaraDocumentPreview.FormatName;
     }

     /// <summary>
     /// Parses only the fixed preview block, which is enough to learn the format name and
     /// compression method before the body is touched.
     /// </summary>
     public static TordaraDocumentPreview ReadTordaraDocumentPreview(string filename)
      {
        return new TordaraDocumentPreview(ReadPreviewBytes(filename));
      }

     /// <summary>
     /// Reads the preview block from the start of the file through the CommonLib ReadBytes
     /// extension.
     /// </summary>
     public static byte[] ReadPreviewBytes(string filename)
     {
        // Replaced by the read below; the empty array is only an initial value for the variable.
        var previewBytes = new byte[0];
        // read first 32768 bytes
        using (var fs = File.OpenRead(filename))
          {
             previewBytes = fs.ReadBytes(0, 32768);
          }

        return previewBytes;
     }

     /// <summary>
     /// Builds the preview block for a document being written: one TordaraLayerPreview per data
     /// layer, in the same order as DataLayers, together with grower, farm, field and compression
     /// method, and returns the bytes the preview serializes to.
     /// </summary>
     public static byte[] GetTordaraDocumentPreviewSection(TordaraDocumentInfo tordaraDocumentInfo, string fileFormat = "BRIROREN Image", int version = 1)
     {
        var layerPreviewInfo = new List<TordaraLayerPreview>();
        for (int i = 0; i < tordaraDocumentInfo.DataLayers.Count; i++)
          {
             var layerPreview = new TordaraLayerPreview(tordaraDocumentInfo.DataLayers[i].LayerName,
                                                     tordaraDocumentInfo.DataLayers[i].Season.Name,
                                                     tordaraDocumentInfo.DataLayers[i].LayerTags,
                                                     tordaraDocumentInfo.DataLayers[i].DataDerivativeType,
                                                     tordaraDocumentInfo.DataLayers[i].DataIndex.IndexType,
                                                     tordaraDocumentInfo.DataLayers[i].DataIndex.IndexNames);

             layerPreviewInfo.Add(layerPreview);
          }

        var tordaraDocumentInfoPreview = new TordaraDocumentPreview(fileFormat, version, tordaraDocumentInfo.Grower,
                                                              tordaraDocumentInfo.Farm, tordaraDocumentInfo.Field,
                                                              layerPreviewInfo,
                                                              tordaraDocumentInfo.CompressionMethod);

        return tordaraDocumentInfoPreview.DataArray;
     }

     /// <summary>
     /// Reads the preview first, because the body can only be parsed once its compression method is
     /// known, then hands that method to the overload below.
     /// </summary>
     public static TordaraDocumentInfo ReadTordaraDocumentInfoSection(string filename, out string errorMessage)
     {
        var tordaraDocumentPreview = ReadTordaraDocumentPreview(filename);

        return ReadTordaraDocumentInfoSection(filename, out errorMessage, tordaraDocumentPreview.CompressionMethod);
     }

     /// <summary>
     /// Returns null whenever the string reader reports an error, so callers must check
     /// errorMessage before using the result.
     /// </summary>
     public static TordaraDocumentInfo ReadTordaraDocumentInfoSection(string filename, out string errorMessage, TordaraCompressionMethods compressionMethod)
     {
        var tordaraDocumentInfoSerialized = ReadTordaraDocumentInfoSectionAsString(filename, out errorMessage, compressionMethod);

        if (errorMessage.Length == 0)
          {
             var tordaraDocumentInfo = SerializeToAndFromString.Deserialize<TordaraDocumentInfo>(tordaraDocumentInfoSerialized);
             // Later code adds this length to every layer offset, so it marks where the info
             // section ends and the bitmask/data bytes begin inside the body.
             tordaraDocumentInfo.LengthInStringForm = tordaraDocumentInfoSerialized.Length;

             return tordaraDocumentInfo;
          }

        return null;
     }

     /// <summary>
     /// Chooses the plain-text or decompressing reader from compressionMethod and passes its error
     /// message through unchanged.
     /// </summary>
     public static string ReadTordaraDocumentInfoSectionAsString(string filename, out string errorMessage, TordaraCompressionMethods compressionMethod)
     {
        // A preview that says None is not taken as final: if the closing tag never appears in the
        // raw text, the body is retried as GZipStream below.
        if (compressionMethod == TordaraCompressionMethods.None)
          {
             var tordaraDocumentInfoSerialized = ReadUncompressedTordaraDocumentInfoSectionAsString(filename, out errorMessage);
             if (errorMessage.Length == 0)
               {
                  return tordaraDocumentInfoSerialized;
               }
             else if (errorMessage == "TordaraDocumentInfo section not found")
               {
                  // The retry is one level deep, because the recursive call takes the else branch
                  // with the new method; any error from it is returned through errorMessage.
                  compressionMethod = TordaraCompressionMethods.GZipStream;

                  return ReadTordaraDocumentInfoSectionAsString(filename, out errorMessage, compressionMethod);
               }
          }
        else
          {
             return ReadCompressedTordaraDocumentInfoSectionAsString(filename, compressionMethod, out errorMessage);
          }
        // Reached only when the uncompressed read failed for a reason other than the missing tag,
        // such as a bad hash or a missing file; errorMessage then already holds that reason.
        return string.Empty;
     }

     /// <summary>
     /// Returns the ground extent of the grid: origin plus width columns×pixel size and height
     /// rows×pixel size, e.g. 200 columns of 2.5 units give a width of 500. The UTM zone and
     /// hemisphere are derived from the SRID.
     /// </summary>
     public static Rect GetLayerExtents(string filename, out int utmZone, out string utmNS)
     {
        // when a .tordara file is opened read its Header and read xllcorner, yllcorner, ncols, nrows, and cellsize values
        string errorMessage;
        var docInfo = ReadTordaraDocumentInfoSection(filename, out errorMessage);
        // Any read failure gives the sentinel outputs below (zone -1, empty hemisphere,
        // Rect.Empty) rather than an exception.
        if (errorMessage.Length == 0)
          {
             utmZone = UnitConversions.GetUtmZoneFromSRID(docInfo.GeoreferenceInfo.SRID);
             utmNS = UnitConversions.GetUtmNSFromSRID(docInfo.GeoreferenceInfo.SRID);
             return new Rect(docInfo.GeoreferenceInfo.Origin,
                             new Size(
                                   docInfo.GeoreferenceInfo.NumberOfColumns*docInfo.GeoreferenceInfo.PixelSize,
                                   docInfo.GeoreferenceInfo.NumberOfRows*docInfo.GeoreferenceInfo.PixelSize));
          }
        utmZone = -1;
        utmNS = string.Empty;
        return Rect.Empty;
     }

     /// <summary>
     /// Reads the body as text without decompressing it. It checks existence, then non-zero length,
     /// then the MD5 hash, and sets errorMessage to the first check that fails.
     /// </summary>
     private static string ReadUncompressedTordaraDocumentInfoSectionAsString(string filename, out string errorMessage)
     {
        errorMessage = "Failure unknown";
        if (File.Exists(filename))
          {
             var fileInfo = new FileInfo(filename);
             if (fileInfo.Length > 0)
               {
                  // Hashes the whole file before any parsing, so a file with a wrong trailer is
                  // rejected before its text is read.
                  if (TordaraMD5HashIsCorrect(filename))
                    {
                       using (var fs = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read))
                         {
                            var section = new StringBuilder();
                            // Counted in characters decoded by the StreamReader, not in raw bytes.
                            int block_size = 8192; // 8k texts
                            using (var sr = new StreamReader(fs))
                              {
                                 var buffer = new char[block_size];
                                 var startingPosition = 0;
                                 // startingPosition stays 0, so every read refills the buffer from
                                 // its start and only the first numberOfBytesRead characters are
                                 // appended.
                                 var numberOfBytesRead = sr.ReadBlock(buffer, startingPosition, block_size);

                                 // Here an empty read is an exception rather than an errorMessage
                                 // value, unlike the other failures in this method.
                                 if (numberOfBytesRead == 0)
                                   {
                                      throw new Exception("File is 0 bytes");
                                   }

                                 // Text is gathered until the closing tag shows up or the stream
                                 // ends; the whole builder is searched after each block, so a tag
                                 // split across two blocks is still found.
                                 while (numberOfBytesRead > 0)
                                   {
                                      section.Append(buffer, 0, numberOfBytesRead);
                                      // The closing tag is 22 characters long, so if it starts at
                                      // index 40000 the section is cut to end at 40022.
                                      if (section.ToString().Contains("</TordaraDocumentInfo>"))
                                        {
                                           // Everything after the closing tag is layer data or
                                           // hash bytes read as text, so it is dropped before
                                           // returning.
                                           int endOfTordaraDocumentInfo = section.ToString().IndexOf("</TordaraDocumentInfo>") +
                                                                       "</TordaraDocumentInfo>".Length;
                                           // remove extra stuff at the end    
                                           section = section.Remove(endOfTordaraDocumentInfo, section.Length - endOfTordaraDocumentInfo);

                                           // remove the first 32k so that the first element we see is <TordaraDocumentInfo>
                                           section = section.Remove(0, 32768);

                                           // The returned string begins at the character after the
                                           // first 32768 read, which the layer offsets treat as
                                           // the start of the body.
                                           errorMessage = string.Empty;
                                           return section.ToString();
                                        }
                                      // Read, unlike the first ReadBlock, may return fewer
                                      // characters than asked; the loop handles any count and
                                      // stops at 0.
                                      numberOfBytesRead = sr.Read(buffer, startingPosition, block_size - startingPosition);
                                   }

                                 // we looked through the whole document and we did not find a tordaraDocumentInfo segment
                                 errorMessage = "TordaraDocumentInfo section not found";
                              }
                         }
                    }
                  else
                    errorMessage = "Incorrect MD5Hash";
               }
             else
               {
                  // Checked before the hash, so an empty file never reaches the MD5 code, which
                  // needs at least 16 bytes.
                  errorMessage = "File empty";
               }
          }
        else
          {
             errorMessage = "File does not exist";
          }

        return string.Empty;
     }

     /// <summary>
     /// Compressed counterpart of the reader above. It loads the whole file once, checks the
     /// trailer against it, decompresses the body between the preview and the hash, and decodes it
     /// piece by piece until the info section closes.
     /// </summary>
     private static string ReadCompressedTordaraDocumentInfoSectionAsString(string filename, TordaraCompressionMethods compressionMethod, out string errorMessage)
     {
        errorMessage = "Failure unknown";
        if (File.Exists(filename))
          {
             var fileInfo = new FileInfo(filename);
             if (fileInfo.Length > 0)
               {
                  byte[] wholeFile;
                  // open the file and read its contents into a byte array
                  using (var fs = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read))
                    {
                       // The buffer is sized from the stream length, so the loop below fills the
                       // whole file unless the stream ends early.
                       wholeFile = new byte[fs.Length];
                       int numBytesToRead = (int)fs.Length;
                       int numBytesRead = 0;
                       // Read can return fewer bytes than requested, so the loop advances the
                       // offset and shrinks the remaining count until the file is read or Read
                       // returns 0.
                       while (numBytesToRead > 0)
                         {
                            // Read may return anything from 0 to numBytesToRead.
                            int n = fs.Read(wholeFile, numBytesRead, numBytesToRead);
                            // Break when the end of the file is reached.
                            if (n == 0) break;
                            numBytesRead += n;
                            numBytesToRead -= n;
                         }
                       numBytesToRead = wholeFile.Length;
                    }

                  // read the MD5 hash
                  var hashInFile = new byte[16];
                  // The stored hash is the last 16 bytes of the file.
                  Buffer.BlockCopy(wholeFile, wholeFile.Length - 16, hashInFile, 0, 16);

                  // now calculate the MD5 hash of the document
                  var md5 = new MD5CryptoServiceProvider();
                  // The hash covers every byte before the trailer, the preview block included.
                  var hashOfDocument = md5.ComputeHash(wholeFile, 0, wholeFile.Length - 16);

                  // Only a matching hash lets the body be decompressed; otherwise the error is
                  // "Incorrect MD5Hash".
                  if (hashOfDocument.SequenceEqual(hashInFile))
                    {
                       // Shorten incoming byte array
                       var layerData =
                             new byte[wholeFile.Length - 32768 - 16];
                       // The preview is never compressed, so the compressed stream starts right
                       // after it and no 32768-character strip is needed later.
                       Buffer.BlockCopy(wholeFile, 32768, layerData, 0, layerData.Length);

                       // decompress the layers
                       var decompressedData = TordaraCompressionHelpers.DecompressByteArray(layerData, compressionMethod);

                       var section = new StringBuilder();
                       const int bytesToReadInAtATime = 1000;
                       // Chunk size is 1000 bytes, or the whole buffer when it is smaller.
                       int numberOfBytesToRead = bytesToReadInAtATime;
                       if (decompressedData.Length < bytesToReadInAtATime)
                         {
                            numberOfBytesToRead = decompressedData.Length;
                         }
                       // step through the decompressed data 1000s of bytes at a time and look for the    
                       // the presence of the closing TordaraDocumentInfo tag in the string           
                       for (int i = 0; i < decompressedData.Length; i += numberOfBytesToRead)
                         {
                            if (i + numberOfBytesToRead > decompressedData.Length)
                               numberOfBytesToRead = decompressedData.Length - i;
                            section.Append(TordaraByteHelpers.GetString(decompressedData, i, numberOfBytesToRead));
                            // The builder is searched again after every appended chunk, so a tag
                            // split across chunks is still found.
                            if (section.ToString().Contains("</TordaraDocumentInfo>"))
                              {
                                 int endOfTordaraDocumentInfo = section.ToString().IndexOf("</TordaraDocumentInfo>") +
                                                             "</TordaraDocumentInfo>".Length;
                                 // remove extra stuff at the end    
                                 section = section.Remove(endOfTordaraDocumentInfo, section.Length - endOfTordaraDocumentInfo);

                                 // Unlike the uncompressed path, the result starts at the first
                                 // decoded byte of the body.
                                 errorMessage = string.Empty;
                                 return section.ToString();
                              }
                         }
                       // we looked through the whole document and we did not find a tordaraDocumentInfo segment
                       errorMessage = "TordaraDocumentInfo section not found";
                    }
                  else
                    errorMessage = "Incorrect MD5Hash";
               }
             else
               {
                  errorMessage = "File empty";
               }
          }
        else
          {
             errorMessage = "File does not exist";
          }

        return string.Empty;
     }

     /// <summary>
     /// Ceiling division for positive n: n=100, div=32 gives (99/32)+1 = 4. Zero or negative n
     /// gives 0.
     /// </summary>
     public static int GetArrayLength(int n, int div)
     {
        if (n <= 0)
          return 0;
        return (((n - 1)/div) + 1);
     }

     /// <summary>
     /// Counts the set bits of the layer's bitmask, i.e. its live pixels; any read error returns -1
     /// and leaves the reason in errorMessage.
     /// </summary>
     public static int GetLivePixelCount(string filename, int layerIndex, out string errorMessage)
     {
        var tordaraDocumentInfo = ReadTordaraDocumentInfoSection(filename, out errorMessage);
        if (errorMessage.Length == 0)
          {
             var tordaraLayerData = ReadTordaraLayerDataSection(filename, layerIndex, tordaraDocumentInfo, out errorMessage);
             if (errorMessage.Length == 0)
               {
                  return tordaraLayerData.BitMask.CountSetBits();
               }
          }
        return -1;
     }

    
     /// <summary>
     /// Uses the filename, layer index and compression method stored in the preview info, so the
     /// preview itself is not read again here.
     /// </summary>
     public static TordaraLayerData ReadTordaraLayerDataSection(TordaraLayerPreviewInfo tordaraLayerPreviewInfo, out string errorMessage)
     {
        string filename = tordaraLayerPreviewInfo.Filename;
        var layerIndex = tordaraLayerPreviewInfo.LayerIndex;
        var compressionMethod = tordaraLayerPreviewInfo.CompressionMethod;
        var tordaraDocumentInfo = ReadTordaraDocumentInfoSection(filename, out errorMessage, compressionMethod);
        if (errorMessage.Length == 0)
          {
             return ReadTordaraLayerDataSection(filename, layerIndex, tordaraDocumentInfo, out errorMessage);
          }
        return null;
     }

     /// <summary>
     /// Reads one layer's bitmask and values. In the body, the info section is followed, for each
     /// layer, by a bitmask at BitmaskStartByteOffset and values at DataStartByteOffset, both
     /// counted from the end of the info section. A layer's values end one byte before the next
     /// layer's bitmask, and the last layer's values run to the end of the body.
     /// </summary>
     public static TordaraLayerData ReadTordaraLayerDataSection(string filename, int layerIndex, TordaraDocumentInfo tordaraDocumentInfo, out string errorMessage)
     {
        errorMessage = "Failure unknown";
        if (File.Exists(filename))
          {
             var fileInfo = new FileInfo(filename);
             if (fileInfo.Length > 0)
               {
                  // The hash check reads the whole file on every call, before the layer is
                  // located.
                  if (TordaraMD5HashIsCorrect(filename))
                    {
                       try
                         {
                            var compressionMethod = tordaraDocumentInfo.CompressionMethod;
                            // Uncompressed files are read in place: only the bitmask and the value
                            // bytes are fetched from disk, with the preview size added to each
                            // offset.
                            if (compressionMethod == TordaraCompressionMethods.None)
                              {
                                 // Sits outside the inner try, so a failure here reaches the outer
                                 // catch and is reported as a bitmask problem.
                                 var fileBitMask = ReadTordaraBitMaskFromFile(filename, layerIndex, tordaraDocumentInfo);
                                 try
                                   {
                                      var data = ReadTordaraLayerDataFromFile(fileInfo, layerIndex, tordaraDocumentInfo);
                                      errorMessage = String.Empty;
                                      return new TordaraLayerData(fileBitMask, data);
                                   }
                                 catch (Exception e)
                                   {
                                      errorMessage = "Problem reading data: " + e.Message;
                                      return null;
                                   }
                              }
                            // Replaced by the next line.
                            var wholeFile = new byte[0];
                            wholeFile = FileIoHelpers.ReadFileBytes(fileInfo.FullName);
                            // Shorten incoming byte array
                            var layerData = new byte[wholeFile.Length - 32768 - 16];
                            Buffer.BlockCopy(wholeFile, 32768, layerData, 0, layerData.Length);

                            // decompress the layers
                            var decompressedData = TordaraCompressionHelpers.DecompressByteArray(layerData,
                                                                                              compressionMethod);

                            // extract single grid from uncompressed data
                            // num of cols//num rows / 32 * 4 bytes = num bytes for bitmask

                            int nColumns = tordaraDocumentInfo.GeoreferenceInfo.NumberOfColumns;
                            int nRows = tordaraDocumentInfo.GeoreferenceInfo.NumberOfRows;
                            var nDataPoints = nColumns*nRows;
                            // One bit per cell, stored in whole 4-byte ints: 100 cells need 4
                            // ints, so 16 bytes.
                            var numberOfBytesNeededForTheBitMask = 4 * GetArrayLength(nDataPoints, 32);
                            var bitArrayBytes = new byte[numberOfBytesNeededForTheBitMask];

                            // Exceptions thrown by decompression or by this copy are also caught
                            // by the outer handler as "Problem reading bitmask".
                            Buffer.BlockCopy(decompressedData, tordaraDocumentInfo.LengthInStringForm + (int)tordaraDocumentInfo.DataLayers[layerIndex].BitmaskStartByteOffset, bitArrayBytes, 0, numberOfBytesNeededForTheBitMask);
                            var bitMask = ReadTordaraBitMaskFromByteArray(bitArrayBytes, tordaraDocumentInfo);
                            try
                              {
                                 // determine number of values based on i and i+1
                                 var startPt = tordaraDocumentInfo.LengthInStringForm + tordaraDocumentInfo.DataLayers[layerIndex].DataStartByteOffset;
                                 // If another layer follows, the value bytes end one byte before
                                 // its bitmask; otherwise they run to the last decompressed byte.
                                 // E.g. LengthInStringForm 5000, DataStartByteOffset 16 and a next
                                 // bitmask at 416 give bytes 5016..5415, which is 100 values for a
                                 // 4-byte type.
                                 var endPt = tordaraDocumentInfo.NumberOfLayers > layerIndex + 1 ? tordaraDocumentInfo.LengthInStringForm + tordaraDocumentInfo.DataLayers[layerIndex + 1].BitmaskStartByteOffset - 1 : decompressedData.Length - 1;

                                 var singleLayerData = new byte[endPt - startPt + 1];
                                 Buffer.BlockCopy(decompressedData, (int)startPt, singleLayerData, 0,
                                              singleLayerData.Length);
                                 var data = ReadTordaraLayerDataFromByteArray(singleLayerData, layerIndex, tordaraDocumentInfo, 0);
                                 errorMessage = String.Empty;
                                 return new TordaraLayerData(bitMask, data);
                              }
                            catch (Exception e)
                              {
                                 // Falls through to the null return at the end, with the message
                                 // set here.
                                 errorMessage = "Problem reading data: " + e.Message;
                              }
                         }
                       catch (Exception e)
                         {
                            errorMessage = "Problem reading bitmask: " + e.Message;
                         }
                    }
                  else
                    errorMessage = "Incorrect MD5Hash";
               }
             else
               {
                  errorMessage = "File empty";
               }
          }
        else
          {
             errorMessage = "File does not exist";
          }
        return null;
     }

     /// <summary>
     /// Returns every byte after the info section in the (decompressed) body: the bitmasks and
     /// values of all layers together, without splitting them by layer.
     /// </summary>
     public static byte[] ReadTordaraLayerDataSectionBytes(string filename, out string errorMessage)
     {
        errorMessage = "Failure unknown";
        if (File.Exists(filename))
          {
             var fileInfo = new FileInfo(filename);
             if (fileInfo.Length > 0)
               {
                  // If the file is missing, empty or fails the hash, errorMessage stays "Failure
                  // unknown" and null is returned.
                  if (TordaraMD5HashIsCorrect(filename))
                    {
                       var tordaraDocumentPreview = ReadTordaraDocumentPreview(filename);
                       // Reading the info section also sets LengthInStringForm, which is needed to
                       // skip that section below.
                       var tordaraDocumentInfo = ReadTordaraDocumentInfoSection(filename, out errorMessage, tordaraDocumentPreview.CompressionMethod);
                       if (errorMessage.Length == 0)
                         {
                            var wholeFile = new byte[0];
                            wholeFile = FileIoHelpers.ReadFileBytes(fileInfo.FullName);
                            // Shorten incoming byte array
                            var layerData = new byte[wholeFile.Length - 32768 - 16];
                            Buffer.BlockCopy(wholeFile, 32768, layerData, 0, layerData.Length);

                            // decompress the layers
                            byte[] decompressedData;
                            // For an uncompressed body the stripped bytes are used directly,
                            // without a decompression step.
                            if (tordaraDocumentPreview.CompressionMethod == TordaraCompressionMethods.None)
                              {
                                 decompressedData = layerData;
                              }
                            else
                              {
                                  decompressedData = TordaraCompressionHelpers.DecompressByteArray(layerData,
                                                                                              tordaraDocumentPreview.CompressionMethod);
                              }
                             // Drops the leading info section, so the result starts at offset 0 of
                             // the offsets stored in each layer.
                             var newArray = new byte[decompressedData.Length - tordaraDocumentInfo.LengthInStringForm];
                             Buffer.BlockCopy(decompressedData, tordaraDocumentInfo.LengthInStringForm, newArray, 0, newArray.Length);
                             return newArray;
                         }
                    }
               }
          }
        return null;
     }

     /// <summary>
     /// Turns raw value bytes into doubles according to the layer's DataType. The element count is
     /// the byte length divided by the type size, so trailing bytes that do not fill a whole
     /// element are ignored.
     /// </summary>
     private static double[] ReadTordaraLayerDataFromByteArray(byte[] dataArray, int layerIndex, TordaraDocumentInfo tordaraDocumentInfo, int indexIndex = 0)
     {
        var dataType = tordaraDocumentInfo.DataLayers[layerIndex].DataType;
        var sizeOfSingleDataType = TordaraDataTypesByteSizes.Sizes[dataType];
        // e.g. 10 bytes of a 4-byte type give 2 elements.
        var numberOfElements = dataArray.Length / sizeOfSingleDataType;
        var array = new double[numberOfElements];

        // Unsupported types throw from inside the loop, so an empty array returns an empty result
        // even for those types.
        for (int i = 0; i < numberOfElements; i++)
          {
             switch (dataType)
               {
                  case TordaraDataTypes.String:
                  case TordaraDataTypes.Bit:
                     throw new NotSupportedException();
                  case TordaraDataTypes.Sbyte:
                     // The single byte is reinterpreted as signed, so 255 becomes -1.
                     array[i] = (sbyte)dataArray[i*sizeOfSingleDataType];
                     break;
                  case TordaraDataTypes.Byte:
                     array[i] = dataArray[i * sizeOfSingleDataType];
                     break;
                  case TordaraDataTypes.Int16:
                     array[i] = dataArray.GetInt16(i * sizeOfSingleDataType, 2);
                     break;
                  case TordaraDataTypes.Uint16:
                     array[i] = dataArray.GetUInt16(i * sizeOfSingleDataType, 2);
                     break;
                  case TordaraDataTypes.Int32:
                     array[i] = dataArray.GetInt32(i * sizeOfSingleDataType, 4);
                     break;
                  case TordaraDataTypes.Uint32:
                  case TordaraDataTypes.Int64:
                  case TordaraDataTypes.Uint64:
                     throw new NotSupportedException();
                  case TordaraDataTypes.Float:
                     array[i] = dataArray.GetSingle(i * sizeOfSingleDataType, 4);
                     break;
                  case TordaraDataTypes.Double:
                     array[i] = dataArray.GetDouble(i * sizeOfSingleDataType);
                     break;
                  case TordaraDataTypes.RGB24bit:
                     throw new NotSupportedException();
                  case TordaraDataTypes.ARGB32bit:
                     // The packed colour is kept as its signed 32-bit integer value, not split
                     // into channels.
                     array[i] = dataArray.GetInt32(i*sizeOfSingleDataType, 4);
                     break;
                  default:
                     throw new NotSupportedException();
               }
          }
        return array;
     }

     /// <summary>
     /// File-based version of the layer-value reader: the offsets are the ones the decompressed
     /// path uses, plus the 32768-byte preview.
     /// </summary>
     private static double[] ReadTordaraLayerDataFromFile(FileInfo fileInfo, int layerIndex, TordaraDocumentInfo tordaraDocumentInfo)
     {
        // determine number of values based on i and i+1
        long startPt = 32768 + tordaraDocumentInfo.LengthInStringForm + tordaraDocumentInfo.DataLayers[layerIndex].DataStartByteOffset;
        // The last layer stops one byte before the 16-byte hash trailer instead of at the end of
        // the file.
        long endPt = tordaraDocumentInfo.NumberOfLayers > layerIndex + 1 ?
                     32768 + tordaraDocumentInfo.LengthInStringForm + tordaraDocumentInfo.DataLayers[layerIndex + 1].BitmaskStartByteOffset - 1 : 
                     fileInfo.Length - 16 - 1;

        var wholeArray = FileIoHelpers.ReadByteArrayFromDisk(fileInfo.FullName, (int)startPt, (int)(endPt - startPt + 1));
        return ReadTordaraLayerDataFromByteArray(wholeArray, layerIndex, tordaraDocumentInfo);
     }

     /// <summary>
     /// Sizes the BitArray to one bit per grid cell (columns × rows) and loads its storage straight
     /// from the bytes.
     /// </summary>
     private static BitArray ReadTordaraBitMaskFromByteArray(byte[] bitMaskArray, TordaraDocumentInfo tordaraDocumentInfo)
     {
        // bitMaskArray's length must be a factor of 4 because it must contain ints
        var tordaraBitMask = new BitArray(tordaraDocumentInfo.GeoreferenceInfo.NumberOfColumns * tordaraDocumentInfo.GeoreferenceInfo.NumberOfRows);

        // set the bit array's internal values to the bytes that were read in from the file
        tordaraBitMask.SetInternalArrayUsingBytes(bitMaskArray);
        return tordaraBitMask;
     }

     private static BitArray ReadTordaraBitMaskFromFile(string filename, int layerIndex, TordaraDocumentInfo tordaraDocumentInfo)
     {
        // bitMaskArray's length must be a factor of 4 because it must contain ints
        var numberOfDataPoints = tordaraDocumentInfo.GeoreferenceInfo.NumberOfColumns * tordaraDocumentInfo.GeoreferenceInfo.NumberOfRows;
        // Same byte count as in the decompressed path: 4 bytes for every 32 cells, rounded up.
        var numberOfBytes = 4*GetArrayLength(numberOfDataPoints, 32);

        // Counted from the start of the file, so the preview size is added to the layer's body
        // offset.
        long startPt = 32768 + tordaraDocumentInfo.LengthInStringForm + tordaraDocumentInfo.DataLayers[layerIndex].BitmaskStartByteOffset;

        var bytes = FileIoHelpers.ReadByteArrayFromDisk(filename, (int)startPt, numberOfBytes);

        return ReadTordaraBitMaskFromByteArray(bytes, tordaraDocumentInfo);
     }

     /// <summary>
     /// Takes filename, layer index and compression method from the preview info, with no lookup of
     /// the layer list.
     /// </summary>
     public static RasterStore GetRasterStoreFromTordara(TordaraLayerPreviewInfo tordaraLayerPreviewInfo, out string errorMessage)
     {
        return GetRasterStoreFromTordara(tordaraLayerPreviewInfo.Filename, tordaraLayerPreviewInfo.LayerIndex,
                                      tordaraLayerPreviewInfo.CompressionMethod, out errorMessage);
     }


     /// <summary>
     /// Looks up the layer's compression method from the file's layer list, and fails early when
     /// the index is past its end: with 3 layers, index 3 fails because 3 &lt; 4.
     /// </summary>
     public static RasterStore GetRasterStoreFromTordara(string filename, int layerIndex, out string errorMessage)
     {
        var allLayers = TordaraLayerList.GetAllLayers(filename);
        RasterStore rasterStore = null;
        if (allLayers.Count < layerIndex + 1)
          {
             errorMessage = "There are insufficient layers available. The number available is " + allLayers.Count;
             return rasterStore;
          }
        return GetRasterStoreFromTordara(filename, layerIndex, ((TordaraLayerPreviewInfo)allLayers[layerIndex]).CompressionMethod, out errorMessage);
     }

     /// <summary>
     /// Builds a RasterStore for one layer: reads the info and the layer data, checks the UTM
     /// hemisphere and zone from the SRID, then fills the envelope, activity period, grid, index
     /// and color tables. Returns null on any reported error; a multi-index layer throws instead.
     /// </summary>
     public static RasterStore GetRasterStoreFromTordara(string filename, int layerIndex, TordaraCompressionMethods compressionMethod, out string errorMessage)
     {
        var tordaraDocumentInfo = ReadTordaraDocumentInfoSection(filename, out errorMessage, compressionMethod);
        if (errorMessage.Length == 0)
        {
           // A failure here is not returned at once; errorMessage stays non-empty (or is
           // overwritten by the UTM checks), so the build below is skipped.
           var layerData = ReadTordaraLayerDataSection(filename, layerIndex, tordaraDocumentInfo, out errorMessage);

           var utmNS = UnitConversions.GetUtmNSFromSRID(tordaraDocumentInfo.GeoreferenceInfo.SRID);
           var utmZone = UnitConversions.GetUtmZoneFromSRID(tordaraDocumentInfo.GeoreferenceInfo.SRID);
           // When the hemisphere is neither "N" nor "S", the returned text itself becomes the
           // error message.
           if (utmNS != "N" && utmNS != "S")
             {
                errorMessage = utmNS;
             }
           else if (utmZone == -1)
             {
                errorMessage = "An incorrect UTM Zone was encountered.";
             }
           if (errorMessage.Length == 0)
           {
              var rasterStore = new RasterStore(RasterStoreToTordara.ConvertTordaraDataTypeToRasterDataType(tordaraDocumentInfo.DataLayers[layerIndex].DataType),
                                                tordaraDocumentInfo.DataLayers[layerIndex].LayerName);
              rasterStore.Comments = tordaraDocumentInfo.DataLayers[layerIndex].Comments;
              // The envelope size is columns × pixel size by rows × pixel size, starting at the
              // georeference origin.
              rasterStore.Envelope = new Rect(tordaraDocumentInfo.GeoreferenceInfo.Origin.X,
                                              tordaraDocumentInfo.GeoreferenceInfo.Origin.Y,
                                              tordaraDocumentInfo.GeoreferenceInfo.NumberOfColumns*tordaraDocumentInfo.GeoreferenceInfo.PixelSize,
                                              tordaraDocumentInfo.GeoreferenceInfo.NumberOfRows*tordaraDocumentInfo.GeoreferenceInfo.PixelSize);
              rasterStore.UTMNS = utmNS;
              rasterStore.UTMZone = utmZone;

              // A missing activity period becomes the widest range, DateTime.MinValue to
              // DateTime.MaxValue.
              rasterStore.ActivityPeriodStart = tordaraDocumentInfo.DataLayers[layerIndex].Season.ActivityPeriod == null ? DateTime.MinValue : tordaraDocumentInfo.DataLayers[layerIndex].Season.ActivityPeriod.StartDate;
              rasterStore.ActivityPeriodEnd = tordaraDocumentInfo.DataLayers[layerIndex].Season.ActivityPeriod == null ? DateTime.MaxValue : tordaraDocumentInfo.DataLayers[layerIndex].Season.ActivityPeriod.EndDate;

              var tordaraDataIndex = tordaraDocumentInfo.DataLayers[layerIndex].DataIndex;

              if (tordaraDataIndex.IndexType == IndexTypes.None)
              {
                 // Values go into the grid as stored, with cells left unset taking
                 // rasterStore.NullValue; the data unit is copied only in this branch.
                 rasterStore.SetGrid(layerData.GetDataAsGrid(tordaraDocumentInfo.GeoreferenceInfo.NumberOfColumns, tordaraDocumentInfo.GeoreferenceInfo.NumberOfRows, rasterStore.NullValue));
                 rasterStore.DataUnits = tordaraDocumentInfo.DataLayers[layerIndex].DataUnit;
              }
              else if (tordaraDataIndex.IndexType == IndexTypes.Single)
              {
                 var grid = layerData.GetDataAsGrid(tordaraDocumentInfo.GeoreferenceInfo.NumberOfColumns, tordaraDocumentInfo.GeoreferenceInfo.NumberOfRows, rasterStore.NullValue);
                 // convert index
                 if (tordaraDataIndex.IndexDataType[0] == TordaraDataTypes.String)
                   {
                     rasterStore.DataIndex = new Dictionary<string, double>();
                       foreach (var indexEntry in tordaraDataIndex.Index)
                       {
                          rasterStore.DataIndex.Add(indexEntry.Value[0], indexEntry.Key);
                       }
                   }
                 else
                 {
                    // Numeric index: each grid code is replaced by the number it stands for, so
                    // DataIndex is left empty.
                    rasterStore.DataIndex = new Dictionary<string, double>();
                    var rows = tordaraDocumentInfo.GeoreferenceInfo.NumberOfRows;
                    var columns = tordaraDocumentInfo.GeoreferenceInfo.NumberOfColumns;
                    var rasterNullValue = rasterStore.NullValue;
                    // The type changes before the new null value is read, because the null value
                    // can depend on the type; nulls in the grid are mapped from the old null value
                    // to the new one.
                    rasterStore.RasterDataType = RasterDataTypes.Double;
                    var newNullValue = rasterStore.NullValue;
                    for (var x = 0; x < columns; x++)
                    {
                       for (var y = 0; y < rows; y++)
                          {
                             // Cells are addressed [column, row].
                             if (grid[x, y] == rasterNullValue)
                                grid[x, y] = newNullValue;
                             else
                                grid[x, y] =
                                      Convert.ToDouble(tordaraDataIndex.Index.Where(k => k.Key == Math.Round(grid[x, y], 0, MidpointRounding.AwayFromZero)).First().Value[0]);
                          }
                    }
                 }
                 rasterStore.SetGrid(grid);
              }
              else
              {
                 // Not caught here, so it reaches the caller as an exception and not as an
                 // errorMessage value.
                 throw new Exception("Sorry, the program is not sufficiently advanced yet to be able to handle multi-index tordara data layers");
              }

              // A non-empty discrete table sets both the discrete list and a continuous table from
              // it, using rasterStore.ZStatistics, read after the grid has been set.
              if (tordaraDocumentInfo.DataLayers[layerIndex].ColorTable.Discrete != null && tordaraDocumentInfo.DataLayers[layerIndex].ColorTable.Discrete.ColorTableEntries.Count > 0)
              {
                 rasterStore.ColorTableList = CreateDiscreteColorTableFromTordaraDiscreteColorTable(tordaraDocumentInfo.DataLayers[layerIndex].ColorTable.Discrete.ColorTableEntries);
                 rasterStore.ContinuousColorTable = ColorTablesLib.CreateContinuousColorTablesFromColorTableList(rasterStore.ZStatistics, rasterStore.ColorTableList);
              }
              else
              {
                 // With no discrete entries, the continuous table is built over the full double
                 // range.
                 rasterStore.ContinuousColorTable = CreateContinuousColorTableFromTordaraColorTables(tordaraDocumentInfo.DataLayers[layerIndex].ColorTable, double.MinValue, double.MaxValue);
              }
              return rasterStore;
           }
        }
        // if there were problems return null rasterStore
        return null;
     }

     /// <summary>
     /// Prefers a non-empty discrete table. Otherwise it copies the continuous intensities into
     /// 256-entry RGB arrays.
     /// </summary>
     public static ContinuousColorTables CreateContinuousColorTableFromTordaraColorTables(TordaraColorTables tordaraColorTables, double min = double.MinValue, double max = double.MaxValue)
     {
        var continuousColorTable = new ContinuousColorTables();
        if (tordaraColorTables.Discrete != null && tordaraColorTables.Discrete.ColorTableEntries.Count > 0)
        {
           continuousColorTable = CreateContinuousColorTableFromTordaraDiscreteColorTable(tordaraColorTables.Discrete, min, max);
        }
        else
        {
           var colorTableRed = new int[256];
           var colorTableGreen = new int[256];
           var colorTableBlue = new int[256];

           // Entry 0 is never set and stays 0 in every channel; entries 1..255 read source index
           // (int)(255*((i-1)/255.0)), roughly i-1, so i=1 reads source index 0.
           for (int i = 1; i < 256; i++)
           {
              colorTableRed[i] = tordaraColorTables.Continuous.RedIntensity[(int)(255 * ((i - 1) / 255.0))];
              colorTableGreen[i] = tordaraColorTables.Continuous.GreenIntensity[(int)(255 * ((i - 1) / 255.0))];
              colorTableBlue[i] = tordaraColorTables.Continuous.BlueIntensity[(int)(255 * ((i - 1) / 255.0))];
           }

           continuousColorTable.ColorTableRed = colorTableRed;
           continuousColorTable.ColorTableGreen = colorTableGreen;
           continuousColorTable.ColorTableBlue = colorTableBlue;
        }

        return continuousColorTable;
     }

     /// <summary>
     /// Converts the discrete entries to DiscreteColorTableEntry and lets ColorTablesLib spread
     /// them over min..max.
     /// </summary>
     public static ContinuousColorTables CreateContinuousColorTableFromTordaraDiscreteColorTable(TordaraColorTablesDiscrete tordaraColorTablesDiscrete, double min, double max)
     {
        var colorTableEntries = tordaraColorTablesDiscrete.ColorTableEntries;
        var discreteColorTableEntries = CreateDiscreteColorTableFromTordaraDiscreteColorTable(colorTableEntries);
        return ColorTablesLib.CreateContinuousColorTablesFromColorTableList(min, max, discreteColorTableEntries);
     }

     public static List<DiscreteColorTableEntry> CreateDiscreteColorTableFromTordaraDiscreteColorTable(List<TordaraColorTableEntry> entries)
     {
        var discreteColorTableEntries = new List<DiscreteColorTableEntry>(entries.Count);
        foreach (var colorTableEntry in entries)
        {
           // One output entry per input, in the same order, with alpha fixed at 255 (fully
           // opaque).
           discreteColorTableEntries.Add(new DiscreteColorTableEntry(colorTableEntry.MinimumValue, colorTableEntry.MaximumValue, colorTableEntry.RedIntensity, colorTableEntry.GreenIntensity, colorTableEntry.BlueIntensity, 255));
        }

        return discreteColorTableEntries;
     }


     /// <summary>
     /// Loads the whole file and checks its trailer; a missing file returns false without an
     /// exception.
     /// </summary>
     private static bool TordaraMD5HashIsCorrect(string filename)
     {
        if (File.Exists(filename))
          {
             var fileInfo = new FileInfo(filename);
             byte[] wholeFile;
             // open the file and read its contents into a byte array
             using (var fs = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read))
               {
                  wholeFile = new byte[fs.Length];
                  int numBytesToRead = (int)fs.Length;
                  int numBytesRead = 0;
                  // Same read-until-done loop as in the compressed reader: Read may return fewer
                  // bytes than asked and returns 0 at end of file.
                  while (numBytesToRead > 0)
                    {
                       // Read may return anything from 0 to numBytesToRead.
                       int n = fs.Read(wholeFile, numBytesRead, numBytesToRead);
                       // Break when the end of the file is reached.
                       if (n == 0) break;
                       numBytesRead += n;
                       numBytesToRead -= n;
                    }
                  numBytesToRead = wholeFile.Length;
               }

             return TordaraMD5HashIsCorrect(wholeFile);
          }
        return false;
     }

     /// <summary>
     /// True when the last 16 bytes equal the MD5 of all bytes before them; an array shorter than
     /// 16 bytes makes the copy throw instead of returning false.
     /// </summary>
     private static bool TordaraMD5HashIsCorrect(byte[] fullFileByteArray)
       {
          // read the MD5 hash
          var hashInFile = new byte[16];
          Buffer.BlockCopy(fullFileByteArray, fullFileByteArray.Length - 16, hashInFile, 0, 16);

          // now calculate the MD5 hash of the document
          var md5 = new MD5CryptoServiceProvider();
          var hashOfDocument = md5.ComputeHash(fullFileByteArray, 0, fullFileByteArray.Length - 16);

          return hashOfDocument.SequenceEqual(hashInFile);
       }
    
   }
}
