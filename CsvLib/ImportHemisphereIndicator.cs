/*
 * Four ways an import can mark hemisphere: Sign, PrependedENWS, AppendedENWS or FromColumn.
 */
namespace CsvLib
{
    public enum ImportHemisphereIndicator
    {
        Sign,
        PrependedENWS,
        AppendedENWS,
        FromColumn
    }

}
