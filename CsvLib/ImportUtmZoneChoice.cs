namespace CsvLib
{
    /// <summary>
    /// Whether the UTM zone is one choice for the file or read per row.
    /// </summary>
    public enum ImportUtmZoneChoice
    {
        Manual,       //UTM zone from choice made on import screen
        FromColumn    //UTM zone from column in import file
    }
}
