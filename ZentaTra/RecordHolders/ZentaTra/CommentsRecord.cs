/*
 * Holds a comments record as raw bytes, 1024 by default, with Comments converting them to and from
 * text.
 */
namespace RecordHolders.ZentaTra
{
    public class CommentsRecord
    {
        public CommentsRecord()
        {
            DataArray = new byte[1024];
        }

        public CommentsRecord(byte[] array)
        {
            DataArray = array;
        }


        public byte[] DataArray { get; set; }


        public string Comments
        {
            get { return CommentsReader.GetComments(DataArray); }
            // Setting replaces DataArray with a new block instead of writing into the current one.
            set { DataArray = CommentsReader.SetComments(DataArray, value); }
        }

    }
}
