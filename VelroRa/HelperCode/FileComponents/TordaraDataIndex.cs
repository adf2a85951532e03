/*
 * Holds an optional lookup index for a layer: an index type, a list of names, a list of data
 * types, and a list of entries that map an integer key to a list of string values. The names and
 * types start as empty lists, while the entry list is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace VelroRa.HelperCode.FileComponents
{
    [Serializable]
    public class TordaraDataIndex
    {
        #region Public Properties

        public IndexTypes IndexType
        {
            get { return _indexType; }
            set { _indexType = value; }
        }
        public List<string> IndexNames
        {
            get { return _indexNames; }
            set { _indexNames = value; }
        }
        public List<TordaraDataTypes> IndexDataType
        {
            get { return _indexDataType; }
            set { _indexDataType = value; }
        }
        public List<TordaraDataIndexEntry> Index
        {
            get { return _index; }
            set { _index = value; }
        }

        #endregion
        #region Private Fields

        IndexTypes _indexType;     
        List<string> _indexNames = new List<string>();
        List<TordaraDataTypes> _indexDataType = new List<TordaraDataTypes>();
        /// <summary>
        /// Nothing here ties together the lengths of IndexNames, IndexDataType and each entry's
        /// Value; callers must keep them consistent.
        /// </summary>
        List<TordaraDataIndexEntry> _index;

        #endregion
    }

    [Serializable]
    public class TordaraDataIndexEntry
    {
        #region Public Properties

        public int Key
        {
            get { return _key; }
            set { _key = value; }
        }
        public List<string> Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion
        #region Private Properties

        int _key;
        List<string> _value;

        #endregion
    }
}
