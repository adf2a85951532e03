using System;
using System.Collections.Generic;
using System.IO;
using RecordHolders.ZentaTra;
using MapLib;

namespace ZentaTra
{
	/// <summary>
	/// Writes every raster as one channel of a single file. Only the first raster supplies the
	/// size, cell size, position and UTM zone.
	/// </summary>
	public static class CreateNewMultiChannelFile
	{
		/// <summary>Creates a map-x raster file with one channel per raster; the rasters share the grid of the first one.</summary> 
		/// <param name="filename">The name of the file to write.</param> 
		/// <param name="rasterStores">The raster grids, one per channel.</param>
		/// <param name="fieldNames">Field name of each channel</param>
		/// <param name="loads">Load of each channel (not held by the farm product data)</param>
		/// <param name="areaPerLoads">Area per load of each channel (not held by the farm product data)</param>
		/// <param name="layerNames">Layer type of each channel</param>
		/// <param name="seasonNames">Season of each channel</param>
		/// <param name="productName">Product identification of every channel</param>
		/// <param name="nameOfCreatingModule">Creating module name</param>  
		public static void Create(string filename, List<RasterStore> rasterStores, List<string> fieldNames, List<string> loads, List<string> areaPerLoads,
			List<string> layerNames, List<string> seasonNames, string productName, string nameOfCreatingModule)
		{
			if (File.Exists(filename))
			{
				File.Delete(filename);
			}

			// Needs at least one raster. Every grid must be at least the first raster's columns by
			// rows, and each name list needs one entry per raster.
			RasterStore firstRasterStore = rasterStores[0];
			int numberOfChannels = rasterStores.Count;
			int numberOfColumns = firstRasterStore.ColumnCount;
			int numberOfRows = firstRasterStore.RowCount;
			int bytesPerPixel = 8;

			double west = -21E6 - (firstRasterStore.CellWidth / 2);
			double north = 21E6 + (firstRasterStore.CellHeight / 2);
			System.Windows.Rect env = firstRasterStore.Envelope;

			// Extents are absolute cell numbers from a fixed origin 21,000,000 m west and north.
			// The half-cell terms cancel: CellWidth 10 and env.X 500000 give (500000 + 21000000 +
			// 10) / 10 = 2150001.
			int initialElement = Convert.ToInt32(Math.Round(((env.X - west) + (firstRasterStore.CellWidth / 2)) / firstRasterStore.CellWidth, 0));
			// Lines count southward, so env.Y is used as the southern edge. CellHeight 10 and
			// env.Y 4000000 give (21000005 - 4000000 - 5) / 10 = 1700000 as the last line.
			int lastLine = Convert.ToInt32((north - env.Y - (firstRasterStore.CellHeight / 2)) / firstRasterStore.CellHeight);

			//The file header, as CreateNewSingleChannelFile writes it, for all channels
			MainHeaderInfoRecord mainHeaderInfoRecord = new MainHeaderInfoRecord();
			mainHeaderInfoRecord.FileID = "Map-X Image";
			mainHeaderInfoRecord.FileRevisionLevel = "3.3";
			mainHeaderInfoRecord.HostID = "i86";
			mainHeaderInfoRecord.InitialElementOfFile = initialElement;
			mainHeaderInfoRecord.LastElementOfFile = (numberOfColumns - 1) + initialElement;
			mainHeaderInfoRecord.InitialLineOfFile = lastLine - numberOfRows + 1;
			mainHeaderInfoRecord.LastLineOfFile = lastLine;
			mainHeaderInfoRecord.NumberOfChannels = numberOfChannels;
			mainHeaderInfoRecord.MaximumBytesPerPixel = Convert.ToInt16(bytesPerPixel);
			mainHeaderInfoRecord.DefaultDataTypeFlag = 8;
			mainHeaderInfoRecord.XAxisOffset = west;
			mainHeaderInfoRecord.YAxisOffset = north;
			mainHeaderInfoRecord.XAxisPixelSize = firstRasterStore.CellWidth;
			mainHeaderInfoRecord.YAxisPixelSize = firstRasterStore.CellHeight;
			mainHeaderInfoRecord.ProjectionFlag = 2;
			mainHeaderInfoRecord.XCoordinateDescriptor = "Easting";
			mainHeaderInfoRecord.YCoordinateDescriptor = "Northing";
			mainHeaderInfoRecord.XCoordinateUnits = "meters";
			mainHeaderInfoRecord.YCoordinateUnits = "meters";
			// One 3072-byte file header plus 10240 bytes per channel. The records written below
			// must add up to these sizes, or readers look for pixel data at the wrong offset.
			mainHeaderInfoRecord.BytesInHeader = 3072 + numberOfChannels * 10240;
			// Each cell is an 8-byte double, so 1000 columns give 8000 bytes per record.
			mainHeaderInfoRecord.BytesPerDataRecord = numberOfColumns * mainHeaderInfoRecord.MaximumBytesPerPixel;
			mainHeaderInfoRecord.BytesInFileHeader = 3072;
			mainHeaderInfoRecord.BytesPerChannelHeader = 10240;
			mainHeaderInfoRecord.ByteOffsetForComments = 256;
			mainHeaderInfoRecord.ByteOffsetForGeoreferenceRecords = 1280;
			mainHeaderInfoRecord.ByteOffsetForCalibrationRecord = 1280;

			GeoreferenceRecord georeferenceRecord = new GeoreferenceRecord();
			georeferenceRecord.ProjectionName = "Universal Transverse Mercator";
			georeferenceRecord.RevisionNumber = "2.9 ";
			georeferenceRecord.ControlPointTypeFlag = 2;
			// Zone and hemisphere come from the first raster only. Any UTMNS other than exactly
			// "N" is written as southern (-1).
			georeferenceRecord.Zone = firstRasterStore.UTMZone;
			georeferenceRecord.ProjectionCode = 3503;
			georeferenceRecord.YAxisOrigin = firstRasterStore.UTMNS == "N" ? 0 : -1;
			georeferenceRecord.DatumCode = 47;

			// Writing goes to a temp file that is moved onto filename only after the stream
			// closes. If writing throws, filename is already gone and the temp file remains.
			string outputFilename = Path.GetTempFileName();
			using (FileStream mif = File.OpenWrite(outputFilename))
			{
				mif.Write(mainHeaderInfoRecord.DataArray, 0, mainHeaderInfoRecord.DataArray.Length);
				// These counts are fixed, so each new record's DataArray must be at least this
				// long or FileStream.Write throws ArgumentException.
				mif.Write(new CommentsRecord().DataArray, 0, 1024);
				mif.Write(georeferenceRecord.DataArray, 0, georeferenceRecord.DataArray.Length);
				mif.Write(new GeoreferenceRecord().DataArray, 0, 256);
				mif.Write(new CalibrationRecord().DataArray, 0, 256);
				mif.Write(new ControlPointFileNameRecord().DataArray, 0, 256);
				mif.Write(new byte[768], 0, 768); //Place holder records that we didn't capture

				//The 40 records of each channel header
				for (int channel = 0; channel < numberOfChannels; channel++)
				{
					RasterStore rasterStore = rasterStores[channel];
					int numberOfContinuousColors = rasterStore.ColorTableList != null ? rasterStore.ColorTableList.Count : 0;

					ChannelHeaderInfoRecord channelHeaderInfo = new ChannelHeaderInfoRecord();
					channelHeaderInfo.NameOfCreatingModule = nameOfCreatingModule;
					channelHeaderInfo.BytesPerPixel = Convert.ToInt16(bytesPerPixel);
					channelHeaderInfo.DataTypeFlag = 8;
					channelHeaderInfo.ProcessingFlag = 2;
					channelHeaderInfo.ZAxisUnitTypeFlag = 100;
					channelHeaderInfo.ScalingCoefficientA1 = 1;
					channelHeaderInfo.MinimumZDataValueInChannel = rasterStore.ZStatistics.Minimum;
					channelHeaderInfo.MaximumZDataValueInChannel = rasterStore.ZStatistics.Maximum;
					channelHeaderInfo.FormatFlag = 5;
					channelHeaderInfo.NumberOfThematicColorEntries = Convert.ToInt16(numberOfContinuousColors);

					ColorTableRecord redColorTable = new ColorTableRecord();
					ColorTableRecord greenColorTable = new ColorTableRecord();
					ColorTableRecord blueColorTable = new ColorTableRecord();
					if (rasterStore.ContinuousColorTable != null)
					{
						// Each colour array needs at least 256 entries. A shorter array throws
						// IndexOutOfRangeException, and a value above 32767 throws
						// OverflowException.
						for (int index = 0; index < 256; index++)
						{
							redColorTable.SetColorValue(index, Convert.ToInt16(rasterStore.ContinuousColorTable.ColorTableRed[index]));
							greenColorTable.SetColorValue(index, Convert.ToInt16(rasterStore.ContinuousColorTable.ColorTableGreen[index]));
							blueColorTable.SetColorValue(index, Convert.ToInt16(rasterStore.ContinuousColorTable.ColorTableBlue[index]));
						}
					}

					ThematicColorTableEntries thematicColors = new ThematicColorTableEntries();
					for (int index = 0; index < numberOfContinuousColors; index++)
					{
						ThematicColorTableEntry thematicColorTableEntry = new ThematicColorTableEntry();
						thematicColorTableEntry.MinimumValue = rasterStore.ColorTableList[index].Minimum;
						thematicColorTableEntry.MaximumValue = rasterStore.ColorTableList[index].Maximum;
						thematicColorTableEntry.RedIntensity = Convert.ToInt16(rasterStore.ColorTableList[index].Red);
						thematicColorTableEntry.GreenIntensity = Convert.ToInt16(rasterStore.ColorTableList[index].Green);
						thematicColorTableEntry.BlueIntensity = Convert.ToInt16(rasterStore.ColorTableList[index].Blue);
						thematicColors.SetThematicColorTableEntry(index, thematicColorTableEntry);
					}

					FarmProductData farmProductData = new FarmProductData();
					farmProductData.ProductIdentificationString = productName;
					farmProductData.FieldName = fieldNames[channel];
					// A null season becomes empty, and "all seasons" in any letter case is stored
					// as an empty name.
					string season = seasonNames[channel] ?? string.Empty;
					farmProductData.SeasonName = string.Compare(season, "all seasons", StringComparison.InvariantCultureIgnoreCase) == 0 ? string.Empty : season;
					int year;
					// A year from 1 to 9999, e.g. "2019", gives a season of 1 Jan to 31 Dec of
					// that year. These are the DateTime limits, and they fit in a short. Other
					// text leaves the dates unset.
					if (int.TryParse(farmProductData.SeasonName, out year) && year >= 1 && year <= 9999)
					{
						farmProductData.SeasonStartYear = (short)year;
						farmProductData.SeasonStartMonth = 1;
						farmProductData.SeasonStartDay = 1;
						farmProductData.SeasonStopYear = (short)year;
						farmProductData.SeasonStopMonth = 12;
						farmProductData.SeasonStopDay = 31;
					}
					farmProductData.LayerName = layerNames[channel];

					mif.Write(channelHeaderInfo.DataArray, 0, channelHeaderInfo.DataArray.Length);
					mif.Write(redColorTable.DataArray, 0, redColorTable.DataArray.Length);
					mif.Write(greenColorTable.DataArray, 0, greenColorTable.DataArray.Length);
					mif.Write(blueColorTable.DataArray, 0, blueColorTable.DataArray.Length);
					mif.Write(new LabelFileNameRecord().DataArray, 0, 256);
					mif.Write(new DatabaseFileNameRecord().DataArray, 0, 512);
					mif.Write(new CommentsRecord().DataArray, 0, 1024);
					mif.Write(thematicColors.DataArray, 0, thematicColors.DataArray.Length);
					mif.Write(farmProductData.DataArray, 0, farmProductData.DataArray.Length);
				}

				//Band interleaved by line: each line holds one record per channel
				List<double[,]> grids = rasterStores.ConvertAll(rasterStore => rasterStore.GetGrid());
				// Band interleaved by line: with two channels the order is row 0 of channel 0, row
				// 0 of channel 1, then row 1 of each.
				for (int rowIndex = 0; rowIndex < numberOfRows; rowIndex++)
				{
					foreach (double[,] grid in grids)
					{
						byte[] rowData = new byte[mainHeaderInfoRecord.BytesPerDataRecord];
						for (int columnIndex = 0; columnIndex < numberOfColumns; columnIndex++)
						{
							Buffer.BlockCopy(BitConverter.GetBytes(grid[columnIndex, rowIndex]), 0, rowData, columnIndex * bytesPerPixel, bytesPerPixel);
						}
						mif.Write(rowData, 0, rowData.Length);
					}
				}
			}
			File.Delete(filename);
			// File.Move throws if the destination exists, hence the delete just before it.
			File.Move(outputFilename, filename);
			File.Delete(outputFilename);
		} 
	}
}
