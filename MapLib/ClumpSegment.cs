/*
 * Holds a run as a 32-bit start index and a 16-bit length, both settable after construction.
 */
using System;

namespace MapLib
{
	public class ClumpSegment
	{
		public ClumpSegment(UInt32 startIndex, UInt16 length)
		{
			StartIndex = startIndex;
			Length = length;
		}

		public UInt32 StartIndex
		{
			get;
			set;
		}

		public UInt16 Length
		{
			get;
			set;
		}
	}
}
