namespace CommonWindows
{
    /// <summary>
    /// What WindowImportCsv asks for when it imports XYZ points: an X and a Y column, and a Z column that may be optional.
    /// </summary>
    public class ImportSettings_PointXYZdata
    {
        public bool OptionalZValue { get; set; }
    }
}
