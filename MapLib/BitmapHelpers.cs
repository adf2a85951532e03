using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using CommonLib.HelperCode;

namespace MapLib
{
	public static class BitmapHelpers
	{
		/// <summary>
		/// 
		/// This method takes an array of colors (one for each cell in a grid)
		/// and generates a writeable bitmap.
		/// 
		/// </summary>
		public static WriteableBitmap CreateBitmapFromColorGrid(Color[,] colorGrid)
		{
			// for now if have a null grid just return null
			if (colorGrid == null)
				return null;

			int width = colorGrid.GetLength(0);
			int height = colorGrid.GetLength(1);

			// Define the bitmap we are going to create...
			WriteableBitmap wbm = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);

			// each of the (B,G,R) color components is a byte, alpha is a byte
			// so there are 32 bits per pixel or 4 bytes total per pixel...
			int bytes = (wbm.Format.BitsPerPixel + 7) / 8;

			// Stride is the bitmap width * the # of bytes per pixel...
			int stride = wbm.PixelWidth * bytes;

			// total byte buffer size for full bitmap is stride in bytes = pixels wide * bytes per pixel 
			// multiplied by the bitmap height in pixels...
			int bufferSize = stride * wbm.PixelHeight;
			byte[] pixels = new byte[bufferSize];

			Int32Rect rect = new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight);

			int index = 0;
			int iRows = colorGrid.GetLength(1);
			int iCols = colorGrid.GetLength(0);
			for (int rowNum = 0; rowNum < iRows; rowNum++)
			{
				for (int colNum = 0; colNum < iCols; colNum++)
				{
					pixels[index++] = colorGrid[colNum, rowNum].B;          // B
					pixels[index++] = colorGrid[colNum, rowNum].G;          // G
					pixels[index++] = colorGrid[colNum, rowNum].R;          // R
					pixels[index++] = colorGrid[colNum, rowNum].A;          // A
				}
			}

			wbm.WritePixels(rect, pixels, stride, 0);

			// Freeze the writable bitmap so it cannot be edited later...
			wbm.Freeze();

