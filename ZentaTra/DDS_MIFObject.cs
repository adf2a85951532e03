/*
 * Loads a whole file into memory and exposes its fixed 256-byte records as typed record objects,
 * each copied out of FileByteArray at a computed offset. Records 0 to 8 hold the file-wide
 * headers. From record 12 on, each channel has its own block of 40 records, so channel n's block
 * starts at record 12 + 40n. Every getter copies fresh bytes on each call, so changing a returned
 * record does not change FileByteArray; SelectiveWrite puts records back on disk at the same
 * offsets.
 */
using System;
using System.IO;
using System.Windows;
using CommonLib.HelperCode;
using RecordHolders.ZentaTra;

namespace ZentaTra
{
    public class DDS_MIFObject
    {
        /// <summary>
        /// Loading happens only when the file exists; otherwise a message is shown and
        /// FileByteArray stays null.
        /// </summary>
        public DDS_MIFObject(string filename)
        {
            Filename = filename;
            if (File.Exists(Filename))
            {
                // The file is read into memory before ProcessMif runs, so the record getters work
                // on that in-memory copy rather than on the file.
                FileByteArray = ReadFileFromDisk(Filename);
                ProcessMif();
            }
            else
                MessageBox.Show("The file you are attempting to open does not appear to exist. Check the full filename below and make sure that an appropriate folder and file are present on your system. " + 
                    Environment.NewLine + Environment.NewLine + filename);
        }

        private void ProcessMif()
        {
            ReadHeaders();
        }

        private void ReadHeaders()
        {
            
        }


        public string Filename { get; set; }
       
        public byte[] FileByteArray { get; set; }

        /// <summary>
        /// Size of one record; every offset in this class is a multiple of it.
        /// </summary>
        private int _recordByteLength = 256;
        
        public MainHeaderInfoRecord MainHeaderInfo
        {
            get
            {
                // The main header is record 0, bytes 0 to 255.
                var arrayToRead = new byte[256] ;
                Buffer.BlockCopy(FileByteArray,0,arrayToRead,0,256);

                return new MainHeaderInfoRecord(arrayToRead);
            }
        }

        public string MainHeaderComments
        {
            get
            {
                var arrayToRead = new byte[4*_recordByteLength] ;
                // The comments span four records starting at byte 256, which is records 1 to 4.
                Buffer.BlockCopy(FileByteArray,1*_recordByteLength,arrayToRead,0,arrayToRead.Length);

                return CommentsReader.GetComments(arrayToRead);
            }
        }

        public GeoreferenceRecord GeoreferenceRecordInfo1
        {
            get
            {
                var arrayToRead = new byte[_recordByteLength];
                // Record 5 starts at byte 1280, and record 6 in GeoreferenceRecordInfo2 follows
                // directly after it.
                Buffer.BlockCopy(FileByteArray, 5* _recordByteLength, arrayToRead, 0, arrayToRead.Length);

                return new GeoreferenceRecord(arrayToRead);
            }
        }

        public GeoreferenceRecord GeoreferenceRecordInfo2
        {
            get
            {
                var arrayToRead = new byte[_recordByteLength];
                Buffer.BlockCopy(FileByteArray, 6 * _recordByteLength, arrayToRead, 0, arrayToRead.Length);

                return new GeoreferenceRecord(arrayToRead);
            }
        }

        public CalibrationRecord CalibrationRecordInfo
        {
            get
            {
                var arrayToRead = new byte[_recordByteLength];
                Buffer.BlockCopy(FileByteArray, 7 * _recordByteLength, arrayToRead, 0, arrayToRead.Length);

                return new CalibrationRecord(arrayToRead);
            }
        }

        public ControlPointFileNameRecord ControlPointFileNameInfo
        {
            get
            {
                var arrayToRead = new byte[_recordByteLength];
                Buffer.BlockCopy(FileByteArray, 8 * _recordByteLength, arrayToRead, 0, arrayToRead.Length);

                return new ControlPointFileNameRecord(arrayToRead);
            }
        }

        public ChannelHeaderInfoRecord GetChannelHeaderInfo(int channelNumberIndex) //zero based index given an array of channels 0,1,2...n
        {
            // Channel blocks start at record 12 and are 40 records long, so for channel 1 the
            // header is at 3072 + 10240 = 13312 bytes, or record 52.
            int startPoint = (12*_recordByteLength) + (_recordByteLength*(channelNumberIndex*40));
            var arrayToRead = new byte[_recordByteLength];
            Buffer.BlockCopy(FileByteArray, startPoint, arrayToRead, 0, arrayToRead.Length);

            return new ChannelHeaderInfoRecord(arrayToRead);
        }

