/*
 * Wraps a 512-byte buffer whose whole length holds one file name string, read and written through
 * ByteHelpers.
 */
using System.Text;

namespace RecordHolders.ZentaTra
{
	public class DatabaseFileNameRecord
	{
		public DatabaseFileNameRecord()
		{
			DataArray = new byte[512];
		}
		/// <summary>
		/// Uses the given array directly as the backing buffer.
		/// </summary>
		public DatabaseFileNameRecord(byte[] array)
		{
			DataArray = array;
		}
		public byte[] DataArray { get; set; }
		public string Filename
		{
			get { return global::ZentaTra.ByteHelpers.GetString(DataArray, 0, 512); }
			set{ DataArray = global::ZentaTra.ByteHelpers.SetString(DataArray, 0, 512, value); }
		}
	}
}
