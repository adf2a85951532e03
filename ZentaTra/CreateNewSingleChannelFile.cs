using System;
using System.IO;
using RecordHolders.ZentaTra;
using MapLib;

namespace ZentaTra
{
	/// <summary>
	/// Writes one raster as a one-channel file. Main and channel header values match
	/// CreateNewMultiChannelFile for one channel, but the product name here is always "Farm".
	/// </summary>
	public static class CreateNewSingleChannelFile
	{
		/// <summary>Creates map-x raster file.</summary> 
		/// <param name="filename">The name of the file to write.</param> 
		/// <param name="rasterStore">The raster grid.</param>
		/// <param name="fieldName">Field Name</param>
		/// <param name="nameOfCreatingModule">Creating module name</param> 
		public static void Create(string filename, RasterStore rasterStore, string fieldName, string nameOfCreatingModule)
		{
			// Passes an empty layer type and season; an empty season leaves the season dates
			// unset.
			Create(filename, rasterStore, fieldName, "", "", nameOfCreatingModule);
		}

		/// <summary>Creates map-x raster file.</summary> 
		/// <param name="filename">The name of the file to write.</param> 
		/// <param name="rasterStore">The raster grid.</param>
		/// <param name="fieldName">Field Name</param>
		/// <param name="layerType">Layer Type</param>
		/// <param name="season">season</param> 
		/// <param name="nameOfCreatingModule">Creating module name</param>  
		public static void Create(string filename, RasterStore rasterStore, string fieldName, string layerType, string season, string nameOfCreatingModule)
		{
			// The old file is removed before anything is built, so if a later step throws,
			// filename no longer exists.
			if (File.Exists(filename))
			{
				File.Delete(filename);
			}

			// BytesInHeader below is the constant 13312 = 3072 + 1 * 10240, so both it and the
			// write loop assume exactly one channel.
			int numberOfChannels = 1;
			int numberOfColumns = rasterStore.ColumnCount;
			int numberOfRows = rasterStore.RowCount;
			// Every cell is written as an 8-byte double. BytesPerDataRecord is ColumnCount * 8, so
			// 1000 columns give 8000 bytes per row.
			int bytesPerPixel = 8;

			// The fixed origin lies 21,000,000 m west and north of zero, shifted out by half a
			// cell. Header extents are absolute cell numbers from this corner.
			double west = -21E6 - (rasterStore.CellWidth / 2);
			double north = 21E6 + (rasterStore.CellHeight / 2);
			System.Windows.Rect env = rasterStore.Envelope;

			// The half-cell terms cancel: CellWidth 10 and env.X 500000 give (500000 + 21000000 +
			// 10) / 10 = 2150001.
			int initialElement = Convert.ToInt32(Math.Round(((env.X - west) + (rasterStore.CellWidth / 2)) / rasterStore.CellWidth, 0));
			// With 1000 columns this is 2150001 + 999 = 2151000.
			int lastElement = (numberOfColumns - 1) + initialElement;
			// Lines count southward, so Envelope.Y is used as the southern edge. CellHeight 10 and
			// Y 4000000 give (21000005 - 4000000 - 5) / 10 = 1700000. Convert.ToInt32 rounds to
			// nearest, with halves going to even.
			int lastLine = Convert.ToInt32((north - rasterStore.Envelope.Y - (rasterStore.CellHeight / 2)) / rasterStore.CellHeight);
			// With 500 rows the first line is 1700000 - 500 + 1 = 1699501.
			int initialLine = lastLine - numberOfRows + 1;

			// A null ColorTableList means no thematic entries. The count goes into a 16-bit field,
			// so more than 32767 entries overflow in Convert.ToInt16.
			int numberOfContinuousColors = 0;			
			if (rasterStore.ColorTableList != null)
			{
				numberOfContinuousColors = rasterStore.ColorTableList.Count;
			}

			//Create all of the MIF Records
			MainHeaderInfoRecord mainHeaderInfoRecord = new MainHeaderInfoRecord();
			//FileID - Offset 0, 16 characters
			mainHeaderInfoRecord.FileID = "Map-X Image";
			//FileRevisionLevel - Offset 16, 4 characters
			mainHeaderInfoRecord.FileRevisionLevel = "3.3";
			//HostID - Offset 20, 16 characters
			mainHeaderInfoRecord.HostID = "i86";
			//InitialElementOfFile - Offset 36, 4 bytes, forcing assignment
			mainHeaderInfoRecord.InitialElementOfFile = initialElement;
			//LastElementOfFile - Offset 40, 4 bytes, forcing assignment
			mainHeaderInfoRecord.LastElementOfFile = lastElement;
			//InitialLineOfFile - Offset 44, 4 bytes, forcing assignment
			mainHeaderInfoRecord.InitialLineOfFile = initialLine;
			//LastLineOfFile - Offset 48, 4 bytes, forcing assignment
			mainHeaderInfoRecord.LastLineOfFile = lastLine;
			//NumberOfChannels - Offset 52, 4 bytes
			mainHeaderInfoRecord.NumberOfChannels = numberOfChannels;
			//MaximumBytesPerPixel - Offset 56, 2 bytes
			mainHeaderInfoRecord.MaximumBytesPerPixel = Convert.ToInt16(bytesPerPixel);
			//DefaultDataTypeFlag - Offset 58, 2 bytes
			mainHeaderInfoRecord.DefaultDataTypeFlag = 8;
			//XAxisOffset - Offset 100, 8 bytes, double precision, forcing assignment
			mainHeaderInfoRecord.XAxisOffset = west;
			//YAxisOffset - Offset 108, 8 bytes, double precision, forcing assignment
			mainHeaderInfoRecord.YAxisOffset = north;
			//XAxisPixelSize - Offset 124, 8 bytes, double precision, forcing assignment
			mainHeaderInfoRecord.XAxisPixelSize = rasterStore.CellWidth;
			//YAxisPixelSize - Offset 132, 8 bytes, double precision, forcing assignment
			mainHeaderInfoRecord.YAxisPixelSize = rasterStore.CellHeight;
			//ProjectionFlag - Offset 139, 1 byte
			mainHeaderInfoRecord.ProjectionFlag = 2;
			//XCoordinateDescriptor - Offset 146, 18 characters
			mainHeaderInfoRecord.XCoordinateDescriptor = "Easting";
			//YCoordinateDescriptor - Offset 164, 11 characters
			mainHeaderInfoRecord.YCoordinateDescriptor = "Northing";
			//XCoordinateUnits - Offset 175, 7 characters
			mainHeaderInfoRecord.XCoordinateUnits = "meters";
			//YCoordinateUnits - Offset 185, 7 characters
			mainHeaderInfoRecord.YCoordinateUnits = "meters";
			//BytesInHeader - Offset 192, 4 bytes
			mainHeaderInfoRecord.BytesInHeader = 13312;
			//BytesPerDataRecord - Offset 196, 4 bytes
			mainHeaderInfoRecord.BytesPerDataRecord = numberOfColumns * mainHeaderInfoRecord.MaximumBytesPerPixel;
			//BytesInFileHeader - Offset 200, 4 bytes
			mainHeaderInfoRecord.BytesInFileHeader = 3072;
			//BytesPerChannelHeader - Offset 204, 4 bytes
			mainHeaderInfoRecord.BytesPerChannelHeader = 10240;
			//ByteOffsetForComments = 256
			mainHeaderInfoRecord.ByteOffsetForComments = 256;
			//ByteOffsetForGeoreferenceRecords = 256 + 1024 = 1280
			mainHeaderInfoRecord.ByteOffsetForGeoreferenceRecords = 1280;
			//ByteOffsetForCalibrationRecord = 256 + 1024 = 1280
			mainHeaderInfoRecord.ByteOffsetForCalibrationRecord = 1280;

			//Place holder CommentsRecord - We don't currently read or write comments.
			CommentsRecord commentsRecord = new CommentsRecord();
			//Comments - Offset 0, 980 charaters
			commentsRecord.Comments = string.Empty;

			//GeoreferenceRecord (we really only write one because we normally only have one channel)
			GeoreferenceRecord channelCoordinateReferenceSystemInfoRecord = new GeoreferenceRecord();
			//CPTSSubFileName - Offset 0, 80 charactes
			channelCoordinateReferenceSystemInfoRecord.CPTSSubfileName = string.Empty;
			//ProjectionName - Offset 80, 32 characters
			channelCoordinateReferenceSystemInfoRecord.ProjectionName = "Universal Transverse Mercator";
			//NumberOfPoints - Offset 112, 16 characters
			channelCoordinateReferenceSystemInfoRecord.NumberOfPoints = 0;
			//RevisionNumber - Offset 128, 4 characters
			channelCoordinateReferenceSystemInfoRecord.RevisionNumber = "2.9 ";
			//ControlPointTypeFlag - Offset 135, 1 byte
			channelCoordinateReferenceSystemInfoRecord.ControlPointTypeFlag = 2;
			//Zone - Offset 140, 4 bytes
			channelCoordinateReferenceSystemInfoRecord.Zone = rasterStore.UTMZone;
			//StatePlane - Offset 144, 4 bytes
			channelCoordinateReferenceSystemInfoRecord.StatePlaneDatum = 0;
			//ProjectionCode - Offset 148, 4 bytes
			channelCoordinateReferenceSystemInfoRecord.ProjectionCode = 3503;
			//EllipsoidOrRadius - Offset 152, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.EllipsoidOrRadius = 0.0;
			//CentralMeridian - Offset 160, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.CentralMeridian = 0.0;
			//NorthernmostLatitude - Offset 168, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.NorthernmostLatitude = 0.0;
			//SouthernmostLatitude - Offset 176, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.SouthernmostLatitude = 0.0;
			//LatitudeMeridian - Offset 184, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.LatitudeMeridian = 0.0;
			//YAxisOrigin - Offset 192, 2 bytes, signed integer type, 0=North, -1=South
			channelCoordinateReferenceSystemInfoRecord.YAxisOrigin = rasterStore.UTMNS == "N" ? 0 : -1;
			//FirstCentralLineLatitude - Offset 194, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.FirstCentralLineLatitude = 0.0;
			//SecondCentralLineLatitude - Offset 202, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.SecondCentralLineLatitude = 0.0;
			//FirstCentralLineLongitude - Offset 210, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.FirstCentralLineLongitude = 0.0;
			//SecondCentralLineLongitude - Offset 218, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.SecondCentralLineLongitude = 0.0;
			//Eccentricity - Offset 226, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.Eccentricity = 0.0;
			//HeightOfPerspectivePoint - Offset 234, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.HeightOfPerspectivePoint = 0.0;
			//HeightOfCenterAboveEcilipsoid - Offset 242, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.HeightOfCenterAboveEllipsoid = 0.0;
			//TiltOfPlane - Offset 250, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.TiltOfPlane = 0.0;
			//AzimuthOfUpwardTilt - Offset 258, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.AzimuthOfUpwardTilt = 0.0;
			//Height - Offset 266, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.Height = 0.0;
			//Flag - Offset 274, 2 bytes
			channelCoordinateReferenceSystemInfoRecord.Flag = 0;
			//UnknownReserved1 - Offset 276, 2 bytes
			channelCoordinateReferenceSystemInfoRecord.UnknownReserved1 = 0;
			//FalseEasting - Offset 278, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.FalseEasting = 0.0;
			//FalseNorthing - Offset 286, 8 bytes
			channelCoordinateReferenceSystemInfoRecord.FalseNorthing = 0.0;
			//DatumCode - Offset 294, 2 bytes
			channelCoordinateReferenceSystemInfoRecord.DatumCode = 47;
			//Unused - Offset 296, 2 bytes
			channelCoordinateReferenceSystemInfoRecord.UnknownReserved2 = 0;

			//Another GeoreferenceRecord - Not writting this many because we normally only have one channel.
			GeoreferenceRecord georeferencingInformation2 = new GeoreferenceRecord();

			//CalibrationRecord - Not writting this record
			CalibrationRecord calibrationRecord = new CalibrationRecord();

			//ControlPointFileName
			ControlPointFileNameRecord controlPointFileName = new ControlPointFileNameRecord();

			//ChannelHeaderInfo - We handle all of our channels as the same type.  If we have more than one channel (Calories) we can use
			// [ColumnName] as a field for the data in the database and as the channel name.
			ChannelHeaderInfoRecord channelHeaderInfo = new ChannelHeaderInfoRecord();
			//NameOfCreatingModule - Offste 0, 16 characters
			channelHeaderInfo.NameOfCreatingModule = nameOfCreatingModule;
			//DataName - Offset 16, 16 characters
			channelHeaderInfo.DataTypeName = string.Empty; //no need for this since we use the field name
			//DataUnits - Offset 32, 8 characters
			channelHeaderInfo.DataUnits = string.Empty; //not needed at this time.
			//DataSourceDescriptor - Offset 48, 32 characters
			channelHeaderInfo.DataSourceDescriptor = string.Empty; //making this blank since we don't have a particular reason to not.
			//BytesPerPixel - Offset 80, 2 bytes
			channelHeaderInfo.BytesPerPixel = Convert.ToInt16(bytesPerPixel);
			//DataTypeFlag - Offset 82, 2 bytes
			channelHeaderInfo.DataTypeFlag = 8;
			//ProcessingFlag - Offset 84, 1 byte
			channelHeaderInfo.ProcessingFlag = 2;
			//DataBaseFlag - Offset 85, 1 byte
			channelHeaderInfo.DataBaseFlag = 0;
			//XAxisUnitTypeFlag - Offset 86, 2 bytes
			channelHeaderInfo.XAxisUnitTypeFlag = 0;
			//XAxisUnitsFlag - Offset 88, 2 bytes
			channelHeaderInfo.XAxisUnitsFlag = 0;
			//YAxisUnitTypeFlag - Offset 90, 2 bytes
			channelHeaderInfo.YAxisUnitTypeFlag = 0;
			//YAxisUnitsFlag - Offset 92, 2 bytes
			channelHeaderInfo.YAxisUnitsFlag = 0;
			//ZAxisUnitTypeFlag - Offset 94, 2 bytes
			channelHeaderInfo.ZAxisUnitTypeFlag = 100;
			//ZAxisUnitsFlag - Offset 96, 2 bytes
			channelHeaderInfo.ZAxisUnitsFlag = 0;
			//NotUsed - Offset 98, 2 bytes
			channelHeaderInfo.NotUsed = 0;
			//ScaleCode - Offset 100, 4 bytes
			channelHeaderInfo.ScaleCode = 0;
			//ScalingCoefficientA0 - Offset 104 - 8 bytes
			channelHeaderInfo.ScalingCoefficientA0 = 0;
			//ScalingCoefficientA1 - Offset 112 - 8 bytes
			channelHeaderInfo.ScalingCoefficientA1 = 1;
			//ScalingCoefficientA2 - Offset 120 - 8 bytes
			channelHeaderInfo.ScalingCoefficientA2 = 0;
			//ScalingCoefficientA3 - Offset 128 - 8 bytes
			channelHeaderInfo.ScalingCoefficientA3 = 0;
			//MinimumZDataValueInChannel_ColorEnhancement - Offset 136 - 8 bytes
			channelHeaderInfo.MinimumZDataValueInChannel_ColorEnhancement = 0;
			//MaximumZDataValueInChannel_ColorEnhancement - Offset 144 - 8 bytes
			channelHeaderInfo.MaximumZDataValueInChannel_ColorEnhancement = 0;
			//MinimumZDataValueInChannel - Offset 152 - 8 bytes
			channelHeaderInfo.MinimumZDataValueInChannel = rasterStore.ZStatistics.Minimum;
			//MaximumZDataValueInChannel - Offset 160 - 8 bytes
			channelHeaderInfo.MaximumZDataValueInChannel = rasterStore.ZStatistics.Maximum;
			//FormatFlag - Offset 168 - 2 bytes
			channelHeaderInfo.FormatFlag = 5;
			//Precision Flag - Offset 170 - 2 bytes
			channelHeaderInfo.PrecisionFlag = 0;
			//NotUsed - Offset 172 - 2 bytes
			channelHeaderInfo.NotUsed2 = 0;
			//NumberOfThematicColorEntries - Offset 174 - 2 bytes
			channelHeaderInfo.NumberOfThematicColorEntries = Convert.ToInt16(numberOfContinuousColors);
			//NotUsed - Offset 176, 
			channelHeaderInfo.NotUsed3 = string.Empty;
			//LabelFileFlag - Offset 206, 2 bytes
			channelHeaderInfo.LabelFileFlag = 0;
			//FileSetKeyGeneratedFromTime - Offset 208, 32 bytes
			channelHeaderInfo.FileSetKeyGeneratedFromTime = 0;

			//There are three color table records, red, green, and blue - there are 256 16-bit integers that represent the color table values for those colors
			ColorTableRecord redColorTable = new ColorTableRecord();
			ColorTableRecord greenColorTable = new ColorTableRecord();
			ColorTableRecord blueColorTable = new ColorTableRecord();
			//Fill them from the continuous color table when there is one
			if (rasterStore.ContinuousColorTable != null)
			{
				// Each loop runs over its own array's length, so the three arrays may differ in
				// length. Values above 32767 overflow in Convert.ToInt16.
				for (int index = 0; index < rasterStore.ContinuousColorTable.ColorTableRed.Length; index++)
				{
					redColorTable.SetColorValue(index, Convert.ToInt16(rasterStore.ContinuousColorTable.ColorTableRed[index]));
				}
				for (int index = 0; index < rasterStore.ContinuousColorTable.ColorTableGreen.Length; index++)
				{
					greenColorTable.SetColorValue(index, Convert.ToInt16(rasterStore.ContinuousColorTable.ColorTableGreen[index]));
				}
				for (int index = 0; index < rasterStore.ContinuousColorTable.ColorTableBlue.Length; index++)
				{
					blueColorTable.SetColorValue(index, Convert.ToInt16(rasterStore.ContinuousColorTable.ColorTableBlue[index]));
				}
			}
						
			//LabelFileName - not written/read
			LabelFileNameRecord labelFileName = new LabelFileNameRecord();

			//Database File Name
			DatabaseFileNameRecord databaseFileName = new DatabaseFileNameRecord();
			
			//A place holder comment channel record that is not written/read
			CommentsRecord commentChannel = new CommentsRecord();
			//Comment - left empty
			commentChannel.Comments = string.Empty;

			//Thematic colors for the read in data - this would be the color breaks we had in our color table.
			ThematicColorTableEntries thematicColors = new ThematicColorTableEntries();
			//Number of color-value pairs in the color table
			if (numberOfContinuousColors > 0)
			{
				// Entries keep their ColorTableList order and indexes.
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
			}

			//FarmProduct Data
			FarmProductData farmProductData = new FarmProductData();
			//ProductIdentificationString
			farmProductData.ProductIdentificationString = "Farm";
			//FieldName
			farmProductData.FieldName = fieldName;
			//SeasonName - we ignore the season information - we have season broken out into years
			farmProductData.SeasonName = string.Compare(season, "all seasons", StringComparison.InvariantCultureIgnoreCase) == 0 ? string.Empty : season;
			// Only a non-empty season that parses as a whole number gets start and stop dates.
			if (farmProductData.SeasonName.Length > 0)
			{
				int test = 0;
				// int.TryParse accepts surrounding whitespace and a sign, so " 2019" also
				// qualifies.
				if (int.TryParse(season, out test))
				{
					try
					{
						// This DateTime is built only to test the year. It throws
						// ArgumentOutOfRangeException outside 1 to 9999, and the empty catch then
						// leaves all season dates unset, e.g. for "0" or "10000".
						DateTime dateTest = new DateTime(test, 1, 1);
						// From 1 to 9999 the cast to short never wraps. "2019" gives 1 Jan 2019 to
						// 31 Dec 2019.
						farmProductData.SeasonStartYear = (short)test;
						farmProductData.SeasonStartMonth = 1;
						farmProductData.SeasonStartDay = 1;
						farmProductData.SeasonStopYear = (short)test;
						farmProductData.SeasonStopMonth = 12;
						farmProductData.SeasonStopDay = 31;
					}
					catch (Exception)
					{
					}
				}
			}
			//Layer Type
			farmProductData.LayerName = layerType;

			//Create the file
			string outputFilename = Path.GetTempFileName();
			// Path.GetTempFileName has already created this file empty, so OpenWrite starts at
			// offset 0 with nothing left over. The file is moved onto filename only after the
			// stream closes.
			using (FileStream mif = File.OpenWrite(outputFilename))
			{
				// The order is fixed. The header declares comments at 256 and georeference records
				// at 1280, and everything up to and including the 768-byte pad must total
				// BytesInFileHeader, 3072.
				mif.Write(mainHeaderInfoRecord.DataArray, 0, mainHeaderInfoRecord.DataArray.Length);
				mif.Write(commentsRecord.DataArray, 0, commentsRecord.DataArray.Length);
				mif.Write(channelCoordinateReferenceSystemInfoRecord.DataArray, 0, channelCoordinateReferenceSystemInfoRecord.DataArray.Length);
				mif.Write(georeferencingInformation2.DataArray, 0, georeferencingInformation2.DataArray.Length);
				mif.Write(calibrationRecord.DataArray, 0, calibrationRecord.DataArray.Length);
				mif.Write(controlPointFileName.DataArray, 0, controlPointFileName.DataArray.Length);
				mif.Write(new byte[768], 0, 768); //Place holder records that we didn't capture
				//Write the Channel Header Info for channel 1 
				for (int index = 0; index < numberOfChannels; index++)
				{
					mif.Write(channelHeaderInfo.DataArray, 0, channelHeaderInfo.DataArray.Length);
					mif.Write(redColorTable.DataArray, 0, redColorTable.DataArray.Length);
					mif.Write(greenColorTable.DataArray, 0, greenColorTable.DataArray.Length);
					mif.Write(blueColorTable.DataArray, 0, blueColorTable.DataArray.Length);
					mif.Write(labelFileName.DataArray, 0, labelFileName.DataArray.Length);
					mif.Write(databaseFileName.DataArray, 0, databaseFileName.DataArray.Length);
					mif.Write(commentChannel.DataArray, 0, commentChannel.DataArray.Length);
					mif.Write(thematicColors.DataArray, 0, thematicColors.DataArray.Length);
					mif.Write(farmProductData.DataArray, 0, farmProductData.DataArray.Length);
				}
				// The grid is indexed [column, row] and must be at least ColumnCount by RowCount.
				double[,] grid = rasterStore.GetGrid();
				for (int rowIndex = 0; rowIndex < numberOfRows; rowIndex++)
				{
					// A new zeroed buffer holds each row; one data record is written per row, in
					// rowIndex order.
					byte[] rowData = new byte[mainHeaderInfoRecord.BytesPerDataRecord];
					for (int columnIndex = 0; columnIndex < numberOfColumns; columnIndex++)
					{
						// BitConverter writes the double in the machine's byte order.
						Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToDouble(grid[columnIndex, rowIndex])), 0, rowData, columnIndex * bytesPerPixel, bytesPerPixel);
					}
					mif.Write(rowData, 0, rowData.Length);
				}
			}
			// File.Move throws if the destination exists, so it is deleted once more right before
			// the move.
			File.Delete(filename);
			File.Move(outputFilename, filename);
			File.Delete(outputFilename);
		} 
	}
}
