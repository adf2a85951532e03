using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections;

namespace MapLib
{
	public class ZoneClumperUsingBitArrayAndArrays
	{
		/// <summary>
		/// Labels connected cells of equal bit value, joining each cell to its left and upper
		/// neighbours. The result is indexed row-major (y * columnCount + x) and holds ids starting
		/// at 1. Cells never visited stay 0. clumpMembers maps each live id to its cell indices.
		/// stopX and stopY are inclusive (X + Width), so rows up to stopY must lie inside the
		/// arrays.
		/// </summary>
		public static Int32[] FindOriginalZonesByScanMethod(Int32 columnCount,
															Int32 rowCount,
															BitArray bitArray,
															Rect bitArrayBounds,
															out Dictionary<Int32, List<Int32>> clumpMembers)
		{
			Int32 startX = (Int32)bitArrayBounds.X;
			Int32 stopX = (Int32)bitArrayBounds.X + (Int32)bitArrayBounds.Width;
			Int32 startY = (Int32)bitArrayBounds.Y;
			Int32 stopY = (Int32)bitArrayBounds.Y + (Int32)bitArrayBounds.Height;

			clumpMembers = new Dictionary<Int32, List<Int32>>();

			Int32[] clumpIdArray = new Int32[columnCount * rowCount];


			Int32 newClumpId = 1;
			for (Int32 yIndex = startY; yIndex <= stopY; yIndex++)
			{
				Int32 rowOffset = yIndex * columnCount;
				if (yIndex == startY)
				{
					// The first row scans every column, ignoring startX/stopX, and gives each
					// maximal run of equal bits its own id. Bits 1,1,0 give ids 1,1,2. Later rows
					// read their ids from the row above.
					Int32[] previousYClumpIds = new Int32[columnCount];
					for (Int32 xIndex = 0; xIndex < columnCount; xIndex++)
					{
						if (bitArray[rowOffset + xIndex] == true)
						{
							previousYClumpIds[xIndex] = 1;
						}
					}
					Int32 segmentStart = 0;
					for (Int32 xIndex = 1; xIndex < columnCount; xIndex++)
					{
						if (previousYClumpIds[xIndex] != previousYClumpIds[xIndex - 1])
						{
							Int32[] arrayOfIds = new Int32[xIndex - segmentStart];
							for (Int32 i = 0; i < xIndex - segmentStart; i++)
							{
								arrayOfIds[i] = rowOffset + segmentStart + i;
								clumpIdArray[rowOffset + segmentStart + i] = newClumpId;
							}
							clumpMembers.Add(newClumpId, new List<Int32>(arrayOfIds));
							segmentStart = xIndex;
							newClumpId++;
						}
						if (xIndex == columnCount - 1)
						{
							// When the last cell differs, the block above has already closed the
							// previous run and moved segmentStart to this cell. This labels that
							// single cell.
							if (previousYClumpIds[xIndex] != previousYClumpIds[xIndex - 1])
							{
								Int32[] arrayOfIds = new Int32[xIndex + 1 - segmentStart];
								for (Int32 i = 0; i <= xIndex - segmentStart; i++)
								{
									arrayOfIds[i] = rowOffset + segmentStart + i;
									clumpIdArray[rowOffset + segmentStart + i] = newClumpId;
								}
								clumpMembers.Add(newClumpId, new List<Int32>(arrayOfIds));
								segmentStart = xIndex;
								newClumpId++;
							}
							else
							{
								Int32[] arrayOfIds = new Int32[xIndex + 1 - segmentStart];
								for (Int32 i = 0; i <= xIndex - segmentStart; i++)
								{
									arrayOfIds[i] = rowOffset + segmentStart + i;
									clumpIdArray[rowOffset + segmentStart + i] = newClumpId;
								}
								clumpMembers.Add(newClumpId, new List<Int32>(arrayOfIds));
								newClumpId++;
							}
						}
					}
				}
				else
				{
					// A pending "zero" group is a run of cells that differ from the cell above and
					// have no id yet. It is labelled once it either meets a matching cell above
					// (and joins that clump) or ends (and becomes a new clump).
					Boolean beginningGroupZero = false;
					Int32 groupZeroStart = -1;
					for (Int32 xIndex = startX; xIndex <= stopX; xIndex++)
					{
						Int32 clumpId = -1;

						// both the same
						if (bitArray[rowOffset + xIndex] == bitArray[rowOffset + xIndex - columnCount])
						{
							// first in row
							if (xIndex == startX)
							{
								clumpId = clumpIdArray[rowOffset + xIndex - columnCount];
								clumpMembers[clumpId].Add(rowOffset + xIndex);
								clumpIdArray[rowOffset + xIndex] = clumpId;
							}

							// both the same->not first in row->left neighbor same
							else if (bitArray[rowOffset + xIndex] == bitArray[rowOffset + xIndex - 1])
							{
								// above and left already belong to the same clump
								if (clumpIdArray[rowOffset + xIndex - columnCount] == clumpIdArray[rowOffset + xIndex - 1])
								{
									clumpId = clumpIdArray[rowOffset + xIndex - 1];
									clumpMembers[clumpId].Add(rowOffset + xIndex);
									clumpIdArray[rowOffset + xIndex] = clumpId;
								}

								// a pending 0 (zero) group joins the clump above together with this cell
								else if (beginningGroupZero)
								{
									// The whole pending group plus this cell take the id of the
									// clump above.
									clumpId = clumpIdArray[rowOffset + xIndex - columnCount];
									Int32[] clumpIdArrayT = new Int32[xIndex + 1 - groupZeroStart];

									for (Int32 i = groupZeroStart; i <= xIndex; i++)
									{
										clumpIdArray[rowOffset + i] = clumpId;
										clumpIdArrayT[i - groupZeroStart] = rowOffset + i;
									}

									clumpMembers[clumpId].AddRange(new List<Int32>(clumpIdArrayT));
								}

								// left and above clumps differ, merge the clump above into the left one
								else
								{
									clumpId = clumpIdArray[rowOffset + xIndex - 1];
									clumpMembers[clumpId].Add(rowOffset + xIndex);
									clumpIdArray[rowOffset + xIndex] = clumpId;

									// Merging relabels every cell of the upper clump and removes
									// its key, so ids in clumpMembers end up with gaps.
									ChangeClumpId(ref clumpIdArray, ref clumpMembers, clumpIdArray[rowOffset + xIndex - columnCount], clumpId);
								}
							}

							// both the same, not first in row, left not same
							else
							{
								// if we started a new group in 0 (zero), end it as a clump of its own
								if (beginningGroupZero)
								{
									// The value changed, so the pending group ends here as a clump
									// of its own.
									Int32[] clumpIdArrayT = new Int32[xIndex - groupZeroStart];

									for (Int32 i = groupZeroStart; i < xIndex; i++)
									{
										clumpIdArray[rowOffset + i] = newClumpId;
										clumpIdArrayT[i - groupZeroStart] = rowOffset + i;
									}

									clumpMembers.Add(newClumpId, new List<Int32>(clumpIdArrayT));
									newClumpId++;
								}

								clumpId = clumpIdArray[rowOffset + xIndex - columnCount];
								clumpMembers[clumpId].Add(rowOffset + xIndex);
								clumpIdArray[rowOffset + xIndex] = clumpId;
							}

							// reset beginning group flag as current ID already set
							beginningGroupZero = false;

						} // end both the same

						// both are not the same, first in row
						else if (xIndex == startX)
						{
							// start a new 0 (zero) group that is painted once its end is known
							beginningGroupZero = true;
							groupZeroStart = xIndex;

							// a row of a single cell is a clump on its own
							if (xIndex == stopX)
							{
								clumpMembers.Add(newClumpId, new List<Int32>() { rowOffset + xIndex });
								clumpIdArray[rowOffset + xIndex] = newClumpId;

								newClumpId++;

								beginningGroupZero = false;
							}
						}

						// both are not the same, left neighbor matches
						else if (bitArray[rowOffset + xIndex] == bitArray[rowOffset + xIndex - 1])
						{
							// The pending group grows without labelling until its value changes or
							// the row ends.
							if (beginningGroupZero)
							{
								// the end of the row closes the 0 (zero) group
								if (xIndex == stopX)
								{
									Int32[] clumpIdArrayT = new Int32[xIndex + 1 - groupZeroStart];

									for (Int32 i = groupZeroStart; i <= xIndex; i++)
									{
										clumpIdArray[rowOffset + i] = newClumpId;
										clumpIdArrayT[i - groupZeroStart] = rowOffset + i;
									}

									clumpMembers.Add(newClumpId, new List<Int32>(clumpIdArrayT));
									newClumpId++;
								}
							}
							else
							{
								clumpId = clumpIdArray[rowOffset + xIndex - 1];
								clumpMembers[clumpId].Add(rowOffset + xIndex);
								clumpIdArray[rowOffset + xIndex] = clumpId;
							}
						}

						// both are not the same, left neighbor not same
						else
						{
							// A value change closes any pending group as its own clump, and a new
							// pending group starts at this cell.
							if (beginningGroupZero)
							{
								Int32[] clumpIdArrayT = new Int32[xIndex - groupZeroStart];

								for (Int32 i = groupZeroStart; i < xIndex; i++)
								{
									clumpIdArray[rowOffset + i] = newClumpId;
									clumpIdArrayT[i - groupZeroStart] = rowOffset + i;
								}

								clumpMembers.Add(newClumpId, new List<Int32>(clumpIdArrayT));
								newClumpId++;
							}
							else
							{
								beginningGroupZero = true;
							}

							groupZeroStart = xIndex;

							// a last cell of the row that starts a group is a clump on its own
							if (xIndex == stopX)
							{
								clumpMembers.Add(newClumpId, new List<Int32>() { rowOffset + xIndex });
								clumpIdArray[rowOffset + xIndex] = newClumpId;

								newClumpId++;
							}
						}
					}
				}
			}

			return clumpIdArray;
		}

		/// <summary>
		/// oldId must differ from newId, and both must be keys. Otherwise the removal makes the
		/// final lookup fail.
		/// </summary>
		private static void ChangeClumpId(ref Int32[] clumpIdArray, ref Dictionary<Int32, List<Int32>> clumpMembers, Int32 oldId, Int32 newId)
		{
			// The list is taken before Remove so the cells can still be relabelled and moved.
			List<Int32> cells = clumpMembers[oldId];

			clumpMembers.Remove(oldId);

			foreach (var cell in cells)
			{
				clumpIdArray[cell] = newId;
			}

			clumpMembers[newId].AddRange(cells);
		}
	}
}