			return wbm;
		}

		/// <summary>
		/// 
		/// This method takes an array of byte colors (one for each cell in a grid)
		/// and generates a writeable bitmap. If there is insufficient memory, a
		/// garbage collect is run and the attempt is repeated once.
		/// 
		/// </summary>
		public static WriteableBitmap CreateBitmapFromByteColorGrid(ByteColor[,] colorGrid, ref string errorMessage)
		{
			WriteableBitmap wbm = null;

			{
				// Attempt to access memory...
				errorMessage = CreateBitmapFromByteColorGrid(colorGrid, ref wbm);

				// If we fail, clear the system memory by running a garbage collect and then retry...
				if (errorMessage.Length > 0)
				{
					if (errorMessage == "Insufficient memory available")
					{
						GC.Collect();
						GC.WaitForPendingFinalizers();
						GC.Collect();

						// Attempt to access memory (again)...
						errorMessage = CreateBitmapFromByteColorGrid(colorGrid, ref wbm);
					}
				}
			}

			return wbm;
		}
		private static string CreateBitmapFromByteColorGrid(ByteColor[,] colorGrid, ref WriteableBitmap writeableBitmap)
		{
			string errorMessage = string.Empty;

			// for now if have a null grid just return null
			if (colorGrid == null)
				return errorMessage;

			try
			{
				int width = colorGrid.GetLength(0);
				int height = colorGrid.GetLength(1);

				// Define the bitmap we are going to create...
				writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);

				// each of the (B,G,R) color components is a byte, alpha is a byte
				// so there are 32 bits per pixel or 4 bytes total per pixel...
				int bytes = (writeableBitmap.Format.BitsPerPixel + 7) / 8;

				// Stride is the bitmap width * the # of bytes per pixel...
				int stride = writeableBitmap.PixelWidth * bytes;

				// total byte buffer size for full bitmap is stride in bytes = pixels wide * bytes per pixel 
				// multiplied by the bitmap height in pixels...
				int bufferSize = stride * writeableBitmap.PixelHeight;
				byte[] pixels = new byte[bufferSize];

				Int32Rect rect = new Int32Rect(0, 0, writeableBitmap.PixelWidth, writeableBitmap.PixelHeight);

				int index = 0;
				int iRows = colorGrid.GetLength(1);
				int iCols = colorGrid.GetLength(0);
				for (int rowNum = 0; rowNum < iRows; rowNum++)
				{
					for (int colNum = 0; colNum < iCols; colNum++)
					{
						pixels[index++] = colorGrid[colNum, rowNum].B;          // B
						pixels[index++] = colorGrid[colNum, rowNum].G;          // G
						pixels[index++] = colorGrid[colNum, rowNum].R;          // R
						pixels[index++] = colorGrid[colNum, rowNum].A;          // A
					}
				}

				writeableBitmap.WritePixels(rect, pixels, stride, 0);
				// Freeze the writable bitmap so it cannot be edited later...
				writeableBitmap.Freeze();
			}
			catch (OutOfMemoryException)
			{
				errorMessage = "Insufficient memory available";
			}
			catch (Exception exception)
			{
				if (exception.Message == "Insufficient memory to continue the execution of the program.")
				{
					errorMessage = "Insufficient memory available";
				}
				else
				{
					errorMessage = exception.Message;
				}
			}

			return errorMessage;
		}
		private static WriteableBitmap CreateBitmapFromByteColorGrid(ByteColor[,] colorGrid)
		{
			// for now if have a null grid just return null
			if (colorGrid == null)
				return null;

			int width = colorGrid.GetLength(0);
			int height = colorGrid.GetLength(1);

			// Define the bitmap we are going to create...
			WriteableBitmap wbm = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);

			// each of the (B,G,R) color components is a byte, alpha is a byte
			// so there are 32 bits per pixel or 4 bytes total per pixel...
			int bytes = (wbm.Format.BitsPerPixel + 7) / 8;

			// Stride is the bitmap width * the # of bytes per pixel...
			int stride = wbm.PixelWidth * bytes;

			// total byte buffer size for full bitmap is stride in bytes = pixels wide * bytes per pixel 
			// multiplied by the bitmap height in pixels...
			int bufferSize = stride * wbm.PixelHeight;
			byte[] pixels = new byte[bufferSize];

			Int32Rect rect = new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight);

			int index = 0;
			int iRows = colorGrid.GetLength(1);
			int iCols = colorGrid.GetLength(0);
			for (int rowNum = 0; rowNum < iRows; rowNum++)
			{
				for (int colNum = 0; colNum < iCols; colNum++)
				{
					pixels[index++] = colorGrid[colNum, rowNum].B;          // B
					pixels[index++] = colorGrid[colNum, rowNum].G;          // G
					pixels[index++] = colorGrid[colNum, rowNum].R;          // R
					pixels[index++] = colorGrid[colNum, rowNum].A;          // A
				}
			}

			wbm.WritePixels(rect, pixels, stride, 0);

			// Freeze the writable bitmap so it cannot be edited later...
			wbm.Freeze();

			return wbm;
		}

		/// <summary>
		/// 
		/// Generates a bitmap from a 2D array of z values using a graded color scale...
		/// 
		/// </summary>
		public static WriteableBitmap CreateBitmap(double[,] zValueArray, GradedColorScale colorScaler)
		{
			int width = zValueArray.GetLength(0);
			int height = zValueArray.GetLength(1);

			// Define the bitmap we are going to create...
			WriteableBitmap wbm = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);

			// each of the (B,G,R) color components is a byte, alpha is a byte
			// so there are 32 bits per pixel or 4 bytes total per pixel...
			int bytes = (wbm.Format.BitsPerPixel + 7) / 8;

			// Stride is the bitmap width * the # of bytes per pixel...
			int stride = wbm.PixelWidth * bytes;

			// total byte buffer size for full bitmap is stride in bytes = pixels wide * bytes per pixel 
			// multiplied by the bitmap height in pixels...
			int bufferSize = stride * wbm.PixelHeight;
			byte[] pixels = new byte[bufferSize];

			Int32Rect rect = new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight);

			int index = 0;
			int rowCount = zValueArray.GetLength(1);
			int colCount = zValueArray.GetLength(0);
			for (int rowNum = 0; rowNum < rowCount; rowNum++)
			{
				for (int colNum = 0; colNum < colCount; colNum++)
				{
					if (Double.IsNaN(zValueArray[colNum, rowNum]) || Double.IsInfinity(zValueArray[colNum, rowNum]))
					{
						pixels[index++] = 255;					// B
						pixels[index++] = 255;					// G
						pixels[index++] = 255;					// R
						pixels[index++] = 0;					// A (Transparent)
					}
					else
					{
						Color tempColor = colorScaler.GetYieldColor(zValueArray[colNum, rowNum]);

						pixels[index++] = tempColor.B;			// B
						pixels[index++] = tempColor.G;			// G
						pixels[index++] = tempColor.R;			// R
						pixels[index++] = tempColor.A;			// A
					}
				}
			}

			wbm.WritePixels(rect, pixels, stride, 0);

			// Freeze the writable bitmap so it cannot be edited later...
			wbm.Freeze();

			return wbm;
		}

		/// <summary>
		/// 
		/// This comes from the "g" (or is it "l") Inverse Dsitance Weight convention
		/// where the height (or rows) are from the left (starting at 0) and widths
		/// are splayed across the top (starting at 0)
		/// 
		/// </summary>
		public static WriteableBitmap CreateLlBitmap(double[,] zValueArray, GradedColorScale colorScaler)
		{
			int width = zValueArray.GetLength(0);
			int height = zValueArray.GetLength(1);

			// Define the bitmap we are going to create...
			WriteableBitmap wbm = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);

			// each of the (B,G,R) color components is a byte, alpha is a byte
			// so there are 32 bits per pixel or 4 bytes total per pixel...
			int bytes = (wbm.Format.BitsPerPixel + 7) / 8;

			// Stride is the bitmap width * the # of bytes per pixel...
			int stride = wbm.PixelWidth * bytes;

			// total byte buffer size for full bitmap is stride in bytes = pixels wide * bytes per pixel 
			// multiplied by the bitmap height in pixels...
			int bufferSize = stride * wbm.PixelHeight;
			byte[] pixels = new byte[bufferSize];

			Int32Rect rect = new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight);

			int index = 0;
			int colCount = zValueArray.GetLength(0);
			int rowCount = zValueArray.GetLength(1);
			for (int rowNum = 0; rowNum < rowCount; rowNum++)
			{
				for (int colNum = 0; colNum < colCount; colNum++)
				{
					if (Double.IsNaN(zValueArray[colNum, rowNum]) || Double.IsInfinity(zValueArray[colNum, rowNum]))
					{
						pixels[index++] = 255;					// B
						pixels[index++] = 255;					// G
						pixels[index++] = 255;					// R
						pixels[index++] = 0;					// A (Transparent)
					}
					else
					{
						Color tempColor = colorScaler.GetYieldColor(zValueArray[colNum, rowNum]);

						pixels[index++] = tempColor.B;			// B
						pixels[index++] = tempColor.G;			// G
						pixels[index++] = tempColor.R;			// R
						pixels[index++] = tempColor.A;			// A
					}
				}
			}

			wbm.WritePixels(rect, pixels, stride, 0);

			// Freeze the writable bitmap so it cannot be edited later...
			wbm.Freeze();

			return wbm;
		}

		public static Color GetColorFromRasterStore(RasterStore rasterStore, double val)
		{
			if ((rasterStore.ColorTableList == null) || (rasterStore.ColorTableList.Count == 0))
			{
				DataStatistics stats = rasterStore.ZStatistics;

				int imageByte = (stats.Range == 0)
					? 1
					: (1 + System.Convert.ToInt32(254 * (val - stats.Minimum) / stats.Range));

				return MatchColorToContinuousColorTable(rasterStore.ContinuousColorTable, imageByte);
			}
			else
			{
				return MatchColorToDiscreteColorTable(rasterStore.ColorTableList, val);
			}
		}

		public static ByteColor MatchByteColorToDiscreteColorTable(List<DiscreteColorTableEntry> list, double value)
		{
			#region Original ColorTable Lookup Criteria
			double minimum = Double.MaxValue;
			double maximum = Double.MinValue;

			// Default to Opaque Black (A=Opaque, R=0, G=0, B=0)
			ByteColor entryForMinimum = new ByteColor(255, 0, 0, 0);
			// Almost all rasters we get if thematic, are single banded pixel indexed images, so the null value
			// will always have a value of '0'.  We can't actually check to make sure the value is '0' since there
			// is no value information at this point, but in the case where it won't be, you can modify this to
			// match that criteria.
			// Default to Opaque White (A=Opaque, R=255, G=255, B=255)
			ByteColor entryForMaximum = new ByteColor(255, 255, 255, 255);

			foreach (DiscreteColorTableEntry entry in list)
			{
				// Check for exact match first (tweaked to allow an exact match to the nearest point)
				if (((entry.Minimum == entry.Maximum) && (value == entry.Minimum)) || ((entry.Minimum <= value) && (value < entry.Maximum)))
					return new ByteColor((byte)entry.Opacity, (byte)entry.Red, (byte)entry.Green, (byte)entry.Blue);

				// First use this loop to determine the values for either end of the spectrum...
				if (entry.Minimum < minimum)
				{
					minimum = entry.Minimum;
					entryForMinimum = new ByteColor((byte)entry.Opacity, (byte)entry.Red, (byte)entry.Green, (byte)entry.Blue);
				}
				else if (entry.Maximum >= maximum)
				{
					maximum = entry.Maximum;
					entryForMaximum = new ByteColor((byte)entry.Opacity, (byte)entry.Red, (byte)entry.Green, (byte)entry.Blue);
				}
			}
			// Select the value closest to the min or max...
			return ((value < minimum) ? entryForMinimum : entryForMaximum);
			#endregion
		}

		public static Brush MatchBrushToDiscreteColorTable(List<DiscreteColorTableEntry> list, double value)
		{
			return (new SolidColorBrush(MatchColorToDiscreteColorTable(list, value)));
		}

		public static Color MatchColorToDiscreteColorTable(List<DiscreteColorTableEntry> list, double value)
		{
			#region Original ColorTable Lookup Criteria
			double minimum = double.MaxValue;
			double maximum = double.MinValue;

			// Default to Opaque Black (A=Opaque, R=0, G=0, B=0)
			Color entryForMinimum = Color.FromArgb(255, 0, 0, 0);
			// Almost all rasters we get if thematic, are single banded pixel indexed images, so the null value
			// will always have a value of '0'.  We can't actually check to make sure the value is '0' since there
			// is no value information at this point, but in the case where it won't be, you can modify this to
			// match that criteria.
			// Default to Opaque White (A=Opaque, R=255, G=255, B=255)
			Color entryForMaximum = Color.FromArgb(255, 255, 255, 255);

			foreach (DiscreteColorTableEntry entry in list)
			{
				// Check for exact match first (tweaked to allow an exact match to the nearest point)
				if (((entry.Minimum == entry.Maximum) && (value == entry.Minimum)) || ((entry.Minimum <= value) && (value < entry.Maximum)))
					return Color.FromArgb((byte)entry.Opacity, (byte)entry.Red, (byte)entry.Green, (byte)entry.Blue);

				// First use this loop to determine the values for either end of the spectrum...
				if (entry.Minimum < minimum)
				{
					minimum = entry.Minimum;
					entryForMinimum = Color.FromArgb((byte)entry.Opacity, (byte)entry.Red, (byte)entry.Green, (byte)entry.Blue);
				}
				else if (entry.Maximum >= maximum)
				{
					maximum = entry.Maximum;
					entryForMaximum = Color.FromArgb((byte)entry.Opacity, (byte)entry.Red, (byte)entry.Green, (byte)entry.Blue);
				}
			}
			// Select the value closest to the min or max...
			return ((value < minimum) ? entryForMinimum : entryForMaximum);
			#endregion
		}

		public static Color MatchColorToContinuousColorTable(ContinuousColorTables table, int scaledValue)
		{
			if ((scaledValue < 1) || (scaledValue > 255))
			{
				return Color.FromArgb(0, 0, 0, 0);		// Transparent Black...
			}
			else
			{
				return Color.FromArgb(255, (byte)table.ColorTableRed[scaledValue], (byte)table.ColorTableGreen[scaledValue], (byte)table.ColorTableBlue[scaledValue]);
			}
		}

		public static ByteColor MatchByteColorToContinuousColorTable(ContinuousColorTables table, int scaledValue)
		{
			if ((scaledValue < 1) || (scaledValue > 255))
			{
				return new ByteColor(0, 0, 0, 0);		// Transparent Black...
			}
			else
			{
				return new ByteColor(255, (byte)table.ColorTableRed[scaledValue], (byte)table.ColorTableGreen[scaledValue], (byte)table.ColorTableBlue[scaledValue]);
			}
		}

		public static Brush MatchBrushToContinuousColorTable(ContinuousColorTables table, int scaledValue)
		{
			return (new SolidColorBrush(MatchColorToContinuousColorTable(table, scaledValue)));
		}

		public static ByteColor[] GetByteColorArrayFromContinuousColorTable(ContinuousColorTables table)
		{
			ByteColor[] byteColorArray = new ByteColor[256];

			byteColorArray[0] = new ByteColor(0, 0, 0, 0);		// Transparent Black...
			for (int i = 1; i < 256; i++)
			{
				byteColorArray[i] = new ByteColor(255, (byte)table.ColorTableRed[i], (byte)table.ColorTableGreen[i], (byte)table.ColorTableBlue[i]);
			}

			return byteColorArray;
		}

		public static WriteableBitmap CreateBitmap(RasterStore rasterStore)
		{
			if (rasterStore == null)
			{
				return null;
			}

			WriteableBitmap wbm;

			if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore))
			{
				wbm = CreateBitmapUsingThematicColors(rasterStore);
			}
			else
			{
				wbm = CreateBitmapUsingContinuousColors(rasterStore);
			}
			return wbm;
		}

		public static WriteableBitmap CreateBitmapUsingThematicColors(RasterStore rasterStore)
		{
			return CreateBitmapUsingThematicColors(rasterStore.GetGrid(), rasterStore.NullValue, rasterStore.ColorTableList);
		}

		public static WriteableBitmap CreateBitmapUsingThematicColors(double[,] zValueArray, double nullValue, List<DiscreteColorTableEntry> colortableList)
		{
			ByteColor[,] byteColorGrid = new ByteColor[zValueArray.GetLength(0), zValueArray.GetLength(1)];
			ByteColor transparentByteColor = new ByteColor(0, 0, 0, 0);

			int numberOfRows = zValueArray.GetLength(0);
			int numberOfCols = zValueArray.GetLength(1);

			for (int rowNumber = 0; rowNumber < numberOfRows; rowNumber++)
			{
				double currentValue = Double.NaN;
				double currentValueCache = Double.NaN;
				ByteColor currentColor = new ByteColor();

				for (int columnNumber = 0; columnNumber < numberOfCols; columnNumber++)
				{
					currentValue = zValueArray[rowNumber, columnNumber];

					if (currentValue == nullValue)
					{
						byteColorGrid[rowNumber, columnNumber] = transparentByteColor;
					}
					else
					{
						if (currentValueCache != currentValue)
						{
							currentColor = BitmapHelpers.MatchByteColorToDiscreteColorTable(colortableList, currentValue);
							currentValueCache = currentValue;
						}
						byteColorGrid[rowNumber, columnNumber] = currentColor;
					}
				}
			}
			return CreateBitmapFromByteColorGrid(byteColorGrid);
		}

		public static WriteableBitmap CreateBitmapUsingThematicColorsConvertedToContinuousColors(RasterStore rasterStore)
		{
			return CreateBitmapUsingThematicColorsConvertedToContinuousColors(rasterStore.GetGrid(), rasterStore.NullValue, rasterStore.ZStatistics,
                                                                              rasterStore.ColorTableList, rasterStore.RasterDataType);
		}

		public static WriteableBitmap CreateBitmapUsingThematicColorsConvertedToContinuousColors(double[,] grid, double nullValue, DataStatistics dataStatistics, 
			                                                                                     List<DiscreteColorTableEntry> colorTableList,
                                                                                                 RasterDataTypes rasterDataType)
		{
			return CreateBitmapUsingContinuousColors(grid, nullValue, dataStatistics, ColorTablesLib.CreateContinuousColorTablesFromColorTableList(dataStatistics, colorTableList), rasterDataType);
		}

		public static WriteableBitmap CreateBitmapUsingContinuousColors(RasterStore rasterStore)
		{
			if (rasterStore != null)
			{
				return CreateBitmapUsingContinuousColors(rasterStore.GetGrid(), rasterStore.NullValue, rasterStore.ZStatistics, rasterStore.ContinuousColorTable, rasterStore.RasterDataType);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// A bitmap of a grid whose cells hold packed ARGB colours (as read from a bitmap).
		/// </summary>
		public static WriteableBitmap CreateBitmapUsingContinuousColors(double[,] zValueArray, double nullValue)
		{
			return CreateBitmapUsingContinuousColors(zValueArray, nullValue, null, null, RasterDataTypes.ARGBByte);
		}

		public static WriteableBitmap CreateBitmapUsingContinuousColors(RasterStore rasterStore, DataStatistics dataStatistics)
		{
			return CreateBitmapUsingContinuousColors(rasterStore.GetGrid(), rasterStore.NullValue, dataStatistics, rasterStore.ContinuousColorTable, rasterStore.RasterDataType);
		}

		public static WriteableBitmap CreateBitmapUsingContinuousColors(double[,] zValueArray, double nullValue, DataStatistics stats, ContinuousColorTables continuousColorTables,
                                                                        RasterDataTypes rasterDataType)
		{
			string errorMessage = String.Empty;
			WriteableBitmap wbm = null;

			try
			{
				ByteColor[,] byteColorGrid = new ByteColor[zValueArray.GetLength(0), zValueArray.GetLength(1)];
				int rowCount = byteColorGrid.GetLength(1);
				ByteColor transparentByteColor = new ByteColor(0, 0, 0, 0);

				// type cast from double to int...
				if (rasterDataType == RasterDataTypes.ARGBByte)
				{
					for (int colNum = 0; colNum < zValueArray.GetLength(0); colNum++)
					{
						for (int rowNum = 0; rowNum < rowCount; rowNum++)
						{
							int val = (int)zValueArray[colNum, rowNum];

							if (val == nullValue)
							{
								byteColorGrid[colNum, rowNum] = transparentByteColor;
							}
							else if (val == 0)
							{
								byteColorGrid[colNum, rowNum] = new ByteColor(0, 0, 0, 0);
							}
							else
							{
								byteColorGrid[colNum, rowNum] = new ByteColor(255, (byte)(val >> 16),
																				  (byte)(val >>  8),
																				  (byte)(val));
							}
						}
					}
				}
				else
				{
					double statsMin = stats.Minimum;
					double statsRange = stats.Range;

					// The columns are colored in parallel...
					ByteColor[] byteColorArray = GetByteColorArrayFromContinuousColorTable(continuousColorTables);

					int colLength = zValueArray.GetLength(0);

					Parallel.For(0, colLength, myArr);
					void myArr(int x)
					{
						for (int y = 0; y < rowCount; y++)
						{
							double val = zValueArray[x, y];
							if (val == nullValue)
							{
								byteColorGrid[x, y] = transparentByteColor;
							}
							else
							{
								byteColorGrid[x, y] = byteColorArray[(statsRange == 0) ? 128 : (1 + (int)(254 * (val - statsMin) / statsRange))];
							}
						}
					}
				}
				wbm = CreateBitmapFromByteColorGrid(byteColorGrid, ref errorMessage);
			}
			catch (OutOfMemoryException)
			{
				errorMessage = "Insufficient memory available";
			}
			catch (Exception exception)
			{
				errorMessage = exception.Message;
			}
			if (errorMessage.Length == 0) 
			{
				//Just return
				return wbm;
			}
			if (errorMessage == "Insufficient memory available")
			{
				MessageBox.Show("There was insufficient memory available to complete this operation. Try closing some applications and trying again...");
			}
			else
			{
				MessageBox.Show("There was an error while attempting to map data in BitmapHelpers." + Environment.NewLine + errorMessage);
			}
			return null;
		}

		public static int ScaledValue(double value, DataStatistics stats)
		{
			return (stats.Range == 0)
				? 128	// use 128 as the mid way point... just use the same value....
				: (1 + Convert.ToInt32(254 * (value - stats.Minimum) / stats.Range));
		}

		public static int ScaledValue(double value, DataStatistics stats, RasterDataTypes rasterDataType)
		{
			int valueAsInt = Int32.MinValue;
			try
			{
				if (rasterDataType == RasterDataTypes.Byte)
				{
					valueAsInt = (int)value + 1;
				}
				else
				{
					valueAsInt = (stats.Range == 0)
						? 128	// use 128 as the mid way point... just use the same value....
						: (1 + Convert.ToInt32(254 * (value - stats.Minimum) / stats.Range));
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return valueAsInt;
		}

		public static WriteableBitmap CreateHorizontalGradationalBitmap(int width, int height, ContinuousColorTables continuousColorTables)
		{
			int[,] intArray = new int[width, height];

			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					intArray[i, j] = (i * 255) / width;
				}
			}

			// Define the bitmap we are going to create...
			WriteableBitmap wbm = new WriteableBitmap(intArray.GetLength(0), intArray.GetLength(1), 96, 96, PixelFormats.Pbgra32, null);

			// each of the (B,G,R) color components is a byte, alpha is a byte
			// so there are 32 bits per pixel or 4 bytes total per pixel...
			int bytes = (wbm.Format.BitsPerPixel + 7) / 8;

			// Stride is the bitmap width * the # of bytes per pixel...
			int stride = wbm.PixelWidth * bytes;

			// total byte buffer size for full bitmap is stride in bytes = pixels wide * bytes per pixel 
			// multiplied by the bitmap height in pixels...
			int bufferSize = stride * wbm.PixelHeight;
			byte[] pixels = new byte[bufferSize];

			Int32Rect rect = new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight);

			int index = 0;
			int rowCount = intArray.GetLength(1);
			int colCount = intArray.GetLength(0);
			for (int rowNum = 0; rowNum < rowCount; rowNum++)
			{
				for (int colNum = 0; colNum < colCount; colNum++)
				{
					if (Double.IsNaN(intArray[colNum, rowNum]))
					{
						pixels[index++] = 255;					// B
						pixels[index++] = 255;					// G
						pixels[index++] = 255;					// R
						pixels[index++] = 0;					// A (Transparent)
					}
					else
					{
						Color tempColor = MatchColorToContinuousColorTable(continuousColorTables, intArray[colNum, rowNum]);

						pixels[index++] = tempColor.B;			// B
						pixels[index++] = tempColor.G;			// G
						pixels[index++] = tempColor.R;			// R
						pixels[index++] = tempColor.A;			// A
					}
				}
			}

			wbm.WritePixels(rect, pixels, stride, 0);

			// Freeze the writable bitmap so it cannot be edited later...
			wbm.Freeze();

			return wbm;
		}

		public static bool SaveImageOfRasterStore(RasterStore rasterStore, string filename)
		{
			bool successFlag = false;

			try
			{
				WriteableBitmap wbm;
				if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore))
				{
					wbm = CreateBitmapUsingThematicColors(rasterStore);
				}
				else
				{
					wbm = CreateBitmapUsingContinuousColors(rasterStore);
				}

				using (Stream stream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					string extension = Path.GetExtension(filename).ToLowerInvariant();
					BitmapEncoder encoder = null;
					switch (extension)
					{
						case ".gif":
							{
								encoder = new GifBitmapEncoder();
								break;
							}
						case ".png":
							{
								encoder = new PngBitmapEncoder();
								break;
							}
						case ".jpg":
							{
								encoder = new JpegBitmapEncoder { QualityLevel = 100 };
								break;
							}
						case ".bmp":
							{
								encoder = new BmpBitmapEncoder();
								break;
							}
						case ".tif":
						case ".tiff":
							{
								encoder = new TiffBitmapEncoder {
									Compression = TiffCompressOption.None
								};
								break;
							}
						default:
							{
								MessageBox.Show("Sorry, that file type is not supported!");
								break;
							}
					}

					if (encoder != null)
					{
						FormatConvertedBitmap fcb = new FormatConvertedBitmap();
						fcb.BeginInit();
						fcb.Source = wbm;
						fcb.DestinationFormat = PixelFormats.Bgra32;
						fcb.EndInit();
						encoder.Frames.Add(BitmapFrame.Create(fcb));
						encoder.Save(stream);
						successFlag = true;
					}
				}
			}
			catch (Exception)
			{
			}

			return successFlag;
		}

		/// <summary>
		/// Removes the rows and columns along each edge that hold only null values
		/// and adjusts the location and size to match the trimmed grid.
		/// </summary>
		public static double[,] TrimNullEdges(double[,] zValueArray, ref Point location, ref Size size, double cellWidth, double cellHeight, double NullValue)
		{
			int colCount = zValueArray.GetLength(0);
			int rowCount = zValueArray.GetLength(1);

			// *** TRIM NULL EDGES ***
			// each null count is set to zero by default so if cannot trim any null edges, 
			// it stays zero and nothing gets removed...

			// TOP...
			// Check the entire top row, if all null values, increment flag and loop through searching
			// again for next row trimming until there's a row with an entry that is not null...
			int topNullCount = 0;
			for (int rowNum = 0; rowNum < rowCount; rowNum++) {
				bool nullFoundFlag = true;
				for (int colNum = 0; colNum < colCount; colNum++) {
					if (zValueArray[colNum, rowNum] != NullValue) {
						nullFoundFlag = false;
						break;
					}
				}
				if (!nullFoundFlag) break;
				topNullCount++;
			}
			if (topNullCount > 0) {
				zValueArray = TrimTopNullEdge(zValueArray, topNullCount);
				rowCount = zValueArray.GetLength(1);
			}

			// BOTTOM...
			int bottomNullCount = 0;
			for (int rowNum = rowCount - 1; rowNum >= 0; rowNum--) {
				bool nullFoundFlag = true;
				for (int colNum = 0; colNum < colCount; colNum++) {
					if (zValueArray[colNum, rowNum] != NullValue) {
						nullFoundFlag = false;
						break;
					}
				}
				if (!nullFoundFlag) break;
				bottomNullCount++;
			}
			if (bottomNullCount > 0) {
				zValueArray = TrimBottomNullEdge(zValueArray, bottomNullCount);
				rowCount = zValueArray.GetLength(1);	// recalculate the array length...
			}

			// LEFT...
			int leftNullCount = 0;
			for (int colNum = 0; colNum < colCount; colNum++) {
				bool nullFoundFlag = true;
				for (int rowNum = 0; rowNum < rowCount; rowNum++) {
					if (zValueArray[colNum, rowNum] != NullValue) {
						nullFoundFlag = false;
						break;
					}
				}
				if (!nullFoundFlag) break;
				leftNullCount++;
			}
			if (leftNullCount > 0) {
				zValueArray = TrimLeftNullEdge(zValueArray, leftNullCount);
				colCount = zValueArray.GetLength(0);	// recalculate the array length...
			}

			// RIGHT...
			int rightNullCount = 0;
			for (int colNum = colCount - 1; colNum >= 0; colNum--) {
				bool nullFoundFlag = true;
				for (int rowNum = 0; rowNum < rowCount; rowNum++) {
					if (zValueArray[colNum, rowNum] != NullValue) {
						nullFoundFlag = false;
						break;
					}
				}
				if (!nullFoundFlag) break;
				rightNullCount++;
			}
			if (rightNullCount > 0) {
				zValueArray = TrimRightNullEdge(zValueArray, rightNullCount);
				colCount = zValueArray.GetLength(0);	// recalculate the array length...
			}

			// *** RESET the location and size ***
			location = new Point(location.X + (cellWidth * leftNullCount), location.Y + (cellHeight * bottomNullCount));
			size = new Size(size.Width - (cellWidth * leftNullCount) - (cellWidth * rightNullCount), size.Height - (cellHeight * bottomNullCount) - (cellHeight * topNullCount));

			return zValueArray;
		}
		private static double[,] TrimTopNullEdge(double[,] zValueArray, int rowsToRemove)
		{
			int colCount = zValueArray.GetLength(0);
			int rowCount = zValueArray.GetLength(1);

			int newRowCount = rowCount - rowsToRemove;

			double[,] newZValueArray = new double[colCount, newRowCount];

			for (int rowNum = rowsToRemove; rowNum < rowCount; rowNum++)
			{
				for (int colNum = 0; colNum < colCount; colNum++)
				{
					newZValueArray[colNum, (rowNum - rowsToRemove)] = zValueArray[colNum, rowNum];
				}
			}
			return newZValueArray;
		}
		private static double[,] TrimBottomNullEdge(double[,] zValueArray, int rowsToRemove)
		{
			int colCount = zValueArray.GetLength(0);
			int rowCount = zValueArray.GetLength(1);

			int newRowCount = rowCount - rowsToRemove;

			double[,] newZValueArray = new double[colCount, newRowCount];

			for (int rowNum = 0; rowNum < (rowCount - rowsToRemove); rowNum++)
			{
				for (int colNum = 0; colNum < colCount; colNum++)
				{
					newZValueArray[colNum, rowNum] = zValueArray[colNum, rowNum];
				}
			}
			return newZValueArray;
		}
		private static double[,] TrimLeftNullEdge(double[,] zValueArray, int columnsToRemove)
		{
			int colCount = zValueArray.GetLength(0);
			int rowCount = zValueArray.GetLength(1);

			int newColCount = colCount - columnsToRemove;

			double[,] newZValueArray = new double[newColCount, rowCount];

			for (int colNum = columnsToRemove; colNum < colCount; colNum++)
			{
				for (int rowNum = 0; rowNum < rowCount; rowNum++)
				{
					newZValueArray[colNum - columnsToRemove, rowNum] = zValueArray[colNum, rowNum];
				}
			}
			return newZValueArray;
		}
		private static double[,] TrimRightNullEdge(double[,] zValueArray, int columnsToRemove)
		{
			int colCount = zValueArray.GetLength(0);
			int rowCount = zValueArray.GetLength(1);

			int newColCount = colCount - columnsToRemove;

			double[,] newZValueArray = new double[newColCount, rowCount];

			for (int colNum = 0; colNum < (colCount - columnsToRemove); colNum++)
			{
				for (int rowNum = 0; rowNum < rowCount; rowNum++)
				{
					newZValueArray[colNum, rowNum] = zValueArray[colNum, rowNum];
				}
			}
			return newZValueArray;
		}

		/// <summary>
		/// 
		/// The following borrowed from --> 
		/// http://stackoverflow.com/questions/8264937/how-to-trim-an-image-based-on-transparency-with-wpf
		/// 
		/// </summary>
		/// <param name="source"></param>
		/// <param name="edgeColor"></param>
		/// <param name="bounds"></param>
		public static BitmapSource TrimEdges(BitmapSource source, Color edgeColor, out Int32Rect bounds)
		{
			if (source == null)
				throw new ArgumentException("The bitmap source was null!");

			if (source.Format != PixelFormats.Bgra32)
				source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0.0);

			int width = source.PixelWidth;
			int height = source.PixelHeight;

			int bpp = source.Format.BitsPerPixel / 8;
			int stride = width * bpp;

			var pixels = new byte[height * stride];
			source.CopyPixels(pixels, stride, 0);

			int minX = width;
			int minY = height;
			int maxX = 0;
			int maxY = 0;

			for (int row = 0; row < height; row++)
			{
				for (int col = 0; col < width; col++)
				{
					var pixelIndex = (row * stride) + (col * bpp);

					var blue = pixels[pixelIndex + 0];
					var green = pixels[pixelIndex + 1];
					var red = pixels[pixelIndex + 2];
					var opacity = pixels[pixelIndex + 3];

					bool edgeFlag = !(edgeColor.A == opacity && edgeColor.B == blue && edgeColor.G == green && edgeColor.R == red);
					if (edgeFlag)
					{
						minX = Math.Min(col, minX);
						maxX = Math.Max(col, maxX);

						minY = Math.Min(row, minY);
						maxY = Math.Max(row, maxY);
					}
				}
			}

			if (maxX < minX) { minX = 0; minY = 0; maxX = width - 1; maxY = height - 1; } // nothing but edge colour: keep the whole image
			bounds = new Int32Rect(minX, minY, (maxX - minX + 1), (maxY - minY + 1));

			return (CroppedBitmapToBitmapSource(new CroppedBitmap(source, bounds)));
		}

		public static BitmapSource CroppedBitmapToBitmapSource(CroppedBitmap croppedBitmap)
		{
			BitmapImage bitmapImage = new BitmapImage();

			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(croppedBitmap));

			MemoryStream memoryStream = new MemoryStream();
			encoder.Save(memoryStream);
			memoryStream.Position = 0;

			bitmapImage.BeginInit();
			bitmapImage.StreamSource = memoryStream;
			bitmapImage.EndInit();
			bitmapImage.Freeze();

			return (bitmapImage);
		}

		/// <summary>
		/// The following borrowed from --> 
		/// http://stackoverflow.com/questions/8264937/how-to-trim-an-image-based-on-transparency-with-wpf
		/// 
		/// </summary>
		/// <param name="source"></param>
		/// <param name="newColor"></param>
		public static BitmapSource ColorAllTransparentPixels(BitmapSource source, Color newColor)
		{
			if (source == null)
				throw new ArgumentException("The bitmap source was null!");

			if (source.Format != PixelFormats.Bgra32)
				source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0.0);

			int width = source.PixelWidth;
			int height = source.PixelHeight;

			int bpp = source.Format.BitsPerPixel / 8;
			int stride = width * bpp;

			var pixels = new byte[height * stride];
			source.CopyPixels(pixels, stride, 0);

			byte newColorBlue = newColor.B;
			byte newColorGreen = newColor.G;
			byte newColorRed = newColor.R;
			byte newColorOpacity = newColor.A;

			for (int row = 0; row < height; row++)
			{
				for (int col = 0; col < width; col++)
				{
					var pixelIndex = (row * stride) + (col * bpp);

					if (pixels[pixelIndex + 3] == 0)
					{
						pixels[pixelIndex + 0] = newColorBlue;			// Value for Blue...
						pixels[pixelIndex + 1] = newColorGreen;			// Value for Green...
						pixels[pixelIndex + 2] = newColorRed;			// Value for Red...
						pixels[pixelIndex + 3] = newColorOpacity;		// Value for Opacity...
					}
				}
			}

			return BitmapSource.Create(width, height, source.DpiX, source.DpiY, PixelFormats.Bgra32, source.Palette, pixels, stride);
		}

		/// <summary>
		/// The following borrowed from --> 
		/// http://stackoverflow.com/questions/8264937/how-to-trim-an-image-based-on-transparency-with-wpf
		/// 
		/// </summary>
		/// <param name="source"></param>
		public static string ConvertBitmapToAsciiArt(BitmapSource source)
		{
			StringBuilder resultString = new StringBuilder();

			if (source == null)
				throw new ArgumentException("The bitmap source was null!");

			if (source.Format != PixelFormats.Bgra32)
				source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0.0);

			int width = source.PixelWidth;
			int height = source.PixelHeight;

			int bpp = source.Format.BitsPerPixel / 8;
			int stride = width * bpp;

			var pixels = new byte[height * stride];
			source.CopyPixels(pixels, stride, 0);

			for (int row = 0; row < height; row++)
			{
				for (int col = 0; col < width; col++)
				{
					var pixelIndex = (row * stride) + (col * bpp);

					var blue = pixels[pixelIndex + 0];
					var green = pixels[pixelIndex + 1];
					var red = pixels[pixelIndex + 2];
					var opacity = pixels[pixelIndex + 3];

					if (opacity == 0)
					{
						resultString.Append(" ");
					}
					else
					{
						string asciiChars = "@@@@@###888&&&ooo:::***...";
						double value = (0.30 * red) + (0.59 * green) + (0.11 * blue);
						int charIndex = Math.Min(Convert.ToInt32(value / 10), asciiChars.Length - 1);
						string charValue = asciiChars.Substring(charIndex, 1);
						resultString.Append(charValue);
					}
				}
				resultString.Append(Environment.NewLine);
			}
			return resultString.ToString();
		}
	}
}
