namespace VelroRa.HelperCode.FileComponents
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A fixed byte layout. Bytes 0-127 hold the layer name and 128-255 the season. Four Int32
    /// fields follow at 256 (derivative type), 260 (index type), 264 (index count) and 268 (tag
    /// count). From 272 come 128 bytes per index name, then 128 bytes per tag.
    /// </summary>
    public class TordaraLayerPreview
    {
        // Constructors
        public TordaraLayerPreview(string layerName, string season, List<string> layerTags, DataDerivativeTypes dataDerivativeType, IndexTypes indexType, List<string> indexNames)
        {
            _numberOfIndexes = indexNames != null ? indexNames.Count : 0;
            _numberOfTags = layerTags != null ? layerTags.Count : 0;

            // Create the byte array holding the information about the layer.
            // The array has two parts. 
            // One fixed size part with the first 0 - 271 bytes (Remeber that the total number of local tags and indexes NOT is known)
            // One part, following the first part, holding the index names and the local tags. Size = 272 + (_numberOfIndexes + _numberOfTags) * 128

            int arraySize = 0x110 + _numberOfIndexes * 0x80 + _numberOfTags * 0x80;
            // For 2 index names and 3 tags the array is 272 + 5 * 128 = 912 bytes.
            this.DataArray = new byte[arraySize];

            this.LayerName = layerName;
            this.Season = season;
            this.DataDerivativeType = dataDerivativeType;
            this.IndexType = indexType;
            // IndexCount must be written before LayerTags, because the tags setter places the
            // first tag after IndexCount * 128 bytes of index names.
            this.IndexCount = _numberOfIndexes;
            this.LayerTagsCount = (layerTags == null ? 0 : layerTags.Count);
            // A null list is replaced here because the IndexNames setter enumerates its value,
            // while the LayerTags setter skips null itself.
            this.IndexNames = indexNames ?? new List<string>();
            this.LayerTags = layerTags;
        }

        public TordaraLayerPreview(byte[] array)
        {
            // The array is taken as given. The counts in it are only checked when IndexNames or
            // LayerTags is read.
            this.DataArray = array;
        }


        // Local properties
        public byte[] DataArray { get; set; }

        /// <summary>
        /// Gets or sets the name of the layer. ASCII encoding. Fixed length of 128 bytes, padded with '\0'.
        /// </summary>
        /// <value>
        /// The name of the layer.
        /// </value>
        public string LayerName
        {
            get
            {
                return TordaraByteHelpers.GetString(this.DataArray, 0, 0x80);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetString(this.DataArray, 0, 0x80, value);
            }
        }

        /// <summary>
        /// Gets or sets the season. ASCII encoding. Fixed length of 128 bytes, padded with '\0'.
        /// </summary>
        /// <value>
        /// The season.
        /// </value>
        public string Season
        {
            get
            {
                return TordaraByteHelpers.GetString(this.DataArray, 0x80, 0x80);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetString(this.DataArray, 0x80, 0x80, value);
            }
        }

        public DataDerivativeTypes DataDerivativeType
        {
            get
            {
                return (DataDerivativeTypes)TordaraByteHelpers.GetInt32(this.DataArray, 0x100, 4);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetInt32(this.DataArray, 0x100, 4, (int)value);
            }
        }

        public IndexTypes IndexType
        {
            get
            {
                return (IndexTypes)TordaraByteHelpers.GetInt32(this.DataArray, 260, 4);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetInt32(this.DataArray, 260, 4, (int)value);
            }
        }

        public int IndexCount
        {
            get
            {
                return TordaraByteHelpers.GetInt32(this.DataArray, 0x108, 4);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetInt32(this.DataArray, 0x108, 4, value);
            }
        }

        public int LayerTagsCount
        {
            get
            {
                return TordaraByteHelpers.GetInt32(this.DataArray, 0x10c, 4);
            }
            set
            {
                this.DataArray = TordaraByteHelpers.SetInt32(this.DataArray, 0x10c, 4, value);
            }
        }

        /// <summary>
        /// Gets or sets the index names. ASCII encoding. Fixed length of 128 bytes each, padded with '\0'.
        /// </summary>
        /// <value>
        /// The index names.
        /// </value>
        public List<string> IndexNames
        {
            get
            {
                int indexCount = this.IndexCount;
                // The size is computed in long so a huge count read from the bytes cannot overflow
                // int and slip past the check.
                if (indexCount < 0 || 0x110L + (long)indexCount * 0x80 > this.DataArray.Length)
                {
                    throw new InvalidDataException("The layer preview holds an invalid index count.");
                }

                List<string> indexNames = new List<string>(indexCount);

                int startIndex = 272;
                for (int i = 0; i < indexCount; i++)
                {
                    indexNames.Add(TordaraByteHelpers.GetString(this.DataArray, startIndex, 0x80));
                    startIndex += 128;
                }
                return indexNames;
            }
            set
            {
                int startIndex = 272;

                // Writing always starts at byte 272 and does not change IndexCount. The number of
                // names written should match IndexCount so the tags land after them.
                foreach (string name in value)
                {
                    this.DataArray = TordaraByteHelpers.SetString(this.DataArray, startIndex, 0x80, name);
                    startIndex += 0x80;
                }
            }
        }

        /// <summary>
        /// Gets or sets the layer tags. ASCII encoding. Fixed length of 128 bytes each, padded with '\0'.
        /// </summary>
        /// <value>
        /// The layer tags.
        /// </value>
        public List<string> LayerTags
        {
            get
            {
                int indexCount = this.IndexCount;
                int layerTagsCount = this.LayerTagsCount;
                if (indexCount < 0 || layerTagsCount < 0 ||
                    0x110L + (long)indexCount * 0x80 + (long)layerTagsCount * 0x80 > this.DataArray.Length)
                {
                    throw new InvalidDataException("The layer preview holds an invalid index or tag count.");
                }

                List<string> layerTags = new List<string>(layerTagsCount);

                // Tags start right after the last index name. With 2 indexes that is byte 272 +
                // 256 = 528.
                int startIndex = 0x110 + indexCount * 0x80;
                for (int i = 0; i < layerTagsCount; i++)
                {
                    layerTags.Add(TordaraByteHelpers.GetString(this.DataArray, startIndex, 0x80));
                    startIndex += 0x80;
                }
                return layerTags;
            }
            set
            {
                int startIndex = 0x110 + this.IndexCount * 0x80;
                if (value != null)
                {
                    foreach (string name in value)
                    {
                        this.DataArray = TordaraByteHelpers.SetString(this.DataArray, startIndex, 0x80, name);
                        startIndex += 0x80;
                    }
                }
            }
        }

        // Local Fields
        private int _numberOfIndexes;
        private int _numberOfTags;
    }
}
