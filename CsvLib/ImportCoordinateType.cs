/*
 * Lists the two coordinate systems an import can use: WGS84 or UTM.
 */
namespace CsvLib
{
    public enum ImportCoordinateType
    {
        WGS84,
        UTM
    }
}
