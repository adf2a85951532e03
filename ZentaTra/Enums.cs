/*
 * Lists the enumerations the program uses for colour channels, layer export formats, cell data
 * types, projection, processing, product and display-format flags. Each member keeps the explicit
 * number given to it, and enums without explicit numbers count up from zero.
 */
using System;

namespace ZentaTra
{
	public enum ColorTableColors{Red, Green, Blue}
	public enum LayerExportFormats{ KMZ, GenericCSV, GenericASCIIGrid, EsriGridUtm, SurferGridUtm, SurferGridUtmWgs84, TIFF, GIF, PNG, JPG, BMP}
	public enum DataTypes
	{
		Bit = 0x00,			//00
		UnsignedChar = 0x01,//01
		Char = 0x02,		//02
		UnsignedShort = 0x03,//03
		Short = 0x04,		//04
		UnsignedLong = 0x05,//05
		Long = 0x06,		//06
		Float = 0x07,		//07
		Double = 0x08,		//08
		/// <summary>
		/// Numbering jumps from 0x08 to 0x0C, so the values 0x09 through 0x0B name no member.
		/// </summary>
		DisplayOnlyInteger24bit = 0x0C//12
	}
	public enum ProjectionFlags { undefined = 0, LatLonDegrees = 1, NEProjectedMeters = 2 }
    public enum ProcessingFlags{no_data_in_channel=0,raw_data_in_channel=1,processed_data_in_channel=2,classified_data_in_channel=3}
    public enum ProductTypes{unknown=0,Liquid_Chemical=1,Solid_Chemical=2,Seed_Hybrids=3}
    /// <summary>
    /// The leading zeros are only written style: these are plain decimal values 0 through 6.
    /// </summary>
    public enum FormatFlags{display_as_character=00,display_as_integer=01,display_as_unsigned_integer=02,display_as_float=03, display_as_scientific=04,display_in_most_compact_form=05, display_in_hexadecimal=06}
}