        /// <summary>
        /// The red, green and blue wrappers differ only in the colorOffset they pass: 0, 1 or 2.
        /// </summary>
        public ColorTableRecord GetColorTableRed(int channelNumberIndex) //zero based index given an array of channels 0,1,2...n
        {
            int colorOffset = 0;
            return GetColorTable(channelNumberIndex, colorOffset);
        }

        public ColorTableRecord GetColorTableGreen(int channelNumberIndex) //zero based index given an array of channels 0,1,2...n
        {
            int colorOffset = 1;
            return GetColorTable(channelNumberIndex, colorOffset);
        }

        public ColorTableRecord GetColorTableBlue(int channelNumberIndex) //zero based index given an array of channels 0,1,2...n
        {
            int colorOffset = 2;
            return GetColorTable(channelNumberIndex, colorOffset);

        }

        public ColorTableRecord GetColorTable(int channelNumberIndex, int colorOffset) 
        {
            // Colour tables start one record after the channel header and take two records each.
            // For channel 0 green this gives 3072 + 0 + 256 + 512 = 3840, or record 15, with 512
            // bytes copied.
            int startPoint = (12 * _recordByteLength) + (_recordByteLength * (channelNumberIndex * 40) + _recordByteLength) + (colorOffset * 2 * _recordByteLength);
            var arrayToRead = new byte[2*_recordByteLength];
            Buffer.BlockCopy(FileByteArray, startPoint, arrayToRead, 0, arrayToRead.Length);

            return new ColorTableRecord(arrayToRead);
        }

        public LabelFileNameRecord GetChannelLabelFileName(int channelNumberIndex)//zero based index given an array of channels 0,1,2...n
        {
            // Record 7 of the channel block, which is record 19 for channel 0.
            int startPoint = (12 * _recordByteLength) + (_recordByteLength * (channelNumberIndex * 40) + (7 * _recordByteLength));
            var arrayToRead = new byte[_recordByteLength];
            Buffer.BlockCopy(FileByteArray, startPoint, arrayToRead, 0, arrayToRead.Length);

            return new LabelFileNameRecord(arrayToRead);
        }

        public string GetChannelComments(int channelNumberIndex)//zero based index given an array of channels 0,1,2...n
        {
            // Records 10 to 13 of the channel block, read as 1024 bytes of comments.
            int startPoint = (12 * _recordByteLength) + (_recordByteLength * (channelNumberIndex * 40) + (10 * _recordByteLength));
            var arrayToRead = new byte[4 * _recordByteLength];
            Buffer.BlockCopy(FileByteArray, startPoint, arrayToRead, 0, arrayToRead.Length);

            return CommentsReader.GetComments(arrayToRead);
        }

        public ThematicColorTableEntries GetThematicColorTableEntries(int channelNumberIndex)//zero based index given an array of channels 0,1,2...n
        {
            // 256 entries of 24 bytes is 6144 bytes, or 24 records, filling records 14 to 37 of
            // the channel block.
            int startPoint = (12 * _recordByteLength) + (_recordByteLength * (channelNumberIndex * 40) + (14 * _recordByteLength));
            var arrayToRead = new byte[256*24];
            Buffer.BlockCopy(FileByteArray, startPoint, arrayToRead, 0, arrayToRead.Length);

            return new ThematicColorTableEntries(arrayToRead);
        }

        public FarmProductData GetFarmProductData(int channelNumberIndex)//zero based index given an array of channels 0,1,2...n
        {
            // Records 38 and 39 end the 40-record channel block, so the next channel starts right
            // after them.
            int startPoint = (12 * _recordByteLength) + (_recordByteLength * (channelNumberIndex * 40) + (38 * _recordByteLength));
            var arrayToRead = new byte[2 * _recordByteLength];
            Buffer.BlockCopy(FileByteArray, startPoint, arrayToRead, 0, arrayToRead.Length);

            return new FarmProductData(arrayToRead);
        }



        /// <summary>
        /// The stream is disposed when ReadWholeArray returns or throws.
        /// </summary>
        private byte[] ReadFileFromDisk(string filename)
        {
            using (FileStream fileStream = File.OpenRead(filename))
            {
                return ReadWholeArray(fileStream);
            }
        }

        private byte[] ReadWholeArray(Stream stream)
        {
            // The buffer is sized from the stream length, so the stream must support Length.
            byte[] data = new byte[stream.Length];
            int offset = 0;
            int remaining = data.Length;
            while (remaining > 0)
            {
                // Read may return fewer bytes than asked for, so the loop continues until the
                // buffer is full. A return of 0 before that means the stream ended early, which
                // throws.
                int read = stream.Read(data, offset, remaining);
                if (read <= 0)
                    throw new EndOfStreamException(String.Format("End of stream reached with {0} bytes left to read", remaining));
                remaining -= read;
                offset += read;
            }
            return data;
        }
    }
}
