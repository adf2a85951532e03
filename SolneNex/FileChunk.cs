/*
 * Carries one serializable slice of a file: its offset, length, bytes, hash and whether it is
 * gzip-compressed, which defaults to false.
 */
using System;

namespace SolneNex
{
    [Serializable]
    public class FileChunk
    {
        public FileChunk()
        {
            IsZipped = false;
        }

        public long StartByte { get; set; }

        public int ChunkLength { get; set; }

        public long FileLength { get; set; }

        public byte[] Chunk { get; set; }

        public string MD5Hash { get; set; }

        public bool IsZipped { get; set; }
    }
}
