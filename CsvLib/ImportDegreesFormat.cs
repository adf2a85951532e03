/*
 * Names the three degree formats an import can pick: DD, DM or DMS.
 */
namespace CsvLib
{
    public enum ImportDegreesFormat
    {
        DD,
        DM,
        DMS
    }

}
