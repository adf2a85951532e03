/*
 * Exposes a fixed-layout binary header through properties that read or write straight into one
 * byte array, DataArray. Each property works at a fixed offset: name at 0x00 (32 bytes), version
 * at 0x20, grower at 0x24, farm at 0xA4, field at 0x124, layer count at 0x1A4 and compression at
 * 0x1A8. Text is null-padded ASCII and integers are 4 bytes, handled by TordaraByteHelpers. From
 * 0x1AC a run of variable-length layer previews follows. The Layers getter walks them using the
 * layer count and each layer's own index and tag counts, and the setter packs them back to back.
 */
namespace VelroRa.HelperCode.FileComponents
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class TordaraDocumentPreview
    {
        // Constructors
        public TordaraDocumentPreview(string formatName, int formatVersion, string grower, string farm, string field, List<TordaraLayerPreview> listOfLayerPreviews, TordaraCompressionMethods compressionMethod = TordaraCompressionMethods.GZipStream)
        {
            // A 32 KiB buffer exists before any setter runs, because every setter writes into
            // DataArray; layer previews must fit in the space left after offset 0x1AC or
            // Buffer.BlockCopy throws.
            this.DataArray = new byte[0x8000];

            this.FormatName = formatName;
            this.FormatVersion = formatVersion;
            this.Grower = grower;
            this.Farm = farm;
            this.Field = field;
            // NumberOfLayers is written separately because the Layers setter never updates it, and
            // the Layers getter depends on it to know how many previews to parse.
            this.NumberOfLayers = listOfLayerPreviews.Count;
            this.Layers = listOfLayerPreviews;

            this.CompressionMethod = compressionMethod;
        }

        /// <summary>
        /// Wraps the given buffer without copying or validating it; a short or malformed array only
        /// shows up as an exception when a property is read.
        /// </summary>
        public TordaraDocumentPreview(byte[] array)
        {
            this.DataArray = array;
        }

 
        // Local Properties
        public byte[] DataArray { get; set; }

        public string FormatName
        {
            get
            {
                // The slot is read up to its first zero byte, so a name filling all 32 bytes has
                // no terminator and still decodes whole.
                return TordaraByteHelpers.GetString(this.DataArray, 0, 0x20);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetString(this.DataArray, 0, 0x20, value);
            }
        }

        public int FormatVersion
        {
            get
            {
                return TordaraByteHelpers.GetInt32(this.DataArray, 0x20, 4);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetInt32(this.DataArray, 0x20, 4, value);
            }
        }

        /// <summary>
        /// Gets or sets the grower. ASCII encoding. Fixed length of 128 bytes, padded with '\0'.
        /// </summary>
        /// <value>
        /// The grower.
        /// </value>
        public string Grower
        {
            get
            {
                return TordaraByteHelpers.GetString(this.DataArray, 0x24, 0x80);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetString(this.DataArray, 0x24, 0x80, value);
            }
        }

        /// <summary>
        /// Gets or sets the farm. ASCII encoding. Fixed length of 128 bytes, padded with '\0'.
        /// </summary>
        /// <value>
        /// The farm.
        /// </value>
        public string Farm
        {
            get
            {
                return TordaraByteHelpers.GetString(this.DataArray, 0xa4, 0x80);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetString(this.DataArray, 0xa4, 0x80, value);
            }
        }

        /// <summary>
        /// Gets or sets the field. ASCII encoding. Fixed length of 128 bytes, padded with '\0'.
        /// </summary>
        /// <value>
        /// The field.
        /// </value>
        public string Field
        {
            get
            {
                return TordaraByteHelpers.GetString(this.DataArray, 0x124, 0x80);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetString(this.DataArray, 0x124, 0x80, value);
            }
        }

        public int NumberOfLayers
        {
            get
            {
                return TordaraByteHelpers.GetInt32(this.DataArray, 0x1a4, 4);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetInt32(this.DataArray, 0x1a4, 4, value);
            }
        }

        public TordaraCompressionMethods CompressionMethod
        {
            get
            {
                // The stored integer is cast without a range check, so an unknown number yields an
                // enum value with no named member.
                return (TordaraCompressionMethods)TordaraByteHelpers.GetInt32(this.DataArray, 0x1a8, 4);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetInt32(this.DataArray, 0x1a8, 4, (int)value);
            }
        }

        public List<TordaraLayerPreview> Layers
        {
            get
            {
                List<TordaraLayerPreview> layerPreviews = new List<TordaraLayerPreview>();

                int numberOfLayers = this.NumberOfLayers;
                // 0x1AC (428) is the first byte after the 4-byte compression field at 0x1A8.
                int startIndex = 0x1ac;
                for (int i = 0; i < numberOfLayers; i++)
                {
                    // Makes sure the 272-byte fixed part is present before the counts at +0x108
                    // and +0x10C are read.
                    if ((long)startIndex + 0x110 > this.DataArray.Length)
                    {
                        throw new InvalidDataException("The layer preview section is truncated.");
                    }

                    int indexNamesCount = TordaraByteHelpers.GetInt32(this.DataArray, startIndex + 0x108, 4);
                    int layerTagCount = TordaraByteHelpers.GetInt32(this.DataArray, startIndex + 0x10c, 4);

                    if (indexNamesCount < 0 || layerTagCount < 0)
                    {
                        throw new InvalidDataException("The layer preview holds an invalid index or tag count.");
                    }

                    // Computed in long so large counts cannot wrap past the bounds check; for
                    // example 2 index names and 1 tag give 272 + 3 × 128 = 656 bytes.
                    long layerByteCountLong = 0x110L + (long)indexNamesCount * 0x80 + (long)layerTagCount * 0x80;
                    if ((long)startIndex + layerByteCountLong > this.DataArray.Length)
                    {
                        throw new InvalidDataException("The layer preview section is truncated.");
                    }

                    int layerByteCount = (int)layerByteCountLong;
                    byte[] layerPreview = new byte[layerByteCount];
                    // Each layer receives its own copy, so changes to a returned
                    // TordaraLayerPreview reach DataArray only when Layers is assigned again.
                    Buffer.BlockCopy(this.DataArray, startIndex, layerPreview, 0, layerByteCount);

                    layerPreviews.Add(new TordaraLayerPreview(layerPreview));

                    // The next layer begins right after this one, with no padding.
                    startIndex += layerByteCount;
                }

                return layerPreviews;
            }
            set
            {
                int startIndex = 0x1ac;
                // Layers are written back to back from 0x1AC in list order, matching the order the
                // getter reads them.
                foreach (TordaraLayerPreview lp in value)
                {
                    Buffer.BlockCopy(lp.DataArray, 0, this.DataArray, startIndex, lp.DataArray.Length);
                    startIndex += lp.DataArray.Length;
                }
            }
        }
    }
}
